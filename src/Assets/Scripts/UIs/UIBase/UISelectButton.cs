/*
 * A button that changes its selection on click: a left release toggles Selected1, a right release
 * toggles Selected2, and onSelect then gets the resulting state. Nothing changes during
 * multi-touch or while disabled, and hovering has no effect.
 */
using UnityEngine;
using System;

public class UISelectButton : UICommonButton
{

    #region Property
    public Action<SelectedState> onSelect;
    #endregion

    #region Override Functions
    protected override void OnClick()
    {
        base.OnClick();
        if (Root3D.IsMultiTouching || !IsEnabled)
            return;
        if (Input.GetMouseButtonUp(0))
        {
            // Clicking the state that is already chosen deselects it.
            if (SelectedState == SelectedState.Selected1)
                SelectedState = SelectedState.Deselected;
            else
                SelectedState = SelectedState.Selected1;
        }
        else if (Input.GetMouseButtonUp(1))
        {
            if (SelectedState == SelectedState.Selected2)
                SelectedState = SelectedState.Deselected;
            else
                SelectedState = SelectedState.Selected2;
        }

        if (onSelect != null)
            onSelect(SelectedState);
    }

    protected override void OnHover(bool hovered)
    {
    }


    #endregion
}
