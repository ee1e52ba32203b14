/*
 * Draws an editable, scrolling text log with immediate-mode GUI over the screen area of a
 * background sprite, while window is open. LateUpdate turns the sprite's scale and world position
 * into a screen rect, OnGUI draws cacheText inside it, and the static Log appends lines to the
 * singleton and scrolls to the end.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UILogger2 : SingletonBase<UILogger2>
{
    public UISprite background;
	public Font font;
	public bool wordWrap;
	public Window window;
	public Camera uiCamera;

	public int fontSize = 30;
	public Color fontColor = Color.black;

	[HideInInspector]
	public string cacheText = string.Empty;

	private Vector2 _cacheSize;
	private Vector3 _cachePosition;
	private Rect _rect;
    private Vector2 scrollPos;
    private Vector2 prevCursorPos;
	
	private GUIStyle _style = new GUIStyle();

	/// <summary>
	/// Size in UI units, read from the background's local scale.
	/// </summary>
	protected Vector2 _Size
	{
		get { return background.CachedTransform.localScale; }
	}

	protected TextEditor _TextEditor
	{
		get
		{
			return (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		// Text is clipped to the area, with 10 pixels of padding on every side.
		_style.clipping = TextClipping.Clip;
		_style.padding.left = 10;
		_style.padding.right = 10;
		_style.padding.top = 10;
		_style.padding.bottom = 10;
	}

	protected virtual void LateUpdate()
	{
		if (!window.IsOpened) return;
		// The rect is rebuilt only when size or position differs from the cached values.
		if (this._cacheSize != _Size || this._cachePosition != CachedTransform.position)
		{
			float guiHeight = ScreenResolution.SceneSize.y;
			float deviceHeight = ScreenResolution.RealScreenSize.y;

			Vector2 size = _Size * ScreenResolution.HeightScale;
			Vector2 screenPos = uiCamera.WorldToScreenPoint(CachedTransform.position);
			// Flips y because GUI coordinates start at the top. With a scene height of 800, a
			// device height of 720 and a screen y of 500, the GUI y is 800 - 500 - 80 = 220.
			screenPos = new Vector2(screenPos.x, guiHeight - screenPos.y - (guiHeight - deviceHeight) );

			
            // Centres the rect on the projected point.
            Vector2 pos = screenPos - (size * 0.5f);
            _rect = new Rect( pos.x, pos.y, size.x, size.y);

            this._cacheSize = size;
            this._cachePosition = CachedTransform.position;
        }
	}

	protected void OnGUI()
	{
		if (!window.IsOpened) return;
		
		_style.wordWrap = wordWrap;
        _style.fontSize = fontSize;
        _style.normal.textColor = fontColor;
        GUI.skin.settings.cursorColor = fontColor;

		// The text's natural size sets the area's minimum size, so long logs overflow into the
		// scroll view instead of being squeezed.
		Vector2 contentSize = _style.CalcSize(new GUIContent(cacheText));

        GUILayout.BeginArea(_rect);
        
        scrollPos = GUILayout.BeginScrollView(scrollPos, false, false);

		string content = GUILayout.TextArea(cacheText, _style, 
			GUILayout.ExpandHeight(true),
			GUILayout.ExpandWidth(true),
			GUILayout.MinWidth(contentSize.x),
			GUILayout.MinHeight(contentSize.y));
		
		// Edits typed into the area are kept in cacheText.
		if (cacheText != content)
		{
			cacheText = content;
		}
		
        GUILayout.EndScrollView();
        GUILayout.EndArea();
	}

	protected void OnDrawGizmos()
	{
		if (!window.IsOpened) return;
		if (SingletonBase<ScreenResolution>.Instance.rootUI != null)
		{
			// Scaled by the root UI's y scale to match world size.
			Gizmos.DrawWireCube(CachedTransform.position, _Size * SingletonBase<ScreenResolution>.Instance.rootUI.CachedTransform.localScale.y);
		}
	}
	
	public static void Log(object content)
	{
		UILogger2 instance = SingletonBase<UILogger2>.Instance;
		instance.cacheText += content.ToString() + '\n';
		// A scroll offset of float.MaxValue moves the view to the last line.
		SingletonBase<UILogger2>.Instance.scrollPos.y = float.MaxValue;
	}
}
