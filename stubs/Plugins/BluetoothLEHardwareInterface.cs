// Stand-in for the Bluetooth LE plugin's BluetoothLEHardwareInterface (the native BLE bridge).
// No BLE radio here: a scan finds one peripheral, a BT-410 in front of the device stand-in's bus (stubs/VirtualDynamixel,
// in process, its default devices); connecting reports its UART service's characteristics; what is written to the TX
// characteristic goes to the bus, and the devices' answers come back, in notifications of at most 20 bytes, to whoever
// subscribed to the RX characteristic.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class BluetoothLEHardwareInterface
{
	public const string PeripheralUuid = "BT-410-VIRTUAL", PeripheralName = "BT-410", PeripheralAddress = "00:00:00:00:04:10";
	const string Service = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E", Tx = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E", Rx = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";

	static BluetoothDeviceScript _device;
	static VirtualBus _bus;
	static Action<string, byte[]> _notify;

	public static bool IsOpen { get; private set; }

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// Ignores asCentral, asPeripheral and errorAction and calls action before returning; the
	/// plugin passes the roles to its native side and calls action only once that side reports it
	/// is initialized.
	/// </summary>
	public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action errorAction)
	{
		_device = new BluetoothDeviceScript();
		if (action != null)
			action();
		return _device;
	}

	public static void DeInitialize()
	{
		DisconnectPeripheral(PeripheralUuid, null);
		_device = null;
	}

	public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string, string> action)
	{
		if (_device == null || (serviceUUIDs != null && Array.IndexOf(serviceUUIDs, Service) < 0))
			return;
		_device.discovered[PeripheralUuid] = PeripheralName;
		if (action != null)
			action(PeripheralUuid, PeripheralName, PeripheralAddress);
	}

	/// <summary>
	/// Empty here, while the plugin's StopScan stops the native scan; this scan reports its one
	/// peripheral before ScanForPeripheralsWithServices returns, so nothing is left running.
	/// </summary>
	public static void StopScan()
	{
	}

	public static void RemoveCharacteristics()
	{
		_notify = null;
	}

	public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction, Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
	{
		if (name != PeripheralUuid)
			return;
		if (_bus == null)
		{
			string xml = BusProgram.FindXmlFolder();
			List<VirtualDevice> devices = new List<VirtualDevice>();
			foreach (string spec in BusProgram.DefaultDevices)
				devices.Add(BusProgram.Parse(xml, spec));
			_bus = new VirtualBus(null, devices);
		}
		IsOpen = true;
		if (connectAction != null)
			connectAction(name);
		if (serviceAction != null)
			serviceAction(name, Service);
		if (characteristicAction != null)
			foreach (string characteristic in new[] { Tx, Rx })
				characteristicAction(name, Service, characteristic);
	}

	public static void DisconnectPeripheral(string name, Action<string> action)
	{
		IsOpen = false;
		_notify = null;
		if (_bus != null)
			_bus.Dispose();
		_bus = null;
		if (action != null)
			action(name);
	}

	public static void SubscribeCharacteristic(string name, string service, string characteristic, Action<string> notificationAction, Action<string, byte[]> action)
	{
		if (_bus == null || characteristic != Rx)
			return;
		_notify = action;
		if (notificationAction != null)
			notificationAction(characteristic);
	}

	public static void UnSubscribeCharacteristic(string name, string service, string characteristic, Action<string> action)
	{
		if (characteristic == Rx)
			_notify = null;
	}

	public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length, bool withResponse, Action<string> action)
	{
		if (_bus == null || characteristic != Tx)
			return;
		byte[] written = new byte[Math.Min(length, data.Length)];
		Array.Copy(data, written, written.Length);
		byte[] answer = _bus.Exchange(written);
		for (int i = 0; i < answer.Length && _notify != null; i += 20)
		{
			byte[] chunk = new byte[Math.Min(20, answer.Length - i)];
			Array.Copy(answer, i, chunk, 0, chunk.Length);
			_notify(Rx, chunk);
		}
		if (action != null)
			action(characteristic);
	}
}
