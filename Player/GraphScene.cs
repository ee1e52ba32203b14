using UnityEngine;

/// <summary>
/// GraphSample's scene, made in code: three graphs under the sample, the viewport's corners, the
/// draggable camera and the background. GraphSample fills the graphs with random points and draws them; each frame it
/// shifts a new point in (the oldest out) and scrolls the camera.
/// </summary>
public static class GraphScene
{
	public static GameObject Build()
	{
		GameObject go = ManagerScene.Begin("Graph");
		Transform root = go.transform;
		UIRoot uiRoot = ManagerScene.On<UIRoot>(root);
		uiRoot.automatic = false;
		// A fixed height of 768 instead of following the screen.
		uiRoot.manualHeight = 768;
		GraphSample sample = ManagerScene.On<GraphSample>(ManagerScene.New(root, "graphSample"));
		// 20 points per graph.
		sample.count = 20;
		sample.graphs = new Graph[3];
		for (int i = 0; i < 3; ++i)
			sample.graphs[i] = ManagerScene.Add<Graph>(sample, "graph" + i);
		ManagerScene.Set(sample, "_background", ManagerScene.Add<UISprite>(sample, "background"));
		UIViewport viewPort = ManagerScene.On<UIViewport>(ManagerScene.New(sample.transform, "camera"));
		ManagerScene.On<Camera>(viewPort);
		ManagerScene.On<UIDraggableCamera>(viewPort);
		viewPort.topLeft = ManagerScene.New(root, "topLeft");
		// Corners at ±400, ±300 frame an 800x600 area around the root.
		viewPort.topLeft.localPosition = new Vector3(-400f, 300f, 0f);
		viewPort.bottomRight = ManagerScene.New(root, "bottomRight");
		viewPort.bottomRight.localPosition = new Vector3(400f, -300f, 0f);
		ManagerScene.Finish(go, viewPort.transform);
		return go;
	}
}
