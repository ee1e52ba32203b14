/*
 * Maps baud-rate choices to bits-per-second values and supplies the sets of rates to try for each
 * connection setup. BaudrateV2Type values and plain indices both index one table, so each enum
 * value's integer must equal its position in that table.
 */
using System;

/// <summary>
/// Dynamixel 2.0 Protocol과 통신하는 장비들은 BaudRate Index변경시
/// 컨트롤러 Comport에 대한 Baudrate를 각각 index에 맞게 설정해주어야하지만,
/// Dynamixel 1.0 Protocol로 통신하는 제품들은 설정되있는 baudrate index를 넘겨주기만 해도 되므로 index 와 baudrate값 배열을 따로 정의해둔다.
/// </summary>
public static class Baudrate
{
    public static readonly int IR = 1900;
    public static readonly int BOOTLOADER = 57600;

    /// <summary>
    /// Example: index 3 gives 1000000; an index outside 0 to 8 throws IndexOutOfRangeException.
    /// </summary>
    private static readonly int[] Values = new int[]
    {
        9600, 57600, 115200, 1000000, 2000000, 3000000, 4000000, 4500000, 10500000
    };

    public static int Get(int baudrateIndex)
    {
        return Values[baudrateIndex];
    }

    public static int Get(BaudrateV2Type baudrateType)
    {
        return Values[(int)baudrateType];
    }

    public static BaudrateV2Type[] GetControllerMask()
    {
        return new BaudrateV2Type[] { BaudrateV2Type.BPS57600 };
    }

    /// <summary>
    /// Checked in order: micro USB, then Bluetooth serial, each limited to 57600. After that,
    /// FTDI_V2 allows rates up to 4500000; otherwise the rates stop at 3000000.
    /// </summary>
    public static BaudrateV2Type[] GetDynamixelMask(bool usingMicroUSB, bool usingBluetoothSerial, bool usingFTDI_V2)
    {
        if (usingMicroUSB) return new BaudrateV2Type[] { BaudrateV2Type.BPS57600 };

        if (usingBluetoothSerial) return new BaudrateV2Type[] { BaudrateV2Type.BPS57600 };

        if (usingFTDI_V2) return new BaudrateV2Type[]
        {
            BaudrateV2Type.BPS9600, BaudrateV2Type.BPS57600, BaudrateV2Type.BPS115200, BaudrateV2Type.BPS1000000,
            BaudrateV2Type.BPS2000000, BaudrateV2Type.BPS3000000, BaudrateV2Type.BPS4000000, BaudrateV2Type.BPS4500000
        };

        return new BaudrateV2Type[]
        {
            BaudrateV2Type.BPS9600, BaudrateV2Type.BPS57600, BaudrateV2Type.BPS115200, BaudrateV2Type.BPS1000000,
            BaudrateV2Type.BPS2000000, BaudrateV2Type.BPS3000000
        };
    }

    /// <summary>
    /// Unlike the Dynamixel mask, the wide list starts at 57600 and leaves out 9600.
    /// </summary>
    public static BaudrateV2Type[] GetSearchMask(bool usingMicroUSB, bool usingBluetoothSerial)
    {
        if (usingMicroUSB) return new BaudrateV2Type[] { BaudrateV2Type.BPS57600 };

        if (usingBluetoothSerial) return new BaudrateV2Type[] { BaudrateV2Type.BPS57600 };

        return new BaudrateV2Type[]
            {
                BaudrateV2Type.BPS57600, BaudrateV2Type.BPS115200, BaudrateV2Type.BPS1000000, BaudrateV2Type.BPS2000000,
                BaudrateV2Type.BPS3000000, BaudrateV2Type.BPS4000000, BaudrateV2Type.BPS4500000
        };
    }

    /// <summary>
    /// Reverse lookup: 1000000 gives the enum value 3, and a value not in the table gives the enum
    /// cast of -1.
    /// </summary>
    public static BaudrateV2Type FindBaudrateType(int baudrateValue)
    {
        return (BaudrateV2Type)Array.IndexOf(Values, baudrateValue);
    }
}
