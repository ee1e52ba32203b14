/*
 * Drives a BluetoothBase link over a System.IO.Ports serial line kept in the static
 * SerialPortCTRL.port, which every member reads through Port. Baud rate and timeouts are kept in
 * fields: Open applies them to each port it creates, and a port that is already open gets them at
 * once. DoConnect opens synchronously through Open, which closes any earlier line first and
 * records a failure in PlatformPluginsManager.Error instead of throwing. WaitForInitialized waits
 * 0.1 s and drops pending input. ReopenMagicString closes, waits 0.3 s and reopens the remembered
 * port name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;

// The serial transport: the open line is SerialPortCTRL.port.
public class BluetoothForWindows : BluetoothBase
{
	string _portName;
	int _baudrate = 57600;
	int _readTimeout;
	/// <summary>
	/// Until it is set, writes block with no time limit.
	/// </summary>
	int _writeTimeout = SerialPort.InfiniteTimeout;

	public BluetoothForWindows(MonoBehaviour mono) : base(mono)
	{
	}

	SerialPort Port { get { return SerialPortCTRL.port; } }

	public override int ReadTimeout
	{
		get { return _readTimeout; }
		// Kept even while closed, so the next Open applies it to the new port.
		set { _readTimeout = value; if (IsOpen()) Port.ReadTimeout = value; }
	}

	public override int WriteTimeout
	{
		get { return _writeTimeout; }
		set { _writeTimeout = value; if (IsOpen()) Port.WriteTimeout = value; }
	}

	// a line gone (the adapter pulled out) has nothing to read: the write that follows fails (TX_FAIL)
	public override int BufferCount { get { try { return IsOpen() ? Port.BytesToRead : 0; } catch (IOException) { return 0; } } }

	public override bool IsSupportedBLE { get { return false; } }

	public override bool IsSupportedClassic { get { return true; } }

	public override void SetBluetoothEnable(bool enable, Action<string> action)
	{
		// A serial line has nothing to switch on, so the callback hears "True" at once.
		action(bool.TrueString);
	}

	public override string[] DoSearchBluetooth(Action<string> action)
	{
		return PlatformPluginsManager.GetSerialPorts();
	}

	public override IEnumerator DoConnect(string portName, CoroutineBool succeed)
	{
		succeed.data = Open(portName);
		yield break;
	}

	bool Open(string portName)
	{
		try
		{
			if (IsOpen())
				Port.Close();
			// Host difference: Windows opens "\\.\COMn" (PlatformPluginsManager.portPrefix); Mono on Linux opens the device
			// path itself, and for a missing one says "No such file or directory": give Windows' "does not exist." text.
			_portName = portName.Replace(PlatformPluginsManager.portPrefix, string.Empty);
			// Only rooted paths are checked, so a Windows name such as "COM3" goes straight to
			// SerialPort.
			if (Path.IsPathRooted(_portName) && !File.Exists(_portName))
				throw new IOException(string.Format("The port '{0}' does not exist.", _portName));
			SerialPortCTRL.port = new SerialPort(_portName, _baudrate, Parity.None, 8, StopBits.One);
			// The timeouts go on before Open so they hold from the first read or write.
			Port.ReadTimeout = _readTimeout;
			Port.WriteTimeout = _writeTimeout;
			Port.Open();
			PlatformPluginsManager.Error = null;
			return true;
		}
		catch (Exception e)
		{
			Debug.LogWarning("DoConnect : " + portName + " : " + e.Message);
			PlatformPluginsManager.Error = e;
			return false;
		}
	}

	public override IEnumerator WaitForInitialized()
	{
		yield return new WaitForSeconds(0.1f);
		// Quietly drops any bytes that arrived during the wait.
		DiscardInBuffer(false);
	}

	public override IEnumerator DoDisconnect()
	{
		if (Port != null)
			Port.Close();
		IsConnected = false;
		yield break;
	}

	public override bool IsOpen()
	{
		return Port != null && Port.IsOpen;
	}

	public override void Write(byte[] buffer, int count, bool debug = true)
	{
		if (debug)
			Debug.Log("Write : " + count + " : " + GetLogString(buffer));
		Port.Write(buffer, 0, count);
	}

	public override void Write(string data, bool debug = true)
	{
		if (debug)
			Debug.Log("Write : " + data);
		Port.Write(data);
	}

	public override void WriteLine(string data, bool debug = true)
	{
		if (debug)
			Debug.Log("WriteLine : " + data);
		Port.WriteLine(data);
	}

	public override byte ReadByte()
	{
		return (byte)Port.ReadByte();
	}

	public override void DiscardInBuffer(bool debug = true)
	{
		if (BufferCount <= 0)
			return;
		if (debug)
			Debug.Log("DiscardInBuffer : " + BufferCount);
		Port.DiscardInBuffer();
	}

	public override void SetBaudrate(int baudrate)
	{
		base.SetBaudrate(baudrate);
		// Stored even when closed, so the next Open uses this rate.
		_baudrate = baudrate;
		if (!IsOpen() || Port.BaudRate == baudrate)
			return;
		try
		{
			Port.BaudRate = baudrate;
		}
		catch (Exception e)
		{
			Debug.LogWarning("SetBaudrate " + baudrate + " : " + e.Message);
			// The port rejected the rate, so both this class and the base fall back to the rate
			// the port still has.
			_baudrate = Port.BaudRate;
			base.SetBaudrate(_baudrate);
		}
	}

	public override int GetBaudrate()
	{
		return _baudrate;
	}

	public override void ChangeBaudrate(int baudrate)
	{
		SetBaudrate(baudrate);
	}

	// Closes and opens the line again (a USB controller that restarted comes back under the same name).
	public override IEnumerator ReopenMagicString(bool magicString)
	{
		if (Port != null)
			Port.Close();
		yield return new WaitForSeconds(0.3f);
		Open(_portName);
	}
}
