/*
 * Draws a line graph from the stored values as child objects. Each child is a copy of the base
 * mesh, stretched, rotated and centred between the previous point and the next. Points are spaced
 * along local x and values laid along local z. _DrawPoint carries the last point and the x offset
 * in two fields, so points must be drawn in order. Redraw resets those fields and rebuilds every
 * child, while the add and remove methods patch the children in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class Graph : CachedComponentBase
{
	[SerializeField] Mesh _baseMesh;
	[SerializeField] List<float> _yList;

	public bool isRedraw = true;
	public float lineWidth = 0.1f;
	public float xStep = 1f;
	public float yStep = 1f;

	Vector3 _currentPos;
	Vector3 _prevPosition;

	[SerializeField] Color _color = Color.white;
	Material _material;

	void Awake()
	{
		if (_material == null)
		{
			_material = new Material(Shader.Find("Custom/TransparentSingleColorShader"));
			_material.color = _color;
		}
	}

	void OnDestroy()
	{
		Destroy(_material);
	}

	void Update()
	{
		if (isRedraw)
		{
			Redraw();
		}
	}

	public void Redraw()
	{
		isRedraw = false;

		_currentPos = Vector3.zero;
		_prevPosition = Vector3.zero;
		RemoveAllPoints();
		for (int ix = 0; ix < _yList.Count; ++ix)
		{
			_DrawPoint(ix, _yList[ix]);
		}
	}

	public void ClearData()
	{
		_yList.Clear();
	}

	public void RemoveAllPoints()
	{
		// The length is read once because each DestroyImmediate removes a child at once, so child
		// 0 is always the next one left.
		for (int ix = 0, length = CachedTransform.childCount; ix < length; ++ix)
		{
			DestroyImmediate(CachedTransform.GetChild(0).gameObject);
		}
	}

	public void RemoveDataAndPoint(int x)
	{
		_yList.RemoveAt(x);
		// DestroyImmediate shifts the later children down at once, so index x then names the
		// segment that followed the removed point.
		DestroyImmediate(CachedTransform.GetChild(x).gameObject);
		// the line flows to the right (removing the first point leaves the rest in place): the segments before the removed
		// point move one step right, and the segment after it is drawn again from the point before
		for (int ix = 0; ix < x; ++ix)
		{
			CachedTransform.GetChild(ix).localPosition += new Vector3(xStep, 0f, 0f);
		}
		if (x > 0 && x < _yList.Count)
		{
			Transform line = CachedTransform.GetChild(x);
			Vector3 current = new Vector3(line.localPosition.x + xStep * 0.5f, 0f, _yList[x] * yStep);
			Vector3 prev = new Vector3(current.x - xStep, 0f, _yList[x - 1] * yStep);
			line.localPosition = (prev + current) * 0.5f;
			line.localScale = new Vector3(Vector3.Distance(prev, current), 0f, lineWidth);
			line.localRotation = Quaternion.Euler(0f, -Mathf.Atan2(current.z - prev.z, xStep) * Mathf.Rad2Deg, 0f);
		}
		else if (x > 0)
		{
			// When the last point is removed, the next appended segment starts from the new last
			// value.
			_prevPosition.z = _yList[x - 1] * yStep;
		}
	}

	public void AddDataAndPoint(float y)
	{
		_yList.Add(y);
		_DrawPoint(_yList.Count - 1, _yList[_yList.Count - 1]);
	}

	public void AddData(float y)
	{
		_yList.Add(y);
	}

	private void _DrawPoint(int idx, float y)
	{
		Vector3 prev = _prevPosition;
		// Example with both steps at 1: from (0,0,0), a value of 1 gives (1,0,1), so the segment
		// is centred at (0.5,0,0.5), scaled to about 1.41 long and turned by -45 degrees.
		Vector3 current = _currentPos + new Vector3(xStep, 0f, y * yStep);

		GameObject go = new GameObject(idx.ToString());
		go.layer = CachedGameObject.layer;

		MeshFilter mesh = go.AddComponent<MeshFilter>();
		mesh.mesh = _baseMesh;

		MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
		meshRenderer.sharedMaterial = _material;

		go.transform.parent = CachedTransform;
		go.transform.localPosition = (prev + current) * 0.5f;
		go.transform.localScale = new Vector3(Vector3.Distance(prev, current), 0f, lineWidth);

		Vector3 arrow = current - prev;
		float rotationAmount = Mathf.Atan2(arrow.z, arrow.x) * Mathf.Rad2Deg;
		// The angle is negated because a positive Euler y angle turns the mesh's x-axis toward -z.
		go.transform.localRotation = Quaternion.Euler(0f, -rotationAmount, 0f);

		_currentPos += Vector3.right * xStep;
		_prevPosition = current;
	}
}
