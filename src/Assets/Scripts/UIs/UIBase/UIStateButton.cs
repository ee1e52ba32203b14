/*
 * Gives buttons three independent states (idle, hovered or pressed; enabled or disabled; no
 * selection, first or second) and redraws through UpdateShape whenever any of them changes. Clicks
 * are accepted only when enabled, outside multi-touch and for buttons without a long tooltip. Each
 * accepted click plays a sound, runs onClick and stores its screen position, and a double click is
 * honored only if the two stored positions are close. Press and scroll events run their callbacks
 * after the base handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public abstract class UIStateButton : UIButtonBase
{
    /// <summary>
    /// A negative value makes AudioEffect pass the button itself to UIAudioManager; otherwise this
    /// index is passed.
    /// </summary>
    public int audioIndex = -1;
    /// <summary>
    /// Code that changes values without wanting change callbacks sets this; UIItemBase.SetData and
    /// UIToggleButton.IsChecked check it.
    /// </summary>
    public bool IgnoreCallback { get; set; }
    public ColorController colorController = null;
    public List<ColorController> labelColorControllers = null;
    public UILabel label = null;
    /// <summary>
    /// Skin name passed to the button's ColorController with each state.
    /// </summary>
    public string skinColor = "";
    public string labelSkinColor = "";
    /// <summary>
    /// Color keys for labels, used when labelSkinColor is empty.
    /// </summary>
    public string labelColorKeyDisable = "dim01";
    public string labelColorKeyEnable = "white";

    /// <summary>
    /// Screen positions of the latest accepted clicks, at most two.
    /// </summary>
    private Queue<Vector2> clickQueue = new Queue<Vector2>();

    [SerializeField]
    private ButtonState _eventState = ButtonState.Idle;

    /// <summary>
    /// Setting the same value does nothing, while a new value redraws through UpdateShape; the
    /// enabled and selected states below behave the same way.
    /// </summary>
    public ButtonState EventState
    {
        get
        {
            return _eventState;
        }
        set
        {
            if (_eventState != value)
            {
                _eventState = value;
                UpdateShape();
            }
        }
    }

    [SerializeField]
    private EnableState _enableState = EnableState.Enabled;

    protected EnableState EnabledState
    {
        get
        {
            return _enableState;
        }
        set
        {
            if (_enableState != value)
            {
                _enableState = value;
                UpdateShape();
            }
        }
    }


    [SerializeField]
    private SelectedState _focusState;

    public SelectedState SelectedState
    {
        get
        {
            return _focusState;
        }
        set
        {
            if (_focusState != value)
            {
                _focusState = value;
                UpdateShape();
            }
        }
    }

    /// <summary>
    /// True only when the component is enabled and the state says Enabled; setting it changes only
    /// the state, not the component.
    /// </summary>
    public override bool IsEnabled
    {
        get
        {
            return enabled && EnabledState == EnableState.Enabled;
        }
        set
        {
            EnabledState = value ? EnableState.Enabled : EnableState.Disabled;
        }
    }

    protected bool _UseLabelSkinColor
    {
        get
        {
            return !string.IsNullOrEmpty(labelSkinColor);
        }
    }

    /// <summary>
    /// Returning to Idle on disable keeps a pressed or hovered look from staying on after the
    /// button is enabled again.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        if (EventState != ButtonState.Idle)
            EventState = ButtonState.Idle;
    }

    protected override void OnPress(bool pressed)
    {
        // Key focus moves to this button before the press is handled.
        KeyFocus();
        base.OnPress(pressed);
        if (pressed)
        {
            // onPressDown and onPressUp run even while the button is disabled.
            if (onPressDown != null)
            {
                onPressDown();
            }
        }
        else
        {
            if (onPressUp != null)
            {
                onPressUp();
            }
        }
    }

    protected override void OnScroll(float mount)
    {
        base.OnScroll(mount);
        if (onScroll != null)
        {
            onScroll(mount);
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        // Clicks during multi-touch are ignored entirely, including for double-click tracking.
        if (!Root3D.IsMultiTouching)
        {
            if (IsEnabled && !isLongTooltip)
            {
                // Only the newest two positions are kept; e.g. after clicks at A, B and C the
                // queue holds B and C.
                clickQueue.Enqueue(ScreenResolution.LastScreenPosition);
                while (clickQueue.Count > 2)
                {
                    clickQueue.Dequeue();
                }


                AudioEffect();
                if (onClick != null)
                {
                    onClick();
                }
            }
        }
    }

    protected override void OnDoubleClick()
    {
        base.OnDoubleClick();

        // Both stored clicks are consumed, so another double click needs two new clicks. The limit
        // is 10 on computers and 50 elsewhere; clicks at (100,100) and (106,108) are 10 apart and
        // pass only on other platforms.
        if (clickQueue.Count >= 2)
        {
            var v1 = clickQueue.Dequeue();
            var v2 = clickQueue.Dequeue();
            var d = Vector2.Distance(v1, v2);
            if ( d < (PlatformPluginsManager.IsComputer?10:50))
            {
                if (onDoubleClick != null)
                {
                    onDoubleClick();
                }
            }
        }
    }

    #region Override Functions
    protected virtual void AudioEffect()
    {
        if(audioIndex<0)
        UIAudioManager.PlaySound(this);
        else
            UIAudioManager.PlaySound(audioIndex);
    }
    #endregion

    #region Overrideable
    /// <summary>
    /// Adds the label's own ColorController to the label list only if it is not already there, so
    /// refreshing again doesn't add it twice, then redraws.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        if (label != null)
        {
            var colorCom = label.GetComponent<ColorController>();
            if (colorCom != null)
            {
                if (!labelColorControllers.Contains(colorCom))
                    labelColorControllers.Add(colorCom);
            }
        }

        UpdateShape();
    }

    /// <summary>
    /// Disabled wins over everything: the button and labels get disabled colors. Otherwise hover
    /// and press choose the colors first, and only an idle button shows its selection, Selected1 as
    /// Highlight2 and Selected2 as Highlight3. Labels use labelSkinColor states when it is set, or
    /// otherwise one color key whatever the state.
    /// </summary>
    public virtual void UpdateShape()
    {
        if (EnabledState == EnableState.Disabled)
        {
            if (colorController != null)
            {
                colorController.SetSkinColor(skinColor, ColorController.State.Disabled);
            }

            if (labelColorControllers != null)
            {
                if (_UseLabelSkinColor)
                {
                    for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                    {
                        var lcc = labelColorControllers[i];
                        lcc.SetSkinColor(labelSkinColor, ColorController.State.Disabled);
                    }
                }
                else
                {
                    for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                    {
                        var lcc = labelColorControllers[i];
                        lcc.SetColorKey(labelColorKeyDisable);
                    }
                }
            }
        }
        else
        {
            if (labelColorControllers != null)
            {
                if (_UseLabelSkinColor)
                {
                    if (EventState == ButtonState.MouseOvered)
                    {
                        for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                        {
                            var lcc = labelColorControllers[i];
                            lcc.SetSkinColor(labelSkinColor, ColorController.State.MouseOvered);
                        }
                    }
                    else if (EventState == ButtonState.Pressed)
                    {
                        for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                        {
                            var lcc = labelColorControllers[i];
                            lcc.SetSkinColor(labelSkinColor, ColorController.State.Pressed);
                        }
                    }
                    else if (EventState == ButtonState.Idle)
                    {
                        if(SelectedState == SelectedState.Selected1)
                        {
                            for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                            {
                                var lcc = labelColorControllers[i];
                                lcc.SetSkinColor(labelSkinColor, ColorController.State.Highlight2);
                            }
                        }
                        else if(SelectedState == SelectedState.Selected2)
                        {
                            for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                            {
                                var lcc = labelColorControllers[i];
                                lcc.SetSkinColor(labelSkinColor, ColorController.State.Highlight3);
                            }
                        }
                        else
                        {
                            for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                            {
                                var lcc = labelColorControllers[i];
                                lcc.SetSkinColor(labelSkinColor, ColorController.State.Enabled);
                            }
                        }                        
                    }
                }
                else
                {
                    for (int i = 0, imax = labelColorControllers.Count; i < imax; ++i)
                    {
                        var lcc = labelColorControllers[i];
                        lcc.SetColorKey(labelColorKeyEnable);
                    }
                }
            }

            // A button without a color controller changes only its labels.
            if (colorController != null)
            {
                if (EventState == ButtonState.MouseOvered)
                {
                    colorController.SetSkinColor(skinColor, ColorController.State.MouseOvered);
                }
                else if (EventState == ButtonState.Pressed)
                {
                    colorController.SetSkinColor(skinColor, ColorController.State.Pressed);
                }
                else if (EventState == ButtonState.Idle)
                {
                    if (SelectedState == SelectedState.Selected1)
                    {
                        colorController.SetSkinColor(skinColor, ColorController.State.Highlight2);
                    }
                    else if (SelectedState == SelectedState.Selected2)
                    {
                        colorController.SetSkinColor(skinColor, ColorController.State.Highlight3);
                    }
                    else
                    {
                        colorController.SetSkinColor(skinColor, ColorController.State.Enabled);
                    }
                }
            }
        }
    }
    #endregion
}
