/*
 * Plays an audio file by launching Windows Media Player as a hidden external process, and kills it
 * on stop or when the application quits. Each play first stops any current playback. If no process
 * of its own is being tracked, stopping kills every running process named wmplayer.
 */
using UnityEngine;
using System.Diagnostics;

public class WMPlayer : SingletonBase<WMPlayer> 
{
	Process _wmPlayerProcess;
	
	protected override void OnApplicationQuit ()
	{
		base.OnApplicationQuit();
		StopExternalAudio();
	}	

	public void PlayExternalAudio(string filePath)
	{
		StopExternalAudio();
		
		if(_wmPlayerProcess == null && !string.IsNullOrEmpty(filePath))
		{
			_wmPlayerProcess = new Process();
			_wmPlayerProcess.StartInfo.FileName = "wmplayer.exe";
		}
		
		if(!string.IsNullOrEmpty(filePath))
		{
			string arg = '"' + filePath + '"';
			// The path is quoted so that spaces stay within one argument.
			_wmPlayerProcess.StartInfo.Arguments = arg;
			_wmPlayerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			_wmPlayerProcess.Start();
		}
	}
	
	public void StopExternalAudio()
	{
		if(_wmPlayerProcess == null)
		{
			foreach(Process process in Process.GetProcesses())
			{
				try
				{
					if(!process.HasExited && process.ProcessName == "wmplayer")
					{
						process.Kill();
					}
				}
				catch(System.InvalidOperationException e)
				{
					System.Console.WriteLine(e);
				}
				catch(System.ComponentModel.Win32Exception e)
				{
					System.Console.WriteLine(e);
				}
				// Each process object from GetProcesses is disposed after the kill attempt,
				// including when one of the caught exceptions was raised.
				process.Dispose();
			}
		}

		if(_wmPlayerProcess != null && !_wmPlayerProcess.HasExited)
		{
			_wmPlayerProcess.Kill();
			_wmPlayerProcess.Dispose();
			_wmPlayerProcess = null;
		}
	}
}
