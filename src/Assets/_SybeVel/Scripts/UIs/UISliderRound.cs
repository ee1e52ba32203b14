/*
 * A circular slider that turns pointer drags, scroll steps and increase/decrease calls into an
 * indicator angle and a normalized value from 0 to 1. All input ends in the Degree setter, which
 * wraps the angle, clamps it to the active arc, rotates the indicator and reports SliderValue
 * through onValueChange. MaxRange sets the arc size in degrees and drives the derived offsets, so
 * OnAwake sets it before SetRange, which reads it.
 */
using UnityEngine;
using System;

public class UISliderRound : RNguiIncreaseDecrease
{
    public UISprite maxRangeSprite;
    public UISprite rangeSprite;
    public Transform indicator;
    public UINumericInput numericInput;

    public Action<double> onValueChange;

    [UnityEngine.SerializeField]
    protected UIStateButton[] scrollChilds;

    private double _maxRange;
    private double _degree;
    private double _angleOffset = -90;

    /// <summary>
    /// Forwards selection state to the numeric input.
    /// </summary>
    public override bool Selected
    {
        get
        {
            return numericInput.selected;
        }
        set
        {
            numericInput.selected = value;
        }
    }

    public bool IgnoreCallback { get; set; }

    public double Max { get; protected set; }

    public double Min { get; protected set; }

    public double Range
    {
        get { return Max - Min; }
    }

    public double Degree
    {
        get
        {
            return _degree;
        }
        set
        {
            // The active arc after wrapping is -HalfRange to +HalfRange; outside it, the angle
            // snaps to the end on its side of the dead zone. For example, with MaxRange 270, 150
            // becomes 135 and -150 becomes -135.
            value = WrapAngle(value);

            double outOfCommonRange = MaxRange + AngleOffset;
            double inCommonRange = 0 + AngleOffset;

            if (value > outOfCommonRange)
            {
                double extraPerView = (360d - outOfCommonRange + inCommonRange) * 0.5;

                if (value < outOfCommonRange + extraPerView)
                {
                    value = outOfCommonRange;
                }
                else
                {
                    value = inCommonRange;
                }
            }
            else if (value < inCommonRange)
            {
                double extraPerView = (360d - outOfCommonRange + inCommonRange) * 0.5;

                if (value < inCommonRange - extraPerView)
                {
                    value = outOfCommonRange;
                }
                else
                {
                    value = inCommonRange;
                }
            }

            _degree = value;
            indicator.localRotation = Quaternion.Euler(0, 0, (float)_degree);

            if (IgnoreCallback == false && onValueChange != null)
                onValueChange.Invoke(SliderValue);
        }
    }

    /// <summary>
    /// Degree360 runs from 0 to MaxRange, so this is 0 to 1. With MaxRange 360, Degree 0 gives
    /// Degree360 180 and value 0.5.
    /// </summary>
    public double SliderValue
    {
        get { return Degree360 / MaxRange; }
        set { Degree360 = MaxRange * value; }
    }

    public double Degree360
    {
        // The shift 180 - DegreeOrigin equals HalfRange, which moves the arc's start to 0.
        get { return Degree + (180d - DegreeOrigin); }
        set { Degree = value - (180d - DegreeOrigin); }
    }

    public double MaxRange
    {
        get
        {
            return _maxRange;
        }
        set
        {
            _maxRange = value;
            // Fills the fraction of a full circle the arc covers and rotates it back by half,
            // centring it on the indicator's zero.
            maxRangeSprite.fillAmount = (float)(value / 360f);
            maxRangeSprite.CachedTransform.localRotation = Quaternion.Euler(0, 0, (float)(-HalfRange));
        }
    }

    public double HalfRange
    {
        get { return _maxRange * 0.5; }
    }

    public double AngleOffset
    {
        get { return -HalfRange; }
    }

    public double DegreeOrigin
    {
        get { return 180d - HalfRange; }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        MaxRange = 360f;
        SetRange(200, 250);

        for (int iElement = 0; iElement < scrollChilds.Length; iElement++)
        {
            scrollChilds[iElement].onScroll = Scroll;
        }
    }

    public void SetRange(double min, double max)
    {
        Min = min;
        Max = max;

        // With the OnAwake values (MaxRange 360, range 200 to 250), compensation is 155 and
        // rotation is 360 - 25 - 155 + 200 = 380.
        double rangeCompensation = (MaxRange - Range) * 0.5;

        rangeSprite.fillAmount = (float)(Range / 360f);
        rangeSprite.CachedTransform.localRotation =
            Quaternion.Euler(0f, 0f, (float)(360.0 - (Range * 0.5f) - rangeCompensation + Min));
    }

    protected override void Press()
    {
        _DragProcess();
    }

    protected override void Drag(Vector2 delta)
    {
        _DragProcess();
    }

    protected override void Scroll(float delta)
    {
        if (PrevSelected)
            return;

        // Each scroll unit turns the indicator 10 degrees, whatever the arc size.
        SliderValue += delta * 10f / MaxRange;
    }

    private void _DragProcess()
    {
        if (PrevSelected)
            return;

        // Vector from the widget's screen position to the last touch.
        Vector2 dir = UICamera.lastTouchPosition - SybeVel.Helper.ConvertScreenPosition(CachedTransform.position);

        // Converts radians to degrees; the -90 offset makes straight up 0, so a touch directly
        // above gives SliderValue 0.5.
        double degree = (Mathf.Atan2(dir.y, dir.x) * 57.29578f) + (float)_angleOffset;

        Degree = degree;
    }

    public override void Increase()
    {
        if (PrevSelected)
            return;

        // One step is 1% of the arc, e.g. 3.6 degrees when MaxRange is 360.
        SliderValue += 0.01;
    }

    public override void Decrease()
    {
        if (PrevSelected)
            return;

        SliderValue -= 0.01;
    }

    /// <summary>
    /// Brings an angle into -180 to 180; 270 becomes -90 and -190 becomes 170.
    /// </summary>
    public static double WrapAngle(double angle)
    {
        while (angle > 180)
            angle -= 360;
        while (angle < -180)
            angle += 360;
        return angle;
    }
}
