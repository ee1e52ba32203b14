using UnityEngine;

/// <summary>
/// The 3D view's scene, made in code: Root3D with its perspective and orthographic cameras, the model
/// (a collider, so Root3D makes it an Object3D), Object3DObserver and UI3DCameraController (right-drag orbits, the wheel
/// zooms), ViewPortRoot with two viewports (opening one closes the other), a virtual viewport, the billboards' root with
/// a billboard window (a UI3DButton and a UI3DLabel over the model), an AutoDisableManager row and CameraControlTest's
/// camera. The UI camera is orthographic, one world unit a pixel of the 1024 x 768 screen.
/// </summary>
public static class View3DScene
{
	public static GameObject Build()
	{
		GameObject go = ManagerScene.Begin("View3D");
		Transform root = go.transform;

		UIRoot uiRoot = ManagerScene.On<UIRoot>(root);
		// A fixed height of 768; with the orthographic size 384, half of it, one world unit is one
		// screen pixel.
		uiRoot.automatic = false;
		uiRoot.manualHeight = 768;
		ViewPortRoot viewPorts = ManagerScene.On<ViewPortRoot>(ManagerScene.New(root, "viewPortRoot"));
		ScreenResolution screen = ManagerScene.On<ScreenResolution>(root);
		screen.fpsView = false;
		screen.rootUI = uiRoot;
		Transform cam = ManagerScene.New(root, "camera");
		Camera uiCamera = ManagerScene.On<Camera>(cam);
		uiCamera.orthographic = true;
		uiCamera.orthographicSize = 384f;
		uiCamera.transform.localPosition = new Vector3(0f, 0f, -1000f);
		screen.cameraUI = ManagerScene.On<UICamera>(cam);

		// Root3D: the cameras (perspective over orthographic), the model, the background, the observer and the orbit
		Root3D root3D = ManagerScene.On<Root3D>(ManagerScene.New(root, "root3D"));
		root3D.camera3D = ManagerScene.On<Camera>(ManagerScene.New(root, "camera3D"));
		// Lower depth draws first: the orthographic camera (-3), then the perspective one (-2)
		// over it.
		root3D.camera3D.depth = -2;
		root3D.camera3D.transform.localPosition = new Vector3(0f, 1f, -8f);
		root3D.caemra3DOrthographic = ManagerScene.On<Camera>(ManagerScene.New(root, "camera3DOrthographic"));
		root3D.caemra3DOrthographic.orthographic = true;
		root3D.caemra3DOrthographic.depth = -3;
		root3D.cameraUI = uiCamera;
		root3D.object3D = ManagerScene.New(root, "object3D");
		Transform model = ManagerScene.New(root3D.object3D, "model");
		model.localPosition = new Vector3(0f, 1f, 0f);
		ManagerScene.On<BoxCollider>(model);
		root3D.background = ManagerScene.On<MeshRenderer>(ManagerScene.New(root, "background")).gameObject;
		root3D.object3DObserver = ManagerScene.On<Object3DObserver>(root3D);
		UI3DCameraController orbit = root3D.camera3DController = ManagerScene.On<UI3DCameraController>(root3D);
		orbit.camera3D = root3D.camera3D;
		orbit.target = root3D.object3D;
		orbit.heightSlider = ManagerScene.Add<UISlider>(root3D, "heightSlider");
		orbit.distanceSlider = ManagerScene.Add<UISlider>(root3D, "distanceSlider");
		root3D.lowEndModeTextures = new[] { ManagerScene.Add<UITexture>(root3D, "lowEndTexture") };
		root3D.lowEndModeLabels = new[] { ManagerScene.Add<UILabel>(root3D, "lowEndLabel") };
		root3D.lowEndModeLabels[0].text = "3D off (low-end mode)";
		// The low-end texture and label start hidden.
		root3D.lowEndModeTextures[0].enabled = root3D.lowEndModeLabels[0].enabled = false;
		root3D.defaultTexture = new Texture2D(2, 2) { name = "defaultTexture" };

		// The viewports: a window each, its background the screen area its cameras draw into
		for (int i = 0; i < 2; ++i)
		{
			Window window = ManagerScene.On<Window>(ManagerScene.New(viewPorts.transform, "viewPort" + i));
			UI3DViewPort viewPort = ManagerScene.On<UI3DViewPort>(window);
			viewPort.background = ManagerScene.Add<UISprite>(window, "background");
			// Viewport 0 is 800 x 600 and draws both 3D cameras; viewport 1, 400 x 300, draws
			// none.
			viewPort.background.transform.localScale = i == 0 ? new Vector3(800f, 600f, 1f) : new Vector3(400f, 300f, 1f);
			viewPort.cameras = i == 0 ? new[] { root3D.camera3D, root3D.caemra3DOrthographic } : new Camera[0];
		}
		UI3DVirtualViewPort virtualViewPort = ManagerScene.On<UI3DVirtualViewPort>(ManagerScene.New(root, "virtualViewPort"));
		// The virtual viewport works through viewport 0.
		virtualViewPort.viewPort = viewPorts.transform.GetChild(0).GetComponent<UI3DViewPort>();

		// The billboards' root (a window of windows) and a billboard window over the model
		Transform bilboards = ManagerScene.New(root, "bilboards");
		root3D.bilboardWindowRoot = ManagerScene.On<WindowRoot>(bilboards);
		ManagerScene.On<UIPanel>(bilboards);
		// These windows are marked opened through their field directly, with no opening step.
		ManagerScene.Set(ManagerScene.On<Window>(bilboards), "_isOpened", true);
		ManagerScene.On<UI3DBilboardRoot>(bilboards);
		UI3DWindow bilboard = ManagerScene.Add<UI3DWindow>(bilboards, "bilboard0");
		ManagerScene.Set(bilboard, "_isOpened", true);
		bilboard.background = ManagerScene.Add<UISprite>(bilboard, "background");
		UI3DBilboardClip clip = ManagerScene.On<UI3DBilboardClip>(bilboard);
		clip.panel = ManagerScene.On<UIPanel>(bilboard);
		clip.window = bilboard;
		UI3DButton button = ManagerScene.On<UI3DButton>(ManagerScene.Add<UICommonButton>(bilboard, "button"));
		// The button and the label follow the model, object3D's first child.
		button.transform3D = root3D.object3D.GetChild(0);
		UI3DLabel label = ManagerScene.On<UI3DLabel>(ManagerScene.Add<UILabel>(bilboard, "label"));
		label.label = label.GetComponent<UILabel>();
		label.label.text = "model";
		label.transform3D = button.transform3D;
		virtualViewPort.bilboardWindow = bilboard;
		virtualViewPort.transform.localPosition = new Vector3(-100f, 50f, 0f);
		virtualViewPort.transform.localScale = new Vector3(600f, 400f, 1f);

		// A diagonal row of items: those outside the corners (in x and in y) are turned off
		AutoDisableManager autoDisable = ManagerScene.On<AutoDisableManager>(ManagerScene.New(root, "autoDisable"));
		autoDisable.topLeft = ManagerScene.New(root, "topLeft");
		autoDisable.topLeft.localPosition = new Vector3(-200f, 100f, 0f);
		autoDisable.bottomRight = ManagerScene.New(root, "bottomRight");
		autoDisable.bottomRight.localPosition = new Vector3(200f, -100f, 0f);
		for (int i = 0; i < 8; ++i)
			ManagerScene.New(autoDisable.transform, "item" + i).localPosition = new Vector3(-350f + 100f * i, 175f - 50f * i, 0f);

		// CameraControlTest: Z/X zoom the field of view, A/S turn
		Transform testCamera = ManagerScene.New(root, "cameraControlTest");
		// CameraControlTest's private field gets the camera on its own object.
		ManagerScene.Set(ManagerScene.On<CameraControlTest>(testCamera), "_camera3D", ManagerScene.On<Camera>(testCamera));

		ManagerScene.Finish(go, cam);
		return go;
	}
}
