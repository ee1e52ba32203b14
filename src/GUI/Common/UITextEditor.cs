/*
 * Draws an IMGUI text box over a UI control, placed where the control's transform projects on
 * screen. UpdateSize turns that projection into a GUI-space rect. OnGUI fills the rect with a
 * scroll view that holds an editable TextArea on desktop when IsEnable is true, and a Button
 * showing the text otherwise, including on Android and iOS. Enabling the component makes it the
 * static FocusedTextEditor and recomputes the rect. The first OnGUI pass after that requests
 * keyboard focus for this control, and the next pass selects all of its text.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UITextEditor : UIControlBase
{
	private const float PressingThresholdTime = 0.2f;

	private static float _prevTime;
	private static float _currentTime;

	/// <summary>
	/// Shared by every instance; Focus sets it, and Unfocus clears it only when this editor still
	/// holds it.
	/// </summary>
	public static UITextEditor FocusedTextEditor { get; protected set; }

	public int fontSize = 30;
	public Color fontColor = Color.black;
	public bool multiline = true;
	public int maxLength = 20;

	public Font font;
	public bool wordWrap;
	public Camera uiCamera;
	public ResizableObject resizableGroup;

	/// <summary>
	/// Serialized edit buffer; on the desktop editable path OnGUI writes the TextArea result back
	/// into it on every GUI event.
	/// </summary>
	[SerializeField] private string _cacheText = string.Empty;
	/// <summary>
	/// Filled in OnAwake and used as the IMGUI control name, so GUI.FocusControl can find this text
	/// area.
	/// </summary>
	private string _guiControlName;
	private GUIStyle _style = new GUIStyle();
	private Rect _rect;
	private bool _isEnable = true;

	public bool IsEnable
	{
		get { return _isEnable; }
		set { _isEnable = value; }
	}

	public string Text
	{
		get { return _cacheText; }
		private set { _cacheText = value; }
	}

	private Vector2 _scrollPos;
	private Vector2 _prevCursorPos;
	private bool _prevFocused;
	private bool _doSelectAll;

	/// <summary>
	/// IMGUI editor state for whichever control holds keyboard focus, which may not be this one; it
	/// is read only after this control has requested focus.
	/// </summary>
	protected TextEditor _TextEditor
	{
		get
		{
			return (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
		}
	}

	protected override void OnAwake()
	{
		_style.clipping = TextClipping.Clip;

		_style.padding.left = 10;
		_style.padding.right = 10;
		_style.padding.top = 10;
		_style.padding.bottom = 10;

		// The instance id makes the control name differ between editors.
		_guiControlName = CachedGameObject.GetInstanceID().ToString();
		_style.wordWrap = wordWrap;
		_style.font = font;

		// Paired with the unsubscribe in OnDestroy, so a resize of the group recomputes this rect.
		if (resizableGroup != null)
		{
			resizableGroup.onResize += UpdateSize;
		}
	}

	protected void OnDestroy()
	{
		if (resizableGroup != null)
		{
			resizableGroup.onResize -= UpdateSize;
		}
	}

	public void UpdateSize()
	{
		Vector2 size = Size * ScreenResolution.HeightScale;
		float sceneHeight = ScreenResolution.SceneSize.y;
		float realHeight = ScreenResolution.RealScreenSize.y;

		Vector2 screenPos = uiCamera.WorldToScreenPoint(CachedTransform.position);
		// Flips Unity's bottom-up screen y into GUI's top-down y. The expression reduces to
		// realHeight - screenPos.y; for example, sceneHeight 1080, realHeight 900 and screenPos.y
		// 300 give 600.
		Vector2 position = new Vector2(screenPos.x, sceneHeight - screenPos.y - (sceneHeight - realHeight));
		// Centres the rect on the projected point.
		Vector2 min = position - size * 0.5f;
		_rect = new Rect(min.x, min.y, size.x, size.y);

		Debug.Log("UPDATE SIZE " + CachedTransform.position + ":" + _rect);
	}

	protected override void OnStart()
	{
	}

	protected override void OnUpdate()
	{
	}

	protected override void OnLateUpdate()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// UpdateSize reads uiCamera, so it must be assigned before the component is enabled.
		Focus();
		UpdateSize();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Clearing this flag makes the next enable repeat the focus and select-all sequence.
		_prevFocused = false;
	}

	protected void OnGUI()
	{
		if (!IsOpened)
		{
			return;
		}

		_style.fontSize = Mathf.FloorToInt(fontSize * ScreenResolution.HeightScale);
		_style.normal.textColor = fontColor;
		// The cursor colour is set on the global GUI skin, so it also affects other IMGUI text
		// fields drawn afterwards.
		GUI.skin.settings.cursorColor = fontColor;

		// Minimum content size, so the scroll view scrolls once the text outgrows the rect.
		Vector2 minSize = _style.CalcSize(new GUIContent(Text));

		GUILayout.BeginArea(_rect);
		_scrollPos = GUILayout.BeginScrollView(_scrollPos, false, false);

		if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// On mobile the text is only displayed; the click result is ignored.
			if (GUILayout.Button(Text, _style, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true), GUILayout.MinWidth(minSize.x), GUILayout.MinHeight(minSize.y)))
			{
			}
		}
		else
		{
			if (IsEnable)
			{
				GUI.SetNextControlName(_guiControlName);
				string newText = GUILayout.TextArea(Text, maxLength, _style, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true), GUILayout.MinWidth(minSize.x), GUILayout.MinHeight(minSize.y));

				if (multiline)
				{
					Text = newText;
				}
				else
				{
					// Single-line mode strips CR and LF after the TextArea returns, so a typed
					// newline never reaches Text.
					Text = newText.Replace("\n", string.Empty).Replace("\r", string.Empty);
				}
			}
			else
			{
				GUILayout.Button(Text, _style, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true), GUILayout.MinWidth(minSize.x), GUILayout.MinHeight(minSize.y));
			}

			// The flag is set in the focus step below and consumed on the next OnGUI call, so the
			// selection is applied only after focus has been requested.
			if (_doSelectAll)
			{
				_doSelectAll = false;
				_TextEditor.SelectAll();
			}
			if (!_prevFocused)
			{
				GUI.FocusControl(_guiControlName);
				_prevFocused = true;
				_doSelectAll = true;
			}
		}

		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();

		if (!IsOpened)
		{
			return;
		}

		if (ScreenResolution.Instance.rootUI != null)
		{
			// The gizmo box is scaled by the root UI's y scale and is skipped when there is no
			// root UI.
			Gizmos.DrawWireCube(CachedTransform.position, Size * ScreenResolution.Instance.rootUI.CachedTransform.localScale.y);
		}
	}

	/// <summary>
	/// This also overwrites maxLength, to 18 when no value is given; the text itself is stored as
	/// passed.
	/// </summary>
	public void SetText(string text, int textMaxLength = 18)
	{
		maxLength = textMaxLength;
		Text = text;
	}

	public void Focus()
	{
		if (window != null)
		{
			window.Select();
		}
		FocusedTextEditor = this;
	}

	public void Unfocus()
	{
		if (FocusedTextEditor == this)
		{
			FocusedTextEditor = null;
		}
	}
}
