// Stand-in for Unity's built-in components and assets: Camera, Physics (box colliders only), Collider, BoxCollider, Rigidbody,
// Renderer, MeshRenderer, MeshFilter, Mesh, Material, Shader, Texture, Texture2D, TextAsset, Font, AudioSource, AudioClip.
// Nothing is drawn or simulated; cameras map points with a plain pinhole / orthographic model.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, orthographicSize = 5f, depth, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public bool orthographic;
		public int cullingMask = -1;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main
		{
			get { foreach (Camera c in allCameras) if (c.CompareTag("MainCamera")) return c; return null; }
		}
		public static Camera[] allCameras
		{
			get
			{
				var l = new List<Camera>();
				foreach (Object o in Engine.FindAll(typeof(Camera), false, false)) if (((Camera)o).enabled) l.Add((Camera)o);
				l.Sort((a, b) => a.depth.CompareTo(b.depth));
				return l.ToArray();
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float aspect { get { Rect r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

		float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * h * aspect, (v.y * 2 - 1) * h, v.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(l.z);
			return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) { Rect r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
			return new Ray(near, orthographic ? transform.forward : near - transform.position);
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	// Rays hit the BoxColliders of active objects; nothing else.
	public static class Physics
	{
		/// <summary>
		/// Without a layer mask, every layer counts here, Ignore Raycast included; Unity's default
		/// mask, Physics.DefaultRaycastLayers, leaves that layer out, and RaycastAll's default
		/// below differs in the same way.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, -1); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			var hits = new List<RaycastHit>();
			foreach (Object o in Engine.FindAll(typeof(BoxCollider), false, false))
			{
				var box = (BoxCollider)o;
				if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
				Transform t = box.transform;
				Vector3 origin = t.InverseTransformPoint(ray.origin), dir = t.InverseTransformPoint(ray.origin + ray.direction) - origin;
				origin -= box.center;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				bool miss = false;
				for (int i = 0; i < 3 && !miss; i++)
				{
					float h = Math.Abs(box.size[i]) * 0.5f;
					if (Math.Abs(dir[i]) < 1e-9f) { miss = origin[i] < -h || origin[i] > h; continue; }
					float t1 = (-h - origin[i]) / dir[i], t2 = (h - origin[i]) / dir[i];
					tmin = Math.Max(tmin, Math.Min(t1, t2));
					tmax = Math.Min(tmax, Math.Max(t1, t2));
					miss = tmin > tmax;
				}
				if (miss || tmin < 0 || tmin > maxDistance) continue;
				hits.Add(new RaycastHit { collider = box, distance = tmin, point = ray.GetPoint(tmin) });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}

	public class Collider : Component { public bool enabled = true; }

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		/// <summary>
		/// The rotation changes at once, while Unity's MoveRotation applies it in the next physics
		/// step.
		/// </summary>
		public void MoveRotation(Quaternion rot) { rotation = rot; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>
		/// Gives sharedMesh itself, first storing a new empty Mesh if none is set; Unity's getter
		/// instead duplicates an assigned shared mesh on first use and returns that copy.
		/// </summary>
		public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object { }

	public sealed class Shader : Object
	{
		/// <summary>
		/// Every name gives a new Shader of that name, while Unity's Shader.Find returns null for a
		/// name that matches no shader.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }
	}

	public class Texture : Object
	{
		internal int _width = 1, _height = 1;
		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { _width = width; _height = height; this.format = format; }

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= _width || y >= _height) return;
			if (_pixels == null) _pixels = new Color[_width * _height];
			_pixels[y * _width + x] = color;
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// A blank texture of the image's size when the bytes are a PNG, else 8x8 (Unity's "?" image).
		internal static Texture2D FromImage(byte[] data)
		{
			bool png = data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			return png ? new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) : new Texture2D(8, 8);
		}
		static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		public TextAsset() { _bytes = new byte[0]; }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }
		public byte[] bytes { get { return _bytes; } }
		public string text { get { return Decode(_bytes); } }
		public override string ToString() { return text; }

		internal static string Decode(byte[] b)
		{
			int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, skip, b.Length - skip);
		}
	}

	public sealed class Font : Object
	{
		public delegate void FontTextureRebuildCallback();
		public FontTextureRebuildCallback textureRebuildCallback { get; set; }
		public Font() { }
		public Font(string name) { this.name = name; }
		/// <summary>
		/// These do nothing and textureRebuildCallback is never called, while Unity adds the glyphs
		/// to the font texture and calls it when that texture is rebuilt.
		/// </summary>
		public void RequestCharactersInTexture(string characters) { }
		public void RequestCharactersInTexture(string characters, int size) { }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		/// <summary>Not Unity's: each PlayOneShot's clip, in order, for the host to read.</summary>
		public readonly List<AudioClip> playedOneShots = new List<AudioClip>();
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		/// <summary>
		/// Nothing sounds and volumeScale is ignored, while Unity plays the clip with its volume
		/// scaled by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { playedOneShots.Add(clip); }
	}
}
