// The device stand-in's command line: VirtualDynamixel.exe [--link /dev/ttyUSB0] [--xml DIR] [--verbose]
//   [--device MODEL:ID:BAUD:PROTOCOL[:FIRMWARE][:loader]]...  (MODEL as named in src/ExternalXml; FIRMWARE: the version
//   it runs, default the latest release; "loader": a controller starts in its bootloader, a servo waits for "#" as at power-on)
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public static class BusProgram
{
	public static readonly string[] DefaultDevices = { "OpenCM9.04:200:57600:2", "XL430-W250:1:57600:2", "XL430-W250:2:1000000:1" };

	public static int Main(string[] args)
	{
		string link = "/dev/ttyUSB0", xml = null;
		bool verbose = false;
		var specs = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--link": link = args[++i]; break;
				case "--xml": xml = args[++i]; break;
				case "--device": specs.Add(args[++i]); break;
				case "--verbose": verbose = true; break;
				default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
			}
		}
		xml = xml ?? FindXmlFolder();
		var devices = new List<VirtualDevice>();
		foreach (string spec in specs.Count > 0 ? specs.ToArray() : DefaultDevices)
			devices.Add(Parse(xml, spec));
		using (var bus = new VirtualBus(link, devices) { Verbose = verbose })
		{
			Console.WriteLine("VirtualDynamixel on {0} ({1})", bus.LinkName ?? bus.SlaveName, bus.SlaveName);
			foreach (VirtualDevice d in devices)
				Console.WriteLine("  " + d);
			Console.Out.Flush();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; bus.Dispose(); Environment.Exit(0); };
			bus.Run();
		}
		return 0;
	}

	// MODEL:ID:BAUD:PROTOCOL[:FIRMWARE][:loader]
	public static VirtualDevice Parse(string xmlFolder, string spec)
	{
		string[] f = spec.Split(':');
		int firmware = f.Length > 4 && f[4] != "loader" ? int.Parse(f[4]) : -1;
		VirtualDevice d = VirtualDevice.Create(xmlFolder, f[0], int.Parse(f[1]), int.Parse(f[2]), int.Parse(f[3]), firmware);
		if (Array.IndexOf(f, "loader") > 3)
		{
			d.InLoader = d.IsController; // a controller started with its button held
			d.BootWindowEnd = d.IsController ? DateTime.MinValue : DateTime.MaxValue; // a servo powered on, waiting for "#"
		}
		return d;
	}

	// src/ExternalXml of the checkout the program runs from.
	public static string FindXmlFolder()
	{
		for (string dir = AppDomain.CurrentDomain.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir.TrimEnd('/')))
			if (Directory.Exists(Path.Combine(dir, "src/ExternalXml")))
				return Path.Combine(dir, "src/ExternalXml");
		return "src/ExternalXml";
	}
}
