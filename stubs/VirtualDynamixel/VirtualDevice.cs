// Stands in for one DYNAMIXEL servo or controller on the bus: its control table and firmware version, taken from
// the program's own ExternalXml description, what it does with a Protocol 1.0/2.0 instruction, and its text bootloader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

public class VirtualDevice
{
	public class ControlItem
	{
		public string Name, Min, Max;
		public int Address, Length, Init;
		public bool ReadOnly, Eeprom, Signed;
	}

	public enum Error { None, Instruction, Length, Limit, Access }

	public static readonly int[] BaudrateValues = { 9600, 57600, 115200, 1000000, 2000000, 3000000, 4000000, 4500000, 10500000 };
	public const int BootloaderBaudrate = 57600;

	public string Name, Type, BootloaderName;
	public int ModelNumber, LatestVersion;
	public readonly List<ControlItem> Items = new List<ControlItem>();
	public byte[] Table;
	public bool InLoader;
	public DateTime BootWindowEnd;

	private int _id, _baudrate, _protocol, _firmware;
	private readonly StringBuilder _line = new StringBuilder();
	private List<byte> _image;
	private bool _blockDone;
	private int _written = -1; // the version named by the header of the image being written in blocks (-1: not yet read)
	// The XL-320's loader (model 350) takes "L" at once and the image in 128-byte blocks, each with its byte sum, answering
	// "O:" (then "X" from the program for the next) or "X:".
	private bool Blocks { get { return ModelNumber == 350; } }

	public bool IsController { get { return Type.StartsWith("Controller"); } }

	// Loads the description named `name` from the ExternalXml folder and sets the device up as given.
	public static VirtualDevice Create(string xmlFolder, string name, int id, int baudrate, int protocol, int firmware = -1)
	{
		foreach (string file in Directory.GetFiles(xmlFolder))
		{
			var doc = new XmlDocument();
			try { doc.Load(file); } catch (XmlException) { continue; }
			XmlElement device = doc["Device"];
			if (device == null || device.GetAttribute("Name") != name)
				continue;
			var d = new VirtualDevice { Name = name, Type = device.GetAttribute("Type"), BootloaderName = device.GetAttribute("BootLoaderName"), ModelNumber = int.Parse(device.GetAttribute("ModelNumber")) };
			foreach (XmlElement item in device["ControlItems"].GetElementsByTagName("Item"))
				d.AddItems(item);
			foreach (XmlElement release in device["ReleaseNotes"].GetElementsByTagName("Release"))
				d.LatestVersion = Math.Max(d.LatestVersion, int.Parse(release.GetAttribute("Version")));
			d.Table = new byte[d.Items.Count == 0 ? 0 : d.Items.ConvertAll(i => i.Address + i.Length).Max()];
			foreach (ControlItem item in d.Items)
				d.Set(item, item.Init);
			d.Set(d.Find("Model Number"), d.ModelNumber);
			d.Id = id;
			d.Baudrate = baudrate;
			d.Protocol = protocol;
			d.FirmwareVersion = firmware < 0 ? d.LatestVersion : firmware;
			return d;
		}
		throw new ArgumentException("No description named " + name + " in " + xmlFolder);
	}

	private void AddItems(XmlElement e)
	{
		int count = 1, first = 0;
		if (e.HasAttribute("Continue"))
		{
			MatchCollection range = Regex.Matches(e.GetAttribute("Continue"), @"-?\d+");
			first = int.Parse(range[0].Value);
			count = int.Parse(range[1].Value) - first + 1;
		}
		for (int i = 0; i < count; i++)
		{
			int length = int.Parse(e.GetAttribute("Length"));
			Items.Add(new ControlItem
			{
				Name = string.Format(e.GetAttribute("Name"), first + i),
				Address = int.Parse(e.GetAttribute("Address")) + i * length,
				Length = length,
				Init = int.Parse(e.GetAttribute("Init")),
				Min = e.GetAttribute("Min"),
				Max = e.GetAttribute("Max"),
				ReadOnly = e.GetAttribute("RW") == "R",
				Eeprom = e.GetAttribute("Memory") == "EEPROM",
				Signed = e.HasAttribute("Sign"),
			});
		}
	}

	public ControlItem Find(string name) { return Items.Find(i => i.Name == name); }

	public long Get(ControlItem item)
	{
		long v = 0;
		for (int i = item.Length - 1; i >= 0; i--)
			v = v << 8 | Table[item.Address + i];
		return v;
	}

	public long this[string name] { get { return Get(Find(name)); } set { Set(Find(name), value); } }

	private void Set(ControlItem item, long value)
	{
		for (int i = 0; item != null && i < item.Length; i++)
			Table[item.Address + i] = (byte)(value >> (8 * i));
	}

	private ControlItem BaudrateItem { get { return Find(IsController ? "Baud Rate (UART)" : "Baud Rate (Bus)") ?? Find("Baud Rate"); } }

	public int Id
	{
		get { ControlItem i = Find("ID"); return i != null ? (int)Get(i) : _id; }
		set { _id = value; Set(Find("ID"), value); }
	}

	// In bps. Protocol 1.0 servos keep 2 Mbps / (value + 1), the others an index into BaudrateValues.
	public int Baudrate
	{
		get
		{
			ControlItem i = BaudrateItem;
			if (i == null) return _baudrate;
			long v = Get(i);
			return Type == "Dynamixel1" ? (int)(2000000 / (v + 1)) : v < BaudrateValues.Length ? BaudrateValues[v] : 0;
		}
		set
		{
			_baudrate = value;
			if (BaudrateItem == null) return;
			int v = Type == "Dynamixel1" ? (int)Math.Round(2000000.0 / value) - 1 : Array.IndexOf(BaudrateValues, value);
			if (v < 0) throw new ArgumentException(Name + " has no baud rate " + value);
			Set(BaudrateItem, v);
		}
	}

	public int Protocol
	{
		get { ControlItem i = Find("Protocol Version"); return i != null ? (int)Get(i) : _protocol; }
		set { _protocol = value; Set(Find("Protocol Version"), value); }
	}

	public int FirmwareVersion
	{
		get { ControlItem i = Find("Firmware Version"); return i != null ? (int)Get(i) : _firmware; }
		set { _firmware = value; Set(Find("Firmware Version"), value); }
	}

	// In its bootloader, or in the boot window after a reboot or power-on where "#" enters the bootloader.
	public bool InBoot { get { return InLoader || DateTime.Now < BootWindowEnd; } }

	// A UART takes a few percent of speed error (57142 bps of a Protocol 1.0 servo meets 57600).
	public bool Hears(int lineSpeed) { return Math.Abs((InBoot ? BootloaderBaudrate : Baudrate) - lineSpeed) <= lineSpeed * 0.03; }

	// Runs one instruction sent to this device (or to all, `broadcast`): returns the status parameters, or null when
	// no status packet is sent. ID, baud rate and protocol written here hold from the next packet on.
	public byte[] Execute(int protocol, int instruction, byte[] param, bool broadcast, out Error error)
	{
		bool v2 = protocol == 2;
		ControlItem levelItem = Find("Status Return Level");
		long level = levelItem != null ? Get(levelItem) : 2;
		int address = v2 ? (param.Length > 1 ? param[0] | param[1] << 8 : -1) : (param.Length > 0 ? param[0] : -1);
		byte[] reply = new byte[0];
		error = Error.None;
		switch (instruction)
		{
			case 1: // PING
				if (v2) reply = new byte[] { (byte)ModelNumber, (byte)(ModelNumber >> 8), (byte)FirmwareVersion };
				return broadcast && !v2 ? null : reply;
			case 2: // READ
				int length = v2 ? (param.Length == 4 ? param[2] | param[3] << 8 : -1) : (param.Length == 2 ? param[1] : -1);
				if (length < 0) error = Error.Length;
				else if (address + length > Table.Length) error = Error.Access;
				else reply = new ArraySegment<byte>(Table, address, length).ToArray();
				return broadcast || level < 1 ? null : reply;
			case 3: // WRITE
				int skip = v2 ? 2 : 1;
				if (IsController && address == 21 && param.Length == skip + 1 && param[skip] == 4) { InLoader = true; break; } // the program's "enter the boot loader"
				error = address < 0 || param.Length <= skip ? Error.Length : Write(address, new ArraySegment<byte>(param, skip, param.Length - skip).ToArray());
				break;
			case 6: // FACTORY_RESET (1.0: RESET): 0xFF all, 0x01 all but ID, 0x02 all but ID and baud rate
				int mode = v2 ? (param.Length == 1 ? param[0] : -1) : 0xFF;
				if (mode == 0xFF || mode == 1 || mode == 2) FactoryReset(mode);
				else error = Error.Length;
				break;
			case 8 when v2: // REBOOT
				Reboot();
				BootWindowEnd = DateTime.Now.AddSeconds(0.3);
				break;
			default:
				error = Error.Instruction;
				break;
		}
		return broadcast || level < 2 ? null : reply;
	}

	private Error Write(int address, byte[] data)
	{
		if (address + data.Length > Table.Length) return Error.Access;
		bool torqueOn = Type == "Dynamixel2" && Find("Torque Enable") != null && this["Torque Enable"] != 0;
		for (int a = address; a < address + data.Length; a++)
		{
			ControlItem item = Items.Find(i => i.Address <= a && a < i.Address + i.Length);
			if (item == null || item.ReadOnly || item.Eeprom && torqueOn) return Error.Access;
		}
		foreach (ControlItem item in Items)
		{
			long min, max;
			if (item.Address < address || item.Address + item.Length > address + data.Length || !Limit(item.Min, out min) || !Limit(item.Max, out max))
				continue;
			long v = 0;
			for (int i = item.Length - 1; i >= 0; i--)
				v = v << 8 | data[item.Address - address + i];
			if (item.Signed && v >= 1L << (8 * item.Length - 1)) v -= 1L << (8 * item.Length);
			if (v < min || v > max) return Error.Limit;
		}
		Array.Copy(data, 0, Table, address, data.Length);
		return Error.None;
	}

	// "123", "-123", "addr44", "-addr44" (the value at address 44)
	private bool Limit(string text, out long value)
	{
		string t = text.TrimStart('-');
		ControlItem other = Items.Find(i => "addr" + i.Address == t);
		bool ok = other != null || long.TryParse(t, out value);
		value = other != null ? Get(other) : ok ? long.Parse(t) : 0;
		if (text.StartsWith("-")) value = -value;
		return ok;
	}

	public void FactoryReset(int mode)
	{
		foreach (ControlItem item in Items)
			if (!item.ReadOnly && !(mode != 0xFF && item.Name == "ID") && !(mode == 2 && item == BaudrateItem))
				Set(item, item.Init);
	}

	public void Reboot()
	{
		foreach (ControlItem item in Items)
			if (!item.ReadOnly && !item.Eeprom)
				Set(item, item.Init);
	}

	// The text bootloader (at BootloaderBaudrate): "#" in the boot window enters it; then line commands
	// "L" (then the image and its byte sum), "v", "r", "go"/"exit" (the OpenCM9.04 also "AT&CTRST", "AT&GM"). Returns what the loader prints.
	public string LoaderReceive(byte[] data, int count)
	{
		var output = new StringBuilder();
		for (int i = 0; i < count; i++)
		{
			char c = (char)data[i];
			if (!InLoader)
			{
				if (c == '#' && DateTime.Now < BootWindowEnd)
				{
					InLoader = true;
					BootWindowEnd = DateTime.MinValue;
					output.Append(c);
				}
			}
			else if (_blockDone)
			{
				_blockDone = false;
				if (c != 'X') { _image = null; FirmwareVersion = _written; i--; } // "X": the next block; else the image has ended
			}
			else if (_image != null)
			{
				_image.Add(data[i]);
				if (Blocks && _image.Count == 129) output.Append(Block());
			}
			else if (c == '\r' || c == '\n')
				output.Append(LoaderCommand());
			else if (_line.Append(c).ToString() == "L" && Blocks)
				output.Append(LoaderCommand()); // the XL-320 takes "L" at once: its blocks follow
		}
		return output.ToString();
	}

	// The line has been quiet a while: an image has ended, or a command came without its line end.
	public string LoaderIdle()
	{
		if (Blocks && _image != null && _image.Count > 0)
			return Block();
		if (_image != null && _image.Count > 0)
		{
			int version = ImageVersion();
			bool ok = SumOk() && version >= 0;
			_image = null;
			if (ok) FirmwareVersion = version;
			return ok ? "\r\nSuccess\r\n-" : "\r\nFail\r\n-";
		}
		return _image == null && _line.Length > 0 ? LoaderCommand() : "";
	}

	// The image (or block) ends with the byte sum of what comes before it.
	private bool SumOk()
	{
		int sum = 0;
		for (int i = 0; i < _image.Count - 1; i++)
			sum += _image[i];
		return (byte)sum == _image[_image.Count - 1];
	}

	// The version that the image's placeholder header ("ROBOTIS placeholder firmware <Name> V<n>") names, if it names this model; else -1.
	private int ImageVersion()
	{
		Match header = Regex.Match(Encoding.ASCII.GetString(_image.ToArray()), @"^ROBOTIS placeholder firmware (.+?) V(\d+)\n");
		return header.Success && header.Groups[1].Value == Name ? int.Parse(header.Groups[2].Value) : -1;
	}

	private string Block()
	{
		if (_written < 0) _written = ImageVersion(); // the first block holds the header
		bool ok = SumOk() && _written >= 0;
		_image.Clear();
		_blockDone = ok;
		if (!ok) _image = null;
		return ok ? "O:" : "X:";
	}

	private string LoaderCommand()
	{
		string command = _line.ToString().Trim();
		_line.Length = 0;
		switch (command)
		{
			case "L":
				_image = new List<byte>();
				_written = -1;
				return "\r\nReady..";
			case "v":
				return "\r\nSYSTEM O.K. (" + BootloaderName + " Boot loader V1.00)\n-";
			case "r":
				FactoryReset(0xFF);
				return "\r\nReset control_table\r\n-";
			case "AT&CTRST" when ModelNumber == 400: // the OpenCM9.04's loader: reset the control table
				FactoryReset(0xFF);
				return "\r\nOK\r\n";
			case "AT&GM" when ModelNumber == 400: // go to the main program
			case "go":
			case "exit":
				InLoader = false;
				Reboot();
				return "\r\n";
			default:
				return "\r\n-";
		}
	}

	public override string ToString()
	{
		return string.Format("{0} (model {1}) ID {2}, {3} bps, protocol {4}.0, firmware {5}{6}", Name, ModelNumber, Id, Baudrate, Protocol, FirmwareVersion, InBoot ? ", in bootloader"  : "");
	}
}
