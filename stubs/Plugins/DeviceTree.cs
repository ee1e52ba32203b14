// Stand-in for Windows' device tree (SetupAPI) wrapper: DeviceTree and its DeviceNode.
// Windows' device tree is not here: it lists no nodes, so callers fall back to SerialPort.GetPortNames().
using System;
using System.Collections.Generic;

public class DeviceTree
{
	public static readonly DeviceTree Cached = new DeviceTree();

	public readonly List<DeviceNode> DeviceNodes = new List<DeviceNode>();
}

public class DeviceNode
{
	public Guid ClassGuid;
	public string EnumeratorName;
	public string FriendlyName;
	public string HardwareID;
}
