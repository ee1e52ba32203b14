/*
 * Base for UI controls: it forwards Unity's lifecycle calls to abstract hooks and reads focus,
 * openness and size through an optional background sprite and an owning window. It also moves key
 * focus on Tab along a prev/next chain. Awake wires the Tab key processor to _TabKeyProcess, which
 * uses Shift to choose the forward or backward walk. Both walks update the shared
 * ItemsRootFocuser.keyFocused stack. They try the explicit chain first, then opened controls above
 * the dim layer, and finally fall back to this control. After focus moves, an items root with
 * nothing picked gets its first item selected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using SybeVel;

/// <summary>
/// UIControl 의 기반 클래스 이며 클래스 단위 포커스 관리, 키보드 컨트롤, 자주 사용하는 프로퍼티 들을 제공 합니다.
/// </summary>
[ExecuteInEditMode]
public abstract class UIControlBase : CachedComponentBase
{
    protected const float PressingThresholdTab = 0.5f;
    /// <summary>
    /// This is a near-zero scale that hides a control without deactivating it; converting from
    /// Vector2 gives z = 0.
    /// </summary>
    public static readonly Vector3 hideSizeVector = Vector2.one * 0.00001f;

    #region Components

    /// <summary>
    /// This is filled on the first read of Parent; reparenting the object later does not change the
    /// cached value.
    /// </summary>
    private Transform _parent;

    #endregion

    #region Members

    /// <summary>
    /// This is a one-shot request: Update clears it and then runs OnRefresh once.
    /// </summary>
    public bool refreshNow = false;
    public Window window;	// 특정 윈도우에 속하지 않는다면 null. 가장 가까운 부모중 Window 를 찾습니다.
    /// <summary>
    /// When set, IsFocused and Size use this sprite's object in place of the control's own.
    /// </summary>
    public UISprite background;
    public bool useArrowKey = true;
    public bool usePageKey = true;
    /// <summary>
    /// This gates both KeyFocus and KeyLastFocus, so controls that leave it false never enter the
    /// key focus stack through them.
    /// </summary>
    public bool useKeyFocus = false;
    /// <summary>
    /// Only tabKey gets a handler, added in Awake; the arrow and page processors start with no
    /// onProcess.
    /// </summary>
    public KeyInputProcessor tabKey = new KeyInputProcessor(KeyCode.Tab);
    public KeyInputProcessor arrowUpKey = new KeyInputProcessor(KeyCode.UpArrow);
    public KeyInputProcessor arrowDownKey = new KeyInputProcessor(KeyCode.DownArrow);
    public KeyInputProcessor arrowLeftKey = new KeyInputProcessor(KeyCode.LeftArrow);
    public KeyInputProcessor arrowRightKey = new KeyInputProcessor(KeyCode.RightArrow);
    public KeyInputProcessor pageUpKey = new KeyInputProcessor(KeyCode.PageUp);
    public KeyInputProcessor pageDownKey = new KeyInputProcessor(KeyCode.PageDown);

    /// <summary>
    /// These are hand-linked neighbours for Tab; a null link ends the chain in that direction.
    /// </summary>
    public UIControlBase prev = null;
    public UIControlBase next = null;
    #endregion

    #region Properties

    public Transform Parent
    {
        get
        {
            if (_parent == null)
            {
                _parent = CachedTransform.parent;
            }

            return _parent;
        }
    }

    /// <summary>
    /// Focus means NGUI's currently selected object is this control's object, or the background's
    /// object when a background is set.
    /// </summary>
    public virtual bool IsFocused
    {
        get
        {
            if (background == null)
            {
                return UICamera.selectedObject == CachedGameObject;
            }

            return UICamera.selectedObject == background.CachedGameObject;
        }
    }

    /// <summary>
    /// 이 윈도우 또는 이 윈도우에서 가장 가까운 부모 윈도우가 IsFocused 일 경우 true, 부모 윈도우가 없다면 IsFocused 와 동일.
    /// </summary>
    public virtual bool IsFocusedWindow
    {
        get
        {
            if (window == null)
            {
                return IsFocused;
            }

            return window.IsFocused;
        }
    }

    public virtual bool IsEnabled
    {
        get
        {
            return enabled;
        }
        set
        {
            enabled = value;
        }
    }

    /// <summary>
    /// When the control belongs to a window, it counts as opened only while the window is opened
    /// and the control is active in the hierarchy.
    /// </summary>
    public virtual bool IsOpened
    {
        get
        {
            if (window == null)
            {
                return CachedGameObject.activeInHierarchy;
            }

            return window.IsOpened && CachedGameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// The local scale is used as the size; when it is read as a Vector2, z is dropped.
    /// </summary>
    public virtual Vector2 Size
    {
        get
        {
            if (background == null)
            {
                return CachedTransform.localScale;
            }

            return background.CachedTransform.localScale;
        }
    }
    #endregion

    #region Monobehaviour Methods

    protected void Awake()
    {
        // Awake runs once per instance, so the handler is added once, before the subclass hook
        // runs.
        tabKey.onProcess += _TabKeyProcess;
        OnAwake();
    }

    protected void Start()
    {
        OnStart();
    }

    protected void Update()
    {
        if (enabled == false)
        {
            return;
        }

        if (refreshNow)
        {
            // The flag is cleared before OnRefresh, so setting it again during the refresh
            // schedules another refresh for the next frame.
            refreshNow = false;
            OnRefresh();
        }

        OnUpdate();
    }

    protected void LateUpdate()
    {
        OnLateUpdate();
    }

    #endregion

    #region Methods

    protected abstract void OnAwake();

    protected abstract void OnStart();

    protected abstract void OnUpdate();

    protected abstract void OnLateUpdate();

    protected virtual void OnRefresh()
    {
        Refresh();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // With the default IsEnabled this is true, since OnEnable runs while the component is
        // enabled. The control then moves to the last slot of the focus stack.
        if (IsEnabled)
        {
            KeyLastFocus();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    protected virtual void OnDrawGizmos()
    {
    }

    /// <summary>
    /// window 프로퍼티 를 재 설정합니다.
    /// </summary>
    public virtual void Refresh()
    {
        // The owning window is looked up again only in edit mode; in play mode it stays as
        // assigned.
        if (Application.isPlaying == false)
        {
            window = Window.FindWindow(CachedTransform);
        }
    }

    public virtual void KeyFocus()
    {
        if (useKeyFocus)
        {
            ItemsRootFocuser.keyFocused.Current = this;
        }
    }

    public void KeyLastFocus()
    {
        if (useKeyFocus)
        {
            ItemsRootFocuser.keyFocused.MoveLast(this);
        }
    }

    protected virtual void _TabKeyProcess()
    {
        if (GUIMainBase.IsPressShift == false)
        {
            _TabForward();
        }
        else
        {
            _TabBackward();
        }
    }

    /// <summary>
    /// Stage one follows the next chain. If the direct neighbour is usable, the current entry is
    /// first moved to the end of the stack and the neighbour becomes current. If not, the chain is
    /// walked until a control that is both opened and enabled is found. That deeper walk does not
    /// move the old entry.
    /// </summary>
    protected void _TabForward()
    {
        var stack = ItemsRootFocuser.keyFocused;
        bool find = false;

        if (next != null)
        {
            if (next.IsOpened && next.IsEnabled)
            {
                stack.MoveLast(stack.Current); // Back up
                stack.Current = next;
                find = true;
            }
            else
            {
                var c = next;
                while (c.next != null)
                {
                    c = c.next;
                    if (c.IsOpened && c.IsEnabled)
                    {
                        stack.Current = c;
                        find = true;
                        break;
                    }
                }
            }
        }

        if (find == false)
        {
            // When the chain gives nothing, the stack advances. The candidates are then the opened
            // controls above the dim layer, other than this one.
            stack.Next();
            Window.TrimDimWindow();

            var temp = stack.GetData().FindAll((c) => c.IsOpened && Window.IsOverTheDim(c) && c != this);
            if (temp != null && temp.Count > 0)
            {
                var r = temp.Find((c) => c.prev == this);
                if (r != null)  // up == this, is trimmged by dim window
                {
                    while (r != null)
                    {
                        if (r.IsOpened && r.IsEnabled)
                        {
                            stack.Current = r;
                            find = true;
                            break;
                        }

                        r = r.next;

                    }
                }
                else
                {
                    // With no candidate linked back to this control, the first candidate whose
                    // prev lies outside the candidate set is chosen. This is where a chain enters
                    // the visible layer.
                    for (int i = 0; i < temp.Count; i++)
                    {
                        if (temp[i].prev != null && !temp.Contains(temp[i].prev))
                        {
                            stack.Current = temp[i];
                            find = true;
                            break;
                        }
                    }
                }
            }
        }


        if (find == false)
        {
            // This is the last resort: focus stays on this control and a warning is logged.
            stack.Current = this;
            Debug.LogWarning("Not FIND : " + this);

        }

        // If focus landed on an items root with nothing picked, its cleared selection starts at
        // index 0.
        var root = GUIMainBase.FindCurrentKeyFocus() as UIItemsRootControl;
        if (root != null && root.IsPicked == false)
        {
            root.ResetPickedItems();
            root.Pick(0, SelectedState.Selected1, true);
        }
    }

    /// <summary>
    /// Mirrors _TabForward with prev and next swapped. Here the backed-up current entry moves to
    /// the front of the stack instead of the end.
    /// </summary>
    protected void _TabBackward()
    {
        var stack = ItemsRootFocuser.keyFocused;

        bool find = false;
        if (prev != null)
        {
            if (prev.IsOpened && prev.IsEnabled)
            {
                stack.MoveFirst(stack.Current); // Back up
                stack.Current = prev;
                find = true;
            }
            else
            {
                var c = prev;
                while (c.prev != null)
                {
                    c = c.prev;
                    if (c.IsOpened && c.IsEnabled)
                    {
                        stack.Current = c;
                        find = true;
                        break;
                    }
                }
            }
        }


        if (find == false)
        {
            stack.Prev();
            Window.TrimDimWindow();

            var temp = stack.GetData().FindAll((c) => c.IsOpened && Window.IsOverTheDim(c) && c != this);
            if (temp != null && temp.Count > 0)
            {
                // A candidate whose next is this control is the nearest one behind it. From there
                // the walk runs backward through prev links to the first usable control.
                var r = temp.Find((c) => c.next == this);
                if (r != null)
                {
                    while (r != null)
                    {
                        if (r.IsOpened && r.IsEnabled)
                        {
                            stack.Current = r;
                            find = true;
                            break;
                        }

                        r = r.prev;
                    }
                }
                else
                {
                    for (int i = 0; i < temp.Count; i++)
                    {
                        if (temp[i].next != null && !temp.Contains(temp[i].next))
                        {
                            stack.Current = temp[i];
                            find = true;
                            break;
                        }
                    }
                }
            }
        }


        if (find == false)
        {
            stack.Current = this;
            Debug.LogWarning("Not FIND");
        }

        var root = GUIMainBase.FindCurrentKeyFocus() as UIItemsRootControl;
        if (root != null && root.IsPicked == false)
        {
            root.ResetPickedItems();
            root.Pick(0, SelectedState.Selected1, true);
        }
    }

    /// <summary>
    /// Builds one line that lists each control's name, marking O when its prev is this control and
    /// X otherwise.
    /// </summary>
    private void Log(List<UIControlBase> controls)
    {
        string str = string.Empty;

        foreach (var c in controls)
        {
            str += "(" + c.name + ":" + (c.prev == this ? "O" : "X") + "), ";
        }

        Debug.LogWarning(str);
    }
    #endregion
}
