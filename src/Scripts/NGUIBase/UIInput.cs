/*
 * A text-input widget that keeps the committed edit buffer `_text` apart from the label's
 * displayed text and tracks a selection range whose ends may come in either order. The static
 * `current` marks the one input being edited: OnSelect(true) starts an edit and selects the whole
 * value, and OnSelect(false) either commits the edit or reverts it, then fires onSubmit or
 * onCancel and sends a message to eventReceiver. While the input is selected, key events go from
 * OnGUI to ProcessEvent and then to the Do* methods, typed characters arrive through OnInput, and
 * OnUpdate polls the IME composition. Each edit goes through _Insert and then _UpdateLabel, which
 * enforces maxChars, splices in the composition string, redraws the caret and highlight, and
 * shifts `root` so the caret stays inside the panel's clip area. Many members call _Initialize
 * lazily so the label is found before it is first used.
 */
using UnityEngine;
using System;
using System.Text;


/// <summary>
/// Builds on UIStateButton, whose `label`, `background`, key-focus fields and CachedGameObject are
/// used throughout and are expected to be assigned before Reposite runs in OnAwake.
/// </summary>
public class UIInput : UIStateButton
{
    /// <summary>
    /// The input currently being edited, or null. The selected property compares against it,
    /// OnSelect(true) sets it and OnSelect(false) clears it.
    /// </summary>
    public static UIInput current;
    /// <summary>
    /// Its clip range is set in Reposite to the background's rectangle with hard clipping, so text
    /// scrolled past the edges is cut off.
    /// </summary>
    public UIPanel panel;
    /// <summary>
    /// Parent that is shifted horizontally to scroll long text so the caret stays visible. It is
    /// reset to zero by Reposite, on deselect, and whenever the text fits.
    /// </summary>
    public Transform root;
    /// <summary>
    /// Zero or a negative value means no limit. The limit is applied in _UpdateLabel by truncation,
    /// not by rejecting keys: with maxChars 5, "abcdefg" becomes "abcde" and a caret at 7 is
    /// clamped to 5.
    /// </summary>
    public int maxChars;
    /// <summary>
    /// Called for each typed character. Returning character 0 drops it, and any other return value
    /// is inserted in its place.
    /// </summary>
    public Validator validator;
    public KeyboardType type;
    /// <summary>
    /// When set, _Initialize copies the label's starting text into both the default text and the
    /// edit buffer.
    /// </summary>
    public bool useLabelTextAtStart;
    /// <summary>
    /// Subtracted from the background scale to give ClipWidth and ClipHeight.
    /// </summary>
    public float labelOffset = 3;
    /// <summary>
    /// Receives SendMessage(functionName, text) on every deselect, whether it submits or cancels.
    /// It falls back to this object when null.
    /// </summary>
    public GameObject eventReceiver;
    public string functionName = string.Empty;
    /// <summary>
    /// On computer platforms, losing focus without Return held or pressed is treated as a cancel
    /// instead of a submit.
    /// </summary>
    public bool focusOutIsCancel;

    /// <summary>
    /// Called from _UpdateLabel with the displayed text, which includes any IME composition, on
    /// every refresh, even when nothing changed.
    /// </summary>
    public Action<string> onChange;
    public OnSubmit onSubmit;
    public OnSubmit onCancel;

    /// <summary>
    /// The edit buffer without the IME composition, so the label can briefly show more than this.
    /// </summary>
    protected string _text = string.Empty;
    /// <summary>
    /// The last committed value. A cancel restores it, and it is where each edit starts.
    /// </summary>
    protected string _defaultText = string.Empty;

    /// <summary>
    /// Label x position saved when focus is gained and restored by _RestoreLabel.
    /// </summary>
    protected float _position;
    /// <summary>
    /// mSelectionStart is the anchor and mSelectionEnd is the end that moves. The start may be
    /// greater than the end, and equal values mean a plain caret with no selection.
    /// </summary>
    protected int mSelectionStart;
    protected int mSelectionEnd;
    /// <summary>
    /// Caret and highlight widgets are created on first show and destroyed in OnDisable. mBlankTex
    /// is shared by both.
    /// </summary>
    protected UITexture mHighlight;
    protected UITexture mCaret;
    protected Texture2D mBlankTex;
    /// <summary>
    /// Pivot captured at initialization and put back by _RestoreLabel.
    /// </summary>
    protected UIWidget.Pivot _pivot = UIWidget.Pivot.Left;
    /// <summary>
    /// Presumed true when focus is gained and set by DoReturn. Escape or focusOutIsCancel clear it
    /// before OnSelect(false) decides between submit and cancel.
    /// </summary>
    protected bool submited;
    /// <summary>
    /// Guard for lazy initialization, cleared by the first _Initialize call.
    /// </summary>
    protected bool _doInit = true;
    /// <summary>
    /// Composition string seen on the previous frame, used by OnUpdate to detect when a composition
    /// has just ended.
    /// </summary>
    protected string _lastIME = string.Empty;
    /// <summary>
    /// Reads and writes the label directly, so it needs `label` to be non-null.
    /// </summary>
    public string labelText
    {
        get
        {
            return label.text;
        }

        set
        {
            label.text = value;
        }
    }

    public string text
    {
        get
        {
            if (_doInit)
            {
                _Initialize();
            }
            return _text;
        }

        set
        {
            if (_doInit)
            {
                _Initialize();
            }

            // An empty assignment falls back to the default text, so assigning "" shows the last
            // committed value instead of clearing the field.
            if (string.IsNullOrEmpty(value))
            {
                value = _defaultText;
            }

            labelText = value;
            _text = value;
            // Selects the whole new value, e.g. "hello" gives 0..5, so the next typed character
            // replaces it.
            mSelectionStart = 0;
            mSelectionEnd = labelText.Length;

            if (selected)
            {
                string ime = Input.compositionString;
                int start = mSelectionStart;
                int end = mSelectionEnd;
                // The composition is spliced in using local copies of the selection, so the stored
                // indices still refer to `_text` and not to the longer displayed string.
                if (ime.Length > 0) { labelText = _Insert(labelText, ime, ref start, ref end); }
                ShowCaret();
                ShowHighlight();
                RepositeCaretAndHighlight(labelText, start, end);
            }
            else
            {
                RepositeCaretAndHighlight(labelText, mSelectionStart, mSelectionEnd);
                HideCaret();
                HideHighlight();
            }
            // The last password character is revealed only while the input is being edited.
            label.showLastPasswordChar = selected;
        }
    }

    // Whether the input is currently selected
    public bool selected
    {
        get
        {
            return current == this;
        }
        // Keeps UICamera.selectedObject and `current` in step. Clearing only removes them when
        // they point at this input. The commit and revert logic is in OnSelect, not here.
        set
        {
            if (!value && UICamera.selectedObject == CachedGameObject)
            {
                UICamera.selectedObject = null;
            }
            else if (value)
            {
                UICamera.selectedObject = CachedGameObject;
            }

            if (!value && current == this)
            {
                current = null;
            }
            else if (value)
            {
                current = this;
            }
        }
    }

    /// <summary>
    /// Substituted for the label when an empty value is submitted.
    /// </summary>
    public string emptyText { set; get; }

    public string defaultText
    {
        get
        {
            return _defaultText;
        }

        // The label follows the new default only when it still shows the old one. For example,
        // with default "Name", a label showing "Name" changes to the new default, while a label
        // showing "Bob" keeps "Bob".
        set
        {
            if (labelText == _defaultText)
            {
                labelText = value;
            }
            _defaultText = value;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Deselects if UICamera still highlights this object, then destroys the caret and highlight
    /// objects. ShowCaret and ShowHighlight rebuild them when needed.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (UICamera.IsHighlighted(CachedGameObject) == true)
        {
            OnSelect(false);
        }

        if (mCaret != null)
        {
            Destroy(mCaret.CachedGameObject);
            mCaret = null;
        }

        if (mHighlight != null)
        {
            Destroy(mHighlight.CachedGameObject);
            mHighlight = null;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // Arrow keys are rebound to focus navigation only when both key focus and arrow keys are
        // enabled.
        if (useKeyFocus && useArrowKey)
        {
            arrowLeftKey.onProcess = _TabBackward;
            arrowRightKey.onProcess = _TabForward;
        }
        // Lays out the clip area and label position on wake, which requires background, root,
        // panel and label to be assigned.
        Reposite();
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnUpdate()
    {

        base.OnUpdate();
        if (!IsEnabled)
        {
            return;
        }
        string ime = Input.compositionString;
        // Re-selects this object for UICamera every frame while it is `current`, so another
        // selection does not silently steal keyboard focus.
        if ((selected == true) && (UICamera.selectedObject != CachedGameObject))
        {
            UICamera.selectedObject = CachedGameObject;
        }

        // Refreshes while the IME is composing and no direct characters arrived this frame, so the
        // composition string shows in the label.
        if ((selected == true) && (string.IsNullOrEmpty(ime) == false) && (string.IsNullOrEmpty(Input.inputString) == true))
        {
            _UpdateLabel();
        }
        
        // When the composition changes to empty, a lone backspace is passed to OnInput. OnInput
        // skips '\b' characters, so the effect is a label refresh that drops the finished
        // composition from the display.
        if ((_lastIME != ime) && (ime.Length == 0))
        {
            OnInput("\b");
        }
        _lastIME = ime;
    }

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);
        if(!IsEnabled)
        {
            return;
        }
        if (pressed)
        {
            // Focused means the caret exists and is visible and this input is `current`. The touch
            // position is only converted and logged, and the selection is unchanged.
            bool focused = (mCaret != null) && mCaret.enabled && selected;
            if(focused)
            {
                // It must have been that the caret was attempted to be moved
                Camera cam = UICamera.current.cachedCamera;
                Vector2 touchPos = UICamera.lastTouchPosition;
                Vector2 worldTouchPos = cam.ScreenToWorldPoint(touchPos);
                Debug.Log(touchPos + ":" + worldTouchPos);
            }
        }
    }

    // NGUI uses UICamera.selectedObject as a way to tell if focus is selected
    protected void OnSelect(bool isSelected)
    {
        // OnSelect(true) begins an edit and OnSelect(false) ends it. Both do nothing while
        // disabled, without a label, or while the object is inactive.
        if (_doInit)
        {
            _Initialize();
        }
        if (!IsEnabled)
        {
            return;
        }
        if ((label != null) && enabled && NGUITools.GetActive(CachedGameObject))
        {
            if (isSelected == true)
            {
                // Records where the label sits so _RestoreLabel can undo any layout change, and
                // presumes a submit unless something cancels it later.
                _position = label.CachedTransform.localPosition.x;
                _lastIME = string.Empty;
                current = this;
                submited = true;

                // Each edit starts from the committed default, which discards any uncommitted
                // buffer.
                _text = defaultText;
                
                // Mobile platforms skip IME setup here. Elsewhere the IME is enabled and its
                // window is anchored at the label's top edge: the pivot offset plus the label
                // height is taken to world space and then to screen space.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                }
                else
                {
                    Input.imeCompositionMode = IMECompositionMode.On;
                    Transform wt = label.CachedTransform;
                    Vector3 after = label.pivotOffset;
                    after.y += label.relativeSize.y;
                    after = wt.TransformPoint(after);
                    Input.compositionCursorPos = UICamera.currentCamera.WorldToScreenPoint(after);
                }

                // Selecting the whole value means the first key typed replaces it.
                mSelectionStart = 0;
                mSelectionEnd = _text.Length;
                _UpdateLabel();
            }
            else
            {
                // Escape held at the moment focus is lost forces a cancel.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    submited = false;
                }
                if (PlatformPluginsManager.IsComputer && focusOutIsCancel && !GUIMainBase.IsDownReturnKey && !GUIMainBase.IsPressReturnKey)
                {
                    submited = false;
                }

                label.showLastPasswordChar = false;
                Input.imeCompositionMode = IMECompositionMode.Off;
                // Puts the label pivot and x position back before the text is committed or
                // reverted.
                _RestoreLabel();
                if (eventReceiver == null)
                {
                    eventReceiver = CachedGameObject;
                }
                if (submited)
                {
                    submited =false;
                    // An empty submission shows emptyText, and that becomes the committed value
                    // and the new default.
                    if(string.IsNullOrEmpty(labelText))
                    {
                        labelText = emptyText;
                    }
                    _text = labelText;
                    defaultText = _text;
                    Debug.Log("Input Submit");
                    if (onSubmit != null)
                    {
                        onSubmit(_text);
                    }
                }
                else
                {
                    // onCancel receives the abandoned edit before both the label and the buffer
                    // revert to the default, with the caret at its end.
                    Debug.Log("Input Cancel");
                    if (onCancel != null)
                    {
                        onCancel(_text);
                    }
                    // Revert back to the previous text value
                    labelText = defaultText;

                    _text = defaultText;
                    mSelectionEnd = _text.Length;
                    mSelectionStart = _text.Length;
                    _UpdateLabel();
                }

                // eventReceiver was defaulted above, so this message goes out on both submit and
                // cancel with the final text.
                if (eventReceiver != null)
                {
                    eventReceiver.SendMessage(functionName, _text, SendMessageOptions.DontRequireReceiver);
                }

                // Collapses the selection, resets the scroll, hides the caret and highlight, and
                // releases `current`.
                mSelectionStart = 0;
                mSelectionEnd = 0;
                root.localPosition = Vector3.zero;
                RepositeCaretAndHighlight(labelText, mSelectionStart, mSelectionEnd);
                HideCaret();
                HideHighlight();
                current = null;
                
            }
        }
    }

    /// <summary>
    /// Process the specified key event. Called by the Input class when input has focus.
    /// </summary>
    protected virtual void OnInput(string input)
    {
        if (_doInit)
        {
            _Initialize();
        }
        // Handles only input aimed at the selected, active input, and ignores it entirely on iOS
        // and Android.
        if ((selected == true) && (enabled == true) && (NGUITools.GetActive(CachedGameObject) == true))
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer) { return; }
            if (Application.platform == RuntimePlatform.Android) { return; }

            if (UICamera.selectedObject != CachedGameObject)
            {
                UICamera.selectedObject = CachedGameObject;
            }
            
            int charCount = input.Length;
            for (int index = 0; index < charCount; ++index)
            {
                char ch = input[index];
                // Backspace is skipped here because deletion is handled by ProcessEvent's
                // DoBackspace.
                if (ch == '\b'){
                    continue;
                }

                if (ch == '\r' || ch == '\n')
                {
                    // A line break is accepted only in a multi-line label with Ctrl held.
                    // Otherwise the method returns at once, dropping the remaining characters and
                    // the label refresh.
                    if (label.multiLine == false || (Input.GetKey(KeyCode.LeftControl) == false &&Input.GetKey(KeyCode.RightControl) == false))
                    {
                        return;
                    }

                    // Validation
                    if (validator != null)
                    {
                        // The validator sees the `text` property, which reflects characters
                        // already inserted earlier in this same call.
                        ch = validator(text, ch);
                    }

                    // Can't be done? Abort.
                    if (ch == 0)
                    {
                        continue;
                    }

                    // Append the character and update the label

                    if (ch != '\n' && ch != '\r')
                    {
                        _text = _Insert(_text, ch.ToString(), ref mSelectionStart, ref mSelectionEnd);
                    }

                  

                    // Notifies components on this object through Unity's SendMessage. A missing
                    // receiver is not an error.
                    SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
                }
                else if (ch >= ' ')
                {
                    // Validation
                    if (validator != null)
                    {
                        ch = validator(text, ch);
                    }

                    // Can't be done? Abort.
                    if (ch == 0)
                    {
                        continue;
                    }

                    // Append the character and update the label
                    _text = _Insert(_text, ch.ToString(), ref mSelectionStart, ref mSelectionEnd);
                    SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            // The label is refreshed once after the whole string has been processed.
            _UpdateLabel();
        }
    }

    /// <summary>
    /// Finds the label among the children when it is unassigned, and disables this component if
    /// there is none. Later calls return at once.
    /// </summary>
    protected  void _Initialize()
    {
        if (_doInit)
        {
            _doInit = false;
            if (label == null) { label = GetComponentInChildren<UILabel>(); }
            if (label != null)
            {
                if (useLabelTextAtStart)
                {
                    _defaultText = labelText;
                    _text = labelText;
                }
                _pivot = label.pivot;
            }
            else
            {
                enabled = false;
            }
        }
        
    }

    /// <summary>
    /// With shrinkToFit off, a multi-line label wraps the text to the line width in unscaled font
    /// units. A single line keeps only the trailing part that fits, and when the whole string fits,
    /// the label position is restored.
    /// </summary>
    protected string _FitText(string processed)
    {
        if (label.shrinkToFit == false)
        {
            Vector3 scale = label.CachedTransform.localScale;

            if (label.multiLine)
            {
                label.font.WrapText(processed, out processed, label.lineWidth / scale.x, label.lineHeight / scale.y, 0,UIFont.SymbolStyle.None);
            }
            else
            {
                string resultText = label.font.GetEndOfLineThatFits(processed, label.lineWidth / scale.x, false, UIFont.SymbolStyle.None);
                Debug.Log(resultText);
                if (resultText != processed)
                {
                    processed = resultText;
                }                
                else
                {
                    _RestoreLabel();

                }
            }
        }
       
        return processed;
    }

    /// <summary>
    /// Central refresh. It truncates to maxChars, builds the displayed string, updates the caret
    /// and highlight, writes the label and calls onChange.
    /// </summary>
    protected virtual void _UpdateLabel()
    {
        if (_doInit)
        {
            _Initialize();
        }
        // Truncation also clamps both selection ends, so later Substring calls stay in range.
        if (maxChars > 0)
        {
            if (_text.Length > maxChars)
            {
                _text = _text.Substring(0, maxChars);
                if (mSelectionStart > maxChars)
                {
                    mSelectionStart = maxChars;
                }
                if (mSelectionEnd > maxChars)
                {
                    mSelectionEnd = maxChars;
                }
            }
        }
        // Update the label with the text and the IME composition string
        if (label.font != null)
        {
            string processed;
            string ime = Input.compositionString;
            // Local copies let the IME insertion and FixText move the indices used for drawing
            // without changing the stored selection.
            int start = mSelectionStart;
            int end = mSelectionEnd;
            if (selected)
            {
                processed = _text;
                if (ime.Length > 0) { processed = _Insert(processed, ime, ref start, ref end); }
                // Subclass hook that may rewrite the displayed string and the drawing indices.
                FixText(ref processed, ref start, ref end);
                ShowCaret();
                ShowHighlight();
                RepositeCaretAndHighlight(processed, start, end);
            }
            else
            {
                processed = _text;
                RepositeCaretAndHighlight(processed, start, end);
                HideCaret();
                HideHighlight();
            }

            labelText = processed;
            label.showLastPasswordChar = selected;

            if (onChange != null)
            {
                onChange(labelText);
            }
        }
    }

    /// <summary>
    /// Ensure that the contents of the input field fits the rules.
    /// </summary>
    protected virtual void FixText(ref string text, ref int start, ref int end) { }

    /// <summary>
    /// Restores the pivot and x position saved at initialization and on focus.
    /// </summary>
    protected void _RestoreLabel()
    {
        if (label != null)
        {
            label.pivot = _pivot;
            Vector3 value = label.CachedTransform.localPosition;
            value.x= _position;
            label.CachedTransform.localPosition = value;
        }
    }

    public void Reposite()
    {
        // Centers the background and clips the panel to its rectangle, using its scale as the
        // size. The label is then placed at the left edge, the center or the right edge according
        // to its pivot, at z -1 so it draws in front. For example, a background width of 200 with
        // labelOffset 3 gives ClipWidth 197, so a left-pivoted label sits at x -98.5.
        background.CachedTransform.localPosition = Vector3.zero;
        root.localPosition = Vector3.zero;
        Vector2 pos = background.CachedTransform.localPosition;
        Vector2 scale = background.CachedTransform.localScale;
        panel.clipRange = new Vector4(pos.x, pos.y, scale.x, scale.y);
        panel.clipping = UIDrawCall.Clipping.HardClip;
        switch (label.pivot)
        {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.BottomLeft:
                label.CachedTransform.localPosition = new Vector3(ClipWidth * -0.5f, 0, -1f);
                break;
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.Center:
            case UIWidget.Pivot.Bottom:
                label.CachedTransform.localPosition = new Vector3(0, 0, -1f);
                break;
            case UIWidget.Pivot.TopRight:
            case UIWidget.Pivot.Right:
            case UIWidget.Pivot.BottomRight:
                label.CachedTransform.localPosition = new Vector3(ClipWidth * 0.5f, 0, -1f);
                break;
        }
    }

    public float ClipWidth
    {
        // Background scale minus labelOffset, used as the visible width for layout and scrolling.
        get { return background.CachedTransform.localScale.x - labelOffset; }
    }

    public float ClipHeight
    {
        get { return background.CachedTransform.localScale.y - labelOffset; }
    }

    #region keyboard
    /// <summary>
    /// Show the caret used for text selection.
    /// </summary>
    protected void ShowCaret()
    {
        // Runs only in play mode. The caret is created as a sibling of the label and, once it
        // exists, is re-enabled and re-pivoted.
        if (!UnityEngine.Application.isPlaying) return;

        _InitializeBlankTexture();

        if (mCaret == null)
        {
            mCaret = NGUITools.AddWidget<UITexture>(label.CachedTransform.parent.gameObject);
            mCaret.name = "Input Caret";
            mCaret.mainTexture = mBlankTex;
            mCaret.pivot = label.pivot;
        }
        else
        {
            mCaret.pivot = label.pivot;
            mCaret.mainTexture = mBlankTex;
            mCaret.MarkAsChanged();
            mCaret.enabled = true;
        }
        // Tinted with the label's color at 0.9 alpha, while the highlight uses 0.4.
        mCaret.color = new Color(label.color.r, label.color.g, label.color.b, 0.9f);
    }

    /// <summary>
    /// Show the highlight used for text selection.
    /// </summary>
    protected void ShowHighlight()
    {
        if (!UnityEngine.Application.isPlaying) return;

        _InitializeBlankTexture();

        if (mHighlight == null)
        {
            mHighlight = NGUITools.AddWidget<UITexture>(label.CachedTransform.parent.gameObject);
            mHighlight.name = "Input Highlight";
            mHighlight.mainTexture = mBlankTex;
            mHighlight.pivot = label.pivot;
        }
        else
        {
            mHighlight.pivot = label.pivot;
            mHighlight.mainTexture = mBlankTex;
            mHighlight.MarkAsChanged();
            mHighlight.enabled = true;
        }
        mHighlight.color = new Color(label.color.r, label.color.g, label.color.b, 0.4f);
    }

    /// <summary>
    /// Hide the caret of this input.
    /// </summary>
    protected void HideCaret()
    {
        if (mCaret == null) return;
        mCaret.enabled = false;
    }

    /// <summary>
    /// Hide the highlight of this input.
    /// </summary>
    protected void HideHighlight()
    {
        if (mHighlight == null) return;
        mHighlight.enabled = false;
    }

    /// <summary>
    /// Reposition the selection field and caret.
    /// </summary>
    protected void RepositeCaretAndHighlight(string text, int selectionStart, int selectionEnd)
    {
        // Needs both widgets, so it does nothing until ShowCaret and ShowHighlight have run.
        if (mCaret == null || mHighlight == null) return;

        Transform t = label.CachedTransform;
        Transform caretTransform = mCaret.CachedTransform;
        Transform highlightTransform = mHighlight.CachedTransform;
        string left = GetLeft(text,selectionStart,selectionEnd);
        // The widths of the text left of, right of and inside the selection are measured with the
        // label's font and scaled by the label's y scale, which acts as the font size.
        float leftWidth = label.font.CalculatePrintedSize(left, label.symbolStyle).x * t.localScale.y;

        string right = GetRight(text,selectionStart,selectionEnd);
        float rightWidth = label.font.CalculatePrintedSize(right, label.symbolStyle).x * t.localScale.y;




        string highlight = GetHighlight(text, selectionStart, selectionEnd);
        Vector2 sizeHighlight = label.font.CalculatePrintedSize(highlight, label.symbolStyle) * t.localScale.y;
        highlightTransform.localScale = new Vector3(sizeHighlight.x, sizeHighlight.y, 1f);
        // The caret is 2 units wide and one label height tall.
        caretTransform.localScale = new Vector3(2, t.localScale.y, 1f);

        switch (label.pivot)
        {
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.Center:
            case UIWidget.Pivot.Bottom:
                {

                    // Centered text: the selection's center is offset from the label center by
                    // half the difference between the left and right widths. The caret sits on the
                    // highlight's right edge when the end is after the anchor, and on its left
                    // edge otherwise.
                    highlightTransform.localPosition = new Vector3(t.localPosition.x + (leftWidth - rightWidth) * 0.5f, highlightTransform.localPosition.y,
                        t.localPosition.z - 1f);

                    if (selectionEnd > selectionStart)
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x + highlightTransform.localScale.x * 0.5f,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                    else
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x - highlightTransform.localScale.x * 0.5f,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                }
                break;
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.BottomLeft:
                {
                    // Left pivot: the highlight begins leftWidth past the label origin. For
                    // example, with the label at -98.5, a left width of 30 and a highlight of 20,
                    // the highlight is at -68.5 and the caret at -48.5, or at -68.5 when the
                    // selection runs backward.
                    highlightTransform.localPosition = new Vector3(t.localPosition.x + leftWidth, highlightTransform.localPosition.y,
                        t.localPosition.z - 1f);

                    if (selectionEnd > selectionStart)
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x + highlightTransform.localScale.x,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                    else
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                }
                break;
            case UIWidget.Pivot.TopRight:
            case UIWidget.Pivot.Right:
            case UIWidget.Pivot.BottomRight:
                {
                    // Right pivot: positions are measured leftward from the label origin by the
                    // width of the text to the right of the selection.
                    highlightTransform.localPosition = new Vector3(t.localPosition.x - rightWidth, highlightTransform.localPosition.y,
                        t.localPosition.z - 1f);

                    if (selectionEnd > selectionStart)
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                    else
                    {
                        caretTransform.localPosition = new Vector3(highlightTransform.localPosition.x - highlightTransform.localScale.x,
                            highlightTransform.localPosition.y, t.localPosition.z - 1f);
                    }
                }
                break;
        }
        // Text narrower than the clip area never scrolls. Otherwise `root` shifts just enough to
        // bring the caret back inside plus or minus half the clip width. For example, with a half
        // width of 98.5 and the caret at 120 with root at 0, root moves to -21.5.
        if (leftWidth + rightWidth + sizeHighlight.x < ClipWidth)
        {
            root.localPosition = Vector3.zero;
            
        }
        else 
        {
            float caretX = caretTransform.localPosition.x + root.localPosition.x;
            float clipWidthHalf = ClipWidth * 0.5f;
            if (caretX > clipWidthHalf) {
                float offset = clipWidthHalf - caretX;
                root.localPosition = new Vector3(root.localPosition.x + offset, 0, 0);
            } else if(caretX < -clipWidthHalf) {
                float offset = -clipWidthHalf - caretX;
                root.localPosition = new Vector3(root.localPosition.x + offset, 0, 0);
            }


        }
        
    }

    /// <summary>
    /// Create the white texture used by the caret and the highlight.
    /// </summary>
    private void _InitializeBlankTexture()
    {
        // A 2×2 white texture that is created once and tinted through each widget's color.
        if (mBlankTex == null)
        {
            mBlankTex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            for (int y = 0; y < 2; ++y)
            {
                for (int x = 0; x < 2; ++x)
                {
                    mBlankTex.SetPixel(x, y, Color.white);
                }
            }
            mBlankTex.Apply();
        }
    }

    protected void OnDestroy()
    {
        // Only the texture is released here, because the caret and highlight objects are destroyed
        // in OnDisable.
        if (mBlankTex != null)
            Destroy(mBlankTex);
    }

    /// <summary>
    /// Insert the specified text string into the current input value, respecting selection and Input.maxChars limit.
    /// </summary>
    protected void Insert(string inserted)
    {
        // Replaces the current selection in the buffer and refreshes the label. Pasted and deleted
        // text both go through here.
        _text = _Insert(_text, inserted, ref mSelectionStart, ref mSelectionEnd);
        _UpdateLabel();
    }

    /// <summary>
    /// Insert the specified text string into the given text, replacing the selection.
    /// </summary>
    protected static string _Insert(string text, string inserted, ref int selectionStart, ref int selectionEnd)
    {
        string left = GetLeft(text,selectionStart,selectionEnd);
        string right = GetRight(text, selectionStart, selectionEnd);

        if (selectionStart == selectionEnd)
        {
            selectionStart = selectionStart + inserted.Length;
        }
        else
        {
            int index = Mathf.Min(selectionStart, selectionEnd);
            selectionStart = index + inserted.Length;
        }
        
        selectionEnd = selectionStart;

        StringBuilder builder = new StringBuilder();
        builder.Append(left);
        builder.Append(inserted);
        builder.Append(right);
        
        return builder.ToString();
    }

    /// <summary>
    /// Text (string) that's on the left side of the selection.
    /// </summary>
    protected static string GetLeft(string text,int selectionStart,int selectionEnd)
    {
        // The left part ends at the smaller index, so a backward selection works as well.
        int pos = Mathf.Min(selectionStart, selectionEnd);
        return text.Substring(0, pos);
    }

    /// <summary>
    /// Text (string) that's on the right side of the selection.
    /// </summary>
    protected static string GetRight(string text, int selectionStart, int selectionEnd)
    {
        // The right part starts at the larger index.
        int pos = Mathf.Max(selectionStart, selectionEnd);
        return text.Substring(pos);
    }

    /// <summary>
    /// Text (string) that's currently selected.
    /// </summary>
    protected static string GetHighlight(string text, int selectionStart, int selectionEnd)
    {
        // Handles either order of the indices. For example, "hello" with 4 and 1 gives "ell".
        if (selectionStart > selectionEnd)
        {
            return text.Substring(selectionEnd, selectionStart - selectionEnd);
        }
        else
        {
            return text.Substring(selectionStart, selectionEnd - selectionStart);
        }
        
    }

    /// <summary>
    /// Process the specified key.
    /// </summary>
    protected void OnGUI()
    {
        // Only key-down events reach ProcessEvent, and only while this input is selected.
        if (selected && Event.current.rawType == EventType.KeyDown)
        {
            ProcessEvent(Event.current);
        }
    }

    /// <summary>
    /// Process the specified event.
    /// </summary>
    protected bool ProcessEvent(Event ev)
    {
        // Safety check to ensure the target label hasn't been deleted.
        if (label == null)
        {
            return false;
        }

        RuntimePlatform pf = Application.platform;

        bool isMac = (pf == RuntimePlatform.OSXEditor || pf == RuntimePlatform.OSXPlayer || pf == RuntimePlatform.OSXWebPlayer);
        // Command counts as Ctrl on macOS platforms.
        bool ctrl = isMac ? ((ev.modifiers & EventModifiers.Command) != 0) : ((ev.modifiers & EventModifiers.Control) != 0);

        // Some browsers may consider 'Alt' to be the same thing as 'Control', such as Google Chrome on Windows.
        // The problem is that 'Alt' is used to enter special characters on Polish and some German keyboards,
        // so we shouldn't consider 'Control + Alt' key combination to be the 'Control' key.
        if ((ev.modifiers & EventModifiers.Alt) != 0) ctrl = false;

        bool shift = (ev.modifiers & EventModifiers.Shift) != 0;

        switch (ev.keyCode)
        {
            // Editing and navigation keys consume the event and report it as handled.
            case KeyCode.Backspace: { ev.Use(); DoBackspace(); return true; }

            case KeyCode.Delete: { ev.Use(); DoDelete(); return true; }

            case KeyCode.LeftArrow: { ev.Use(); DoMoveLeft(shift); return true; }

            case KeyCode.RightArrow: { ev.Use(); DoMoveRight(shift); return true; }

            case KeyCode.UpArrow: { ev.Use(); DoMoveUp(shift); return true; }

            case KeyCode.DownArrow: { ev.Use(); DoMoveDown(shift); return true; }

            case KeyCode.Home: { ev.Use(); DoMoveHome(shift); return true; }

            case KeyCode.End: { ev.Use(); DoMoveEnd(shift); return true; }

            // These shortcut letters always report the event as handled, but they consume it and
            // act only when Ctrl is held.
            case KeyCode.A: if (ctrl) { ev.Use(); DoSelectAll(); } return true;

            case KeyCode.C: if (ctrl) { ev.Use(); DoCopy(); } return true;

            case KeyCode.V: if (ctrl) { ev.Use(); DoPaste(); } return true;

            case KeyCode.X: if (ctrl) { ev.Use(); DoCut(); } return true;
            case KeyCode.KeypadEnter:
            // Return and keypad Enter commit the edit through DoReturn.
            case KeyCode.Return:
                {
                    ev.Use();
                    DoReturn();
                    return true;
                }

            case KeyCode.Tab:
                {
                    // Tab commits first, then moves focus backward with Shift held or hands off to
                    // _TabKeyProcess otherwise.
                    ev.Use();
                    Debug.Log("TAB");
                    DoReturn();
                    if (shift)
                    {
                        _TabBackward();
                    }
                    else
                    {
                        _TabKeyProcess();
                    }
                    return true;
                }
        }
        return false;
    }

    // Delete a character to the left of the current position.
    protected virtual void DoBackspace()
    {
        // With no selection, the range is first extended one character to the left. For example,
        // "abc" with the caret at 2 becomes "ac" with the caret at 1. At position 0 nothing
        // happens, and an existing selection is simply deleted.
        if (!string.IsNullOrEmpty(_text))
        {
            if (mSelectionStart == mSelectionEnd)
            {
                if (mSelectionStart < 1) { return; }
                mSelectionEnd--;
            }
            Insert(string.Empty);
        }
    }

    // Delete a character to the right of the current position.
    protected virtual void DoDelete()
    {
        Debug.Log("DoDelete");
        if (!string.IsNullOrEmpty(_text))
        {
            // With no selection, the range is extended one character to the right. At the end of
            // the text nothing happens.
            if (mSelectionStart == mSelectionEnd)
            {
                if (mSelectionStart >= _text.Length) { return; }
                mSelectionEnd++;
            }
            Insert(string.Empty);
        }
    }

    // Move the cursor to the left by one character.
    protected virtual void DoMoveLeft(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Only the moving end shifts, clamped at 0. Without Shift the anchor follows it, so
            // the selection collapses into a caret.
            mSelectionEnd = Mathf.Max(mSelectionEnd - 1, 0);
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    // Move the cursor to the right by one character.
    protected virtual void DoMoveRight(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Clamped to the text length. Shift keeps the anchor in place to grow the selection.
            mSelectionEnd = Mathf.Min(mSelectionEnd + 1, _text.Length);
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    // Move the cursor to the start of the text.
    protected virtual void DoMoveHome(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Moves the caret to position 0.
            mSelectionEnd = 0;
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    // Move the cursor to the end of the text.
    protected virtual void DoMoveEnd(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Moves the caret to the end of the text.
            mSelectionEnd = _text.Length;
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    // Move the cursor to the start of the text.
    protected virtual void DoMoveUp(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Behaves like Home: the moving end goes to 0.
            mSelectionEnd = 0;
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    // Move the cursor to the end of the text.
    protected virtual void DoMoveDown(bool shift)
    {
        if (!string.IsNullOrEmpty(_text))
        {
            // Behaves like End: the moving end goes to the text length.
            mSelectionEnd = _text.Length;
            if (!shift) { mSelectionStart = mSelectionEnd; }
            _UpdateLabel();
        }
    }

    protected virtual void DoSelectAll()
    {
        Debug.Log("DoSelectAll");
        mSelectionStart = 0;
        // The range spans the label's displayed length.
        mSelectionEnd = labelText.Length;
        _UpdateLabel();
    }

    protected virtual void DoCopy()
    {
        Debug.Log("DoCopy");
        // Copies the selected part of the displayed text. With no selection, this copies an empty
        // string.
        ClipboardHelper.SetText(GetHighlight(labelText, mSelectionStart,mSelectionEnd));
    }

    protected virtual void DoPaste()
    {
        Debug.Log("DoPaste");
        // Pasted text bypasses the validator. Only the maxChars truncation in _UpdateLabel still
        // applies.
        string text = ClipboardHelper.GetText();
        Insert(text);
    }

    protected virtual void DoCut()
    {
        Debug.Log("DoCut");
        // Copies the selection, then deletes it by inserting an empty string.
        ClipboardHelper.SetText(GetHighlight(labelText,mSelectionStart,mSelectionEnd));
        Insert(string.Empty);
    }

    protected virtual void DoReturn()
    {
        // Marks the edit as submitted before clearing the selection, so the commit path in
        // OnSelect(false) treats it as a submit. The refresh then draws the label unselected.
        submited = true;
        selected = false;
        _UpdateLabel();
    }

    #endregion keyboard

    public enum KeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
    }

    /// <summary>
    /// Shared by onSubmit and onCancel. Each receives the edit buffer at that moment.
    /// </summary>
    public delegate void OnSubmit(string inputString);

    /// <summary>
    /// Returns the character to insert, or character 0 to reject `nextChar`.
    /// </summary>
    public delegate char Validator(string currentText, char nextChar);
}
