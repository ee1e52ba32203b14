/// <summary>
/// Pointer event kinds as flags; All (15) combines hover, press, drag and scroll.
/// </summary>
[System.Flags]
public enum EventMask
{
    Hover = 1,
    Press = 2,
    Drag = 4,
    Scroll = 8,
    All = Hover | Press | Drag | Scroll,
}
