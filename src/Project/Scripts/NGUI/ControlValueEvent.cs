/// <summary>
/// A callback that is handed a single double value.
/// </summary>
public delegate void ControlValueEvent(double value);
