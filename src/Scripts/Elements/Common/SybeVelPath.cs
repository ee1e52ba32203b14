/*
 * Resolves platform-dependent root folders by asking PlatformPluginsManager which platform is
 * running. On mobile the roots come from Unity's data path, cut at a fixed folder name. On Windows
 * and OS X they come from the logical drives. It also converts slashes, converts text from NFD to
 * NFC through the plugin, and builds project paths under the data folder or the relative Assets
 * folder.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


public static class SybeVelPath
{
	private const string androidRoot = "Android";
	private const string iosRoot = "Documents";
	private const string roboplus = "RoboPlus";
	
	public static string[] DriveNames
	{
		get
		{
			if(PlatformPluginsManager.IsAndroid)
			{
				return new string[] { androidRoot };
			}
			else if(PlatformPluginsManager.IsIOS)
			{
				return new string[] { iosRoot };
			}
			else
			{
				// Drives returns a new array on each call, so rewriting its elements here does not
				// affect later calls.
				string[] drives = Drives;
				for(int i = 0; i < drives.Length;i++)
				{
					drives[i] = ReplaceBackslash(drives[i]);
				}
				return drives;
			}
		}
	}
	
	public static string[] Drives 
	{	
		get
		{
			if(PlatformPluginsManager.IsAndroid)
			{
				return new string[] { DefaultDirectory };
			}
			else if(PlatformPluginsManager.IsIOS)
			{
				return new string[] { DefaultDirectory };
			}
			else if(PlatformPluginsManager.IsWindows)
			{
				List<string> drives = new List<string>(System.IO.Directory.GetLogicalDrives());
				// The loop runs backwards so that removing an entry does not shift the indices
				// still to be checked.
				for (int i=drives.Count-1; i>=0; i--) 
				{
					if (Win32.GetDriveType(drives[i]) == (uint)Win32.DRIVE_TYPE.DRIVE_REMOTE) 
					{
                        drives.Remove(drives[i]);
					}
				}
				return drives.ToArray();
			}
			else if(PlatformPluginsManager.IsOSX)
			{
				return System.IO.Directory.GetLogicalDrives();
			}
			else
			{
				// Any platform outside these four checks throws.
				throw new System.PlatformNotSupportedException();
			}
		}
	}
	
	public static string StorageRoot
	{
		get
		{
			// Application Path
			string path = AppRoot;
			string removeTarget;
			int idx;
			
			if(PlatformPluginsManager.IsAndroid)
			{
				removeTarget = androidRoot;
				// The path is cut at the last occurrence. For example, /x/Android/data/files gives
				// /x/.
				idx = path.LastIndexOf(removeTarget);
				if(idx > -1)
				{
					return path.Substring(0, idx);
				}
				return path;
			}
			else if(PlatformPluginsManager.IsIOS)
			{
				removeTarget = iosRoot;
				idx = path.LastIndexOf(removeTarget);
				if(idx > -1)
				{
					return path.Substring(0, idx);
				}
				return path;				
			}
			else
			{
				return path;
			}
		}
	}
	
	public static string DefaultDirectory
	{
		get
		{
			if(PlatformPluginsManager.IsAndroid)
			{
				return StorageRoot + roboplus;
			}
			else if(PlatformPluginsManager.IsIOS)
			{
				// StorageRoot cut the path just before the last Documents, so appending it here
				// restores the path up to that folder.
				return StorageRoot + iosRoot;
			}
			else
			{
				return StorageRoot;
			}
		}
	}

	public static string ReplaceSlash(string path)
	{
		return path.Replace('/', '\\');
	}
	
	public static string ReplaceBackslash(string path)
	{
		return path.Replace('\\', '/');
	}
	
	public static string AppRoot
	{
		get
		{
			// Application.persistentDataPath cannot get in editor...
			if(PlatformPluginsManager.IsMobile)
			{
				// In the editor the data path is converted to backslashes, and the Android and iOS
				// cuts in StorageRoot then run on that form.
				if(Application.isEditor) return ReplaceSlash(Application.dataPath);
				else return Application.persistentDataPath;
			}
			else
			{
				return Application.dataPath;
			}
		}
	}
	
	public static string ReEncode(string text)
	{
		string reEncoded = PlatformPluginsManager.ConvertNfdToNfc(text);
		return reEncoded;
	}
	
	public static string DataPath
	{
		get
		{
			return Application.dataPath;
		}
	}

	public static string LocalRoot
	{
		get
		{
			return "Assets";
		}
	}
	
	public static string GetProjectPath(string projectName)
	{
		// This uses a forward slash on every platform; ReplaceSlash gives the backslash form.
		return DataPath + '/' + projectName;
	}
	
	public static string GetProjectLocalPath(string projectName)
	{
		return LocalRoot + '/' + projectName;
	}	
}
