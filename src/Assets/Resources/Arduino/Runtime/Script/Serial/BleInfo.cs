// A Bluetooth LE peripheral found by a scan; ToString gives the port list's "name\naddress" row.
public class BleInfo
{
    public string name;
    public string address;

    public BleInfo(string uuid, string name, string address)
    {
        this.name = name;
        this.address = address;
    }

    public override string ToString()
    {
        return string.Format("{0}\n{1}", name, address);
    }
}
