// Stand-in for the Windows API wrapper Win32 (device classes, enumerator names, GetDriveType).
// Drive types come from System.IO.DriveInfo, whose DriveType numbers are Windows' DRIVE_* values.
using System;
using System.Collections.Generic;
using System.IO;

public static class Win32
{
	public enum DRIVE_TYPE : uint
	{
		DRIVE_REMOTE = 4,
	}

	public static readonly Dictionary<string, Guid> DeviceClasses = new Dictionary<string, Guid>
	{
		{ "Port", new Guid("4d36e978-e325-11ce-bfc1-08002be10318") },
	};

	public const string FtdiEnumeratorName = "FTDIBUS";
	public const string BtEnumeratorName = "BTHENUM";
	public const string UsbEnumeratorName = "USB";

	public static uint GetDriveType(string rootPathName)
	{
		try
		{
			return (uint)new DriveInfo(rootPathName).DriveType;
		}
		catch (Exception)
		{
			return 0;
		}
	}
}
