// Stand-in for the Bluetooth LE plugin's BluetoothDeviceScript (the plugin's callback receiver).
using System;
using System.Collections.Generic;

public class BluetoothDeviceScript
{
	public static bool IsSupportedBLE { get { return true; } }

	// uuid -> name of the peripherals a scan found
	public Dictionary<string, string> discovered = new Dictionary<string, string>();

	public Action<string, string, string> DiscoveredCharacteristicAction;

	public string FindUuid(string name)
	{
		foreach (KeyValuePair<string, string> kv in discovered)
		{
			if (kv.Key == name || kv.Value == name)
				return kv.Key;
		}
		return null;
	}
}
