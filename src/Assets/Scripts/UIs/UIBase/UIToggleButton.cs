/*
 * A two-state toggle built on the selection state: Selected2 means checked and Selected1
 * unchecked. Refresh caches the original scales of the on and off shape objects and turns
 * Deselected into unchecked. _UpdateToggleShape then shows one group at its cached scale and hides
 * the other by scaling it and disabling its sprites, and it runs again on every shape update.
 * Clicks flip the state only when autoChangeState is set.
 */
using UnityEngine;
using System;

public class UIToggleButton : UIStateButton
{
    /// <summary>
    /// When false, clicks leave IsChecked alone and code must set it.
    /// </summary>
    public bool autoChangeState = false;
    public GameObject[] onStateShapes;
    public GameObject[] offStateShapes;
    /// <summary>
    /// Filled by Refresh and indexed in step with the shape arrays, so Refresh must run after those
    /// arrays change and before shapes are shown.
    /// </summary>
    public Vector3[] cacheOnShapeScales;
    public Vector3[] cacheOffShapeScales;

    public bool IsChecked
    {
        get
        {
            return SelectedState == SelectedState.Selected2;
        }

        // onCheck runs on every set, even when the value is unchanged, unless IgnoreCallback is
        // set.
        set
        {
            if (value)
            {
                SelectedState = SelectedState.Selected2;
            }
            else
            {
                SelectedState = SelectedState.Selected1;
            }

            if (IgnoreCallback)
                return;

            if (onCheck != null)
            {
                onCheck(value);
            }
        }
    }
    public Action<bool> onCheck;

    /// <summary>
    /// Sets the state without running onCheck, then turns callbacks back on.
    /// </summary>
    public void CheckIgnoreCallback(bool isChecked)
    {
        IgnoreCallback = true;
        IsChecked = isChecked;
        IgnoreCallback = false;
    }

    public override void Refresh()
    {
        base.Refresh();
        cacheOnShapeScales = new Vector3[onStateShapes.Length];
        cacheOffShapeScales = new Vector3[offStateShapes.Length];
        for (int i = 0, imax = onStateShapes.Length; i < imax; ++i)
        {
            cacheOnShapeScales[i] = onStateShapes[i].transform.localScale;
        }

        for (int i = 0, imax = offStateShapes.Length; i < imax; ++i)
        {
            cacheOffShapeScales[i] = offStateShapes[i].transform.localScale;
        }


        // A toggle doesn't stay Deselected after Refresh; it starts unchecked.
        if (SelectedState == SelectedState.Deselected)
        {
            SelectedState = SelectedState.Selected1;
        }

        _UpdateToggleShape();
    }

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

    protected override void OnStart()
    {
        base.OnStart();

        _UpdateToggleShape();
    }

    /// <summary>
    /// Unlike UICommonButton, hovering replaces even the Pressed state.
    /// </summary>
    protected override void OnHover(bool hovered)
    {
        base.OnHover(hovered);
        if (hovered)
        {
            EventState = ButtonState.MouseOvered;
        }
        else
        {
            EventState = ButtonState.Idle;
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (!Root3D.IsMultiTouching)
        {
            if (IsEnabled && !isLongTooltip && autoChangeState)
            {
                IsChecked = !IsChecked;
            }
        }
    }

    public override void UpdateShape()
    {
        base.UpdateShape();
        _UpdateToggleShape();
    }
    #endregion

    private void _UpdateToggleShape()
    {
        // Edit mode skips this so shapes keep their authored scales in the scene.
        if (!Application.isPlaying)
        {
            return;
        }

        // A Deselected state changes no shape.
        if (SelectedState == SelectedState.Selected2)
        {
            for (int i = 0, imax = onStateShapes.Length; i < imax; ++i)
            {
                onStateShapes[i].transform.localScale = cacheOnShapeScales[i];
                var s = onStateShapes[i].GetComponent<UISprite>();
                if (s != null)
                {
                    s.enabled = true;
                }
            }

            for (int i = 0, imax = offStateShapes.Length; i < imax; ++i)
            {
                // Hidden shapes take hideSizeVector as their scale and have their sprites
                // disabled.
                offStateShapes[i].transform.localScale = hideSizeVector;
                var s = offStateShapes[i].GetComponent<UISprite>();
                if (s != null)
                {
                    s.enabled = false;
                }
            }
        }
        else if (SelectedState == SelectedState.Selected1)
        {
            for (int i = 0, imax = onStateShapes.Length; i < imax; ++i)
            {
                onStateShapes[i].transform.localScale = hideSizeVector;
                var s = onStateShapes[i].GetComponent<UISprite>();
                if (s != null)
                {
                    s.enabled = false;
                }
            }

            for (int i = 0, imax = offStateShapes.Length; i < imax; ++i)
            {
                offStateShapes[i].transform.localScale = cacheOffShapeScales[i];
                var s = offStateShapes[i].GetComponent<UISprite>();
                if (s != null)
                {
                    s.enabled = true;
                }
            }
        }
    }
}
