// Values of the device description XML (ExternalXml): Device "Type", Item "Memory", "RW", "Multi", "UI".
public enum DeviceType
{
    Controller1,
    Controller2,
    Dynamixel1,
    Dynamixel2,
    Unknown,
}

public enum MemoryType
{
    EEPROM,
    RAM,
}

public enum RwType
{
    R,
    RW,
}

public enum BroadCastType
{
    Allowed,
    DisAllowed,
}

/// <summary> The value is the tab index of ControlTableWindow.controlTabGroup. </summary>
public enum UiType
{
    /// <summary>
    /// Order matters: each member's number is a tab index, so inserting or reordering members
    /// shifts the tabs.
    /// </summary>
    IntOperation,
    SpeedOperation,
    StateOperation,
    ResetOperation,
    AngleOperation,
    FlagOperation,
    GaugeOperation,
    IntView,
    SpeedView,
    StateView,
    AngleView,
    FlagView,
    GaugeView,
}
