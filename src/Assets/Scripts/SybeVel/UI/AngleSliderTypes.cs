public delegate void AngleSliderEvent(float degree);

/// <summary> value : the number of positions of the motor (its maximum bits) </summary>
public enum MotorResolution
{
    Bits10 = 1024,
}
