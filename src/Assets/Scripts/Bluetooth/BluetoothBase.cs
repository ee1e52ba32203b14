/*
 * Abstract base for a byte-stream link that carries two packet protocols to servo-style devices
 * over Bluetooth or serial transports. Subclasses supply the raw transport: Write, timeouts,
 * BufferCount, connection handling and baud changes. This class builds status/instruction
 * exchanges on top as Unity coroutines that report back through mutable Coroutine* holder objects
 * instead of return values. The ordinary path is Tx (discard pending input, frame, write), then
 * arm the shared packet timer in Dynamixel, then Rx (collect, resync on the header, validate the
 * CRC or checksum). All coroutines run on the one static MonoBehaviour, and all read from the
 * single readBuffer queue, so exchanges must not overlap.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public abstract class BluetoothBase
{
	/// <summary>
	/// Static, so each new instance replaces the host MonoBehaviour for every instance; every
	/// nested StartCoroutine in this class runs on it.
	/// </summary>
	protected static MonoBehaviour mono;

	/// <summary>
	/// Shared six-byte buffer rewritten in place by MakeRC100Packet; callers reading it see only
	/// the most recent key value.
	/// </summary>
	public static byte[] rc100Packet = new byte[6];

    public static bool IsConnected { get; set; }
	public static bool ResultAndroidConnected { get; set; }

	public bool isMicroUSB;
	public bool isBluetoothSerial;
	public bool isFTDI_HL;
	public bool isFTDI_RL;
	public bool isEnablingBluetooth;
	public bool isEnabledBluetooth;
	public bool isStartingPacketDownload;
	public bool isExitingPacketDownload;
	public bool isStartingStringDownload;
	public bool isExitingStringDownload;
	public bool isDownloadingBigData;
	public int currentProgress;
	public bool clickedDisconnect;
	public bool isConnectingBluetooth;
	public BluetoothGeneration BluetoothType { get; set; }

	/// <summary>
	/// Receive queue consumed byte by byte through ReadByte and emptied by DiscardInBuffer; the
	/// read helpers use the abstract BufferCount to decide how many bytes they may dequeue.
	/// </summary>
	protected Queue<byte> readBuffer = new Queue<byte>();

	public abstract int WriteTimeout { get; set; }
	public abstract int ReadTimeout { get; set; }
	public abstract int BufferCount { get; }

	public BluetoothBase(MonoBehaviour mono)
	{
		BluetoothBase.mono = mono;
	}

    public abstract bool IsSupportedBLE { get; }
    public abstract bool IsSupportedClassic { get; }
    public abstract void SetBluetoothEnable(bool enable, Action<string> action);
    public abstract string[] DoSearchBluetooth(Action<string> action);
    public abstract IEnumerator DoConnect(string portName, CoroutineBool succeed);
    public abstract IEnumerator WaitForInitialized();
    public abstract IEnumerator DoDisconnect();
    public abstract bool IsOpen();
    /// <summary>
    /// Reports the two support flags on optional labels: green text with the supported message or
    /// red with the unsupported one. Either label may be null and is then skipped; a non-null label
    /// must carry ColorController and UIChangableLocalize components.
    /// </summary>
    public void SupportInfo(UILabel bleLabel, UILabel classicLabel)
    {
        if (bleLabel != null)
        {
            bleLabel.GetComponent<ColorController>().SetColorKey(this.IsSupportedBLE ? "green" : "red");
            bleLabel.GetComponent<UIChangableLocalize>().ResetChangableKey();
            bleLabel.text = this.IsSupportedBLE ? "Supported BT-410." : "Not Supported BT-410.";
        }
        if (classicLabel != null)
        {
            classicLabel.GetComponent<ColorController>().SetColorKey(this.IsSupportedClassic ? "green" : "red");
            classicLabel.GetComponent<UIChangableLocalize>().ResetChangableKey();
            classicLabel.text = this.IsSupportedClassic ? "Supported BT-210 & BT-110." : "Not Supported BT-210 & BT-110.";
        }
    }

	public static int ReadErrorCount { get; set; }

	/// <summary>
	/// Probes the link by writing a single zero byte; any exception from Write counts as not alive,
	/// and no reply is awaited.
	/// </summary>
	public bool CheckAlive()
	{
		try
		{
			Write(new byte[1], 1, false);
			return true;
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	public abstract void Write(byte[] buffer, int count, bool debug = true);
    /// <summary>
    /// Exception-free wrapper for the byte Write: timeout, IO and every other exception all
    /// collapse to false without logging, so callers only learn success or failure.
    /// </summary>
    public bool WriteSafe(byte[] buffer, int count, bool debug = true)
	{
		try
		{
			Write(buffer, count, debug);
			return true;
		}
		catch (TimeoutException ex)
		{
			return false;
		}
		catch (IOException ex1)
		{
			return false;
		}
		catch (Exception ex)
		{
			return false;
		}

	}
	public abstract void Write(string data, bool debug = true);
    /// <summary>
    /// Same contract as the byte overload but for string payloads; every exception yields false and
    /// none are logged.
    /// </summary>
    public bool WriteSafe(string data, bool debug = true)
	{
		try
		{
			Write(data, debug);
			return true;
		}
		catch (TimeoutException ex)
		{
			return false;
		}
		catch (IOException ex1)
		{
			return false;
		}
		catch (Exception ex)
		{
			return false;
		}
	}
    public abstract void WriteLine(string data, bool debug = true);
    /// <summary>
    /// Unlike the other Safe wrappers, this one logs each caught exception as a warning before
    /// returning false.
    /// </summary>
    public bool WriteLineSafe(string data, bool debug = true)
	{
		try
		{
			WriteLine(data, debug);
			return true;
		}
		catch (TimeoutException ex)
		{
            Debug.LogWarning(ex);
			return false;
		}
		catch (IOException ex1)
		{
            Debug.LogWarning(ex1);
			return false;
		}
		catch (Exception ex)
		{
            Debug.LogWarning(ex);
			return false;
		}
	}

	/// <summary>
	/// Sends a single carriage return (13) and then blocks the calling thread for 50 ms; on the
	/// main thread this stalls the frame, so coroutines should use WriteReturnAsync instead.
	/// </summary>
	public bool WriteReturn()
	{
		bool ret = WriteSafe(new byte[] { 13 }, 1, false);
		System.Threading.Thread.Sleep(50);
		return ret;
	}

	/// <summary>
	/// Non-blocking counterpart of WriteReturn: waits 50 ms, sends the carriage return, then waits
	/// another 50 ms so the device has time before the next command; the write result is discarded.
	/// </summary>
	public IEnumerator WriteReturnAsync()
	{
		yield return new WaitForSeconds(0.05f);
		WriteSafe(new byte[] { 13 }, 1, false);
		yield return new WaitForSeconds(0.05f);
	}

	/// <summary>
	/// Synchronous read of what is already queued: copies min(array length, BufferCount) bytes, so
	/// with 20 bytes queued and a 14-byte array it takes 14 and leaves 6 queued. rxValidLength is
	/// optional.
	/// </summary>
	public void Read(CoroutineByteArray rxBytes, CoroutineInt rxValidLength)
	{
		int availableCount = Mathf.Min(rxBytes.data.Length, BufferCount);
		for (int ix = 0; ix < availableCount; ++ix)
		{
			rxBytes.data[ix] = ReadByte();
		}
		if (rxValidLength != null)
			rxValidLength.data = availableCount;
	}

	/// <summary>
	/// Dequeues from readBuffer; Queue.Dequeue throws InvalidOperationException when empty, so
	/// callers first check BufferCount.
	/// </summary>
	public virtual byte ReadByte()
	{
		return readBuffer.Dequeue();
	}

	// read to

	public IEnumerator ReadToAsync(CoroutineString rxString, CoroutineInt rxIndex, bool debug, params string[] targets)
	{
		// Polls once per frame and charges each frame as deltaTime ms against ReadTimeout; at a
		// target of 60 fps deltaTime is round(16.67) = 17, so a 500 ms timeout allows about 30
		// frames of polling.
		int accumulatedTime = 0;
		int deltaTime = Mathf.RoundToInt(1000f / Application.targetFrameRate);
		StringBuilder sb = new StringBuilder();
		while (ReadTimeout >= accumulatedTime)
		{
			int availableCount = BufferCount;
			for (int ix = 0; ix < availableCount; ++ix)
			{
				// Bytes are consumed one at a time and every target is tested after each byte, so
				// reading stops right after the first match and any later bytes stay queued for
				// the next read.
				string rxData = GetString(ReadByte());

				sb.Append(rxData);
				string strTotal = sb.ToString();
				for (int jx = 0; jx < targets.Length; ++jx)
				{
					int idx = strTotal.LastIndexOf(targets[jx]);
					if (idx > -1)
					{
						if (debug)
						{
							Debug.Log("ReadTo : " + targets[jx] + " O " + deltaTime + "ms, " + accumulatedTime + "ms, " + sb.Length + ":" + sb.ToString());
						}

						if (rxString != null)
							rxString.data = sb.Remove(idx, targets[jx].Length).ToString();
						if (rxIndex != null)
							rxIndex.data = jx;
						yield break;
					}
				}
			}
			accumulatedTime += deltaTime;
			yield return null;
		}
		// On timeout the outputs are reset to null and -1, which callers such as ParseReceivedData
		// test to detect failure.
		if (rxString != null)
			rxString.data = null;
		if (rxIndex != null)
			rxIndex.data = -1;
		Debug.Log("ReadTo : " + targets[0] + " X " + deltaTime + "ms, " + accumulatedTime + "ms, " + sb.Length + ":" + sb.ToString());
	}

	// read existing

	public IEnumerator ReadExistingAsync(CoroutineByteArray rxBytes, CoroutineInt rxValidLength)
	{
		// Fills rxBytes from the front until it is full or ReadTimeout is used up, charging
		// deltaTime per frame as ReadToAsync does. Example: a 14-byte array with 5 bytes queued,
		// then 20: the first frame stores 5 (offset 5, 9 remaining), the next stores 9 and
		// finishes with 14, leaving 11 queued.
		int offset = 0;
		int remainCount = rxBytes.data.Length;
		int accumulatedTime = 0;
		int deltaTime = Mathf.RoundToInt(1000f / Application.targetFrameRate);
		while (ReadTimeout >= accumulatedTime)
		{
			int availableCount = BufferCount;
			// Nothing queued this frame: fall through to charge the frame against the timeout and
			// wait.
			if (availableCount <= 0)
			{

			}
			else if (availableCount < remainCount)
			{
				for (int ix = 0; ix < availableCount; ++ix)
				{
					rxBytes.data[offset + ix] = ReadByte();
				}
				remainCount -= availableCount;
				offset += availableCount;
			}
			else
			{
				for (int ix = 0; ix < remainCount; ++ix)
				{
					rxBytes.data[offset + ix] = ReadByte();
				}
				offset += remainCount;
				if (rxValidLength != null)
					rxValidLength.data = offset;
				yield break;
			}
			accumulatedTime += deltaTime;
			yield return null;
		}
		// On timeout rxValidLength reports the partial count stored so far, which may be zero.
		if (rxValidLength != null)
			rxValidLength.data = offset;
	}
    /// <summary>
    /// Sets ReadTimeout to 500 ms and leaves it set after returning, then reads up to count bytes,
    /// trims the array to the bytes actually received and decodes them as ASCII.
    /// </summary>
    public IEnumerator ReadExistingStringAsync(CoroutineString rxString, int count = 4096)
	{
        CoroutineByteArray rxBytes = new CoroutineByteArray(count);
		CoroutineInt rxValidCount = new CoroutineInt();
		SetReadTimeout(500);
		yield return mono.StartCoroutine(ReadExistingAsync(rxBytes, rxValidCount));
		Array.Resize<byte>(ref rxBytes.data, rxValidCount.data);
		rxString.data = GetString(rxBytes.data);
	}

	// ping

	public IEnumerator PingDxlAsync(CoroutineCommResult result, int id, PingInfo ping, bool debug = true)
	{
		// Protocol 2.0 ping frame: 10 bytes with ID at 4, a length of 3 (instruction plus two CRC
		// bytes), instruction 1 at 7, and CRC at 8..9; _TxPacketAsync fills in the header bytes
		// and the CRC.
		byte[] txpacket = new byte[10];
		CoroutineByteArray rxpacket = new CoroutineByteArray(14);

		txpacket[4] = (byte)id;
		txpacket[5] = 3; // length low
		txpacket[6] = 0; // length high
		txpacket[7] = 1; // INST_PING;

		yield return mono.StartCoroutine(_TxRxPacketAsync(result, txpacket, rxpacket, debug));
		// A successful receive whose packet is not the 14-byte ping status (for example a stray
		// reply of another size) is dropped and another packet is awaited, until a 14-byte one
		// arrives or a receive fails.
		while (result.data == COMM_RESULT.RX_SUCCESS && rxpacket.data.Length != 14)
		{
			rxpacket = new CoroutineByteArray(14);
			yield return mono.StartCoroutine(_RxPacketAsync(result, rxpacket, true));
			Debug.LogWarning("" + result + ":" + rxpacket.data.Length);
			if (result.data != COMM_RESULT.RX_SUCCESS)
				PrintData(rxpacket.data);
		}
		if (result.data == COMM_RESULT.RX_SUCCESS && id != Dynamixel.ID_BROADCAST)
		{
			// Ping status layout: ID at 4, error at 8, model number little-endian at 9..10,
			// firmware at 11, CRC at 12..13.
			ping.id = rxpacket.data[4];
			ping.modelNumber = Dynamixel.makeWord(rxpacket.data[9], rxpacket.data[10]);
			ping.firmwareVersion = rxpacket.data[11];
		}
	}

	public static PingInfo controllerPing;
	/// <summary>
	/// Empties the receive queue first, pings ID 200 and stores the reply in the static
	/// controllerPing, which is replaced by a fresh PingInfo on every call.
	/// </summary>
	public IEnumerator PingControllerAsync(CoroutineCommResult result)
	{
		DiscardInBuffer();
		controllerPing = new PingInfo();
		yield return mono.StartCoroutine(PingDxlAsync(result, 200, controllerPing, true));
	}

	// broadcast ping

	public IEnumerator BroadcastPingAsync(CoroutineCommResult result, CoroutinePingList pingList)
	{
		// Broadcast ping gathers every 14-byte status reply in one batch read, then splits it into
		// packets.
		int rxLength = 0;
		int waitLength = 0;
		byte[] txPacket = new byte[10];
		CoroutineByteArray rxpacket = new CoroutineByteArray(3528);
		CoroutineInt rxValidLength = new CoroutineInt();

		txPacket[4] = Dynamixel.ID_BROADCAST;
		txPacket[5] = 3; // length low
		txPacket[6] = 0; // length high
		txPacket[7] = 1; // INST_PING;

		DiscardInBuffer();
		yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket, true));
		if (result.data != COMM_RESULT.TX_SUCCESS)
			yield break;

		waitLength = 3542;
		// The wait for replies depends on the current baud rate: 2650 ms below the BOOTLOADER
		// rate, 800 ms otherwise. It ends early once 3542 bytes are queued.
		if (GetBaudrate() < Baudrate.BOOTLOADER)
			Dynamixel.SetPacketTimeout(2650d);
		else
			Dynamixel.SetPacketTimeout(800d);

		while (true)
		{
			if (Dynamixel.IsPacketTimeout() || BufferCount >= waitLength)
			{
				yield return mono.StartCoroutine(ReadExistingAsync(rxpacket, rxValidLength));
				rxLength = rxValidLength.data;
				break;
			}
			yield return null;
		}
		// Nothing read at all is a timeout; a non-empty read that fails parsing is reported as
		// corrupt below.
		if (rxLength == 0)
		{
			result.data = COMM_RESULT.RX_TIMEOUT;
			yield break;
		}

		while (true)
		{
			if (rxLength < 14)
			{
				Debug.Log("broad castPing : packet timeout " + rxLength + ":14");
				result.data = COMM_RESULT.RX_CORRUPT;
				break;
			}

			int ix = 0;
			// Scans for the 255 255 253 header; when none is found ix stops at rxLength - 2, so
			// the shift below keeps the last two bytes, and the next pass then fails the 14-byte
			// check.
			for (; ix < rxLength - 2; ++ix)
			{
				if (rxpacket.data[ix] == 255 && rxpacket.data[ix + 1] == 255 && rxpacket.data[ix + 2] == 253)
					break;
			}
			if (ix == 0)
			{
				ushort crc = Dynamixel.makeWord(rxpacket.data[12], rxpacket.data[13]);
				// The CRC covers the first 12 bytes and is compared with the little-endian word at
				// 12..13; on success the reply is appended and the following packets are shifted
				// to the front. Three clean replies (42 bytes) give three entries, end with
				// rxLength 0 and leave RX_SUCCESS.
				if (Dynamixel.UpdateCRC(0, rxpacket.data, 12) == crc)
				{
					result.data = COMM_RESULT.RX_SUCCESS;
					result.errorByte = rxpacket.data[8];
					pingList.data.Add(new PingInfo());
					int pingIdx = pingList.data.Count - 1;
					pingList.data[pingIdx].id = rxpacket.data[4];
					pingList.data[pingIdx].modelNumber = Dynamixel.makeWord(rxpacket.data[9], rxpacket.data[10]);
					pingList.data[pingIdx].firmwareVersion = rxpacket.data[11];

					Array.Copy(rxpacket.data, 14, rxpacket.data, 0, rxLength - 14);
					rxLength -= 14;
				}
				else
				{
					result.data = COMM_RESULT.RX_CORRUPT;
					Debug.LogWarning("broadcastPing : CRC corrupt");
					// On a bad CRC only the three header bytes are dropped, so the scan resyncs on
					// the next header rather than skipping a whole 14 bytes.
					Array.Copy(rxpacket.data, 3, rxpacket.data, 0, rxLength - 3);
					rxLength -= 3;
				}
				if (rxLength < 14)
					break;
			}
			else
			{
				Array.Copy(rxpacket.data, ix, rxpacket.data, 0, rxLength - ix);
				rxLength -= ix;
			}
		}
	}

	// reset

	public IEnumerator RebootAsync(CoroutineCommResult result, int id)
	{
		// Sends instruction 8 and returns after the write; no status packet is read, so result
		// ends as TX_SUCCESS or TX_FAIL.
		result.data = COMM_RESULT.UNKNOWN;
		byte[] txpacket = new byte[10];
		txpacket[4] = (byte)id;
		txpacket[5] = 3; // length low
		txpacket[6] = 0; // length high
		txpacket[7] = 8; // INST_REBOOT

		yield return mono.StartCoroutine(_TxPacketAsync(result, txpacket, false));
	}

	public IEnumerator FactoryResetAsync(CoroutineCommResult result, int id, int parameter)
	{
		result.data = COMM_RESULT.UNKNOWN;
		// Frame is 11 bytes: the length field is 4, covering the instruction, one parameter byte
		// at 8 and the CRC; the reply is also awaited as an 11-byte packet and re-read while a
		// different size arrives.
		byte[] txpacket = new byte[11];
		CoroutineByteArray rxpacket = new CoroutineByteArray(11);
		txpacket[4] = (byte)id;
		txpacket[5] = 4; // length low
		txpacket[6] = 0; // length high
		txpacket[7] = 6; // INST_FACTORY_RESET
		txpacket[8] = (byte)parameter;

		yield return mono.StartCoroutine(_TxRxPacketAsync(result, txpacket, rxpacket, true));
		while (result.data == COMM_RESULT.RX_SUCCESS && rxpacket.data.Length != 11)
		{
			rxpacket = new CoroutineByteArray(11);
			yield return mono.StartCoroutine(_RxPacketAsync(result, rxpacket, true));
			Debug.LogWarning("" + result + ":" + rxpacket.data.Length);
			if (result.data != COMM_RESULT.RX_SUCCESS)
				PrintData(rxpacket.data);
		}
	}

	// write

	public IEnumerator WriteDxlAsync(CoroutineCommResult result, int id, int address, int length, bool debug = true, params byte[] txParam)
	{
		// Sends an instruction with a two-byte address and length data bytes taken from txParam,
		// which must hold at least length bytes.
		yield return mono.StartCoroutine(_WritePacket(result, INSTRUCTION.WRITE, id, address, length, debug, txParam));
	}

	public IEnumerator WriteByteAsync(CoroutineCommResult result, int id, int address, byte txParam, bool debug = true)
	{
		yield return mono.StartCoroutine(WriteDxlAsync(result, id, address, 1, debug, new byte[] { txParam }));
	}

	public IEnumerator WriteWordDxlAsync(CoroutineCommResult result, int id, int address, int txParam)
	{
		byte[] data = new byte[2];
		// Splits the value into low and high bytes, so 0x1234 is written as 34 12 to address and
		// address + 1.
		data[0] = Dynamixel.getLowByte(txParam);
		data[1] = Dynamixel.getHighByte(txParam);
		yield return mono.StartCoroutine(WriteDxlAsync(result, id, address, 2, true, data));
	}

	public IEnumerator ReadDxlAsync(CoroutineCommResult result, int id, int address, int length, CoroutineByteArray rxParam)
	{
		result.data = COMM_RESULT.UNKNOWN;
		// Read request: address and length, each as two little-endian bytes at 8..11, with the CRC
		// at 12..13; the reply is expected as length + 11 bytes with data starting at offset 9.
		byte[] txpacket = new byte[14];
		CoroutineByteArray rxpacket = new CoroutineByteArray(length + 11);
		txpacket[4] = (byte)id;
		txpacket[5] = 7; // length low
		txpacket[6] = 0; // length high
		txpacket[7] = 2; // INST_READ;
		txpacket[8] = Dynamixel.getLowByte(address);
		txpacket[9] = Dynamixel.getHighByte(address);
		txpacket[10] = Dynamixel.getLowByte(length);
		txpacket[11] = Dynamixel.getHighByte(length);

		yield return mono.StartCoroutine(_TxRxPacketAsync(result, txpacket, rxpacket, true));
		if (result.data == COMM_RESULT.RX_SUCCESS && id != Dynamixel.ID_BROADCAST)
		{
			// A reply shorter than expected, or an rxParam smaller than length, makes Array.Copy
			// throw; that is turned into RX_CORRUPT.
			try
			{
				Array.Copy(rxpacket.data, 9, rxParam.data, 0, length);
			}
			catch (Exception e)
			{
				Debug.Log("X " + length + ":" + rxpacket.data.Length + ":" + rxParam.data.Length + "\n" + e);
				result.data = COMM_RESULT.RX_CORRUPT;
				yield break;
			}
		}
	}

	protected IEnumerator _WritePacket(CoroutineCommResult result, INSTRUCTION instruction, int id, int address, int length, bool debug = true, params byte[] txParam)
	{
		result.data = COMM_RESULT.UNKNOWN;
		// Total size is length + 12: 4 header, ID, 2 length, instruction, 2 address, data, 2 CRC.
		// The length field counts everything after itself, i.e. length + 5; writing 1 byte gives
		// 13 bytes with a length field of 6.
		byte[] txPacket = new byte[length + 12];
		CoroutineByteArray rxPacket = new CoroutineByteArray(12);

		txPacket[4] = (byte)id;
		txPacket[5] = Dynamixel.getLowByte(length + 5);
		txPacket[6] = Dynamixel.getHighByte(length + 5);
		txPacket[7] = (byte)instruction;
		txPacket[8] = Dynamixel.getLowByte(address);
		txPacket[9] = Dynamixel.getHighByte(address);

		Array.Copy(txParam, 0, txPacket, 10, length);

		yield return mono.StartCoroutine(_TxRxPacketAsync(result, txPacket, rxPacket, debug));
	}

    protected IEnumerator _TxPacketAsync(CoroutineCommResult result, byte[] txPacket, bool debug = true)
	{
		// Frames and sends a protocol 2.0 packet; bytes 0..3 and the two trailing CRC bytes are
		// overwritten here, so builders leave them zero.
		ushort crc = 0;

		// Stuffing runs before the length is read back, so the CRC position below uses the stuffed
		// length; lengths above 4095 are refused with UNKNOWN and nothing is sent.
		Dynamixel.AddStuffing(ref txPacket);
		int length = Dynamixel.makeWord(txPacket[5], txPacket[6]);
		if (length > 4095)
		{
			result.data = COMM_RESULT.UNKNOWN;
			yield break;
		}
		if (PlatformPluginsManager.Instance.debugNow)
			Debug.LogWarning("INSTRUCTION : " + (INSTRUCTION)txPacket[7]);

		txPacket[0] = 255;
		txPacket[1] = 255;
		txPacket[2] = 253;
		// Byte 3 carries 1 or 0 according to PlatformPluginsManager.Instance.bluetoothIndicator
		// rather than a fixed value.
		txPacket[3] = PlatformPluginsManager.Instance.bluetoothIndicator ? (byte)1 : (byte)0;
		// The CRC covers length + 5 bytes, i.e. everything up to the CRC, and lands at indices
		// length + 5 and length + 6. For a ping (length 3) that is the 8 bytes 0..7 with the CRC
		// at 8..9.
		crc = Dynamixel.UpdateCRC(0, txPacket, (ushort)(6 + length + 1 - 2));
		txPacket[(6 + length - 1)] = Dynamixel.getLowByte(crc);
		txPacket[(6 + length)] = Dynamixel.getHighByte(crc);

		// Stale input is dropped immediately before the write, so any reply read afterwards
		// belongs to this request; the debug flag only controls logging of what was dropped.
		DiscardInBuffer(debug);
        if (WriteSafe(txPacket, txPacket.Length, PlatformPluginsManager.Instance.debugNow))
		{
			result.data = COMM_RESULT.TX_SUCCESS;
		}
		else
		{
			result.data = COMM_RESULT.TX_FAIL;
		}
	}

    protected IEnumerator _RxPacketAsync(CoroutineCommResult result, CoroutineByteArray packet, bool debug = true)
	{
		// Collects one protocol 2.0 status packet into packet.data, which is resized to the exact
		// packet length once the header's length field is known.
		int ix = 0;
		int rxLength = 0;
		int waitLength = 11;
        ushort crc = 0;
		CoroutineInt rxValidLength = new CoroutineInt();

		if (packet.data == null)
		{
			packet.data = new byte[waitLength];
		}
		else
		{
			// A packet.data that is already allocated has its length counted as bytes already
			// received; callers set it to null to start an empty read.
			rxLength += packet.data.Length;
		}

		while (true)
		{
			// enough bytes to peek
			if (waitLength > rxLength)
			{
				// Asks for just the missing bytes; when fewer are queued it waits through
				// ReadExistingAsync for up to ReadTimeout, otherwise it takes them at once.
				CoroutineByteArray temp = new CoroutineByteArray(waitLength - rxLength);
				if (temp.data.Length > BufferCount)
				{
					yield return mono.StartCoroutine(ReadExistingAsync(temp, rxValidLength));
				}
				else
				{
					Read(temp, rxValidLength);
				}
				Array.Copy(temp.data, 0, packet.data, rxLength, rxValidLength.data);
				rxLength += rxValidLength.data;
			}
			// find packet header
			if (rxLength >= waitLength)
			{
				for (ix = 0; ix < rxLength - 2; ++ix)
				{
					// When the header is not at index 0, the bytes from the header onward are
					// shifted to the front below and more data is read to refill.
					if (Dynamixel.FindPacketHeader(packet.data, ix))
						break;
				}
				if (ix == 0)
				{
					// is packet complete?
					waitLength = Dynamixel.makeWord(packet.data[5], packet.data[6]) + 6 + 1;
					Array.Resize(ref packet.data, waitLength);
					if (rxLength < waitLength)
					{
						if (Dynamixel.IsPacketTimeout())
						{
							Debug.LogWarning("패킷이 다들어오지 않음");
							// The packet timer from _TxRxPacketAsync bounds waiting for the rest
							// of a started packet; no bytes at all is reported as a timeout, a
							// partial packet as corrupt.
							result.data = (rxLength == 0) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
							break;
						}
						continue;
					}

					//check sum
					crc = Dynamixel.makeWord(packet.data[waitLength - 2], packet.data[waitLength - 1]);
					// CRC is computed over every byte except the last two and compared with them
					// as a little-endian word; the error byte at index 8 is kept only on a match.
					if (Dynamixel.UpdateCRC(0, packet.data, (ushort)(waitLength - 2)) == crc)
					{
						result.data = COMM_RESULT.RX_SUCCESS;
						result.errorByte = packet.data[8];
					}
					else
					{
						Debug.LogWarning("CRC가 틀림");
						result.data = COMM_RESULT.RX_CORRUPT;
					}
					break;
				}
				Array.Copy(packet.data, ix, packet.data, 0, rxLength - ix);
				rxLength -= ix;
			}

			// check timeout
			if (Dynamixel.IsPacketTimeout())
			{
				result.data = (packet.data.Length > rxLength) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
				break;
			}
		}
		if (result.data == COMM_RESULT.RX_SUCCESS)
		{
			// Stuffing is removed only from validated packets, so failed packets keep their raw
			// bytes for the log line.
			Dynamixel.RemoveStuffing(ref packet.data);
		}
		else if (debug)
		{
			BluetoothLEHardwareInterface.Log("RxPacket : " + result.data + ":" + packet.data.Length + " : " + rxLength + ", " + Dynamixel.GetPacketTime().ToString("0.00") + ", " + GetLogString(packet.data));
		}
	}

    protected IEnumerator _TxRxPacketAsync(CoroutineCommResult result, byte[] txPacket, CoroutineByteArray rxPacket, bool debug = true)
	{
		// tx packet
		yield return mono.StartCoroutine(_TxPacketAsync(result, txPacket, false));
		if (result.data != COMM_RESULT.TX_SUCCESS)
		{
			// On a failed send the reply becomes an 11-byte zero array, so callers that index
			// rxPacket.data do not meet null.
			rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 11);
			yield break;
		}
		// prepare timeout
		if (txPacket[7] == (byte)INSTRUCTION.PING)
		{
			Dynamixel.SetPacketTimeout(21);
		}
		else if (txPacket[7] == (byte)INSTRUCTION.READ)
		{
			Dynamixel.SetPacketTimeout(Dynamixel.makeWord(txPacket[10], txPacket[11]) + 11);
		}
		else if (txPacket[7] == (byte)INSTRUCTION.FACTORY_RESET)
		{
			Dynamixel.SetPacketTimeout(111);
		}
		else if (txPacket[7] == (byte)INSTRUCTION.REBOOT)
		{
			Dynamixel.SetPacketTimeout(111);
		}
		else
		{
			Dynamixel.SetPacketTimeout(11);
		}

		// check broadcast ID
		if (txPacket[4] == Dynamixel.ID_BROADCAST && txPacket[7] != 146)
		{
			rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 11);
			result.data = COMM_RESULT.RX_SUCCESS;
			yield break;
		}

		// rx packet
		yield return mono.StartCoroutine(_RxPacketAsync(result, rxPacket, debug));
		// if different
		if (result.data == COMM_RESULT.RX_SUCCESS && txPacket[4] != Dynamixel.ID_BROADCAST && txPacket[4] != rxPacket.data[4])
		{
			rxPacket.data = null;
			yield return mono.StartCoroutine(_RxPacketAsync(result, rxPacket, debug));
		}
	}

	public IEnumerator PingDxlAsyncOld(CoroutineCommResult result, int id, PingInfo ping, bool debug = true)
	{
		result.data = COMM_RESULT.UNKNOWN;
		result.errorByte = 0;
		// Protocol 1.0 ping: 255 255, ID, length 2, instruction 1, and a checksum from
		// ManagerDataBase.CalcChecksum, six bytes in all.
		byte[] txPacket = new byte[6];
		CoroutineByteArray rxpacket = new CoroutineByteArray(6);

		txPacket[0] = 255; // header
		txPacket[1] = 255; // header
		txPacket[2] = (byte)id;
		txPacket[3] = 2; // length
		txPacket[4] = 1; // INST_PING;
		txPacket[txPacket.Length - 1] = ManagerDataBase.CalcChecksum(txPacket);

		yield return mono.StartCoroutine(_TxRxPacketAsyncOld(result, txPacket, rxpacket, debug));
		while (result.data == COMM_RESULT.RX_SUCCESS && rxpacket.data.Length != 6)
		{
			rxpacket = new CoroutineByteArray(6);
			yield return mono.StartCoroutine(_RxPacketAsyncOld(result, rxpacket, true));
			Debug.LogWarning("" + result + ":" + rxpacket.data.Length);
			if (result.data != COMM_RESULT.RX_SUCCESS)
				PrintData(rxpacket.data);
		}
		if (result.data == COMM_RESULT.RX_SUCCESS && id != Dynamixel.ID_BROADCAST)
		{
			// A protocol 1.0 ping reply carries no model data, so 7 bytes are read from address 0:
			// model number little-endian at 0..1, firmware at 6.
			CoroutineByteArray rxData = new CoroutineByteArray(7);
			yield return mono.StartCoroutine(ReadDxlAsyncOld(result, id, 0, 7, rxData));
			if (result.data == COMM_RESULT.RX_SUCCESS)
			{
				ping.id = rxpacket.data[2];
				ping.modelNumber = (rxData.data[1] << 8) | rxData.data[0];
				ping.firmwareVersion = rxData.data[6];
				ping.protocol = ProtocolType.ProtocolV1;
			}
		}
	}

	public IEnumerator BroadcastPingAsyncOld(CoroutineCommResult result, CoroutinePingList pingList)
	{
		int length = 6;
		// Delay between per-ID pings in ms: the transfer time of 6 bytes rounded up, but never
		// below 4.
		int waitTime = Mathf.Max(4, Mathf.CeilToInt(Dynamixel.byteTransferTime * length));
		bool threadIsDone = false;
		// Pings every ID from 0 to 252 one at a time on a background thread without reading
		// replies; replies pile up in the receive queue while the coroutine yields until the
		// thread sets threadIsDone.
		System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(() =>
			{
				byte[] txPacket = new byte[length];
				for (int id = 0; id <= 252; ++id)
				{
					txPacket[0] = 255;
					txPacket[1] = 255;
					txPacket[2] = (byte)id;
					txPacket[3] = 2; // length
					txPacket[4] = 1; // INST_PING;
					// Checksum is the inverted low byte of ID + length + instruction; for ID 1
					// that is 0xFF - 4 = 0xFB.
					int checkSum = (id + 2 + 1) & 0xFF;
					txPacket[5] = (byte)(0xFF - checkSum);
					WriteSafe(txPacket, txPacket.Length, false);
					System.Threading.Thread.Sleep(waitTime);
				}
				threadIsDone = true;
			});
		System.Threading.Thread thread = new System.Threading.Thread(threadStart);
		thread.IsBackground = true;
		thread.Start();
		while (!threadIsDone)
			yield return null;
		thread.Abort();

		CoroutineByteArray received = new CoroutineByteArray(252 * 6);
		CoroutineInt validLength = new CoroutineInt();
		// Collects whatever replies are queued, up to 1512 bytes, into a separate array; each
		// following ReadDxlAsyncOld discards the receive queue before sending, so the replies must
		// already be copied out.
		Read(received, validLength);

		byte[] validData = new byte[validLength.data];
		Array.Copy(received.data, validData, validLength.data);
		for (int ix = 1; ix < validData.Length; ++ix)
		{
			// A reply is found by two consecutive 255 bytes; the next four bytes are read as ID,
			// length, error and checksum, which fits the 6-byte status of a ping reply.
			if (validData[ix] == 255 && validData[ix - 1] == 255)
			{
				if (validData.Length <= (ix + 4))
					break;
				byte id = validData[ix + 1];
				byte len = validData[ix + 2];
				byte error = validData[ix + 3];
				byte checksum = validData[ix + 4];
				if (checksum == (0xff - ((id + len + error) & 0xff)))
				{
					// Skips past the validated reply before the control-table read; each found ID
					// gets up to two read attempts and is added only when one succeeds.
					ix += 4;
					CoroutineByteArray rxData = new CoroutineByteArray(7);
					int tryCount = 0;
					do
					{
						yield return mono.StartCoroutine(ReadDxlAsyncOld(result, id, 0, 7, rxData));
						tryCount++;
					} while (result.data != COMM_RESULT.RX_SUCCESS && tryCount < 2);
					if (result.data == COMM_RESULT.RX_SUCCESS)
					{
						pingList.data.Add(new PingInfo()
						{
							id = id,
							modelNumber = (rxData.data[1] << 8) | rxData.data[0],
							firmwareVersion = rxData.data[6],
							protocol = ProtocolType.ProtocolV1,
						});
					}
				}
			}
		}
	}

	public IEnumerator FactoryResetAsyncOld(CoroutineCommResult result, int id)
	{
		// The current baud rate type is captured before the reset so it can be written back after
		// the device restarts.
		BaudrateV2Type prevBaudrate = Baudrate.FindBaudrateType(GetBaudrate());

		result.data = COMM_RESULT.UNKNOWN;
		byte[] txPacket = new byte[6];
		CoroutineByteArray rxpacket = new CoroutineByteArray(6);

		txPacket[0] = 255; // header
		txPacket[1] = 255; // header
		txPacket[2] = (byte)id;
		txPacket[3] = 2; // length
		txPacket[4] = 6; // INST_FACTORY_RESET;
		txPacket[txPacket.Length - 1] = ManagerDataBase.CalcChecksum(txPacket);

		yield return mono.StartCoroutine(_TxRxPacketAsyncOld(result, txPacket, rxpacket, true));
		while (result.data == COMM_RESULT.RX_SUCCESS && rxpacket.data.Length != 6)
		{
			rxpacket = new CoroutineByteArray(6);
			yield return mono.StartCoroutine(_RxPacketAsyncOld(result, rxpacket, true));
			Debug.LogWarning("" + result + ":" + rxpacket.data.Length);
			if (result.data != COMM_RESULT.RX_SUCCESS)
				PrintData(rxpacket.data);
		}

		if (result.data == COMM_RESULT.RX_SUCCESS)
		{
			// After a confirmed reset it waits 250 ms, switches the link to the BOOTLOADER rate,
			// and writes the saved baud type byte to baudrateAddress with the protocol 2.0
			// WriteByteAsync, up to three tries. The link is then set back to the saved rate and
			// given 100 ms to settle.
			yield return new WaitForSeconds(0.25f);

			SetBaudrate(Baudrate.BOOTLOADER);
			int tryCount = 0;
			do
			{
				yield return mono.StartCoroutine(WriteByteAsync(result, id, Context.Test.Description.baudrateAddress, (byte)prevBaudrate, false));
				tryCount++;
			} while (result.data != COMM_RESULT.RX_SUCCESS && tryCount < 3);
			SetBaudrate(Baudrate.Get(prevBaudrate));
			Debug.Log(Baudrate.BOOTLOADER + " => " + Baudrate.Get(prevBaudrate));

			yield return new WaitForSeconds(0.1f);
		}
	}

	public IEnumerator WriteDxlAsyncOld(CoroutineCommResult result, int id, int address, int length, bool debug = true, params byte[] txParam)
	{
		// Uses instruction 3 with a one-byte address; txParam must hold at least length bytes.
		yield return mono.StartCoroutine(_WritePacketOld(result, 3, id, address, length, debug, txParam));
	}

	public IEnumerator WriteByteAsyncOld(CoroutineCommResult result, int id, int address, byte txParam, bool debug = true)
	{
		yield return mono.StartCoroutine(WriteDxlAsyncOld(result, id, address, 1, debug, new byte[] { txParam }));
	}

	public IEnumerator WriteWordDxlAsyncOld(CoroutineCommResult result, int id, int address, int txParam)
	{
		byte[] data = new byte[2];
		data[0] = Dynamixel.getLowByte(txParam);
		data[1] = Dynamixel.getHighByte(txParam);
		yield return mono.StartCoroutine(WriteDxlAsyncOld(result, id, address, 2, true, data));
	}

	public IEnumerator ReadDxlAsyncOld(CoroutineCommResult result, int id, int address, int length, CoroutineByteArray rxParam)
	{
		result.data = COMM_RESULT.UNKNOWN;
		byte[] txpacket = new byte[8];
		CoroutineByteArray rxpacket = new CoroutineByteArray(length + 6);
		txpacket[0] = 255; // header
		txpacket[1] = 255; // header
		txpacket[2] = (byte)id;
		txpacket[3] = 4; // length
		txpacket[4] = 2; // INST_READ;
		txpacket[5] = (byte)address;
		txpacket[6] = (byte)length;
		txpacket[txpacket.Length - 1] = ManagerDataBase.CalcChecksum(txpacket);

		yield return mono.StartCoroutine(_TxRxPacketAsyncOld(result, txpacket, rxpacket, true));
		if (result.data == COMM_RESULT.RX_SUCCESS && id != Dynamixel.ID_BROADCAST)
		{
			try
			{
				Array.Copy(rxpacket.data, 5, rxParam.data, 0, length);
			}
			catch (Exception e)
			{
				Debug.Log("X " + length + ":" + rxpacket.data.Length + ":" + rxParam.data.Length + "\n" + e);
				result.data = COMM_RESULT.RX_CORRUPT;
				yield break;
			}
		}
	}

	protected IEnumerator _WritePacketOld(CoroutineCommResult result, byte instruction, int id, int address, int length, bool debug = true, params byte[] txParam)
	{
		result.data = COMM_RESULT.UNKNOWN;
		// Size is length + 7 (2 header, ID, length, instruction, address, data, checksum); the
		// length field is length + 3, so writing 2 bytes gives 9 bytes with length 5.
		byte[] txPacket = new byte[length + 7];
		CoroutineByteArray rxPacket = new CoroutineByteArray(6);

		txPacket[0] = 255; // header
		txPacket[1] = 255; // header
		txPacket[2] = (byte)id;
		txPacket[3] = (byte)(length + 3);
		txPacket[4] = 3; // INST_WRITE;
		txPacket[5] = (byte)address;

		for (int ix = 0; ix < length; ++ix)
		{
			txPacket[ix + 6] = txParam[ix];
		}
		txPacket[txPacket.Length - 1] = ManagerDataBase.CalcChecksum(txPacket);

		yield return mono.StartCoroutine(_TxRxPacketAsyncOld(result, txPacket, rxPacket, debug));
	}

	protected IEnumerator _TxPacketAsyncOld(CoroutineCommResult result, byte[] txPacket, bool debug = true)
	{
		// Input is discarded before writing, as in _TxPacketAsync; protocol 1.0 frames arrive
		// already checksummed, so nothing is added here.
		DiscardInBuffer(debug);
        if (WriteSafe(txPacket, txPacket.Length, PlatformPluginsManager.Instance.debugNow))
		{
			result.data = COMM_RESULT.TX_SUCCESS;
		}
		else
		{
			result.data = COMM_RESULT.TX_FAIL;
		}
		yield break;
	}

	protected IEnumerator _RxPacketAsyncOld(CoroutineCommResult result, CoroutineByteArray packet, bool debug = true)
	{
		int ix = 0;
		int rxLength = 0;
		CoroutineInt rxValidLength = new CoroutineInt();
		// packet.data must be preallocated; its size is the initial number of bytes to wait for
		// before looking for the header.
		int waitLength = packet.data.Length;

		while (true)
		{
			// enough bytes to peek
			if (waitLength > rxLength)
			{
				CoroutineByteArray temp = new CoroutineByteArray(waitLength - rxLength);
				if (temp.data.Length > BufferCount)
				{
					yield return mono.StartCoroutine(ReadExistingAsync(temp, rxValidLength));
				}
				else
				{
					Read(temp, rxValidLength);
				}
				Array.Copy(temp.data, 0, packet.data, rxLength, rxValidLength.data);
				rxLength += rxValidLength.data;
			}
			// find packet header
			if (rxLength >= waitLength)
			{
				for (ix = 0; ix < rxLength - 2; ++ix)
				{
					if (Dynamixel.FindPacketHeaderOld(packet.data, ix))
						break;
				}
				if (ix == 0)
				{
					// is packet complete?
					waitLength = packet.data[3] + 4;
					if (packet.data.Length != waitLength)
					{
						Array.Resize(ref packet.data, waitLength);
					}

					if (rxLength < waitLength)
					{
						if (Dynamixel.IsPacketTimeout())
						{
							Debug.LogWarning("패킷이 다들어오지 않음");
							result.data = (rxLength == 0) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
							break;
						}
						continue;
					}

					//check sum
					if (ManagerDataBase.CheckRxChecksum(packet.data))
					{
						result.data = COMM_RESULT.RX_SUCCESS;
						result.errorByte = packet.data[4];
					}
					else
					{
						Debug.LogWarning("CRC가 틀림");
						result.data = COMM_RESULT.RX_CORRUPT;
					}
					break;
				}
				Array.Copy(packet.data, ix, packet.data, 0, rxLength - ix);
				rxLength -= ix;
			}

			// check timeout
			if (Dynamixel.IsPacketTimeout())
			{
				result.data = (packet.data.Length > rxLength) ? COMM_RESULT.RX_TIMEOUT : COMM_RESULT.RX_CORRUPT;
				break;
			}
		}
		// No unstuffing exists in this format, so a valid packet is left as received.
		if (result.data == COMM_RESULT.RX_SUCCESS)
		{
		}
		else if (debug)
		{
			BluetoothLEHardwareInterface.Log("RxPacket : " + result.data + ":" + packet.data.Length + " : " + rxLength + ", " + Dynamixel.GetPacketTime().ToString("0.00") + ", " + GetLogString(packet.data));
		}
	}

	protected IEnumerator _TxRxPacketAsyncOld(CoroutineCommResult result, byte[] txPacket, CoroutineByteArray rxPacket, bool debug = true)
	{
		// tx packet
		yield return mono.StartCoroutine(_TxPacketAsyncOld(result, txPacket, false));
		if (result.data != COMM_RESULT.TX_SUCCESS)
		{
			// On a failed send a zero-filled 6-byte reply is substituted, matching the smallest
			// protocol 1.0 status.
			rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 6);
			yield break;
		}

		// prepare timeout
		if (txPacket[4] == (byte)INSTRUCTION.PING)
		{
			// Timeouts are armed after the send: a ping allows six byte times plus 20, a read the
			// requested length plus 6, and every other instruction 6.
			Dynamixel.SetPacketTimeout((Dynamixel.byteTransferTime * 6) + 20);
		}
		else if (txPacket[4] == (byte)INSTRUCTION.READ)
		{
			Dynamixel.SetPacketTimeout(txPacket[6] + 6);
		}
		else if (txPacket[4] == (byte)INSTRUCTION.FACTORY_RESET)
		{
			Dynamixel.SetPacketTimeout(6);
		}
		else
		{
			Dynamixel.SetPacketTimeout(6);
		}

		// check broadcast ID
		if (txPacket[2] == Dynamixel.ID_BROADCAST && txPacket[4] != 146)
		{
			rxPacket.data = (byte[])Array.CreateInstance(typeof(byte), 6);
			result.data = COMM_RESULT.RX_SUCCESS;
			yield break;
		}

		// rx packet
		yield return mono.StartCoroutine(_RxPacketAsyncOld(result, rxPacket, debug));
		// if different
		if (result.data == COMM_RESULT.RX_SUCCESS && txPacket[2] != Dynamixel.ID_BROADCAST && txPacket[2] != rxPacket.data[2])
			yield return mono.StartCoroutine(_RxPacketAsyncOld(result, rxPacket, debug));
	}
	/// <summary>
	/// Empties the whole receive queue; with debug set the dropped bytes are logged first as ASCII
	/// and hex.
	/// </summary>
	public virtual void DiscardInBuffer(bool debug = true)
	{
		if (BufferCount > 0)
		{
			if (debug)
			{
				BluetoothLEHardwareInterface.Log("DiscardInBuffer : " + BufferCount + ":" + GetString(readBuffer.ToArray()) + ":" + GetLogString(readBuffer.ToArray()));
			}
			readBuffer.Clear();
		}
	}
	public virtual void SetBaudrate(int baudrate) { Dynamixel.SetBaudrate(baudrate); }
	/// <summary>
	/// Default when a subclass does not override; BroadcastPingAsync and FactoryResetAsyncOld
	/// compare it against Baudrate.BOOTLOADER.
	/// </summary>
	public virtual int GetBaudrate() { return 57600; }
	public abstract void ChangeBaudrate(int baudrate);
	public abstract IEnumerator ReopenMagicString(bool magicString = true);

	/// <summary>
	/// Assigns only on a change, so the abstract setter is not invoked when the value is the same.
	/// </summary>
	public void SetWriteTimeout(int milliseconds)
	{
		if (this.WriteTimeout != milliseconds)
			this.WriteTimeout = milliseconds;
	}

	public int GetWriteTimeout()
	{
		return this.WriteTimeout;
	}

	public void SetReadTimeout(int milliseconds)
	{
		if (ReadTimeout != milliseconds)
			ReadTimeout = milliseconds;
	}

	public int GetReadTimeout()
	{
		return ReadTimeout;
	}

	/// <summary>
	/// Extracts bracketed items from a text reply: skips to "{", takes the text up to "}", then
	/// repeatedly cuts out what lies between the first "[" and the first "]" and deletes every
	/// "(...)" group from it. Example: "{[a(1)][b]}" gives ["a", "b"].
	/// </summary>
	public IEnumerator ParseReceivedData(CoroutineStringArray rxStringArray)
	{
		CoroutineString recieved = new CoroutineString();
		List<string> parsed = new List<string>();

		yield return mono.StartCoroutine(ReadToAsync(recieved, null, true, "{"));
		// If either brace is not found in time the output is left unchanged rather than set to
		// null.
		if (recieved.data == null)
			yield break;
		yield return mono.StartCoroutine(ReadToAsync(recieved, null, true, "}"));
		if (recieved.data == null)
			yield break;

		while (true)
		{
			string splited;
			// find right index of next "["
			if (recieved.data.Contains("[") && recieved.data.Contains("]"))
			{
				int idx1 = recieved.data.IndexOf("[");
				int idx2 = recieved.data.IndexOf("]");
				if (idx1 < idx2)
				{
					splited = recieved.data.Substring(idx1 + 1, idx2 - idx1 - 1);
					recieved.data = recieved.data.Remove(0, idx2 + 1);
				}
				else
				{
					// Unbalanced or reversed brackets or parentheses end parsing with a null
					// array; items collected so far are discarded.
					rxStringArray.data = null;
					yield break;
				}
			}
			// quit
			else if (recieved.data.Contains("[") || recieved.data.Contains("]"))
			{
				rxStringArray.data = null;
				yield break;
			}
			else
			{
				// No bracket left in the remaining text: the list gathered so far becomes the
				// result, which is empty when there were no items.
				rxStringArray.data = parsed.ToArray();
				yield break;
			}

			while (true)
			{
				// remove "(" ")"
				if (splited.Contains("(") && splited.Contains(")"))
				{
					int idx1 = splited.IndexOf("(");
					int idx2 = splited.IndexOf(")");
					if (idx1 < idx2)
						splited = splited.Remove(idx1, idx2 - idx1 + 1);
					else
					{
						rxStringArray.data = null;
						yield break;
					}
				}
				else if (splited.Contains("(") || splited.Contains(")"))
				{
					rxStringArray.data = null;
					yield break;
				}
				else
				{
					break;
				}
			}
			parsed.Add(splited);
		}
	}

	public static byte[] GetBytes(string str) { return Encoding.ASCII.GetBytes(str); }
	public static string GetString(params byte[] bytes) { return Encoding.ASCII.GetString(bytes); }
	/// <summary>
	/// Hex dump as two uppercase digits and a space per byte, e.g. {13, 255} becomes "0D FF ";
	/// arrays over 10000 bytes give an empty string to keep logs short.
	/// </summary>
	public static string GetLogString(byte[] data)
	{
		if (data.Length > 10000)
			return string.Empty;
		string ret = string.Empty;
		for (int ix = 0, iz = data.Length; ix < iz; ++ix)
		{
			ret += string.Format("{0:X2} ", data[ix]);
		}
		return ret;
	}

	/// <summary>
	/// Same layout for int arrays; values above 255 print with more than two digits.
	/// </summary>
	public static string GetLogString(int[] data)
	{
		string ret = string.Empty;
		for (int ix = 0, iz = data.Length; ix < iz; ++ix)
		{
			ret += string.Format("{0:X2} ", data[ix]);
		}
		return ret;
	}
	public static void PrintData(int[] data) { Debug.Log(GetLogString(data)); }
	public static void PrintData(byte[] data) { Debug.Log(GetLogString(data)); }
	public static void PrintData(string tag, byte[] data) { Debug.Log(tag + ":" + GetLogString(data)); }
	public static void PrintData(string tag, int[] data) { Debug.Log(tag + ":" + GetLogString(data)); }

	/// <summary>
	/// Six-byte frame: 0xFF 0x55, the low byte of keyValue and its bitwise complement, then the
	/// high byte and its complement. keyValue 0x0102 gives FF 55 02 FD 01 FE.
	/// </summary>
	public static void MakeRC100Packet(int keyValue)
	{
		rc100Packet[0] = 0xff;
		rc100Packet[1] = 0x55;
		rc100Packet[2] = (byte)(keyValue & 0xff);
		rc100Packet[3] = (byte)~rc100Packet[2];
		rc100Packet[4] = (byte)(keyValue >> 8);
		rc100Packet[5] = (byte)~rc100Packet[4];
	}

    /// <summary>
    /// Fixed identifiers of the BLE service and its transmit and receive characteristics, kept as
    /// constant strings.
    /// </summary>
    public static class BleUUID
    {
        public const string service = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E";
        public const string txCharacteristic = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E";
        public const string rxCharacteristic = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";
    }
}
