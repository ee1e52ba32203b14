// Stands in for the serial line with DYNAMIXELs and a controller on it: a pseudo-terminal whose slave is linked where
// Mono's SerialPort.GetPortNames() looks (/dev/ttyUSB*). Reads the packets the program writes, at the speed the
// program set on the line, and answers from the devices that hear that speed. Run() blocks; Start() runs it aside.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public class VirtualBus : IDisposable
{
	public readonly List<VirtualDevice> Devices;
	public readonly string SlaveName, LinkName;
	public bool Verbose;
	public TextWriter Log = Console.Out;

	private readonly int _master, _slave;
	private readonly List<byte> _rx = new List<byte>();
	private int _speed;
	private volatile bool _stop;
	private Thread _thread;

	// Opens the pty (raw, 57600 bps) and links its slave as linkName (null: no link).
	public VirtualBus(string linkName, IEnumerable<VirtualDevice> devices)
	{
		Devices = devices.ToList();
		_master = posix_openpt(O_RDWR | O_NOCTTY);
		if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
			throw new IOException("posix_openpt: " + Marshal.GetLastWin32Error());
		SlaveName = Marshal.PtrToStringAnsi(ptsname(_master));
		_slave = open(SlaveName, O_RDWR | O_NOCTTY); // kept open so the line lives while the program closes and reopens it
		var t = new byte[TermiosSize];
		ioctl(_slave, TCGETS2, t);
		Array.Clear(t, 0, 16);
		BitConverter.GetBytes(BOTHER | BOTHER << IBSHIFT | CS8 | CREAD | CLOCAL).CopyTo(t, 8);
		t[17 + VMIN] = 1;
		BitConverter.GetBytes(57600).CopyTo(t, 36);
		BitConverter.GetBytes(57600).CopyTo(t, 40);
		ioctl(_slave, TCSETS2, t);
		if (linkName != null)
		{
			if (readlink(linkName, new byte[256], (IntPtr)256) >= 0)
				unlink(linkName);
			if (symlink(SlaveName, linkName) != 0)
				throw new IOException("symlink " + linkName + ": " + Marshal.GetLastWin32Error());
			LinkName = linkName;
		}
	}

	// The speed the program set on its end of the line (termios2 c_ospeed).
	public int LineSpeed
	{
		get
		{
			var t = new byte[TermiosSize];
			return ioctl(_master, TCGETS2, t) == 0 ? BitConverter.ToInt32(t, 40) : 0;
		}
	}

	public void Start()
	{
		_thread = new Thread(Run) { IsBackground = true, Name = "VirtualBus" };
		_thread.Start();
	}

	public void Run()
	{
		var buffer = new byte[4096];
		var fds = new PollFd[] { new PollFd { fd = _master, events = POLLIN } };
		DateTime last = DateTime.Now;
		bool idle = true;
		while (!_stop)
		{
			if (poll(fds, 1, 20) <= 0 || (fds[0].revents & POLLIN) == 0)
			{
				if (!idle && (DateTime.Now - last).TotalMilliseconds > 200)
				{
					idle = true;
					_rx.Clear(); // a packet cut short is dropped, as a device's packet timeout does
					lock (Devices)
						foreach (VirtualDevice d in Devices.Where(d => d.InLoader && d.Hears(_speed)))
							Send(Encoding.ASCII.GetBytes(d.LoaderIdle()), d.Name);
				}
				continue;
			}
			int n = read(_master, buffer, (IntPtr)buffer.Length);
			if (n <= 0)
			{
				Thread.Sleep(10);
				continue;
			}
			last = DateTime.Now;
			idle = false;
			int speed = LineSpeed;
			if (speed != _speed)
			{
				_rx.Clear(); // bytes in flight while the speed changes are lost
				if (Verbose) Log.WriteLine("line speed {0} bps", speed);
			}
			_speed = speed;
			lock (Devices)
			{
				foreach (VirtualDevice d in Devices.Where(d => d.InBoot && d.Hears(speed)).ToList())
				{
					if (Verbose && d.InLoader) Log.WriteLine("{0} <- {1} loader: {2}", speed, d.Name, Text(buffer, n));
					Send(Encoding.ASCII.GetBytes(d.LoaderReceive(buffer, n)), d.Name);
				}
				for (int i = 0; i < n; i++)
					_rx.Add(buffer[i]);
				Parse();
			}
		}
	}

	// Takes every whole packet off the front of _rx: Protocol 2.0 (FF FF FD) or 1.0 (FF FF), skipping noise.
	private void Parse()
	{
		while (true)
		{
			int start = 0;
			while (start + 1 < _rx.Count && !(_rx[start] == 0xFF && _rx[start + 1] == 0xFF))
				start++;
			_rx.RemoveRange(0, start);
			if (_rx.Count < 4)
				return;
			if (_rx[2] == 0xFD && _rx[3] != 0xFD)
			{
				if (_rx.Count < 7)
					return;
				int length = _rx[5] | _rx[6] << 8;
				if (length < 3 || length > 4095) { _rx.RemoveAt(0); continue; }
				if (_rx.Count < 7 + length)
					return;
				byte[] packet = _rx.GetRange(0, 7 + length).ToArray();
				if (Crc(packet, packet.Length - 2) != (packet[packet.Length - 2] | packet[packet.Length - 1] << 8)) { _rx.RemoveAt(0); continue; }
				_rx.RemoveRange(0, packet.Length);
				byte[] body = Unstuff(packet, 7, packet.Length - 2);
				Handle(2, packet, packet[4], body[0], body.Skip(1).ToArray());
			}
			else
			{
				int length = _rx[3];
				if (_rx[2] > 254 || length < 2) { _rx.RemoveAt(0); continue; }
				if (_rx.Count < 4 + length)
					return;
				byte[] packet = _rx.GetRange(0, 4 + length).ToArray();
				if (Checksum(packet) != packet[packet.Length - 1]) { _rx.RemoveAt(0); continue; }
				_rx.RemoveRange(0, packet.Length);
				Handle(1, packet, packet[2], packet[4], packet.Skip(5).Take(length - 2).ToArray());
			}
		}
	}

	// Every device of that protocol hearing the line's speed and named by the ID runs it; answers go out by ID.
	private void Handle(int protocol, byte[] packet, int id, int instruction, byte[] param)
	{
		if (Verbose) Log.WriteLine("{0} <- {1}", _speed, Hex(packet));
		foreach (VirtualDevice d in Devices.Where(d => !d.InBoot && d.Protocol == protocol && d.Hears(_speed) && (id == 254 || d.Id == id)).OrderBy(d => d.Id).ToList())
		{
			int deviceId = d.Id;
			VirtualDevice.Error error;
			byte[] reply = d.Execute(protocol, instruction, param, id == 254, out error);
			if (reply != null)
				Send(protocol == 2 ? Status2(deviceId, error, reply, d.Find("Hardware Error Status") != null && d["Hardware Error Status"] != 0) : Status1(deviceId, error, reply), d.Name);
		}
	}

	private static readonly byte[] Error2 = { 0, 2, 5, 6, 7 }, Error1 = { 0, 0x40, 0x40, 0x08, 0x08 };

	// alert: the error's bit 7, set while the device has a hardware error
	public static byte[] Status2(int id, VirtualDevice.Error error, byte[] param, bool alert = false)
	{
		var body = new List<byte> { 0x55, (byte)(Error2[(int)error] | (alert ? 0x80 : 0)) };
		body.AddRange(param);
		var packet = new List<byte> { 0xFF, 0xFF, 0xFD, 0x00, (byte)id, 0, 0 };
		for (int i = 0; i < body.Count; i++)
		{
			packet.Add(body[i]);
			if (i >= 2 && body[i] == 0xFD && body[i - 1] == 0xFF && body[i - 2] == 0xFF)
				packet.Add(0xFD);
		}
		packet[5] = (byte)(packet.Count - 5);
		packet[6] = (byte)((packet.Count - 5) >> 8);
		ushort crc = Crc(packet, packet.Count);
		packet.Add((byte)crc);
		packet.Add((byte)(crc >> 8));
		return packet.ToArray();
	}

	public static byte[] Status1(int id, VirtualDevice.Error error, byte[] param)
	{
		var packet = new List<byte> { 0xFF, 0xFF, (byte)id, (byte)(param.Length + 2), Error1[(int)error] };
		packet.AddRange(param);
		packet.Add(0);
		packet[packet.Count - 1] = Checksum(packet);
		return packet.ToArray();
	}

	// Protocol 2.0: CRC-16 (polynomial 0x8005) over the packet up to its CRC.
	public static ushort Crc(IList<byte> data, int count)
	{
		int crc = 0;
		for (int i = 0; i < count; i++)
		{
			crc ^= data[i] << 8;
			for (int b = 0; b < 8; b++)
				crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1;
		}
		return (ushort)crc;
	}

	// Protocol 1.0: ~(ID + LENGTH + INSTRUCTION/ERROR + PARAMETERS).
	public static byte Checksum(IList<byte> packet)
	{
		int sum = 0;
		for (int i = 2; i < packet.Count - 1; i++)
			sum += packet[i];
		return (byte)~sum;
	}

	// Protocol 2.0 byte stuffing: FF FF FD FD in instruction and parameters carries FF FF FD.
	private static byte[] Unstuff(byte[] packet, int from, int to)
	{
		var body = new List<byte>();
		for (int i = from; i < to; i++)
		{
			body.Add(packet[i]);
			if (body.Count >= 3 && packet[i] == 0xFD && body[body.Count - 2] == 0xFF && body[body.Count - 3] == 0xFF && i + 1 < to && packet[i + 1] == 0xFD)
				i++;
		}
		return body.ToArray();
	}

	// In-process use, without the line (the Bluetooth LE plugin's stand-in): the bytes written at 57600 bps in, the answers out.
	public byte[] Exchange(byte[] data)
	{
		lock (Devices)
		{
			_replies = new List<byte>();
			_speed = 57600;
			_rx.AddRange(data);
			Parse();
			byte[] answers = _replies.ToArray();
			_replies = null;
			return answers;
		}
	}

	private List<byte> _replies;

	// When set, changes each answer before it goes out (a line fault: a corrupt reply, a reply from another ID).
	public Func<byte[], byte[]> Tamper;

	private void Send(byte[] data, string from)
	{
		if (Tamper != null) data = Tamper(data);
		if (data.Length == 0)
			return;
		if (_replies != null) { _replies.AddRange(data); return; }
		if (Verbose) Log.WriteLine("{0} -> {1}: {2}", _speed, from, data[0] == 0xFF ? Hex(data) : Text(data, data.Length));
		for (int done = 0; done < data.Length;)
		{
			int n = write(_master, data.Skip(done).ToArray(), (IntPtr)(data.Length - done));
			if (n <= 0) return;
			done += n;
		}
	}

	private static string Hex(byte[] data) { return BitConverter.ToString(data).Replace('-', ' '); }
	private static string Text(byte[] data, int count) { return Encoding.ASCII.GetString(data, 0, Math.Min(count, 64)).Replace("\r", "\\r").Replace("\n", "\\n") + (count > 64 ? "... (" + count + " bytes)" : ""); }

	public void Dispose()
	{
		if (_stop) return; // once: its descriptors may be another's by now
		_stop = true;
		if (_thread != null) _thread.Join();
		if (LinkName != null) unlink(LinkName);
		close(_slave);
		close(_master);
	}

	private const int O_RDWR = 2, O_NOCTTY = 0x100, TermiosSize = 44, VMIN = 6, IBSHIFT = 16;
	private const int BOTHER = 0x1000, CS8 = 0x30, CREAD = 0x80, CLOCAL = 0x800;
	private const short POLLIN = 1;
	private const ulong TCGETS2 = 0x802C542A, TCSETS2 = 0x402C542B; // _IOR/_IOW('T', 0x2A/0x2B, struct termios2)

	[StructLayout(LayoutKind.Sequential)]
	private struct PollFd { public int fd; public short events, revents; }

	[DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
	[DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
	[DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
	[DllImport("libc")] private static extern IntPtr ptsname(int fd);
	[DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
	[DllImport("libc")] private static extern int close(int fd);
	[DllImport("libc", SetLastError = true)] private static extern int read(int fd, byte[] buffer, IntPtr count);
	[DllImport("libc", SetLastError = true)] private static extern int write(int fd, byte[] buffer, IntPtr count);
	[DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
	[DllImport("libc", SetLastError = true)] private static extern int ioctl(int fd, ulong request, byte[] arg);
	[DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);
	[DllImport("libc", SetLastError = true)] private static extern int unlink(string path);
	[DllImport("libc", SetLastError = true)] private static extern int readlink(string path, byte[] buffer, IntPtr size);
}
