/*
 * Makes a list of toggle buttons act as one radio group whose value is the checked button's index.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRadioButtonWindow : Window
{
    public List<UIToggleButton> radioButtons;

    public UIRadioButtonWindow()
    {
    }

    protected override void Awake()
    {
        base.Awake();

        if (Application.isPlaying)
        {
            _RegisterBtnControl();
        }
    }

    private void _RegisterBtnControl()
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            UIToggleButton bt = radioButtons[i];
            // bt is declared inside the loop, so each lambda keeps its own button. Clicking a
            // checked button does nothing.
            bt.onClick = () =>
            {
                if (!bt.IsChecked)
                {
                    bt.IsChecked = true;

                    SetValue(radioButtons.IndexOf(bt));
                }
            };
        }
    }

    public void SetValue(int idx)
    {
        for (int i = 0; i < radioButtons.Count; i++)
        {
            UIToggleButton bt = radioButtons[i];

            // Callbacks are muted around each change, so SetValue never triggers click handling.
            bt.IgnoreCallback = true;
            bt.IsChecked = (idx == i) ? true : false;
            bt.IgnoreCallback = false;
        }
    }

    public int GetValue()
    {
        // Returns -1 while the window is closed or when no button is checked.
        if (!IsOpened) return -1;

        for (int i = 0; i < radioButtons.Count; i++)
        {
            UIToggleButton bt = radioButtons[i];

            if (bt.IsChecked)
                return i;
        }

        return -1;
    }
}
