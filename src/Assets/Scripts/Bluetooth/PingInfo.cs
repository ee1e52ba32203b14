// What a ping found: id stays -1 until a device answers.
public class PingInfo
{
	public int id = -1;
	public int modelNumber;
	public int firmwareVersion;
	public ProtocolType protocol = ProtocolType.ProtocolV2;
}
