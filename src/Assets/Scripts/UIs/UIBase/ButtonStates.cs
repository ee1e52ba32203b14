/// <summary>
/// Selection, pointer and enabled states of a button; Normal is another name for Idle.
/// </summary>
public enum SelectedState
{
    Deselected,
    Selected1,
    Selected2,
}

public enum ButtonState
{
    Idle,
    MouseOvered,
    Pressed,
    Normal = Idle,
}

public enum EnableState
{
    Enabled,
    Disabled,
}
