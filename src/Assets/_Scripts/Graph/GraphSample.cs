/*
 * Feeds each graph random values and keeps a background strip sized to the drawn width. _Redraw
 * pushes the spacing settings into every graph and refills it. From the second frame on, Update
 * shifts every graph by one point per frame, dropping the oldest value and appending a new one,
 * then moves the background and scrolls the camera to follow.
 */
using UnityEngine;

public class GraphSample : MonoBehaviour
{
	[SerializeField]
	public Graph[] graphs;
	[SerializeField] UISprite _background;
	bool isChangeResolution;
	UIViewport _viewPort;
	UIDraggableCamera _draggableCamera;
	public bool test;

	public float lineWidth = 0.1f;
	public float xStep = 1f;
	public float yStep = 1f;
	public int count = 100;

	public bool isRedraw;

	void Awake()
	{
		_viewPort = GetComponentInChildren<UIViewport>();

		if (_viewPort.topLeft == null)
		{
			Debug.LogError("îŁşń ÄÁąö¸¸ ViewPortŔÇ TopLeft¸¦ ĽłÁ¤ÇŘÁÖĽĽżä.");
		}

		if (_viewPort.bottomRight == null)
		{
			Debug.LogError("îŁşń ÄÁąö¸¸ ViewPortŔÇ BottomRight¸¦ ĽłÁ¤ÇŘÁÖĽĽżä.");
		}

		_draggableCamera = GetComponentInChildren<UIDraggableCamera>();

		_Redraw();
	}

	void OnChangeResolution()
	{
		isChangeResolution = true;
	}

	public void AddPoints(params float[] values)
	{
		for (int ix = 0; ix < graphs.Length; ++ix)
		{
			graphs[ix].RemoveDataAndPoint(0);
			// values needs one entry per graph.
			graphs[ix].AddDataAndPoint(values[ix]);
		}

		_background.CachedTransform.localPosition += new Vector3(xStep, 0f);
		_draggableCamera.Scroll(-100f);
	}

	private void _Redraw()
	{
		isRedraw = false;

		foreach (Graph itr in graphs)
		{
			itr.lineWidth = lineWidth;
			itr.xStep = xStep;
			itr.yStep = yStep;

			itr.ClearData();
			for (int ix = 0; ix < count; ++ix)
			{
				itr.AddData(Random.Range(-3f, 3f));
			}
			itr.isRedraw = true;
		}
		// The width spans all count steps, e.g. 100 steps of 1 unit gives a width of 100.
		_background.CachedTransform.localScale = new Vector3(
			x: xStep * count,
			y: _background.CachedTransform.localScale.y,
			z: _background.CachedTransform.localScale.z);
	}

	void Update()
	{
		if (isRedraw)
		{
			_Redraw();
		}

		if (test)
		{
			test = false;
			AddPoints(Random.Range(-3f, 3f), Random.Range(-3f, 3f), Random.Range(-3f, 3f));
		}
		test = true;
	}

	void LateUpdate()
	{
		if (isChangeResolution)
		{
			isChangeResolution = false;

			Vector3 topLeft = _viewPort.topLeft.position;
			Vector3 bottomRight = _viewPort.bottomRight.position;

			Vector2 screenSize = new Vector2(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
			// This is the world-space size between the viewport corners, divided by the shared
			// root's y-scale to get local units for the background's height.
			Vector2 returnSize = screenSize / SybeVel.Const.Root.CachedTransform.localScale.y;

			_background.CachedTransform.localScale = new Vector3(
				x: xStep * count,
				y: returnSize.y,
				z: _background.CachedTransform.localScale.z);

			_draggableCamera.Scroll(100f);
		}
	}
}
