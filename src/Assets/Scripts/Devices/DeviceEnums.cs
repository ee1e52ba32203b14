/// <summary> Index of Baudrate.Values (also the baud rate index written to a device) </summary>
public enum BaudrateV2Type
{
    BPS9600,
    BPS57600,
    BPS115200,
    BPS1000000,
    BPS2000000,
    BPS3000000,
    BPS4000000,
    BPS4500000,
    BPS10500000,
}

/// <summary> The value is the one written to the device's protocol address </summary>
public enum ProtocolType
{
    ProtocolV1 = 1,
    ProtocolV2 = 2,
    All = ProtocolV1 | ProtocolV2,
}
