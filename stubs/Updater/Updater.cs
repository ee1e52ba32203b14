// Stand-in for ROBOTIS' updater program (Updater.exe beside the application), which UpdateCheck runs.
// The latest version is the one in latest-version.txt beside this program (none: the running version is the latest).
//   Updater.exe -check VERSION   exits with 1 when the latest version is newer than VERSION, else 0.
//   Updater.exe VERSION          prints what it would install (and adds the line to updater.log beside it), then exits.
using System;
using System.IO;

static class Updater
{
	static int Main(string[] args)
	{
		string folder = AppDomain.CurrentDomain.BaseDirectory;
		string file = Path.Combine(folder, "latest-version.txt");
		Version latest = File.Exists(file) ? new Version(File.ReadAllText(file).Trim()) : null;
		bool check = args.Length > 1 && args[0] == "-check";
		Version current = new Version(args.Length > 0 ? args[args.Length - 1] : "0.0");
		if (check)
			return latest != null && latest > current ? 1 : 0;
		string line = latest != null && latest > current ? "Updater: installing version " + latest + " over " + current : "Updater: version " + current + " is the latest";
		Console.WriteLine(line);
		File.AppendAllText(Path.Combine(folder, "updater.log"), line + Environment.NewLine);
		return 0;
	}
}
