/// <summary>
/// Enums for the Bluetooth link kind, DYNAMIXEL instruction byte values and the outcome of one
/// packet exchange.
/// </summary>
public enum BluetoothGeneration
{
	Classic,
	BLE,
}

/// <summary> DYNAMIXEL packet instructions </summary>
public enum INSTRUCTION : byte
{
	PING = 1,
	READ = 2,
	WRITE = 3,
	FACTORY_RESET = 6,
	REBOOT = 8,
}

public enum COMM_RESULT
{
	UNKNOWN,
	TX_SUCCESS,
	TX_FAIL,
	RX_SUCCESS,
	RX_TIMEOUT,
	RX_CORRUPT,
}
