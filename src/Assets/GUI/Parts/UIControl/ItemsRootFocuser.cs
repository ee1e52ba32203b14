/*
 * Each LateUpdate moves and scales the effect window's background to frame the control on top of
 * the static keyFocused stack, and closes the window when no control qualifies. Buttons are framed
 * by their box collider and items roots by their background. Screen-dependent values are
 * recalculated on the ScreenResolution resize event and whenever the screen size differs from the
 * cached one.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ItemsRootFocuser : MonoBehaviour
{
	public Color lineColor = Color.green;
	public float lineWidth = 2f;
	public Material glMaterial;
	/// <summary>
	/// Shared by all instances; its Current entry is the control that gets the highlight.
	/// </summary>
	public static DontOverlapStack<UIControlBase> keyFocused = new DontOverlapStack<UIControlBase>();
	public static bool focuserStop = false;

	public Window effectWindow;
	public UIControlBase focused;

	protected void Awake()
	{
		_CalculateParameters();
		SingletonBase<ScreenResolution>.Instance.onScreenResize += _CalculateParameters;
	}

	protected void OnDestroy()
	{
		// The handler is removed through FindObjectOfType rather than the singleton accessor, and
		// removal is skipped if no ScreenResolution remains.
		ScreenResolution screen = FindObjectOfType(typeof(ScreenResolution)) as ScreenResolution;
		if (screen != null)
			screen.onScreenResize -= _CalculateParameters;
	}

	protected void LateUpdate()
	{
		if (_lastRealScreenWidth != Screen.width || _lastRealScreenHeight != Screen.height)
		{
			_CalculateParameters();
		}

		UIControlBase focusedControl = focuserStop == false ? keyFocused.Current : null;
		// The highlight is hidden when the stop flag is set, the GUI ignores keys, there is no
		// control, the control is disabled or closed, or it sits under a dim layer.
		if (SingletonBase<GUIMainBase>.Instance.IgnoredKey || focusedControl == null || focusedControl.enabled == false || focusedControl.IsOpened == false || Window.IsOverTheDim(focusedControl) == false)
		{
			if (effectWindow.IsOpened)
			{
				effectWindow.Close();
			}
			return;
		}

		if (effectWindow.IsOpened == false)
		{
			effectWindow.Open();
		}

		if (focusedControl is UIButtonBase)
		{
			UIButtonBase uiButton = (UIButtonBase)focusedControl;
			// The collider centre is scaled by twice the reciprocal of the root's active height
			// before being added to the button position; a centre y of 10 at height 768 gives
			// 20/768 ≈ 0.026.
			float y = uiButton.BoxCollider.center.y * 2f * _lastReverseVirtualScreenHeight;
			float x = uiButton.BoxCollider.center.x * 2f * _lastReverseVirtualScreenHeight;
			effectWindow.background.CachedTransform.position = new Vector3(uiButton.CachedTransform.position.x + x, uiButton.CachedTransform.position.y + y, effectWindow.background.CachedTransform.position.z);
			// The frame is the collider size plus 2 units per axis, while items roots get their
			// background size plus 1.
			effectWindow.background.CachedTransform.localScale = new Vector3(uiButton.BoxCollider.size.x + 2, uiButton.BoxCollider.size.y + 2, 1);
		}
		else if (focusedControl is UIItemsRootControl)
		{
			UIItemsRootControl itemsRoot = focusedControl as UIItemsRootControl;
			effectWindow.background.CachedTransform.position = new Vector3(itemsRoot.background.CachedTransform.position.x, itemsRoot.background.CachedTransform.position.y, effectWindow.background.CachedTransform.position.z);
			effectWindow.background.CachedTransform.localScale = new Vector3(itemsRoot.background.CachedTransform.localScale.x + 1, itemsRoot.background.CachedTransform.localScale.y + 1, 1);
		}

		focused = focusedControl;
	}

	private int _lastRealScreenHeight;
	private int _lastRealScreenWidth;
	private float _lastReverseRealScreenWidth;

	private int _lastVirtualScreenHeight;
	private float _lastReverseVirtualScreenHeight;
	private float _lastReverseVirtualScreenWidth;
	private void _CalculateParameters()
	{
		_lastRealScreenHeight = Screen.height;
		_lastRealScreenWidth = Screen.width;
		// Uses the first UIRoot's active height, stored as a reciprocal for the offset maths in
		// LateUpdate.
		_lastVirtualScreenHeight = UIRoot.list[0].activeHeight;
		_lastReverseVirtualScreenHeight = 1f/_lastVirtualScreenHeight;
	}
}
