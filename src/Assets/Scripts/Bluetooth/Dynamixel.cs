using System;
using System.Collections.Generic;
using System.Diagnostics;

// DYNAMIXEL packet helpers: bytes, Protocol 2.0 CRC-16 and byte stuffing, packet headers,
// packet timeout after the DYNAMIXEL SDK's PortHandler, and the texts of the error bits.
public static class Dynamixel
{
	public const int ID_BROADCAST = 254;
	const double LATENCY_TIMER = 16.0;

	// ms per byte (10 bits) at the current baud rate
	public static float byteTransferTime = 1000f / 57600f * 10f;

	static readonly Stopwatch _clock = Stopwatch.StartNew();
	static double _packetStartTime;
	static double _packetTimeout;
	static readonly ushort[] _crcTable = MakeCrcTable();

	static readonly string[] _hwErrors = { "Input Voltage Error", null, "Overheating Error", "Motor Encoder Error", "Electrical Shock Error", "Overload Error" };
	static readonly string[] _hwErrorsXL320 = { "Overload Error", "Overheating Error", "Input Voltage Error" };
	static readonly string[] _statusErrors = { "No Error", "Result Fail", "Instruction Error", "CRC Error", "Data Range Error", "Data Length Error", "Data Limit Error", "Access Error" };

	public static ushort makeWord(byte low, byte high) { return (ushort)(low | (high << 8)); }
	public static byte getLowByte(int value) { return (byte)(value & 0xFF); }
	public static byte getHighByte(int value) { return (byte)((value >> 8) & 0xFF); }

	static ushort[] MakeCrcTable()
	{
		ushort[] table = new ushort[256];
		for (int i = 0; i < 256; i++)
		{
			int crc = i << 8;
			for (int bit = 0; bit < 8; bit++)
				crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
			table[i] = (ushort)crc;
		}
		return table;
	}

	// CRC-16 (poly 0x8005) of data[0, size)
	public static ushort UpdateCRC(ushort crc_accum, byte[] data, ushort size)
	{
		for (int j = 0; j < size; j++)
			crc_accum = (ushort)((crc_accum << 8) ^ _crcTable[((crc_accum >> 8) ^ data[j]) & 0xFF]);
		return crc_accum;
	}

	// Protocol 2.0: FF FF FD in instruction/parameters gets an FD after it; the length field follows.
	public static void AddStuffing(ref byte[] packet) { Stuffing(ref packet, true); }
	public static void RemoveStuffing(ref byte[] packet) { Stuffing(ref packet, false); }

	static void Stuffing(ref byte[] packet, bool add)
	{
		int length = makeWord(packet[5], packet[6]);
		int end = 5 + length; // instruction and parameters: [7, end), then CRC
		List<byte> body = new List<byte>();
		for (int i = 7; i < end; i++)
		{
			body.Add(packet[i]);
			int n = body.Count;
			if (n < 3 || body[n - 3] != 0xFF || body[n - 2] != 0xFF || body[n - 1] != 0xFD)
				continue;
			if (add)
				body.Add(0xFD);
			else if (i + 1 < end && packet[i + 1] == 0xFD)
				i++;
		}
		if (body.Count == length - 2)
			return;
		byte[] result = new byte[body.Count + 9];
		Array.Copy(packet, result, 7);
		body.CopyTo(result, 7);
		Array.Copy(packet, end, result, body.Count + 7, 2);
		result[5] = getLowByte(body.Count + 2);
		result[6] = getHighByte(body.Count + 2);
		packet = result;
	}

	public static bool FindPacketHeader(byte[] data, int index)
	{
		return index + 3 < data.Length && data[index] == 0xFF && data[index + 1] == 0xFF && data[index + 2] == 0xFD && data[index + 3] == 0x00;
	}

	public static bool FindPacketHeaderOld(byte[] data, int index)
	{
		return index + 1 < data.Length && data[index] == 0xFF && data[index + 1] == 0xFF;
	}

	// packet timeout (ms), as the DYNAMIXEL SDK's PortHandler
	public static void SetBaudrate(int baudrate) { byteTransferTime = 1000f / baudrate * 10f; }
	public static void SetPacketTimeout(int packetLength) { SetPacketTimeout(byteTransferTime * packetLength + LATENCY_TIMER * 2.0 + 2.0); }
	public static void SetPacketTimeout(double msec)
	{
		_packetStartTime = _clock.Elapsed.TotalMilliseconds;
		_packetTimeout = msec;
	}
	public static double GetPacketTime() { return _clock.Elapsed.TotalMilliseconds - _packetStartTime; }
	public static bool IsPacketTimeout()
	{
		if (GetPacketTime() <= _packetTimeout)
			return false;
		_packetTimeout = 0;
		return true;
	}

	// alert: the status packet's alert bit (0x80); hwError: the Hardware Error Status value
	public static string CheckHwAlert(int alert, long hwError) { return HwAlert(alert, hwError, _hwErrors); }
	public static string CheckHwAlertXL320(int alert, long hwError) { return HwAlert(alert, hwError, _hwErrorsXL320); }

	static string HwAlert(int alert, long hwError, string[] names)
	{
		if (alert == 0)
			return "No Alert";
		List<string> found = new List<string>();
		for (int bit = 0; bit < names.Length; bit++)
			if (names[bit] != null && (hwError & (1L << bit)) != 0)
				found.Add(names[bit]);
		return found.Count == 0 ? "Hardware Alert" : string.Join(", ", found.ToArray());
	}

	// error: the status packet's error number (without the alert bit)
	public static string CheckStatusError(int error)
	{
		return error >= 0 && error < _statusErrors.Length ? _statusErrors[error] : "Unknown Error";
	}
}
