/// <summary>
/// Mutable record of one device found on the bus: model number, ID, firmware version, and the baud
/// rate and protocol it answered at.
/// </summary>
public class FindedModel
{
    public int modelNumber;
    public int id;
    public int firmwareVersion;

    public BaudrateV2Type baudrate;
    public ProtocolType protocol;

    public FindedModel(BaudrateV2Type baudrate, int modelNumber, int id, int firmwareVersion, ProtocolType protocol)
    {
        this.baudrate = baudrate;
        this.modelNumber = modelNumber;
        this.id = id;
        this.firmwareVersion = firmwareVersion;
        this.protocol = protocol;
    }
}
