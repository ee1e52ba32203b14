/*
 * The base class for NGUI controls. It turns NGUI's OnHover, OnPress, OnDrag and OnScroll messages
 * into overridable hooks. Each Update compares Selected with the previous frame's PrevSelected and
 * calls Select or Deselect once on each change. Awake forwards to OnAwake, which subclasses
 * override.
 */
using UnityEngine;

public abstract class RNguiBase : CachedComponentBase
{
    public virtual bool Selected
    {
        get
        {
            return UICamera.selectedObject == CachedGameObject;
        }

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
        }
    }

    public virtual bool PrevSelected
    {
        get;
        set;
    }

    private bool _started = false;
    private bool _highlighted = false;
    /// <summary>
    /// Set by a press and cleared by a drag, so Release runs on button-up only when no drag
    /// happened after the press.
    /// </summary>
    private bool _prevPress;

    protected void Awake()
    {
        OnAwake();
    }

    protected void Start()
    {
        _started = true;
    }

    protected virtual void Update()
    {
        if (Selected && PrevSelected == false)
        {
            Select();
        }

        if (Selected == false && PrevSelected)
        {
            Deselect();
        }

        // Stored after the checks, so Deselect still sees PrevSelected as true.
        PrevSelected = Selected;
    }

    protected void OnHover(bool isOver)
    {
        if (enabled)
        {
            if (isOver)
            {
                MouseOver();
            }
            else
            {
                MouseOut();
            }
            _highlighted = isOver;
        }
    }

    protected void OnPress(bool isPressed)
    {
        if (enabled)
        {
            if (isPressed)
            {
                Press();
                _prevPress = true;
            }
            else if (_prevPress)
            {
                Release();
            }
        }
    }

    protected void OnDrag(Vector2 delta)
    {
        _prevPress = false;
        Drag(delta);
    }

    protected void OnScroll(float delta)
    {
        Scroll(delta);
    }

    protected virtual void Scroll(float delta)
    {
    }

    protected virtual void Drag(Vector2 delta)
    {
    }

    protected virtual void OnAwake()
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // If the control was highlighted when it was disabled, hover is checked again on enable so
        // MouseOver or MouseOut matches the pointer. _started skips this before Start has run.
        if (_started && _highlighted)
        {
            OnHover(UICamera.IsHighlighted(CachedGameObject));
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public virtual void Select() {}
    protected virtual void Deselect() {}

    protected virtual void OnClick() {}
    protected virtual void OnDoubleClick() {}

    protected virtual void MouseOut() {}
    protected virtual void MouseOver() {}
    protected virtual void Release() {}
    protected virtual void Press() {}

    protected virtual void OnChangeResolution() { }

}
