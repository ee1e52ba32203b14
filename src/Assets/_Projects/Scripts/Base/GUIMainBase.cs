/*
 * Shared base for the application's main UI singleton. Startup sets up the font textures, takes a
 * file path from the command line for direct loading, initializes localization and then runs the
 * subclass hooks. Each frame it polls the keyboard and mouse and routes shortcuts, clipboard keys,
 * Return and Escape to the focused control or window, and it handles quitting through a confirm
 * window. Native open and save dialogs are registered per key, and their callbacks only set flags
 * and log states, which OnUpdateUI and _CheckAndAsyncAction later turn into window changes, a
 * saved dialog path and the caller's ok or cancel action.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;


public abstract class GUIMainBase : SingletonBase<GUIMainBase>
{
    public enum LogType
    {
        Notice,
        Error,
        NoticeLong,
        ErrorLong,
    }

    public enum LogState
    {
        None,
        Success,
        Fail,
        Cancel,
    }

    #region Var
    public UIFont[] uiFonts;
    public Transform poolRoot;
    public Window dimWindow;
    public UIProgressWindow progressWindow;
    public UIConfirmWindow confirmWindow;
    public UIConfirmWindow messageWindow;
    public UIPromptWindow promptWindow;
    public UIFileWindow fileWindow;
    public UIContextMenuWindow contextMenuWindow;
    public UILogger3 logger;

    /// <summary>
    /// When false, a quit request is cancelled and a confirm window is shown instead; _Quit sets it
    /// to true before the real shutdown sequence.
    /// </summary>
    public bool allowQuitting;
    private bool _isReturnKeyDown;
    private bool _isEscapeKeyDown;

    /// <summary>
    /// Result of the last open or save dialog, written by the dialog callbacks and consumed by
    /// OnUpdateUI, which logs only Fail and then resets it to None.
    /// </summary>
    protected LogState _openLog;
    protected LogState _saveLog;

    public string applicationName = "application name is null";
    [SerializeField]
    protected string _fileName = string.Empty;
    [SerializeField]
    protected string _fileDirectory = string.Empty;
    [SerializeField]
    protected string _fileFullPath = string.Empty;
    protected string _prevFileFullPath = string.Empty;
    [SerializeField]
    protected string _selectedExtension = string.Empty;

    protected Shortcut[] _cachedShortcuts;

    protected bool _directlyLoading;

    private WinformThread _winformThread;

    /// <summary>
    /// Flags raised by the dialog callbacks and acted on later: the first two by OnUpdateUI, the
    /// last three by _CheckAndAsyncAction.
    /// </summary>
    private bool _doUpdateDialogPath;
    private bool _doCloseDim;
    private bool _doStartAsyncMethod;
    private bool _doCancelAsyncMethod;
    private bool _doFailAsyncMethod;

    private static Color32 _noticeLogColor = new Color32(0, 255, 55, 255);
    private static Color32 _errorLogColor = new Color32(255, 55, 0, 255);
    private const string _noticeTag = "Notice";
    private const string _errorTag = "Error";
    #endregion

    #region Properties
    /// <summary>
    /// True while the dim or progress window is open; OnKey and OnGUI stop handling keys then.
    /// </summary>
    public bool IgnoredKey
    {
        get
        {
            return dimWindow.IsOpened || progressWindow.IsOpened;
        }
    }
    /// <summary>
    /// Exact set of Alt, Ctrl and Shift held, rebuilt by OnKey each frame and cleared by OnUpdate
    /// once no key is held; callers compare with ==, so an extra modifier prevents a match.
    /// </summary>
    public static KeyCombine CurrentKeyCombine { get; private set; }
    /// <summary>
    /// True on the frame the left button goes down or up, and on every frame it is held.
    /// </summary>
    public static bool IsMouseLeft
    {
        get
        {
            return Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButton(0);
        }
    }
    public static bool IsMouseRight
    {
        get
        {
            return Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1) || Input.GetMouseButton(1);
        }
    }
    public static bool IsPressMouseLeft { get; private set; }
    public static bool IsPressMouseRight { get; private set; }
    public static bool IsPressCtrl
    {
        get
        {
            return (CurrentKeyCombine & KeyCombine.Ctrl) == KeyCombine.Ctrl;
        }
    }
    public static bool IsPressShift
    {
        get
        {
            return (CurrentKeyCombine & KeyCombine.Shift) == KeyCombine.Shift;
        }
    }
    public static bool IsPressAlt
    {
        get
        {
            return (CurrentKeyCombine & KeyCombine.Alt) == KeyCombine.Alt;
        }
    }

    public static bool IsDownReturnKey
    {
        get
        {
            return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        }
    }
    public static bool IsPressReturnKey
    {
        get
        {
            return Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter);
        }
    }
    public static bool IsUpReturnKey
    {
        get
        {
            return Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter);
        }
    }

    /// <summary>
    /// Children's Shortcut components, fetched lazily; an empty result is not kept, so with no
    /// shortcuts the children are searched again on each access.
    /// </summary>
    protected Shortcut[] _Shortcuts
    {
        get
        {
            if (_cachedShortcuts == null || _cachedShortcuts.Length == 0)
                _cachedShortcuts = GetComponentsInChildren<Shortcut>();
            return _cachedShortcuts;
        }
    }
    #endregion

    #region Abstract Methods
    protected abstract void OnAwakeEvent();
    protected abstract void OnLoadUI();
    #endregion

    #region Common Methods
    protected sealed override void OnAwake()
    {
        // The flag toggles on each call: when it is true, every font requests a character at a
        // size of 2048 or the device maximum if smaller; when it is false, nothing is requested.
        // Trace: the first call requests and flips to false, the rebuild that follows only flips
        // back to true, and the next rebuild requests again.
        bool forcedFullTexture = true;
        Font.FontTextureRebuildCallback callback = () =>
        {
            if (forcedFullTexture)
            {
                for (int i = 0; i < uiFonts.Length; ++i)
                    uiFonts[i].dynamicFont.RequestCharactersInTexture("|", Mathf.Min(SystemInfo.maxTextureSize, 2048));
            }
            forcedFullTexture = !forcedFullTexture;
            Debug.Log("[Initialize 2] Rebuild font texture! " + forcedFullTexture);
        };
        // init font
        callback.Invoke();
        // Clearing the callback before adding leaves this callback as the only rebuild handler on
        // each font.
        for (int i = 0; i < uiFonts.Length; ++i)
        {
            uiFonts[i].dynamicFont.textureRebuildCallback = null;
            uiFonts[i].dynamicFont.textureRebuildCallback += callback;
        }

        base.OnAwake();

        // The first argument is the executable itself, so a second argument is taken as a file to
        // open directly; its path fields are set before OnAwakeData and the subclass hook run.
        string[] args = Environment.GetCommandLineArgs();

        if(args.Length > 1)
        {
            string path = args[1];
            SetFilePath(path);
            Debug.LogWarning("DIRECT LOAD : " + _fileFullPath);
            _directlyLoading = true;
        }

        OnAwakeData();
        OnAwakeEvent();
    }
    /// <summary>
    /// OnLoadUI runs synchronously, then the progress coroutine starts, then OnStartUI restores the
    /// dialog directory.
    /// </summary>
    protected sealed override void OnStart()
    {
        base.OnStart();
        OnLoadUI();
        StartCoroutine(OnLoadUIAsync());
        OnStartUI();
    }
    protected sealed override void OnUpdate()
    {
        base.OnUpdate();
        OnUpdateUI();
        OnKey();

        // OnKey returns early while keys are ignored, so the modifier state is also reset here
        // once nothing is held.
        if (!Input.anyKey && !Input.anyKeyDown)
        {
            CurrentKeyCombine = KeyCombine.None;
        }
    }
    /// <summary>
    /// Return and Escape are handled from IMGUI key events. Each latch lets only the first KeyDown
    /// run its handler until the matching KeyUp, so repeats from a held key are ignored. While a
    /// blocking window or an input field is active, the latches are cleared so the next press
    /// afterwards counts.
    /// </summary>
    protected virtual void OnGUI()
    {
        if (IgnoredKey || UIInput.current != null)
        {
            _isReturnKeyDown = false;
            _isEscapeKeyDown = false;
            return;
        }

        Event e = Event.current;
        if (e == null || e.isKey == false)
            return;

        if (e.keyCode == KeyCode.Return)
        {
            if (!_isReturnKeyDown && e.type == EventType.KeyDown)
            {
                _isReturnKeyDown = true;
                OnKeyDownReturn();
            }
            if (e.type == EventType.KeyUp)
            {
                _isReturnKeyDown = false;
            }
        }
        if (e.keyCode == KeyCode.Escape)
        {
            if (!_isEscapeKeyDown && e.type == EventType.KeyDown)
            {
                _isEscapeKeyDown = true;
                OnKeyDownEscape();
            }
            if (e.type == EventType.KeyUp)
            {
                _isEscapeKeyDown = false;
            }
        }
    }
    /// <summary>
    /// Runs each frame from OnUpdate. It records mouse buttons and modifiers, sends Tab, arrow and
    /// page keys to the focused control, and handles Ctrl+A and Ctrl+C/X/Z and Ctrl+Shift+Z on a
    /// focused items root. It then handles Ctrl+V on the control that last copied, and finally
    /// every Shortcut unit.
    /// </summary>
    protected virtual void OnKey()
    {
        if (IgnoredKey || UICamera.inputHasFocus)
            return;

        IsPressMouseLeft = Input.GetMouseButton(0);
        IsPressMouseRight = Input.GetMouseButton(1);

        // Rebuilt from nothing each frame so that a released modifier drops out.
        CurrentKeyCombine = KeyCombine.None;
        if (Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt))
            CurrentKeyCombine |= KeyCombine.Alt;
        if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
            CurrentKeyCombine |= KeyCombine.Ctrl;
        if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            CurrentKeyCombine |= KeyCombine.Shift;

        bool isDownA = Input.GetKeyDown(KeyCode.A);
        bool isDownC = Input.GetKeyDown(KeyCode.C);
        bool isDownX = Input.GetKeyDown(KeyCode.X);
        bool isDownV = Input.GetKeyDown(KeyCode.V);
        bool isDownZ = Input.GetKeyDown(KeyCode.Z);

        UIControlBase keyFocused = FindCurrentKeyFocus();
        UIItemsRootBase focusRootBase = keyFocused as UIItemsRootBase;
        UIItemsRootControl focusRootControl = keyFocused as UIItemsRootControl;

        // Tab is checked on every frame, while arrow keys are only checked on frames with some key
        // activity.
        if (keyFocused != null)
        {
            keyFocused.tabKey.CheckPressKey();
            if (Input.anyKeyDown || Input.anyKey)
            {
                keyFocused.arrowUpKey.CheckPressKey();
                keyFocused.arrowDownKey.CheckPressKey();
                keyFocused.arrowLeftKey.CheckPressKey();
                keyFocused.arrowRightKey.CheckPressKey();
            }

            if (focusRootBase != null)
            {
                focusRootBase.pageUpKey.CheckPressKey();
                focusRootBase.pageDownKey.CheckPressKey();

                if (focusRootBase.useMultiPicker && CurrentKeyCombine == KeyCombine.Ctrl && isDownA)
                    focusRootBase.PickAll();
            }

            if (focusRootControl != null && focusRootControl.useCopyPaste)
            {
                if (CurrentKeyCombine == KeyCombine.Ctrl && isDownC)
                {
                    focusRootControl.OnCopy();
                }
                if (CurrentKeyCombine == KeyCombine.Ctrl && isDownX)
                {
                    focusRootControl.OnCut();
                }
                if (CurrentKeyCombine == KeyCombine.Ctrl && isDownZ)
                {
                    focusRootControl.OnUndo();
                }
                // Because CurrentKeyCombine is matched exactly, Ctrl+Shift+Z reaches only redo and
                // never the Ctrl+Z undo branch above.
                if (CurrentKeyCombine == KeyCombine.Ctrl_Shift && isDownZ)
                {
                    focusRootControl.OnRedo();
                }
            }
        }

        // Paste goes to the control recorded as the copy source, not to the current focus, and it
        // runs even when nothing has key focus.
        if (CurrentKeyCombine == KeyCombine.Ctrl && isDownV && ClipboardHelper.IsCopied)
        {
            focusRootControl = UIItemsRootControl.CopiedFocus;
            if (focusRootControl != null)
            {
                focusRootControl.OnPaste();
            }
        }

        // A unit fires only when its modifier set equals the held set exactly. For example, a Ctrl
        // unit with KeyOption.Down on S runs once, on the frame S goes down with only Ctrl held,
        // while Press units run on every frame the key is held.
        foreach (Shortcut shortcut in _Shortcuts)
        {
            foreach (Shortcut.Unit unit in shortcut.units)
            {
                if (unit.combineOption != CurrentKeyCombine)
                    continue;

                bool isChanged = false;
                switch (unit.keyOption)
                {
                    case KeyOption.None: break;
                    case KeyOption.Down: isChanged = Input.GetKeyDown(unit.key); break;
                    case KeyOption.Press: isChanged = Input.GetKey(unit.key); break;
                    case KeyOption.Up: isChanged = Input.GetKeyUp(unit.key); break;
                    default: Debug.LogError("싱글턴되었습니다. " + shortcut.shortcutName + ":" + unit.key); break;
                }
                if (isChanged)
                    unit.Run();
            }
        }
    }
    /// <summary>
    /// Escape does nothing while an input field is selected. Otherwise, if the focused cancel
    /// button's window is open, its onClick runs; if that window is closed, the method calls itself
    /// to look the button up again.
    /// </summary>
    protected void OnKeyDownEscape()
    {
        if (UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<UIInput>() != null)
            return;

        UICommonButton button = Window.FocusedCancelButton;

        Debug.Log("cancel : " + button);

        if (button != null)
        {
            if (button.window.IsOpened)
            {
                if (button.onClick != null)
                    button.onClick();
            }
            else
            {
                OnKeyDownEscape();
            }
        }
    }
    /// <summary>
    /// Return goes first to the focused control, unless the focuser is stopped, and otherwise to
    /// the focused window's OK button.
    /// </summary>
    protected void OnKeyDownReturn()
    {
        Event e = Event.current;
        if (UITextEditor.FocusedTextEditor != null)
        {
            // Shift+Return in a multiline editor is left to the editor, and nothing is done here.
            if (UITextEditor.FocusedTextEditor.multiline && e != null && e.shift)
            {
                Debug.Log("MULTI LINE");
                return;
            }
        }

        if (UICamera.selectedObject != null && UICamera.selectedObject.GetComponent<UIInput>() != null)
            return;

        UIControlBase focusedControl = ItemsRootFocuser.keyFocused.Current;
        if (ItemsRootFocuser.focuserStop)
            focusedControl = null;

        if (focusedControl != null)
        {
            // Marks the IMGUI event as used so that it is not processed further this frame.
            e.Use();

            // On a list, Return acts like a double click on the last picked item: that item is
            // picked as Selected1, scrolled into view, and its double-click handler runs. With no
            // picked item or no handler, nothing happens.
            if (focusedControl is UIItemsRootControl)
            {
                UIItemsRootControl root = (UIItemsRootControl)focusedControl;

                UIItemBase onlyPicked = root == null ? null : root.PickedLast;
                if (focusedControl != null && onlyPicked != null && onlyPicked.onDoubleClick != null)
                {
                    root.Pick(onlyPicked, SelectedState.Selected1, true);
                    root.AutoScroll();
                    onlyPicked.onDoubleClick();
                }
            }
            else if (focusedControl is UIInput)
            {
                ((UIInput)focusedControl).selected = true;
            }
            else
            {
                focusedControl.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            UICommonButton button = Window.FocusedOkButton;

            // If the OK button's window is closed, the method calls itself to look up the focused
            // OK button again.
            if (button != null)
            {
                if (button.window.IsOpened && button.onClick != null && button.IsEnabled) //when 버튼이 비활성화되어있으면 키 동작을 막음
                {
                    Debug.Log("1. Return key Down ");
                    button.onClick();
                }
                else if (!button.window.IsOpened)
                {
                    Debug.Log("2. Return key Down ");
                    OnKeyDownReturn();
                }
            }
        }
    }
    #endregion

    #region ETC. Methods
    /// <summary>
    /// The language comes from the stored Language setting, an ISO 639-1 code converted to a system
    /// language name, or from the OS when that setting is empty. The change handler is installed
    /// before InitializeData and ChangeLanguage, so the first language change also passes every
    /// localized entry to each font's Request.
    /// </summary>
    protected virtual void OnAwakeData()
    {
        string lang = Configuration.GetValue("Language");
        string systemLanguage = string.IsNullOrEmpty(lang) ? Application.systemLanguage.ToString() : Localization.ConvertIso639_1ToSystemLanguage(lang);
        Debug.Log("[Initialize 2] SystemLanguage : " + systemLanguage);
        SingletonBase<Localization>.Instance.onChangeLanguage = (changedLang) =>
        {
            foreach (string key in SingletonBase<Localization>.Instance.data)
            {
                for (int i = 0; i < uiFonts.Length; ++i)
                {
                    uiFonts[i].Request(key);
                }
            }
        };

        SingletonBase<Localization>.Instance.InitializeData();
        SingletonBase<Localization>.Instance.ChangeLanguage(systemLanguage);
    }
    /// <summary>
    /// Shows the progress window for about a tenth of a second while the UI starts; overrides can
    /// put real loading work here.
    /// </summary>
    protected virtual IEnumerator OnLoadUIAsync()
    {
        progressWindow.SetText("Loading UI...", string.Empty);
        progressWindow.Open();
        yield return new WaitForSeconds(0.1f);
        progressWindow.Close();
    }
    protected virtual void OnStartUI()
    {
        _ResetFileDialogPath();
    }
    /// <summary>
    /// Applies work flagged by the dialog callbacks from the Update loop: it saves the last dialog
    /// directory, closes the dim window, and logs only failed opens or saves. Each flag or state is
    /// reset after handling so that it acts once.
    /// </summary>
    protected virtual void OnUpdateUI()
    {
        if (_doUpdateDialogPath)
        {
            _doUpdateDialogPath = false;
            PlayerPrefs.SetString("dialogPathKey", _fileDirectory);
        }

        if (_doCloseDim)
        {
            _doCloseDim = false;
            dimWindow.Close();
        }

        if (_openLog != LogState.None)
        {
            switch (_openLog)
            {
                case LogState.Success: break;
                case LogState.Fail: Log(LogType.Error, "msg_FailedOpen"); break;
                case LogState.Cancel: break;
            }
            _openLog = LogState.None;
        }

        if (_saveLog != LogState.None)
        {
            switch (_saveLog)
            {
                case LogState.Success: break;
                case LogState.Fail: Log(LogType.Error, "msg_FailedSave"); break;
                case LogState.Cancel: break;
            }
            _saveLog = LogState.None;
        }
    }
    /// <summary>
    /// A quit request is cancelled while allowQuitting is false, and the user is asked through
    /// OnClickQuit instead; once allowQuitting is true, as _Quit sets it, the quit proceeds to
    /// OnQuitUI.
    /// </summary>
    protected sealed override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        if (!allowQuitting)
        {
            Application.CancelQuit();
            OnClickQuit();
        }
        else
        {
            OnQuitUI();
        }
    }
    /// <summary>
    /// Stops the dialog thread, disposes each thread object of the process and then kills the
    /// process.
    /// </summary>
    protected virtual void OnQuitUI()
    {
        _KillWinformThread();

        System.Diagnostics.ProcessThreadCollection theads = System.Diagnostics.Process.GetCurrentProcess().Threads;
        foreach (System.Diagnostics.ProcessThread t in theads)
        {
            t.Dispose();
        }

        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    /// <summary>
    /// Set file path. Get filename, directory and full path
    /// </summary>
    /// <param name="fullPath">File fullpath</param>
    protected void SetFilePath(string fullPath)
    {
        // Null or empty input clears all three fields. Example: "C:\Data\scene.bin" gives the name
        // "scene", the directory "C:\Data" and the absolute path; a relative path is made absolute
        // against the current working directory.
        if (string.IsNullOrEmpty(fullPath))
        {
            _fileName = string.Empty;
            _fileDirectory = string.Empty;
            _fileFullPath = string.Empty;
        }
        else
        {
            _fileName = Path.GetFileNameWithoutExtension(fullPath);
            _fileDirectory = Path.GetDirectoryName(fullPath);
            _fileFullPath = Path.GetFullPath(fullPath);
        }
    }

    protected virtual IEnumerator _DisconnectAsync()
    {
        yield break;
    }
    /// <summary>
    /// Shows the quit confirmation with the application name; OK runs _Quit, and onCancel is
    /// cleared so that cancel runs no extra action.
    /// </summary>
    protected virtual void OnClickQuit()
    {
        confirmWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
        confirmWindow.textViewer.Text = string.Format(SingletonBase<Localization>.Instance.Get("msg_Quit"), applicationName);
        confirmWindow.onCancel = null;
        confirmWindow.onOK = _Quit;
        confirmWindow.Open();
    }
    /// <summary>
    /// Runs in order: the subclass disconnect coroutine, a 0.1 s wait, OnQuitUI, another 0.1 s
    /// wait, then Application.Quit. PlayerPrefs are saved first because OnQuitUI kills the process.
    /// </summary>
    protected void _Quit()
    {
        allowQuitting = true;
        PlayerPrefs.Save();
        new CoroutineRunner(this).Add(_DisconnectAsync()).AddDelay(0.1f).Add(OnQuitUI).AddDelay(0.1f).Add(Application.Quit).RunCoroutine();
    }

    /// <summary>
    /// Shows the progress window, waits half a second, then loads the level by index through
    /// CoroutineRunner.
    /// </summary>
    public virtual void LoadLevelAsync(int level)
    {
        progressWindow.SetText("Loading UI...", string.Empty);
        progressWindow.Open();
        new CoroutineRunner(this).AddDelay(0.5f).AddLoadLevel(level).RunCoroutine();
    }
    public virtual void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// 스프라이트를 네모꼴로 크기를 조절합니다.
    /// </summary>
    /// <param name="sprite">스프라이트</param>
    /// <param name="height">기준 높이</param>
    public static void RescaleSquare(UISprite sprite, float height)
    {
        // Fits the sprite into a height-by-height box while keeping the UV aspect ratio; a UV
        // height of zero is replaced by 0.0001 to avoid dividing by zero. Example: UV 0.5 wide and
        // 0.25 high gives ratio 2, so the scale is (height, height/2); UV 0.25 by 0.5 gives ratio
        // 0.5 and (height/2, height).
        float ratio = sprite.outerUV.width / (sprite.outerUV.height > 0 ? sprite.outerUV.height : 0.0001f);
        if (ratio <= 1f)
        {
            sprite.CachedTransform.localScale = new Vector3(height * ratio, height, sprite.CachedTransform.localScale.z);
        }
        else
        {
            sprite.CachedTransform.localScale = new Vector3(height, height / ratio, sprite.CachedTransform.localScale.z);
        }
    }
    public static void RescaleSquare(UITexture texture, float width, float height)
    {
        if (texture.mainTexture == null)
            return;
        // Fits the texture inside width by height while keeping its pixel aspect. Example: a
        // 200x100 texture into 50x40 has ratio 2; 40*2=80 exceeds 50, so the scale is (50, 25).
        // Into 100x40 the width of 80 fits, giving (80, 40). With no texture, the scale is left
        // unchanged.
        float ratio = texture.mainTexture.width / (texture.mainTexture.height > 0 ? (float)texture.mainTexture.height : 0.0001f);
        float heightWidth = height * ratio;
        if (heightWidth > width)
            texture.CachedTransform.localScale = new Vector3(width, width / ratio, texture.CachedTransform.localScale.z);
        else
            texture.CachedTransform.localScale = new Vector3(heightWidth, height, texture.CachedTransform.localScale.z);
    }

    /// <summary>
    /// Returns the top of the key-focus stack after discarding disabled or closed controls from it.
    /// It returns null when the stack is empty or the focuser is stopped, and if a stale control
    /// cannot be removed, the loop stops and returns that control.
    /// </summary>
    public static UIControlBase FindCurrentKeyFocus()
    {
        DontOverlapStack<UIControlBase> stack = ItemsRootFocuser.keyFocused;

        UIControlBase control = null;
        while (true)
        {
            control = ItemsRootFocuser.focuserStop ? null : stack.Current;

            if (control != null)
            {
                if (!control.enabled || !control.IsOpened)
                {
                    if (!stack.RemoveCurrent())
                        break;
                }
                else
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }

        return control;
    }
    #endregion

    #region Update Methods
    /// <summary>
    /// Checks at most once per day: the stored time of the last check is parsed, and if less than
    /// one whole day separates it from now, in either direction through Abs, nothing happens.
    /// Example: 20 hours gives Days 0 and skips the check, while 30 hours gives Days 1 and checks.
    /// A missing or unparsable value always leads to a check, and the current time is stored before
    /// the check runs.
    /// </summary>
    protected void AutoCheckForUpdates()
    {
        string lastTimeString = Configuration.GetValue("LastUpdateCheckTime");
        DateTime lastTime;
        DateTime currentTime = DateTime.Now;

        bool isSuccess = DateTime.TryParse(lastTimeString, out lastTime);
        if (isSuccess)
        {
            TimeSpan elapsedTime = currentTime - lastTime;

            if (Mathf.Abs(elapsedTime.Days) < 1)
                return;
        }

        Configuration.SetValue("LastUpdateCheckTime", currentTime.ToString());

        StartCoroutine(AutoCheckForUpdatesAsync(currentTime));
    }
    /// <summary>
    /// Background check that shows only an available update; OK runs the updater outside the
    /// editor. If the confirm window is already open, its label is localized again instead of the
    /// window being reopened.
    /// </summary>
    protected IEnumerator AutoCheckForUpdatesAsync(DateTime currentTime)
    {
        yield return StartCoroutine(SingletonBase<UpdateCheck>.Instance.CheckUpdate());

        if (SingletonBase<UpdateCheck>.Instance.UpdateState == UpdateCheck.UpdateCondition.UpdateAvailable)
        {
            confirmWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
            confirmWindow.textViewer.Text = string.Format(SingletonBase<Localization>.Instance.Get("msg_UpdateNotification"), applicationName);
            confirmWindow.onCancel = null;
            confirmWindow.onOK = null;
            confirmWindow.onOK += () =>
            {
                if (!Application.isEditor)
                    SingletonBase<UpdateCheck>.Instance.ExcuteUpdate();
            };
            if (!confirmWindow.IsOpened)
                confirmWindow.Open();
            else
                confirmWindow.textViewer.label.GetComponent<UIChangableLocalize>().Localize();
        }
    }
    protected void CheckForUpdates()
    {
        StartCoroutine(CheckForUpdatesAsync());
    }
    /// <summary>
    /// Manual check that always reports. An available update uses the confirm window and stops
    /// there through yield break; otherwise the message window shows the up-to-date key or the
    /// failure key, and any unknown state is treated as failure.
    /// </summary>
    protected IEnumerator CheckForUpdatesAsync()
    {
        yield return StartCoroutine(SingletonBase<UpdateCheck>.Instance.CheckUpdate());

        string message = string.Empty;

        switch (SingletonBase<UpdateCheck>.Instance.UpdateState)
        {
            case UpdateCheck.UpdateCondition.UpdateAvailable:
                confirmWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
                confirmWindow.textViewer.Text = string.Format(SingletonBase<Localization>.Instance.Get("msg_UpdateNotification"), applicationName);
                confirmWindow.onCancel = null;
                confirmWindow.onOK = null;
                confirmWindow.onOK += () =>
                {
                    if (!Application.isEditor)
                        SingletonBase<UpdateCheck>.Instance.ExcuteUpdate();
                };
                if (!confirmWindow.IsOpened)
                    confirmWindow.Open();
                yield break;
            case UpdateCheck.UpdateCondition.NoUpdate: message = "msg_AlreadyLatestVersion"; break;
            case UpdateCheck.UpdateCondition.NotExistUpdator: message = "msg_FailedCheckUpdate"; break;
            default: message = "msg_FailedCheckUpdate"; break;
        }

        messageWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
        messageWindow.textViewer.Text = message;
        messageWindow.Open();
    }
    #endregion

    #region Dialog Methods
    /// <summary>
    /// For each key and extension pair, it registers an open task filtered by all extensions under
    /// openKey and a save task using only the first extension under saveKey, then starts the dialog
    /// thread. Each pair needs at least one extension, because exts[0] is read. The dialogs edit
    /// the directory, name and extension fields by ref, and their callbacks set only the full path,
    /// the flags and the log state; after the dialog call, closing the dim window and saving the
    /// path are flagged for OnUpdateUI.
    /// </summary>
    protected void _InitializeDialogThread(params WinformThread.KeyExtensionPair[] keps)
    {
        _winformThread = new WinformThread();

        foreach (WinformThread.KeyExtensionPair kep in keps)
        {
            string[] exts = kep.extensions;

            _winformThread.taskList.Add(kep.openKey, new WinformThread.Task()
            {
                onOpenDialog = () =>
                {
                    DialogHelper.OpenOpenFileDialog
                    (
                        ref _fileDirectory,
                        ref _fileName,
                        ref _selectedExtension,
                        (filePath) =>
                        {
                            //[OnSuccess]
                            _fileFullPath = filePath;
                            _doStartAsyncMethod = true;
                            _openLog = LogState.Success;
                        },
                        (filePath) =>
                        {
                            //[OnCancel]
                            _doCancelAsyncMethod = true;
                            _openLog = LogState.Cancel;
                        },
                        () =>
                        {
                            //[OnFail]
                            _doFailAsyncMethod = true;
                            _openLog = LogState.Fail;
                        },
                        exts
                    );

                    _doCloseDim = true;
                    _doUpdateDialogPath = true;
                }
            });

            _winformThread.taskList.Add(kep.saveKey, new WinformThread.Task()
            {
                onOpenDialog = () =>
                {
                    DialogHelper.OpenSaveFileDialog
                    (
                        ref _fileDirectory,
                        ref _fileName,
                        ref _selectedExtension,
                        (filePath) =>
                        {
                            //[OnSuccess]
                            _fileFullPath = filePath;
                            _doStartAsyncMethod = true;
                            _saveLog = LogState.Success;
                        },
                        (filePath) =>
                        {
                            //[OnCancel]
                            _doCancelAsyncMethod = true;
                            _saveLog = LogState.Cancel;
                        },
                        () =>
                        {
                            //[OnFail]
                            _doFailAsyncMethod = true;
                            _saveLog = LogState.Fail;
                        },
                        new string[] { exts[0] }
                    );

                    _doCloseDim = true;
                    _doUpdateDialogPath = true;
                }
            });
        }

        _winformThread.StartDialogThread();
    }
    /// <summary>
    /// Clears the field after killing the thread, so a second call does nothing.
    /// </summary>
    protected void _KillWinformThread()
    {
        if (_winformThread != null)
        {
            _winformThread.Kill();
            _winformThread = null;
        }
    }

    /// <summary>
    /// The key must have been registered by _InitializeDialogThread. This method dims the screen,
    /// opens the dialog and waits in a coroutine for its result.
    /// </summary>
    protected void _OpenWinform(string key, Action okAction, Action cancelAction)
    {
        dimWindow.Open();
        _winformThread.taskList[key].OpenDialog();
        StartCoroutine(_CheckAndAsyncAction(okAction, cancelAction));
    }
    /// <summary>
    /// Polls once per frame until a dialog callback raises one of the three flags, then runs
    /// okAction on success or cancelAction on cancel; a failure only clears its flag, so neither
    /// action runs. The flags are shared by all dialogs and are cleared here once handled.
    /// </summary>
    private IEnumerator _CheckAndAsyncAction(Action okAction, Action cancelAction)
    {
        while (!_doStartAsyncMethod && !_doCancelAsyncMethod && !_doFailAsyncMethod)
        {
            yield return null;
        }

        if (_doStartAsyncMethod)
        {
            _doStartAsyncMethod = false;
            if (okAction != null)
                okAction();
        }

        if (_doCancelAsyncMethod)
        {
            _doCancelAsyncMethod = false;

            if (cancelAction != null)
                cancelAction();
        }

        if (_doFailAsyncMethod)
        {
            _doFailAsyncMethod = false;
        }
    }
    /// <summary>
    /// Restores the last dialog directory saved by OnUpdateUI unless a directory is already set, as
    /// happens after a command-line path.
    /// </summary>
    private void _ResetFileDialogPath()
    {
        if (string.IsNullOrEmpty(_fileDirectory))
            _fileDirectory = PlayerPrefs.GetString("dialogPathKey");
    }
    #endregion

    #region Debug, Log
    /// <summary>
    /// Localizes the message key first. When the main instance has no logger, the message is shown
    /// as a toast for 2 s for Notice and Error, or 4 s for the Long variants. With a logger, it
    /// becomes a logger entry, and Long and short types look the same. Notices play the Notice
    /// sound and errors play the Warning sound.
    /// </summary>
    public static void Log(LogType type, string message, bool centerAlignment = true)
    {
        message = SingletonBase<Localization>.Instance.Get(message);
        UILogger3 logger = SingletonBase<GUIMainBase>.Instance.logger;
        if (logger == null)
        {
            switch (type)
            {
                case LogType.Notice:
                    UIToastWindow.Option(centerAlignment);
                    UIToastWindow.MakeToast(_noticeLogColor, _noticeTag, message, 2f);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Notice); break;
                case LogType.Error:
                    UIToastWindow.Option(centerAlignment);
                    UIToastWindow.MakeToast(_errorLogColor, _errorTag, message, 2f);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Warning); break;
                case LogType.NoticeLong:
                    UIToastWindow.Option(centerAlignment);
                    UIToastWindow.MakeToast(_noticeLogColor, _noticeTag, message, 4f);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Notice); break;
                case LogType.ErrorLong:
                    UIToastWindow.Option(centerAlignment);
                    UIToastWindow.MakeToast(_errorLogColor, _errorTag, message, 4f);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Warning); break;
            }
        }
        else
        {
            switch (type)
            {
                case LogType.Notice:
                case LogType.NoticeLong:
                    logger.Log(_noticeLogColor, _noticeTag, message);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Notice); break;
                case LogType.Error:
                case LogType.ErrorLong:
                    logger.Log(_errorLogColor, _errorTag, message);
                    UIAudioManager.PlaySound(UIAudioManager.SoundType.Warning); break;
            }
        }
    }
    /// <summary>
    /// Empties the logger's list when a logger is assigned; toasts are not affected.
    /// </summary>
    public static void ClearLog()
    {
        UILogger3 logger = SingletonBase<GUIMainBase>.Instance.logger;
        if (logger != null)
            logger.list.Clear();
    }
    #endregion
}
