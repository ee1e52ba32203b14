/*
 * Draws a vertical gauge for a percentage plus an overflow zone of up to _maxOver percent. The
 * value is clamped and shown in the label with a set number of decimals and a unit suffix. It also
 * scales two foreground sprites from the background sprite's scale. Past 100, the label switches
 * to a fixed message and IsOutOfMemory becomes true.
 */
using UnityEngine;
using System;

using SybeVel;

public class UIPercentGaugeBar : UIControlBase
{
    public bool IsOutOfMemory { get; private set; }

    public UISprite barBackground;
    public UISprite barForeground;
    public UISprite barForegroundOver;
    [SerializeField]
    private float _cachedValue;
    [SerializeField]
    private int _cachedFloatingPoint;
    public UILabel valueLabel;
    [SerializeField]
    private string _measure = string.Empty;
    [SerializeField]
    private float _maxOver = 10f;

    /// <summary>
    /// This is the total span, 100 plus the overflow. If the overflow is -100 or less, 0.001 is
    /// used so the divisions below stay finite.
    /// </summary>
    private float _FullSize
    {
        get
        {
            var size = 100f + _maxOver;
            return size > 0 ? size : 0.001f;
        }
    }

    public void SetPercentGauge(float percent)
    {
        _cachedValue = Mathf.Clamp(percent, 0f, 100f + _maxOver);

        if (_cachedValue > 100)
        {
            valueLabel.text = "Out of***Memory";
            IsOutOfMemory = true;
        }
        else
        {
            // With _cachedFloatingPoint 2, the format is "{0:f2}{1}", so 42.5 with the unit "%"
            // shows as "42.50%".
            string format = "{0:f" + _cachedFloatingPoint + "}{1}";

            valueLabel.text = string.Format(format,_cachedValue,_measure);
            IsOutOfMemory = false;
        }

        // With _maxOver 10 the span is 110. At 105 percent, the main bar gets the background
        // height times 100/110, and the overflow bar below gets times 5/110.
        barForeground.CachedTransform.localScale = new Vector3(
        barBackground.CachedTransform.localScale.x,
        barBackground.CachedTransform.localScale.y * Mathf.Min(_cachedValue, 100) / _FullSize,
        barBackground.CachedTransform.localScale.z);

        var over = _cachedValue - 100;
        over = over < 0 ? 0 : over;

        barForegroundOver.CachedTransform.localScale = new Vector3(
        barBackground.CachedTransform.localScale.x,
        barBackground.CachedTransform.localScale.y * (over) / _FullSize,
        barBackground.CachedTransform.localScale.z);
    }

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
}
