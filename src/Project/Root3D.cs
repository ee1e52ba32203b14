/*
 * Singleton that holds the 3D scene's cameras and object root. It links each collider under the
 * object root to a shared observer and keeps billboard windows in place as the 3D camera moves.
 * Refresh runs from OnAwake and can be called again later. The low-end mode methods swap the 3D
 * cameras for flat textures and labels.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class Root3D : SingletonBase<Root3D>
{
	public enum CameraDepthMode
	{
		Perspective_Orthographic,
		Orthographic_Perspective,
	}

	public static bool IsMultiTouching
	{
		get
		{
			// Any failure, such as no instance or no observer assigned, reads as not
			// multi-touching.
			try
			{
				return Instance.object3DObserver.IsMultiTouching;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	public Camera camera3D;
	public Camera caemra3DOrthographic;
	public Camera cameraUI;
	public LayerMask layerMask = -1;

	public Transform object3D;
	public GameObject background;

	public WindowRoot bilboardWindowRoot;

	public Object3DObserver object3DObserver;
	public UI3DCameraController camera3DController;
	public UITexture[] lowEndModeTextures;
	public UILabel[] lowEndModeLabels;
	public Texture defaultTexture;

	private Transform _cachedCamera3DTransform;
	/// <summary>
	/// The transform is cached on first read, so camera3D must be set by then.
	/// </summary>
	public Transform Camera3DTransform
	{
		get
		{
			if (_cachedCamera3DTransform == null)
			{
				_cachedCamera3DTransform = camera3D.transform;
			}
			return _cachedCamera3DTransform;
		}
	}

	private GameObject _cachedCamera3DGameObject;
	public GameObject Camera3DGameObject
	{
		get
		{
			if (_cachedCamera3DGameObject == null)
			{
				_cachedCamera3DGameObject = camera3D.gameObject;
			}
			return _cachedCamera3DGameObject;
		}
	}

	private GameObject _cachedCameraOrthoGameObject;
	public GameObject CameraOrthoGameObject
	{
		get
		{
			if (_cachedCameraOrthoGameObject == null)
			{
				_cachedCameraOrthoGameObject = caemra3DOrthographic.gameObject;
			}
			return _cachedCameraOrthoGameObject;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		Refresh();
	}

	Vector3 _prevCamera3DPos;
	Vector3 _prevObject3DPos;
	protected override void OnUpdate()
	{
		base.OnUpdate();

		// The broadcast happens only on frames where the camera actually moved, so billboards
		// re-place themselves once per move.
		if (camera3D != null && Camera3DTransform.position != _prevCamera3DPos)
		{
			_prevCamera3DPos = Camera3DTransform.position;
			bilboardWindowRoot.BroadcastMessage("Reposite", SendMessageOptions.DontRequireReceiver);
		}

		if (object3D != null && object3D.position != _prevObject3DPos)
		{
			_prevObject3DPos = object3D.position;
		}
	}

	public void Refresh()
	{
		if (camera3D == null)
		{
			return;
		}

		camera3D.cullingMask = layerMask;

		if (object3DObserver == null)
		{
			object3DObserver = GetComponent<Object3DObserver>();
			if (object3DObserver == null)
			{
				Debug.LogError("Object3DObserver가 해당 오브젝트를 찾지 못했습니다. " + name);
			}
		}

		// Every collider under the object root gets an Object3D, added when missing, so all of
		// them report to the same observer.
		foreach (Collider collider in object3D.GetComponentsInChildren<Collider>())
		{
			Object3D o3d = collider.GetComponent<Object3D>();
			if (o3d == null)
			{
				o3d = collider.gameObject.AddComponent<Object3D>();
			}
			o3d.observer = object3DObserver;
		}
	}

	public void OpenBackground()
	{
		background.renderer.enabled = true;
	}

	public void CloseBackground()
	{
		background.renderer.enabled = false;
	}

	public void Switch3DDepth(CameraDepthMode depthMode)
	{
		// A higher depth draws later and on top: the camera named first in the mode gets -2 and
		// draws over the other camera at -3.
		switch (depthMode)
		{
		case CameraDepthMode.Orthographic_Perspective:
			caemra3DOrthographic.depth = -2;
			camera3D.depth = -3;
			break;

		case CameraDepthMode.Perspective_Orthographic:
			caemra3DOrthographic.depth = -3;
			camera3D.depth = -2;
			break;
		}
	}

	public void CameraOn()
	{
		_SetCameraActive(true);
	}

	public void CameraOff()
	{
		_SetCameraActive(false);
	}

	private void _SetCameraActive(bool active)
	{
		if (camera3D != null)
		{
			camera3D.enabled = active;
		}
		if (caemra3DOrthographic != null)
		{
			caemra3DOrthographic.enabled = active;
		}
	}

	public void SetLowEndMode(bool active)
	{
		// Hides both 3D cameras and shows the substitute textures and labels, or does the reverse
		// when active is false; billboards are then told to reposition.
		Camera3DGameObject.SetActive(!active);
		CameraOrthoGameObject.SetActive(!active);
		foreach (UITexture texture in lowEndModeTextures)
		{
			texture.enabled = active;
		}
		foreach (UILabel label in lowEndModeLabels)
		{
			label.enabled = active;
		}

		bilboardWindowRoot.BroadcastMessage("Reposite", SendMessageOptions.DontRequireReceiver);
	}

	public void SetLowEndTexture(Texture2D texture)
	{
		// A null texture falls back to defaultTexture.
		if (texture == null)
		{
			foreach (UITexture _texture in lowEndModeTextures)
			{
				_texture.mainTexture = defaultTexture;
			}
		}
		else
		{
			foreach (UITexture _texture in lowEndModeTextures)
			{
				_texture.mainTexture = texture;
			}
		}
	}
}
