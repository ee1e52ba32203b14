// Stand-in for the Bluetooth LE plugin's BluetoothLEHardwareInterface (the native BLE bridge).
// No BLE radio here: Initialize answers at once, a scan finds nothing, nothing connects.
using System;
using UnityEngine;

public static class BluetoothLEHardwareInterface
{
	public static bool IsOpen { get; private set; }

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action errorAction)
	{
		BluetoothDeviceScript device = new BluetoothDeviceScript();
		if (action != null)
			action();
		return device;
	}

	public static void DeInitialize()
	{
		IsOpen = false;
	}

	public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string, string> action)
	{
	}

	public static void StopScan()
	{
	}

	public static void RemoveCharacteristics()
	{
	}

	public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction, Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
	{
	}

	public static void DisconnectPeripheral(string name, Action<string> action)
	{
		IsOpen = false;
		if (action != null)
			action(name);
	}

	public static void SubscribeCharacteristic(string name, string service, string characteristic, Action<string> notificationAction, Action<string, byte[]> action)
	{
	}

	public static void UnSubscribeCharacteristic(string name, string service, string characteristic, Action<string> action)
	{
	}

	public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length, bool withResponse, Action<string> action)
	{
	}
}
