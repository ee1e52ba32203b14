/// <summary>
/// Forwards input on a list's background to its items root. A press stops scrolling and takes key
/// focus, hovering takes hover focus, and the wheel scrolls the list unless Ctrl is held.
/// </summary>
public class UIItemsRootBackground : UIStateButton
{
    public UIItemsRootBase itemsRootControl;

    protected override void OnPress(bool pressed)
    {
        base.OnPress(pressed);
        if (pressed)
        {
            itemsRootControl.StopScrolling();
            itemsRootControl.KeyFocus();
        }
    }

    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        if (hovered)
        {
            itemsRootControl.HoverFocus();
        }
    }

    protected override void OnScroll(float delta)
    {
        base.OnScroll(delta);

        if (!GUIMainBase.IsPressCtrl)
        {
            itemsRootControl.Scroll(delta);
        }
    }
}
