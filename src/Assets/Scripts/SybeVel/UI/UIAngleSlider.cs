/*
 * A circular NGUI slider that edits one angle, shown either in degrees or in raw bits of a motor
 * resolution. Every change goes through the Degree or Bits setter. Each setter clamps the value,
 * derives the other unit with factors from _Initialize, rotates the indicator and, unless
 * ignoreChangeCallback is set, raises onChangeAngle. Input comes from press or drag, scroll, step
 * buttons and keys, preset methods, and text parsed on deselect. Changing HalfMaxDegree,
 * Resolution or ExpressionType reruns _Initialize and reapplies the value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[UnityEngine.ExecuteInEditMode]
public class UIAngleSlider : RNguiIncreaseDecrease
{
    private const string binaryFormat = "0";
    /// <summary>
    /// Not const because OnAwake appends the localized degree unit. Being static, the suffix is
    /// shared by every slider, and the EndsWith check stops it being appended twice.
    /// </summary>
    private static string degreeFormat = "0.00";
    /// <summary>
    /// In _UseDrag this turns atan2's zero, which points right, into a zero that points up. It is
    /// also the target of SetNegative90 and the mirror line of SymmetricalizeX for angles at or
    /// below 0.
    /// </summary>
    private const float _angleOffset = -90f;
    public AngleSliderEvent onChangeAngle;
    [HideInInspector]
    public bool ignoreChangeCallback;
    [HideInInspector]
    public bool ignoreChangeDeltaCallback;

    [UnityEngine.SerializeField]
    private float _initHalfMaxDegree = 180;
    private float _bits;
    private float _degree;
    private SybeVel.Const.ExpressionType _expressionType = SybeVel.Const.ExpressionType.Degree;
    private MotorResolution _resolution = MotorResolution.Bits10;

    public UIControlBase focusMasterControl = null;

    private float _initFullMaxDegree;

    public bool useNegativeNumber = true;
    [UnityEngine.SerializeField]
    private float _initDegree = 0;

    [UnityEngine.SerializeField]
    private UILabel _idLabel;
    [UnityEngine.SerializeField]
    private UIFilledSprite _gradationSprite;
    [UnityEngine.SerializeField]
    private GameObject _indicatorObject;
    [UnityEngine.SerializeField]
    private UILabel _subValue;
    public UINumericInput numericInput;

    /// <summary>
    /// _Initialize sets _degreeToBits = (int)_resolution / (2 * _initHalfMaxDegree) and
    /// _bitsToDegree as its inverse. With a resolution value of 1024 and a half range of 180, that
    /// is 0.3515625 degrees per bit. _zeroValue is only ever set to 0.
    /// </summary>
    private float _zeroValue;
    private float _degreeToBits;
    private float _bitsToDegree;

    [ExposeProperty]
    public int ID
    {
        get
        {
            if (_idLabel == null)
                return -1;

            if(_idLabel.text == "ID:-") 
                return -1;

            return SybeVel.Helper.StrIdToIntId(_idLabel.text, "ID:");
        }

        set
        {
            if (_idLabel == null)
                return;

            if (value == -1)
                _idLabel.text = "ID:-";
            else
                _idLabel.text = string.Format("ID:{0}", value);
        }
    }

    [ExposeProperty]
    public float HalfMaxDegree
    {
        get
        {
            return _initHalfMaxDegree;
        }

        // Checks for no change before clamping, then limits the value to (0, 180]: 0 or less
        // becomes 1. Degree = Degree then re-clamps the current angle to the new range and
        // recomputes bits with the new factors.
        set
        {
            if (value == _initHalfMaxDegree)
                return;

            if (value > 180)
                value = 180;

            else if (value <= 0)
                value = 1;

            _initHalfMaxDegree = value;

            _Initialize();

            // reset
            Degree = Degree;
        }
    }

    [ExposeProperty]
    public float Bits
    {
        get
        {
            return _bits;
        }

        // Clamps to [0, resolution - 1] and truncates to a whole number before deriving degrees.
        // At resolution 1024 and half 180, 512 bits gives 512 * 0.3515625 - 180 = 0 degrees, and
        // 1023 bits gives 179.6484375. Without useNegativeNumber, degrees start at 0 instead of at
        // -half.
        set
        {
            float maxBits = (int)_resolution;

            if (value >= maxBits)
                value = maxBits - 1;

            else if (value < 0)
                value = 0;

            _bits = (long)value;

            if (useNegativeNumber)
            {
                _degree = _bits * _bitsToDegree - _initHalfMaxDegree;
            }

            else
            {
                _degree = _bits * _bitsToDegree;
            }

            _UpdateIndicator(_degree + _zeroValue);

            if (onChangeAngle != null && !ignoreChangeCallback)
                onChangeAngle(Degree);
        }
    }

    [ExposeProperty]
    public float Degree
    {
        get
        {
            return _degree;
        }

        // Wraps first, then clamps with _LimitDegree, then derives bits, which can keep a fraction
        // here. At resolution 1024 and half 180, 200 wraps to -160 and gives 20 * 2.8444 ≈ 56.9
        // bits. An input of 180 is clamped to 179.6484375, which gives 1023 bits.
        set
        {
            if (useNegativeNumber)
            {
                value = SybeVel.Math.ConvertAngle180(value);
            }

            else
            {
                value = SybeVel.Math.ConvertAngle360(value);
            }

            _degree = _LimitDegree(value, useNegativeNumber);

            if (useNegativeNumber)
            {
                _bits = (_degree + _initHalfMaxDegree) * _degreeToBits;
            }

            else
            {
                _bits = _degree * _degreeToBits;
            }

            if (_bits >= (int)_resolution)
            {
                _bits = (int)_resolution - 1;
            }

            _UpdateIndicator(_degree + _zeroValue);

            if (onChangeAngle != null && !ignoreChangeCallback)
                onChangeAngle(Degree);
        }
    }

    [ExposeProperty]
    public MotorResolution Resolution
    {
        get
        {
            return _resolution;
        }

        // _Initialize runs first so the Bits setter uses the new maximum and factors. Bits keep
        // their proportion, so 512 of 1024 becomes 2048 of 4096 and the angle stays at 0.
        set
        {
            if (value == _resolution)
                return;

            float oldMaxBits = (int)_resolution;
            _resolution = value;

            _Initialize();

            Bits = Bits * (int)_resolution / oldMaxBits;
        }
    }

    [ExposeProperty]
    public SybeVel.Const.ExpressionType ExpressionType
    {
        get
        {
            return _expressionType;
        }

        set
        {
            if (_expressionType == value)
                return;

            _expressionType = value;
            _Initialize();
            Degree = Degree;
            UpdateLabel();
        }

    }

    /// <summary>
    /// Follows the numeric input field, not the object NGUI has selected, so RNguiBase.Update calls
    /// Select and Deselect when the text field gains or loses focus.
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


    protected override void OnAwake()
    {
        if (_initHalfMaxDegree > 180 || _initHalfMaxDegree <= 0)
            Debug.LogError("_maxAngle is vaild!");

        _Initialize();
        Degree = _initDegree;

        if(focusMasterControl != null)
        {
            focusMasterControl.arrowUpKey.onProcess = Increase;
            focusMasterControl.arrowDownKey.onProcess = Decrease;
        }

        string degreeUnit = string.Format(" ({0})", SingletonBase<Localization>.Instance.Get("degrees"));
        if (!degreeFormat.EndsWith(degreeUnit))
            degreeFormat += degreeUnit;
    }

    protected override void Press()
    {
        _UseDrag();
    }

    protected override void Drag(Vector2 delta)
    {
        _UseDrag();
    }

    protected override void Scroll(float delta)
    {
        if (PrevSelected)
            return;

        _AddValue(delta * 10f);
    }

    /// <summary>
    /// On Escape or an empty field, the current value is reapplied with the callback suppressed,
    /// and UpdateLabel replaces the typed text. Otherwise the localized unit suffix and all spaces
    /// are removed and the rest is parsed.
    /// </summary>
    protected override void Deselect()
    {
        // ESC!
        if (Input.GetKey(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Escape))
        {
            // 이 구간에서는 입력을 무시함
            ignoreChangeCallback = true;
            Degree = Degree;
            ignoreChangeCallback = false;
            UpdateLabel();
            return;
        }

        string inputStr = numericInput.text.Replace(string.Format(" ({0})", SingletonBase<Localization>.Instance.Get("degrees")), string.Empty).Replace(" ", string.Empty);

        if (string.IsNullOrEmpty(inputStr))
        {
            // 이 구간에서는 입력을 무시함
            ignoreChangeCallback = true;
            Degree = Degree;
            ignoreChangeCallback = false;
            UpdateLabel();
            return;
        }

        _ProcessInputString(inputStr);
        UpdateLabel();
    }

    private void _AddValue(float step)
    {
        switch (_expressionType)
        {
            case SybeVel.Const.ExpressionType.Degree:
                Degree += step;
                break;

            case SybeVel.Const.ExpressionType.Bits:
                Bits += step;
                break;

            default:
                Debug.LogError("싱글턴되었습니다");
                break;
        }
        UpdateLabel();
        return;
    }

    /// <summary>
    /// Does nothing while the field was selected in the previous frame, so arrow keys and buttons
    /// do not step the value while the user is typing.
    /// </summary>
    public override void Increase()
    {
        if (PrevSelected)
            return;

        _AddValue(1f);
    }

    public override void Decrease()
    {
        if (PrevSelected)
            return;

        _AddValue(-1f);
    }

    public void SetCenter()
    {
        Degree = useNegativeNumber ? 0 : _initHalfMaxDegree;
        UpdateLabel();
    }

    public void SetPositive90()
    {
        Degree = useNegativeNumber ? 90 : _initHalfMaxDegree;
        UpdateLabel();
    }

    public void SetNegative90()
    {
        Degree = useNegativeNumber ? _angleOffset : _initHalfMaxDegree;
        UpdateLabel();
    }

    public void SetMax()
    {
        Degree = useNegativeNumber ? _initHalfMaxDegree : _initFullMaxDegree;
        UpdateLabel();
    }

    public void SetMin()
    {
        Bits = 0;
        UpdateLabel();
    }

    public void SymmetricalizeY()
    {
        Degree = -Degree;
        UpdateLabel();
    }

    /// <summary>
    /// Mirrors across 90 for positive angles and across -90 otherwise: 30 becomes 150, -30 becomes
    /// -150, and 0 takes the second branch and becomes -180.
    /// </summary>
    public void SymmetricalizeX()
    {
        if (Degree > 0)
        {
            Degree = Degree + (90 - Degree) * 2;
        }
        else
        {
            Degree = Degree + (_angleOffset - Degree) * 2;
        }
        UpdateLabel();
    }
    /// <summary>
    /// Turns the angle half a circle: 30 becomes -150 and -30 becomes 150.
    /// </summary>
    public void SymmetricalizeAxis()
    {
        if (Degree > 0)
            Degree = Degree - 180;
        else
            Degree = Degree + 180;
        UpdateLabel();
    }

    public void SetExpressionType(bool degreeOrBits)
    {
        if (degreeOrBits)
            ExpressionType = SybeVel.Const.ExpressionType.Degree;

        else
            ExpressionType = SybeVel.Const.ExpressionType.Bits;
    }

    /// <summary>
    /// The upper bound is exclusive: a value at or above the maximum becomes one bit step below it,
    /// so the derived bits stay below the resolution.
    /// </summary>
    private float _LimitDegree(float newDegree, bool halfOrFull)
    {
        if (halfOrFull)
        {
            if (newDegree >= _initHalfMaxDegree)
            {
                newDegree = _initHalfMaxDegree - _bitsToDegree;
            }
            else if (newDegree < -_initHalfMaxDegree)
            {
                newDegree = -_initHalfMaxDegree;
            }
        }
        else
        {
            if (newDegree >= _initFullMaxDegree)
            {
                newDegree = _initFullMaxDegree - _bitsToDegree;
            }
            else if (newDegree < 0)
            {
                newDegree = 0;
            }
        }
        return newDegree;
    }

    public void UpdateLabel()
    {
        if (numericInput.label != null)
        {
            switch (_expressionType)
            {
                case SybeVel.Const.ExpressionType.Degree:
                    numericInput.text = _degree.ToString(degreeFormat);
                    if(_subValue != null)
                        _subValue.text = _bits.ToString(binaryFormat);
                    break;

                case SybeVel.Const.ExpressionType.Bits:
                    numericInput.text = _bits.ToString(binaryFormat);
                    if(_subValue != null)
                        _subValue.text = _degree.ToString(degreeFormat);
                    break;

                default:
                    Debug.LogError("싱글턴되었습니다");
                    return;
            }

            numericInput.defaultText = numericInput.text;
        }
    }

    private void _Initialize()
    {
        _initFullMaxDegree = _initHalfMaxDegree * 2;

        _degreeToBits = (int)_resolution / ((_initHalfMaxDegree) * 2);
        _bitsToDegree = 1f / _degreeToBits;

        _zeroValue = 0f;
        _gradationSprite.fillAmount = _initFullMaxDegree / 360f;
        _gradationSprite.CachedTransform.rotation = Quaternion.Euler(0, 0, 360 - _initHalfMaxDegree);

        _indicatorObject.transform.rotation = Quaternion.Euler(0, 0, _zeroValue);

        numericInput.text = numericInput.label.text;
        numericInput.defaultText = numericInput.label.text;
    }

    /// <summary>
    /// Measures the angle from the slider's screen position to the last touch. A touch straight
    /// above gives atan2 90 plus -90, which is 0; straight left gives 90 and straight right gives
    /// -90.
    /// </summary>
    private void _UseDrag()
    {
        if (PrevSelected)
            return;

        var temp = UICamera.lastTouchPosition - SybeVel.Helper.ConvertScreenPosition(CachedTransform.position);
        var angle = Mathf.Atan2(temp.y, temp.x) * Mathf.Rad2Deg + _angleOffset;
        Degree = angle - _zeroValue;
        UpdateLabel();
    }

    private void _UpdateIndicator(float indicatorAngle)
    {
        _indicatorObject.transform.rotation = UnityEngine.Quaternion.Euler(0f, 0f, indicatorAngle);
    }

    /// <summary>
    /// A plain number is used as it is. Otherwise the first 'd' and the first 'b' are removed and
    /// Math.Calculator evaluates the rest, so "90d" gives 90 and "45+10" gives 55. Either way the
    /// result is applied in the current unit.
    /// </summary>
    private void _ProcessInputString(string input)
    {
        double value;

        if (double.TryParse(input, out value) == false)
        {
            int index = input.IndexOf('d');

            if (index >= 0)
            {
                input = input.Remove(index, 1);
            }

            index = input.IndexOf('b');

            if (index >= 0)
            {
                input = input.Remove(index, 1);
            }

            value = SybeVel.Math.Calculator(input);
        }

        switch (_expressionType)
        {
            case SybeVel.Const.ExpressionType.Degree:
                Degree = (float)value;
                break;

            case SybeVel.Const.ExpressionType.Bits:
                Bits = (float)value;
                break;
        }

    }

}
