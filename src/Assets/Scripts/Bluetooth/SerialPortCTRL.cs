using System.IO.Ports;

// The serial line that BluetoothForWindows opened (read directly by the firmware download threads).
public static class SerialPortCTRL
{
	public static SerialPort port;
}
