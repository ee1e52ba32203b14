// Stand-in for Windows Media Player (wmplayer.exe "FILE"): says what it plays, then plays until it is killed.
using System;
using System.Threading;

public static class WMPlayerProgram
{
	public static int Main(string[] args)
	{
		Console.WriteLine("wmplayer: playing " + string.Join(" ", args));
		Console.Out.Flush();
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}
}
