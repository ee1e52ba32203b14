/*
 * Checks the packet and baud-rate helpers of Dynamixel and Baudrate with fixed inputs and no
 * scene: the CRC, byte stuffing, header search and the baud-rate masks.
 */
using System.Linq;
using Xunit;

// The packet and baud-rate rules that the search, the control table and the updates rest on.
public class PacketRulesTests
{
	[Fact]
	public void Crc16OfPingToId1()
	{
		byte[] ping = { 0xFF, 0xFF, 0xFD, 0x00, 0x01, 0x03, 0x00, 0x01, 0, 0 };
		// The CRC runs over the first 8 bytes only, leaving the last two zero slots for itself;
		// the result is compared low byte first.
		ushort crc = Dynamixel.UpdateCRC(0, ping, 8);
		Assert.Equal(new byte[] { 0x19, 0x4E }, new[] { Dynamixel.getLowByte(crc), Dynamixel.getHighByte(crc) });
	}

	[Fact]
	public void StuffingKeepsTheLengthFieldAndRoundTrips()
	{
		// WRITE to ID 1: address 0x0074, data FF FF FD 01
		byte[] packet = { 0xFF, 0xFF, 0xFD, 0x00, 0x01, 0x09, 0x00, 0x03, 0x74, 0x00, 0xFF, 0xFF, 0xFD, 0x01, 0xAA, 0xBB };
		byte[] original = (byte[])packet.Clone();
		// The FF FF FD run in the data gains one FD, so 16 bytes become 17 and the length field at
		// bytes 5 and 6 goes from 0x09 to 0x0A.
		Dynamixel.AddStuffing(ref packet);
		Assert.Equal(17, packet.Length);
		Assert.Equal(0x0A, Dynamixel.makeWord(packet[5], packet[6]));
		Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFD, 0xFD, 0x01 }, packet.Skip(10).Take(5).ToArray());
		Dynamixel.RemoveStuffing(ref packet);
		Assert.Equal(original, packet);
	}

	[Fact]
	public void HeaderSearchTellsTheProtocols()
	{
		byte[] data = { 0x00, 0xFF, 0xFF, 0xFD, 0x00, 0x01 };
		// Index 0 holds 0x00, so no header starts there; from index 3 the bytes are FD 00 01,
		// which is not a header either.
		Assert.False(Dynamixel.FindPacketHeader(data, 0));
		Assert.True(Dynamixel.FindPacketHeader(data, 1));
		Assert.True(Dynamixel.FindPacketHeaderOld(data, 1));
		Assert.False(Dynamixel.FindPacketHeader(data, 3));
	}

	[Fact]
	public void BaudrateMasksFollowTheLine()
	{
		Assert.Equal(new[] { BaudrateV2Type.BPS57600 }, Baudrate.GetDynamixelMask(true, false, false));
		Assert.Equal(8, Baudrate.GetDynamixelMask(false, false, true).Length);
		Assert.DoesNotContain(BaudrateV2Type.BPS4000000, Baudrate.GetDynamixelMask(false, false, false));
		Assert.DoesNotContain(BaudrateV2Type.BPS9600, Baudrate.GetSearchMask(false, false));
		Assert.Equal(BaudrateV2Type.BPS1000000, Baudrate.FindBaudrateType(1000000));
		Assert.Equal(10500000, Baudrate.Get(BaudrateV2Type.BPS10500000));
	}
}
