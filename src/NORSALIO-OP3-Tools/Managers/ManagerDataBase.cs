/*
 * Holds the product and kit lists and, when playing, loads device descriptions from every file in
 * an ExternalXml folder one level above the data path. Each file is parsed into a
 * DeviceDescriptionData: device attributes, control items flattened into categories, key register
 * addresses found by item name, release notes, restoration cautions and optional calibration. A
 * device whose name is already listed replaces the earlier entry, and the finished list is sorted
 * by type and then name. Lookup helpers find products and descriptions, and static helpers compute
 * byte sums and checksums for binary data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Diagnostics = System.Diagnostics;


public class ManagerDataBase : DataBase<ManagerDataBase>
{
	//---------------------------------------------------------------------------
	// DeviceDescriptionData
	//---------------------------------------------------------------------------

	// Fixed Item
	private const string xmlDevice = "Device";

	private const string xmlName = "Name";
	private const string xmlBootloaderName = "BootLoaderName";
	private const string xmlModelNumber = "ModelNumber";
	private const string xmlAngleRange = "AngleRange";
	private const string xmlType = "Type";

	private const string xmlControlItems = "ControlItems";
	private const string xmlItem = "Item";
	private const string xmlCategory = "Category";
	private const string xmlAddress = "Address";
	private const string xmlRW = "RW";
	private const string xmlMemory = "Memory";
	private const string xmlMin = "Min";
	private const string xmlMax = "Max";
	private const string xmlInit = "Init";
	private const string xmlLength = "Length";
	private const string xmlMulti = "Multi";
	private const string xmlUI = "UI";
	private const string xmlLabel = "Label";
	private const string xmlContinue = "Continue";
	private const string xmlDirection = "Direction";
	private const string xmlSign = "Sign";
	private const string xmlSignCondition = "SignCondition";

	private const string xmlRestoration = "Restoration";
	private const string xmlCaution = "Caution";
	private const string xmlCaution2 = "Caution2";
	private const string xmlTitle = "Title";
	private const string xmlSub = "Sub";
	private const string xmlContent = "Content";
	private const string xmlNotice = "Notice";

	private const string xmlCalibration = "Calibration";
	private const string xmlFirmware = "Firmware";

	private const string xmlReleaseNotes = "ReleaseNotes";
	private const string xmlMinimumVersion = "MinimumVersion";
	private const string xmlRelease = "Release";
	private const string xmlDate = "Date";
	private const string xmlVersion = "Version";
	private const string xmlFileName = "FileName";
	private const string xmlNote = "Note";

	//---------------------------------------------------------------------------

	public List<KitData> educationKitData = new List<KitData>();
	public List<KitData> dynamixelPlatformData = new List<KitData>();
	/// <summary>
	/// Searched by FindProduct and FindProducts, and read by ProductData to build the "All" entry's
	/// text.
	/// </summary>
	public List<ProductData> allProductData = new List<ProductData>();

	/// <summary>
	/// Filled by LoadExternalData with one entry per device name, sorted by type and then name.
	/// </summary>
	public List<DeviceDescriptionData> deviceDescriptionListV2 = new List<DeviceDescriptionData>();

	//-----------------------------------------------------------------------------------------

	protected override void OnAwake()
	{
		base.OnAwake();

		// The XML files are read only while playing, not when the object wakes in the editor.
		if (Application.isPlaying)
		{
			LoadExternalData();
		}
	}

	public static string GetExternalXmlPath()
	{
		// For a data path such as ".../Project/Assets", this gives
		// ".../Project/Assets/../ExternalXml".
		return Application.dataPath + "/../ExternalXml";
	}

	public static string GetExternalBinPath()
	{
		return Application.dataPath + "/../ExternalBin";
	}

	protected void LoadExternalData()
	{
		string path = GetExternalXmlPath();

		// A missing folder is logged and leaves the device list unchanged.
		if (!Directory.Exists(path))
		{
			Debug.LogWarning("@Not found ExternalXml folder! " + path);

			return;
		}

		Debug.LogWarning("@Found ExternalXml folder! " + path);

		// Every file in the folder is read, whatever its extension, and all texts are read before
		// any is parsed.
		var externalFiles = Directory.GetFiles(path);
		var externalDocs = new string[externalFiles.Length];

		Debug.LogWarning("@ExternalXml count : " + externalFiles.Length);

		for (int i = 0; i < externalFiles.Length; ++i)
		{
			externalDocs[i] = File.ReadAllText(externalFiles[i]);
		}

		for (int i = 0; i < externalDocs.Length; ++i)
		{
			var doc = new XmlDocument();

			try
			{
				// Only XML load errors are caught here. A missing attribute or an unparsable
				// number further down throws out of this method, and the remaining files are not
				// processed.
				doc.LoadXml(externalDocs[i]);
			}
			catch (Exception e)
			{
				Debug.LogError(externalFiles[i] + ":" + e);
				continue;
			}

			var device = new DeviceDescriptionData();
			var xmldevice = doc[xmlDevice];
			device.name = xmldevice.Attributes[xmlName].Value;
			device.modelNumber = int.Parse(xmldevice.Attributes[xmlModelNumber].Value);
			// The invariant culture makes "300.5" parse the same on any system locale.
			device.angleRange = float.Parse(xmldevice.Attributes[xmlAngleRange].Value, System.Globalization.CultureInfo.InvariantCulture);

			var typeValue = xmldevice.Attributes[xmlType].Value;
			// Any type string other than the four listed maps to DeviceType.Unknown instead of
			// failing.
			switch (typeValue)
			{
				case "Controller1":
					device.type = DeviceType.Controller1;
					break;

				case "Controller2":
					device.type = DeviceType.Controller2;
					break;

				case "Dynamixel1":
					device.type = DeviceType.Dynamixel1;
					break;

				case "Dynamixel2":
					device.type = DeviceType.Dynamixel2;
					break;

				default:
					device.type = DeviceType.Unknown;
					break;
			}
			device.bootloaderName = xmldevice.Attributes[xmlBootloaderName].Value;

			// Control items
			var controlItemsNode = xmldevice[xmlControlItems];
			// Only Item and Category elements are used; comments, text nodes and other elements
			// are skipped.
			foreach (XmlNode childNode in controlItemsNode.ChildNodes)
			{
				if (childNode.NodeType != XmlNodeType.Element)
					continue;

				if (childNode.Name != xmlItem && childNode.Name != xmlCategory)
					continue;

				device.controlItemDescriptionList.AddRange(CreateControlItemCategory(childNode));
			}

			{
				// The addresses below are taken from the parsed items, and -1 marks a device that
				// has no such item.
				var ci = device.GetIdItem();
				device.idAddress = ci != null ? ci.Address : -1;
			}

			// Controllers take the baud rate from the UART item and Dynamixels from the DXL item;
			// other types leave baudrateAddress untouched.
			if (device.IsController)
			{
				var ci = device.GetUARTBaudrateItem();
				device.baudrateAddress = ci != null ? ci.Address : -1;
			}
			else if (device.IsDynamixel)
			{
				var ci = device.GetDXLBaudrateItem();
				device.baudrateAddress = ci != null ? ci.Address : -1;
			}

			if (device.IsController)
			{
				var ci = device.GetDxlChannelItem();
				device.dynamixelChannelAddress = ci != null ? ci.Address : -1;
			}
			else
			{
				device.dynamixelChannelAddress = -1;
			}

			{
				// Matching is by exact item name, so an item renamed in the XML makes this address
				// -1.
				var ci = device.controlItemDescriptionList.Find((_ci) => _ci.Name == "Protocol Version");
				device.protocolVersionAddress = ci != null ? ci.Address : -1;
			}
			{
				var ci = device.controlItemDescriptionList.Find((_ci) => _ci.Name == "Torque Enable");
				device.ramLockAddress = ci != null ? ci.Address : -1;
			}
			{
				var ci = device.controlItemDescriptionList.Find((_ci) => _ci.Name == "Moving Status");
				device.movingStatusAddress = ci != null ? ci.Address : -1;
			}

			// Firmware
			var releaseNotesNode = xmldevice[xmlReleaseNotes];
			// A ReleaseNotes element with a MinimumVersion attribute is required; without them
			// this line throws.
			device.releaseNotes = new DeviceDescriptionData.ReleaseNotes(device.name, int.Parse(releaseNotesNode.Attributes[xmlMinimumVersion].Value));
			foreach (XmlNode childNode in releaseNotesNode.ChildNodes)
			{
				if (childNode.NodeType != XmlNodeType.Element)
					continue;

				if (childNode.Name != xmlRelease)
					continue;

				device.releaseNotes.releaseList.Add
				(
					new DeviceDescriptionData.ReleaseNotes.Release
					{
						date = childNode.Attributes[xmlDate].Value,
						version = int.Parse(childNode.Attributes[xmlVersion].Value),
						fileName = childNode.Attributes[xmlFileName].Value,
						note = childNode.Attributes[xmlNote].Value
					}
				);
			}

			// Restoration
			var restorationNode = xmldevice[xmlRestoration];
			device.restoration = new DeviceDescriptionData.Restoration(device.name);
			int cautionIndex = 0;
			foreach (XmlNode childNode in restorationNode.ChildNodes)
			{
				if (childNode.NodeType != XmlNodeType.Element)
					continue;

				if (childNode.Name != xmlCaution && childNode.Name != xmlCaution2)
					continue;

				// Caution fills slot 0 and Caution2 fills slot 1. A repeated element overwrites
				// that slot's title and notice and adds more contents to it.
				cautionIndex = childNode.Name == xmlCaution2 ? 1 : 0;
				device.restoration.cautions[cautionIndex].title = childNode.Attributes[xmlTitle].Value;
				device.restoration.cautions[cautionIndex].notice = childNode.Attributes[xmlNotice].Value;

				foreach (XmlNode subNode in childNode.ChildNodes)
				{
					// Sub children are matched by name alone; text and comment nodes carry names
					// such as "#text", so they are skipped here too.
					if (subNode.Name != xmlSub)
						continue;

					device.restoration.cautions[cautionIndex].contents.Add(subNode.Attributes[xmlContent].Value);
				}
			}

			// Calibration
			var calibrationNode = xmldevice[xmlCalibration];
			// Calibration is optional; without it, device.calibration is not assigned here.
			if (calibrationNode != null)
			{
				device.calibration = new DeviceDescriptionData.Calibration(device.name);
				foreach (XmlNode childNode in calibrationNode.ChildNodes)
				{
					if (childNode.NodeType != XmlNodeType.Element)
						continue;

					if (childNode.Name == xmlFirmware)
					{
						device.calibration.fileName = childNode.Attributes[xmlFileName].Value;
					}
					else if (childNode.Name == xmlCaution)
					{
						device.calibration.caution.title = childNode.Attributes[xmlTitle].Value;
						foreach (XmlNode subNode in childNode.ChildNodes)
						{
							if (subNode.Name != xmlSub)
								continue;

							device.calibration.caution.contents.Add(subNode.Attributes[xmlContent].Value);
						}
					}
				}
			}

			// Device description v2
			var index = deviceDescriptionListV2.FindIndex(x => x.name == device.name);
			if (index > -1)
				deviceDescriptionListV2[index] = device;
			else
				deviceDescriptionListV2.Add(device);
		}

		// Sorting is by DeviceType value, then by name with string.CompareTo; for example, two
		// Dynamixel2 devices "XM430" and "XL430" end up with XL430 first.
		deviceDescriptionListV2.Sort
		(
			(d1, d2) =>
			{
				var sign = d1.type.CompareTo(d2.type);
				if (sign == 0)
					return d1.name.CompareTo(d2.name);
				else
					return sign;
			}
		);
	}

	/// <summary>
	/// Builds one control item, or a run of items when a Continue attribute is present. Address,
	/// Name, RW, Memory, Min, Max, Init, Length, Multi and UI are required, and enum values must
	/// match names exactly. Label is read only for state and flag UI types, and Direction, Sign and
	/// SignCondition are null when absent.
	/// </summary>
	private DeviceDescriptionData.ControlItemCommon[] CreateControlItems(XmlNode childNode)
	{
		DeviceDescriptionData.ControlItemCommon[] items;

		var address = int.Parse(childNode.Attributes[xmlAddress].Value);
		var name = childNode.Attributes[xmlName].Value;
		var type = (RwType)Enum.Parse(typeof(RwType), childNode.Attributes[xmlRW].Value);
		var mtype = (MemoryType)Enum.Parse(typeof(MemoryType), childNode.Attributes[xmlMemory].Value);
		var min = childNode.Attributes[xmlMin].Value;
		var max = childNode.Attributes[xmlMax].Value;
		var init = int.Parse(childNode.Attributes[xmlInit].Value);
		var length = int.Parse(childNode.Attributes[xmlLength].Value);
		var multi = (BroadCastType)Enum.Parse(typeof(BroadCastType), childNode.Attributes[xmlMulti].Value);
		var ui = (UiType)Enum.Parse(typeof(UiType), childNode.Attributes[xmlUI].Value);

		string label = null;
		if (ui == UiType.StateOperation ||
			ui == UiType.StateView ||
			ui == UiType.FlagOperation ||
			ui == UiType.FlagView)
			label = childNode.Attributes[xmlLabel].Value;

		var direction = childNode.Attributes[xmlDirection] == null ? null : childNode.Attributes[xmlDirection].Value;
		var sign = childNode.Attributes[xmlSign] == null ? null : childNode.Attributes[xmlSign].Value;
		var signCondition = childNode.Attributes[xmlSignCondition] == null ? null : childNode.Attributes[xmlSignCondition].Value;
		var isContinue = childNode.Attributes[xmlContinue] != null;

		if (isContinue)
		{
			// Continue holds a start and an end index. Each item's address steps by its length,
			// and the name is a format string filled with the index. For example, Address 10,
			// Length 2, start 1, end 3 and name "Data {0}" give Data 1 at 10, Data 2 at 12 and
			// Data 3 at 14.
			var values = Tool.SplitDelim(childNode.Attributes[xmlContinue].Value);
			var start = int.Parse(values[0]);
			var end = int.Parse(values[1]);
			items = new DeviceDescriptionData.ControlItemCommon[end - start + 1];
			for (int i = 0; i < items.Length; ++i)
			{
				items[i] = new DeviceDescriptionData.ControlItemCommon
				(
					address + i * length,
                    string.Format(name, start + i),
					type,
					mtype,
					min,
					max,
					init,
					length,
					multi,
					ui,
					label,
					direction,
					sign,
					signCondition
				);
			}
		}
		else
		{
			// A plain item gives a one-element array with the node's own address and name.
			items = new DeviceDescriptionData.ControlItemCommon[1];
			for (int i = 0; i < items.Length; ++i)
			{
				items[i] = new DeviceDescriptionData.ControlItemCommon
				(
					address,
					name,
					type,
					mtype,
					min,
					max,
					init,
					length,
					multi,
					ui,
					label,
					direction,
					sign,
					signCondition
				);
			}
		}

		return items;
	}

	/// <summary>
	/// Turns one Item or Category node into categories for the device list.
	/// </summary>
	private List<DeviceDescriptionData.ControlItemCategory> CreateControlItemCategory(XmlNode childNode)
	{
		var categories = new List<DeviceDescriptionData.ControlItemCategory>();

		if (childNode.Name == xmlItem)
		{
			var items = CreateControlItems(childNode);

			//Category에 의한 묶임을 무시하고 각 item을 각각 category type으로 묶는다.
			for (int i = 0; i < items.Length; ++i)
			{
				categories.Add(new DeviceDescriptionData.ControlItemCategory
				(
					items[i].Name,
					new[] { items[i] }
				));
			}
		}
		else if (childNode.Name == xmlCategory)
		{
			// The category keeps its Item children in document order, including every item of each
			// Continue run.
			var categoryName = childNode.Attributes[xmlName].Value;

			var items = new List<DeviceDescriptionData.ControlItemCommon>();

			foreach (XmlNode item in childNode.ChildNodes)
			{
				if (item.Name != xmlItem)
					continue;

				items.AddRange(CreateControlItems(item));
			}

			categories.Add(new DeviceDescriptionData.ControlItemCategory
			(
				categoryName,
				items.ToArray()
			));
		}
		else
		{
			// The caller passes only Item or Category nodes, because AddRange would throw on this
			// null.
			return null;
		}

		return categories;
	}

	/// <summary>
	/// Returns the products whose names appear in productKeys, in allProductData order. Repeated
	/// keys do not repeat results, but two products with the same name are both returned.
	/// </summary>
	public List<ProductData> FindProducts(List<string> productKeys)
	{
		var products = new List<ProductData>();
		for (int i = 0; i < allProductData.Count; ++i)
		{
			if (productKeys.Contains(allProductData[i].name))
				products.Add(allProductData[i]);
		}
		return products;
	}

	/// <summary>
	/// Returns the first product with exactly this name, or null when there is none.
	/// </summary>
	public ProductData FindProduct(string name)
	{
		for (int i = 0; i < allProductData.Count; ++i)
		{
			if (allProductData[i].name == name)
				return allProductData[i];
		}
		return null;
	}

	/// <summary>
	/// List.Find returns the first match or null, so an unknown model number gives null.
	/// </summary>
	public DeviceDescriptionData FindDescription(int modelNumber)
	{
		return deviceDescriptionListV2.Find(d => d.modelNumber == modelNumber);
	}

	public DeviceDescriptionData FindDescription(string name)
	{
		return deviceDescriptionListV2.Find(d => d.name == name);
	}

	/// <summary>
	/// Returns localized names of the education kits followed by the platform kits, each in list
	/// order.
	/// </summary>
	public List<string> GetSupportProducts()
	{
		var productNames = new List<string>();
		foreach (var ed in educationKitData)
		{
			productNames.Add(SingletonBase<Localization>.Instance.Get(ed.name));
		}
		foreach (var ed in dynamixelPlatformData)
		{
			productNames.Add(SingletonBase<Localization>.Instance.Get(ed.name));
		}
		return productNames;
	}

	/// <summary>
	/// Appends one byte holding the low 8 bits of the sum of all bytes. For example, {0x80,0x90}
	/// sums to 0x110, so 0x10 is appended. Array.Resize swaps in a new array, which is why the
	/// parameter is passed by ref.
	/// </summary>
	public static void AppendBytesum(ref byte[] binary)
	{
		int sum = 0;
		for (int i = 0; i < binary.Length; ++i)
		{
			sum += binary[i];
			sum &= 0xff;
		}

		Array.Resize(ref binary, binary.Length + 1);
		binary[binary.Length - 1] = (byte)(sum & 0xff);
	}

	/// <summary>
	/// Sums the bytes from index 2 onward, skipping the first two, and inverts the low byte. For
	/// example, bytes summing to 0x105 give 0xFF-0x05 = 0xFA.
	/// </summary>
	public static byte CalcChecksum(byte[] binary)
	{
		int sum = 0;
		for (int i = 2; i < binary.Length; ++i)
			sum += binary[i];

		return (byte)(0xff - (byte)(sum & 0xff));
	}

	/// <summary>
	/// Uses the same sum as CalcChecksum but leaves out the final byte, which must equal the
	/// computed checksum.
	/// </summary>
	public static bool CheckRxChecksum(byte[] rxData)
	{
		int sum = 0;
		for (int i = 2; i < rxData.Length - 1; ++i)
			sum += rxData[i];

		return rxData[rxData.Length - 1] == (byte)(0xff - (byte)(sum & 0xff));
	}
}
