/*
 * Base for clickable widgets: it holds the public callbacks other code assigns (click, press,
 * drag, scroll) and the tooltip settings, and receives input messages such as OnPress, OnDrag and
 * OnTooltip. Subclasses override those handlers and decide when each callback fires; here only
 * OnDrag invokes its callback directly.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public abstract class UIButtonBase : UIControlBase
{
    /// <summary>
    /// Shared by all buttons: the last one pressed while it was itself the raycast hit, and a hook
    /// that runs on each such press.
    /// </summary>
    public static UIButtonBase lastPressed;
    public static Action onPressOne;

    public string tooltipText = null;
    public bool isLongTooltip = false;

    public Action onClick = null;
    public Action onDoubleClick = null;
    public Action onPressDown = null;
    public Action onPressUp = null;
    public Action<Vector2> onDrag = null;
    public Action<float> onScroll = null;

    protected bool _currentPressed = false;

    protected BoxCollider _collider;

    public Vector2 ClickSize
    {
        get
        {
            return BoxCollider.size;
        }
    }

    /// <summary>
    /// Looks up the component's collider as a BoxCollider once and reuses it afterwards.
    /// </summary>
    public BoxCollider BoxCollider
    {
        get
        {
            if (_collider == null)
            {
                _collider = collider as BoxCollider;
            }
            return _collider;
        }
    }

    #region Override Functions
    protected override void OnAwake()
    {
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
    #endregion

    #region Callback
    protected virtual void OnPress(bool pressed)
    {
        // Only a press whose last hit collider sits on this very transform counts, not one that
        // hit a child.
        if (pressed && UICamera.lastHit.collider.transform == CachedTransform)
        {
            lastPressed = this;
            if (onPressOne != null)
                onPressOne();
        }
    }

    protected virtual void OnDrag(Vector2 dragMount)
    {
        if (onDrag != null)
        {
            onDrag(dragMount);
        }
    }

    protected virtual void OnHover(bool hovered)
    {
    }

    protected virtual void OnScroll(float mount)
    {
    }

    protected virtual void OnClick()
    {
    }

    protected virtual void OnDoubleClick()
    {
    }

    protected virtual void OnTooltip(bool show)
    {
        if (show)
        {
            TooltipProcess(tooltipText);
        }
        else
        {
            TooltipProcess(null);
        }
    }
    
    protected virtual void TooltipProcess(string text, Vector2 mousePos)
    {
        UITooltip.ShowText(CachedGameObject, text, mousePos);
    }

    protected void TooltipProcess(string text)
    {
        TooltipProcess(text, Input.mousePosition);
    }
    #endregion

}
