/// <summary>
/// Modifier keys as flags (Ctrl_Shift is 3) and the key phase that a shortcut fires on.
/// </summary>
[System.Flags]
public enum KeyCombine
{
    None = 0,
    Ctrl = 1,
    Shift = 2,
    Alt = 4,
    Ctrl_Shift = Ctrl | Shift,
}

public enum KeyOption
{
    None,
    Down,
    Press,
    Up,
}
