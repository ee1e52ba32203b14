/*
 * A button that shows hover and press states: hovering sets MouseOvered unless the button is held,
 * leaving returns to Idle only from MouseOvered, and any release returns to Idle. With key focus
 * and arrow keys enabled, left and right tab between controls.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICommonButton : UIStateButton
{
    #region Override Functions
    protected override void OnAwake()
    {
        base.OnAwake();
        if (useKeyFocus && useArrowKey)
        {
            arrowLeftKey.onProcess = _TabBackward;
            arrowRightKey.onProcess = _TabForward;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    protected override void OnClick()
    {
        base.OnClick();
    }

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        if (hovered)
        {
            // A held button stays Pressed while the pointer moves over it.
            if (EventState != ButtonState.Pressed)
            {
                EventState = ButtonState.MouseOvered;
            }
        }
        else
        {
            if (EventState == ButtonState.MouseOvered)
            {
                EventState = ButtonState.Idle;
            }
        }
    }

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);

        if (pressed)
        {
            EventState = ButtonState.Pressed;
        }
        else
        {
            EventState = ButtonState.Idle;
        }
    }
    #endregion
}
