/*
 * A row in a list driven by an items root: press, drag, scroll and hover events on the row are
 * forwarded to itemsRootControl, which chooses between drag-and-drop, scrolling and picking. The
 * row keeps its own DataListItem, reads and writes attributes by index and marks the root for a
 * redraw on each write. It can also shift its widget depths or follow a drag along the root's
 * axis.
 */
using UnityEngine;
using System;

public abstract class UIItemBase : UIStateButton
{
    [SerializeField]
    protected CachedComponentBase[] _attributes;
    /// <summary>
    /// _isDown follows the current press, _prevDown holds its value after the previous press event,
    /// and _isDragged marks drag events since the press.
    /// </summary>
    protected bool _isDown = false;
    protected bool _prevDown = false;
    protected bool _isDragged = false;

    public UIItemsRootBase itemsRootControl;
    public int testID;
    protected DataListItem _data;

    protected UIWidget[] _widgets;

    /// <summary>
    /// ItemIndex returns ItemID unless a subclass overrides one of them.
    /// </summary>
    virtual public int ItemID
    {
        get;
        set;
    }

    virtual public int ItemIndex
    {
        get
        {
            return ItemID;
        }
    }

    public bool Active
    {
        get
        {
            return CachedGameObject.activeSelf;
        }
    }

    public int AttributeCount
    {
        get
        {
            return _attributes.Length;
        }
    }

    protected Vector3 _downPosition;

    public string defaultText = "-";

    public Action onUpdateShape;
    public Action<int, object> onChangeValue;
    public bool ignoreCallback = false;

    #region Override Functions
    protected override void OnAwake()
    {
        base.OnAwake();

        // The root's double-pick callback runs only when GUIMainBase.IsMouseRight is false.
        onDoubleClick += delegate ()
        {
            if (itemsRootControl.onDoublePick != null && !GUIMainBase.IsMouseRight)
            {
                itemsRootControl.onDoublePick(this);
            }
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // 拖拽的判断
        if (_isDown)
        {
            // While held, grabbing starts once the press is older than dragThreshold; e.g.
            // downTime 10.0 and threshold 0.3 start it on any frame after 10.3, and IsGrabbing
            // keeps it from starting twice.
            if (itemsRootControl.useDragdropOrScroll && !itemsRootControl.IsGrabbing && Time.time - itemsRootControl.downTime > itemsRootControl.dragThreshold)
            {
                itemsRootControl.IsGrabbing = true;
                itemsRootControl.Drag();
            }

            if (itemsRootControl.IsScrolling)
            {
                itemsRootControl.Drag();
            }
        }
        testID = ItemID;
    }

    /// <summary>
    /// Clearing the held flag stops the per-frame drag checks once the row is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        _isDown = false;
    }
    #endregion

    #region Callback
    protected override void OnScroll(float delta)
    {
        base.OnScroll(delta);
        itemsRootControl.Scroll(delta);
    }

    protected override void OnDrag(Vector2 delta)
    {
        base.OnDrag(delta);
        _isDragged = true;
        itemsRootControl.Drag();
    }

    protected override void OnHover(bool isHover)
    {
        base.OnHover(isHover);
        if (isHover)
        {
            itemsRootControl.HoverFocus();
        }
    }

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        itemsRootControl.downTime = Time.time;
        _isDown = pressed;
        if (pressed)
        {
            itemsRootControl.HoverFocus();
            itemsRootControl.StopScrolling();
            itemsRootControl.KeyFocus();

            if (itemsRootControl.useDragdropOrScroll)
            {
                // 拖拽的目标物体应该在鼠标按下的时候激活。
                itemsRootControl.PickProcess(this);
            }

            itemsRootControl.PressDownItem(this);
        }
        else
        {
            itemsRootControl.PressUpItem();

            // 以下是没有拖拽的目标处理
            if (!itemsRootControl.useDragdropOrScroll)
            {
                // A release that follows a press of this row without any drag counts as a pick and
                // plays its sound.
                if (!_isDragged && _prevDown)
                {
                    itemsRootControl.PickProcess(this);

                    if (audioIndex < 0)
                        UIAudioManager.PlaySound(this);
                    else
                        UIAudioManager.PlaySound(audioIndex);
                }
            }

            // 状态回归
            _isDragged = false;
            itemsRootControl.IsGrabbing = false;
        }

        // The pressed look is shown for every press when the root uses the dual picker, otherwise
        // only while GUIMainBase.IsMouseLeft is true.
        if (itemsRootControl.useDualPicker || GUIMainBase.IsMouseLeft)
        {
            if (pressed)
            {
                EventState = ButtonState.Pressed;
            }
            else
            {
                EventState = ButtonState.Idle;
            }
        }

        // Recorded last so the next release still sees this press.
        _prevDown = _isDown;
    }

    /// <summary>
    /// Left empty so no click sound plays here; picks play it in OnPress instead.
    /// </summary>
    protected override void AudioEffect()
    {
    }
    #endregion

    #region Logic
    /// <summary>
    /// Reuses the same DataListItem and copies each attribute entry into it, so adding or removing
    /// entries in the caller's list later doesn't change this row.
    /// </summary>
    protected virtual void _InitData(DataListItem data)
    {
        if (_data == null)
        {
            _data = new DataListItem(data.attributes.Count);
        }

        _data.attributes.Clear();
        for (int i = 0, imax = data.attributes.Count; i < imax; ++i)
        {
            _data.attributes.Add(data.attributes[i]);
        }
    }

    public virtual void SetData(DataListItem data)
    {
        itemsRootControl.IsUpdateFrame = true;
        _InitData(data);
    }

    public virtual void SetData(int attributeIndex, object attributeData)
    {
        itemsRootControl.IsUpdateFrame = true;
        // The index must already exist in the attribute list; onChangeValue is skipped while
        // IgnoreCallback is set.
        _data.attributes[attributeIndex] = attributeData;

        if (!IgnoreCallback)
        {
            if (onChangeValue != null)
            {
                onChangeValue(attributeIndex, attributeData);
            }
        }
    }

    public virtual DataListItem GetData()
    {
        return new DataListItem(_data);
    }

    public virtual T GetData<T>(int attributeIndex)
    {
        return (T)(_data.attributes[attributeIndex]);
    }

    public void CacheWidgets()
    {
        _widgets = GetComponentsInChildren<UIWidget>();
    }

    /// <summary>
    /// Widgets are gathered from the children on first use, or again when the cache is empty, and
    /// every depth shifts by mount; e.g. mount 10 moves depths 3 and 4 to 13 and 14.
    /// </summary>
    public void AddWidgetDepth(int mount)
    {   
        if(_widgets == null || _widgets.Length == 0)
        {
            CacheWidgets();
        }
        
        for (int i = 0, imax = _widgets.Length; i < imax; ++i)
        {
            _widgets[i].depth += mount;
        }
    }

    public void UpdateDownPosition()
    {
        _downPosition = CachedTransform.localPosition;
    }

    /// <summary>
    /// Only the root's drag axis moves: the offset is added to the position saved by
    /// UpdateDownPosition, and the other axes keep their current values.
    /// </summary>
    public virtual void DragPosition(Vector2 dragMount)
    {
        switch (itemsRootControl.direction)
        {
            case UIItemsRootBase.Direction.Horizontal:
                CachedTransform.localPosition = new Vector3(_downPosition.x + dragMount.x, CachedTransform.localPosition.y, CachedTransform.localPosition.z);
                break;
            case UIItemsRootBase.Direction.Vertical:
                CachedTransform.localPosition = new Vector3(CachedTransform.localPosition.x, _downPosition.y + dragMount.y, CachedTransform.localPosition.z);
                break;
        }
    }

    public Vector3 GetDeltaPosition()
    {
        return CachedTransform.localPosition - _downPosition;
    }

    public virtual void Paste(DataListItem data)
    {
        SetData(data);
    }

    public CachedComponentBase GetRowWidget(int idx)
    {
        return _attributes[idx];
    }
    #endregion


    #region Overrideable
    public override void UpdateShape()
    {
        base.UpdateShape();
        if (onUpdateShape != null)
        {
            onUpdateShape();
        }
    }
    #endregion
}
