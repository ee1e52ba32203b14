// Stand-in for NGUI's UICamera (derives from CachedComponentBase in the project's copy): the input router.
// Events reach GameObjects as NGUI sends them: SendMessage(name, arg, DontRequireReceiver) to active objects.
// Each Update sends the typed text (Input.inputString) as OnInput(string) and the keys pressed as
// OnKey(KeyCode) to the selected object; Escape clears the selection; a pointer resting on an object for tooltipDelay
// sends it OnTooltip(true). There are no raycasts: the pointer's part is the host's input
// entry below (Hover, Press, Click, DoubleClick, Scroll, Drag), the host naming the object acted on.
using UnityEngine;

public class UICamera : CachedComponentBase
{
	/// <summary>
	/// NGUI also has BasedOnDelta; this stub has only None and Always.
	/// </summary>
	public enum ClickNotification { None, Always }

	/// <summary>
	/// Holds only clickNotification, unlike NGUI's, which also keeps the touch's position, delta,
	/// pressed object and click time.
	/// </summary>
	public class MouseOrTouch
	{
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	private static readonly KeyCode[] _keys =
	{
		KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Tab, KeyCode.Return,
		KeyCode.KeypadEnter, KeyCode.Escape, KeyCode.Delete, KeyCode.Backspace, KeyCode.Home, KeyCode.End,
		KeyCode.PageUp, KeyCode.PageDown,
	};
	private static readonly MouseOrTouch _mouse = new MouseOrTouch();
	private static GameObject _selected;

	public static UICamera current;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;
	public static RaycastHit lastHit;
	public static Vector2 lastTouchPosition = Vector2.zero;

	private Camera _camera;
	private static float _hoverStart;
	private static bool _tooltipShown;
	public float tooltipDelay = 1f;

	public Camera cachedCamera
	{
		get
		{
			if (_camera == null) _camera = GetComponent<Camera>();
			return _camera;
		}
	}

	public static bool inputHasFocus
	{
		get { return _selected != null && _selected.GetComponent<UIInput>() != null; }
	}

	// Setting it sends OnSelect(false) to the object selected before and OnSelect(true) to the new one.
	public static GameObject selectedObject
	{
		get { return _selected; }
		set
		{
			if (_selected == value) return;
			UseCamera();
			if (_selected != null) Notify(_selected, "OnSelect", false);
			_selected = value;
			if (_selected != null) Notify(_selected, "OnSelect", true);
		}
	}

	public static bool IsHighlighted(GameObject go)
	{
		return go != null && hoveredObject == go;
	}

	protected void Update()
	{
		UseCamera();
		// as NGUI: the pointer resting on an object for tooltipDelay shows its tooltip (OnTooltip(true))
		if (current == this && hoveredObject != null && !_tooltipShown && Time.realtimeSinceStartup - _hoverStart >= tooltipDelay)
		{
			_tooltipShown = true;
			Notify(hoveredObject, "OnTooltip", true);
		}
		if (current != this || _selected == null) return;
		currentTouch = _mouse;
		string input = Input.inputString;
		if (!string.IsNullOrEmpty(input)) Notify(_selected, "OnInput", input);
		foreach (KeyCode key in _keys)
			if (_selected != null && Input.GetKeyDown(key)) Notify(_selected, "OnKey", key);
		// as NGUI: the cancel key clears the selection (at the frame's end: this frame's OnGUI still sees the input that had the key)
		if (Input.GetKeyDown(KeyCode.Escape)) StartCoroutine(Deselect());
		currentTouch = null;
	}

	private System.Collections.IEnumerator Deselect()
	{
		yield return new WaitForEndOfFrame();
		selectedObject = null;
	}

	#region Host input entry (the pointer over, pressing, clicking... the given object)
	public static void Hover(GameObject go, bool isOver)
	{
		if (isOver == (hoveredObject == go)) return;
		if (_tooltipShown && hoveredObject != null) Notify(hoveredObject, "OnTooltip", false);
		_tooltipShown = false;
		_hoverStart = Time.realtimeSinceStartup;
		Begin(go);
		if (isOver && hoveredObject != null) Notify(hoveredObject, "OnHover", false);
		hoveredObject = isOver ? go : null;
		Notify(go, "OnHover", isOver);
		currentTouch = null;
	}

	// Pressing also selects the object (OnSelect), after its OnPress(true).
	public static void Press(GameObject go, bool pressed)
	{
		Begin(go);
		if (pressed) _mouse.clickNotification = ClickNotification.Always;
		Notify(go, "OnPress", pressed);
		if (pressed) selectedObject = go;
		currentTouch = null;
	}

	// OnHover(true), OnPress(true), OnSelect(true), OnPress(false), OnClick.
	public static void Click(GameObject go)
	{
		Click(go, false);
	}

	// Two clicks, the second followed by OnDoubleClick (NGUI's double-click: a second click within 0.25 s).
	public static void DoubleClick(GameObject go)
	{
		Click(go, false);
		Click(go, true);
	}

	public static void Scroll(GameObject go, float delta)
	{
		Hover(go, true);
		Begin(go);
		Notify(go, "OnScroll", delta);
		currentTouch = null;
	}

	// An OnDrag(delta) to the object (press it first for a press-drag-release sequence).
	public static void Drag(GameObject go, Vector2 delta)
	{
		Begin(go);
		lastTouchPosition += delta;
		Notify(go, "OnDrag", delta);
		currentTouch = null;
	}
	#endregion

	private static void Click(GameObject go, bool doubleClick)
	{
		Hover(go, true);
		Press(go, true);
		Press(go, false);
		Begin(go);
		if (_mouse.clickNotification != ClickNotification.None)
		{
			Notify(go, "OnClick", null);
			if (doubleClick) Notify(go, "OnDoubleClick", null);
		}
		currentTouch = null;
	}

	private static void UseCamera()
	{
		if (current == null) current = (UICamera)FindObjectOfType(typeof(UICamera));
		if (current != null) currentCamera = current.cachedCamera;
	}

	// The pointer goes to the object: touch position at its centre on screen, lastHit on its collider.
	private static void Begin(GameObject go)
	{
		UseCamera();
		currentTouch = _mouse;
		if (go == null) return;
		lastTouchPosition = currentCamera != null ? (Vector2)currentCamera.WorldToScreenPoint(go.transform.position) : (Vector2)Input.mousePosition;
		// The stand-in's RaycastHit is filled only by its Physics (internal setters): set the collider the same way.
		object hit = new RaycastHit();
		typeof(RaycastHit).GetProperty("collider").SetValue(hit, go.collider, null);
		lastHit = (RaycastHit)hit;
	}

	private static void Notify(GameObject go, string funcName, object arg)
	{
		if (!NGUITools.GetActive(go)) return;
		if (arg == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
		else go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
	}
}
