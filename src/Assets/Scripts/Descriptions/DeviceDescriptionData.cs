/*
 * Describes one device model as serialized data: its identity, register addresses, device type,
 * control table, restoration and calibration cautions, and release notes. It also loads the latest
 * firmware and returns the text commands for the device's bootloader. The control table is a list
 * of ControlItemCategory, each wrapping one or more ControlItemCommon alternatives. A category
 * forwards every property to whichever alternative is selected, so the names and addresses read
 * from it change after Change is called. Firmware loading takes the last entry of the release
 * list, whose order SummeryReleaseNotes changes by sorting it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[Serializable]
public class DeviceDescriptionData
{
    #region KEY VALUES for table
    /// <summary>
    /// Compared with each category's computed, localized Name, so a Get...Item lookup finds an item
    /// only when that name equals the key exactly; otherwise it returns null.
    /// </summary>
    private const string TableKeyId = "ID";
    private const string TableKeyBaudRateBus = "Baud Rate (Bus)";
    private const string TableKeyBaudRateUART = "Baud Rate (UART)";
    private const string TableKeyDynamixelChannel = "Dynamixel Channel";
    #endregion

    public string name;
    public string bootloaderName;
    public int modelNumber;
    public float angleRange;
    public int idAddress;
    public int baudrateAddress;
    public int dynamixelChannelAddress;
    public int protocolVersionAddress;
    public int ramLockAddress;
    public int movingStatusAddress;
    public DeviceType type;
    public Restoration restoration;
    public ReleaseNotes releaseNotes;
    public Calibration calibration;
    /// <summary>
    /// Order matters: GetControlItem returns the first match, and GetLastControlItem stops at the
    /// first address above 255 for protocols other than ProtocolV2.
    /// </summary>
    public List<ControlItemCategory> controlItemDescriptionList = new List<ControlItemCategory>();

    /// <summary>
    /// Two device types count as controllers and two as Dynamixel; all other types, including
    /// Unknown, are neither.
    /// </summary>
    public bool IsController { get { return type == DeviceType.Controller1 || type == DeviceType.Controller2; } }
    public bool IsDynamixel { get { return type == DeviceType.Dynamixel1 || type == DeviceType.Dynamixel2; } }
    public bool IsUnknown { get { return type == DeviceType.Unknown; } }

    /// <summary>
    /// Both checks are fixed lists of model numbers and ignore the device type.
    /// </summary>
    public bool CanNotDirectTest { get { return modelNumber == 380 || modelNumber == 370 || modelNumber == 410; } }
    public bool CanNotUpdate { get { return modelNumber == 380; } }

    /// <summary>
    /// Returns the first category whose selected alternative has this address, or null. After
    /// Change, the same category may answer to a different address.
    /// </summary>
    public ControlItemCategory GetControlItem(int address)
    {
        for (int i = 0; i < controlItemDescriptionList.Count; i++)
            if (controlItemDescriptionList[i].Address == address)
                return controlItemDescriptionList[i];

        return null;
    }

    public ControlItemCategory GetIdItem()
    {
        return controlItemDescriptionList.Find(ci => ci.Name == TableKeyId);
    }

    public ControlItemCategory GetDXLBaudrateItem()
    {
        return controlItemDescriptionList.Find(ci => ci.Name == TableKeyBaudRateBus);
    }

    public ControlItemCategory GetUARTBaudrateItem()
    {
        return controlItemDescriptionList.Find(ci => ci.Name == TableKeyBaudRateUART);
    }

    public ControlItemCategory GetDxlChannelItem()
    {
        return controlItemDescriptionList.Find(ci => ci.Name == TableKeyDynamixelChannel);
    }

    /// <summary>
    /// Returns the item with the highest address. The first item is taken without any check. After
    /// that, for any protocol other than ProtocolV2, the scan stops at the first address above 255.
    /// Example: addresses 0, 24, 300, 10 give the item at 24 with ProtocolV1, and the item at 300
    /// with ProtocolV2. An empty list returns null.
    /// </summary>
    public ControlItemCategory GetLastControlItem(ProtocolType protocol)
    {
        ControlItemCategory item = null;

        for (int i = 0; i < controlItemDescriptionList.Count; i++)
        {
            if (item == null)
            {
                item = controlItemDescriptionList[i];
                continue;
            }

            if (protocol != ProtocolType.ProtocolV2 && controlItemDescriptionList[i].Address > 255) break;

            if (item.Address < controlItemDescriptionList[i].Address)
                item = controlItemDescriptionList[i];
        }

        return item;
    }


    /// <summary>
    /// Please Check file length
    /// </summary>
    public byte[] LoadFirmware()
    {
        ReleaseNotes.Release newestRelease = releaseNotes.GetLatest();

        TextAsset firmware = Resources.Load<TextAsset>("Config/Firmware/" + newestRelease.fileName);

        if (firmware == null)
        {
            string directory = ManagerDataBase.GetExternalBinPath();

            if (!Directory.Exists(directory))
            {
                Debug.LogWarning("@Not found ExternalXml folder! " + directory);
                return null;
            }

            Debug.LogWarning("@Found ExternalXml folder! " + directory);

            string filename = directory + "/" + newestRelease.fileName;
            string bin = filename + ".bin";
            string hex = filename + ".hex";
            string bytes = filename + ".bytes";

            // The first existing extension wins, and the file is returned as raw bytes without
            // parsing.
            if (File.Exists(bin)) return File.ReadAllBytes(bin);
            if (File.Exists(hex)) return File.ReadAllBytes(hex);
            if (File.Exists(bytes)) return File.ReadAllBytes(bytes);
            else return null;
        }

        return firmware.bytes;
    }

    /// <summary>
    /// AppendBytesum receives the array by ref, so the result is whatever array it leaves in the
    /// variable.
    /// </summary>
    public byte[] LoadFirmwareWithBytesum()
    {
        byte[] firmware = LoadFirmware();
        ManagerDataBase.AppendBytesum(ref firmware);
        return firmware;
    }

    /// <summary>
    /// Dynamixel devices always get "L". Among other devices, only the three listed model numbers
    /// get a trailing carriage return; every other model gets "L".
    /// </summary>
    public string GetLoadCommand()
    {
        if (IsDynamixel) return "L";

        switch (modelNumber)
        {
            case 380:
            case 370:
            case 410:
                return "L\r";
            case 420:
            case 400:
            case 430:
                return "L";
            default:
                return "L";
        }
    }

    /// <summary>
    /// Chosen by model number alone, without the device-type check that the other command getters
    /// make.
    /// </summary>
    public string GetResetCommand()
    {
        switch (modelNumber)
        {
            case 400:
                return "AT&CTRST";
            default:
                return "r";
        }
    }

    public string GetGoCommand()
    {
        if (IsDynamixel) return "go";

        switch (modelNumber)
        {
            case 400:
                return "AT&GM";
            default:
                return "go";
        }
    }

    /// <summary>
    /// Dynamixel devices and model 400 use the same command as GetGoCommand; all others use "exit".
    /// </summary>
    public string GetExitCommand()
    {
        if (IsDynamixel) return "go";

        switch (modelNumber)
        {
            case 400:
                return "AT&GM";
            default:
                return "exit";
        }
    }

    public override string ToString()
    {
        return string.Format("{0}({1})", name, modelNumber);
    }

    [Serializable]
    public abstract class ControlItem
    {
        #region ControlItem Properties
        public abstract string Name { get; }
        public abstract int Address { get; }
        public abstract int Length { get; }
        public abstract MemoryType Memory { get; }
        public abstract RwType RW { get; }

        public abstract string MinStr { get; }
        public abstract string MaxStr { get; }
        public abstract long InitValue { get; }

        public abstract BroadCastType Broadcastable { get; }
        public abstract UiType UiType { get; }
        public abstract string LabelStr { get; }
        public abstract string DirectionStr { get; }
        #endregion

        #region Sign part
        public abstract string SignStr { get; }
        public abstract string SignConditionStr { get; }

        /// <summary>
        /// Turns a raw register value into a signed one, using SignStr as the largest positive
        /// value: any value above it has twice that number subtracted. Example: with SignStr "100",
        /// 150 becomes 150 - 200 = -50, while 100 stays 100. A null or empty SignStr returns the
        /// value unchanged.
        /// </summary>
        public long Signning(long value)
        {
            if (string.IsNullOrEmpty(SignStr))
                return value;

            try
            {
                long SignInfo = long.Parse(SignStr);
                long SignBaseNumber = SignInfo * 2;

                if (value > SignInfo)
                    value -= SignBaseNumber;

                return value;
            }
            catch (FormatException e)
            {
                // The new message holds the original exception's text followed by the SignStr that
                // failed to parse.
                throw new FormatException(e + "\n" + SignStr);
            }
        }
        #endregion
    }

    [Serializable]
    public class ControlItemCommon : ControlItem
    {
        /// <summary>
        /// Stored privately and exposed only through the read-only overrides; address stays -1
        /// until the constructor sets it.
        /// </summary>
        [SerializeField]
        private int address = -1;
        [SerializeField]
        private string name;
        [SerializeField]
        private int length;

        [SerializeField]
        private MemoryType memory;
        [SerializeField]
        private RwType rw;
        [SerializeField]
        private string minStr;
        [SerializeField]
        private string maxStr;
        /// <summary>
        /// Stored as int and widened to long by InitValue.
        /// </summary>
        [SerializeField]
        private int init;

        [SerializeField]
        private BroadCastType broadcastable;
        [SerializeField]
        private UiType uiType;
        [SerializeField]
        private string labelStr;
        [SerializeField]
        private string directionStr;

        [SerializeField]
        private string signStr;
        [SerializeField]
        private string signConditionStr;

        public ControlItemCommon(
            int address,
            string name,
            RwType rw,
            MemoryType memory,
            string minValue,
            string maxValue,
            int initValue,
            int length,
            BroadCastType broadcastable,
            UiType uiType,
            string label,
            string direction,
            string sign,
            string signCondition)
        {
            this.address = address;
            this.name = name;
            this.rw = rw;
            this.memory = memory;
            this.minStr = minValue;
            this.maxStr = maxValue;
            this.init = initValue;
            this.length = length;
            this.broadcastable = broadcastable;
            this.uiType = uiType;
            this.labelStr = label;
            this.directionStr = direction;
            this.signStr = sign;
            this.signConditionStr = signCondition;
        }

        /// <summary>
        /// The stored name passes through Localization.Get on every read, so any comparison against
        /// Name uses the translated text.
        /// </summary>
        public override string Name {
            get {
                return SingletonBase<Localization>.Instance.Get(name);
            }
        }

        public override int Address { get { return address; } }
        public override int Length { get { return length; } }

        public override MemoryType Memory { get { return memory; } }
        public override RwType RW { get { return rw; } }
        public override string MinStr { get { return minStr; } }
        public override string MaxStr { get { return maxStr; } }
        public override long InitValue { get { return init; } }

        public override BroadCastType Broadcastable { get { return broadcastable; } }
        public override UiType UiType { get { return uiType; } }
        public override string LabelStr { get { return labelStr; } }
        public override string DirectionStr { get { return directionStr; } }

        public override string SignStr { get { return signStr; } }
        public override string SignConditionStr { get { return signConditionStr; } }
    }

    [Serializable]
    public class ControlItemCategory : ControlItem
    {
        [SerializeField]
        private string name;
        [SerializeField]
        private ControlItemCommon[] controlItems;

        /// <summary>
        /// At least one alternative is needed, because every forwarding property indexes
        /// controlItems at currentIndex, which starts at 0.
        /// </summary>
        public ControlItemCategory(string name, params ControlItemCommon[] controlItems)
        {
            this.name = name;
            this.controlItems = controlItems;
        }

        /// <summary>
        /// Has no SerializeField, so Unity does not store the selected alternative with the data.
        /// </summary>
        private int currentIndex = 0;

        /// <summary>
        /// True for several alternatives, or for one alternative whose localized name differs from
        /// the category name. Example: a category with two alternatives, showing the first, reads
        /// as the category name, a space, then that alternative's name.
        /// </summary>
        public bool IsChangable { get { return controlItems.Length > 1 || (controlItems.Length == 1 && name != controlItems[0].Name); } }

        public override string Name {
            get {
                return IsChangable ? string.Format("{0} {1}", name, controlItems[currentIndex].Name) : controlItems[currentIndex].Name;
            }
        }

        public override int Address { get { return controlItems[currentIndex].Address; } }
        public override int Length { get { return controlItems[currentIndex].Length; } }

        public override MemoryType Memory { get { return controlItems[currentIndex].Memory; } }
        public override RwType RW { get { return controlItems[currentIndex].RW; } }

        public override string MinStr { get { return controlItems[currentIndex].MinStr; } }
        public override string MaxStr { get { return controlItems[currentIndex].MaxStr; } }
        public override long InitValue { get { return controlItems[currentIndex].InitValue; } }

        public override BroadCastType Broadcastable { get { return controlItems[currentIndex].Broadcastable; } }
        public override UiType UiType { get { return controlItems[currentIndex].UiType; } }
        public override string LabelStr { get { return controlItems[currentIndex].LabelStr; } }
        public override string DirectionStr { get { return controlItems[currentIndex].DirectionStr; } }

        public override string SignStr { get { return controlItems[currentIndex].SignStr; } }
        public override string SignConditionStr { get { return controlItems[currentIndex].SignConditionStr; } }

        public string GetCurrentName()
        {
            return controlItems[currentIndex].Name;
        }

        public string[] GetChangableNames()
        {
            string[] names = new string[controlItems.Length];

            for (int i = 0; i < controlItems.Length; i++)
                names[i] = controlItems[i].Name;

            return names;
        }

        /// <summary>
        /// Selects the first alternative whose localized name equals the argument, so names from
        /// GetChangableNames are valid input. An unmatched name leaves the selection unchanged.
        /// </summary>
        public void Change(string name)
        {
            for (int i = 0; i < controlItems.Length; i++)
                if (controlItems[i].Name == name)
                {
                    currentIndex = i;
                    return;
                }
        }
    }

    [Serializable]
    public class Restoration
    {
        public Caution[] cautions;

        public Restoration(string name)
        {
            // Always exactly two cautions, both carrying the device name, with title and contents
            // left empty here.
            cautions = new Caution[2]
            {
                new Caution(name), new Caution(name)
            };
        }

        [Serializable]
        public class Caution
        {
            public string name;
            public string title;
            public string notice;
            public List<string> contents = new List<string>();

            public Caution(string name)
            {
                this.name = name;
            }

            /// <summary>
            /// Builds a bullet header from the localized title and the device name, then adds each
            /// content entry localized, with blank lines between; notice is not included.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("● {0} ({1})\n\n\n\n", SingletonBase<Localization>.Instance.Get(title), name);

                for (int i = 0; i < contents.Count; i++)
                    sb.AppendFormat("{0}\n\n", SingletonBase<Localization>.Instance.Get(contents[i]));

                return sb.ToString();
            }
        }
    }

    [Serializable]
    public class Calibration
    {
        public string fileName;
        public Caution caution;

        public Calibration(string name)
        {
            // Creates the single caution; fileName is not set here.
            caution = new Caution(name);
        }

        [Serializable]
        public class Caution
        {
            public string name;
            public string title;
            public List<string> contents = new List<string>();

            public Caution(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("● {0} ({1})\n\n\n\n", SingletonBase<Localization>.Instance.Get(title), name);

                for (int i = 0; i < contents.Count; i++)
                    sb.AppendFormat("{0}\n\n", SingletonBase<Localization>.Instance.Get(contents[i]));

                return sb.ToString();
            }
        }
    }

    [Serializable]
    public class ReleaseNotes
    {
        public string name;
        public int minimumVersion;

        public List<Release> releaseList = new List<Release>();

        [Serializable]
        public class Release
        {
            public int version;
            public string date;
            public string fileName;
            public string note;
        }

        public ReleaseNotes(string name, int minimumVersion)
        {
            this.name = name;
            this.minimumVersion = minimumVersion;
        }

        /// <summary>
        /// Returns the last list entry, which is the highest version only when the list is in
        /// version order, as it is after SummeryReleaseNotes. Returns null for an empty list.
        /// </summary>
        public Release GetLatest()
        {
            if (releaseList.Count == 0) return null;
            return releaseList[releaseList.Count - 1];
        }

        /// <summary>
        /// Sorts releaseList in place by ascending version, which also changes what GetLatest
        /// returns. It then builds the name header, and for each release a version-and-date line
        /// followed by one dash line per note segment.
        /// </summary>
        public string SummeryReleaseNotes()
        {
            // 정렬 순서대로 출력
            releaseList.Sort((r1, r2) => r1.version.CompareTo(r2.version));

            StringBuilder SB = new StringBuilder(string.Format("\n   [{0}]\n", name));

            string titleDate = SingletonBase<Localization>.Instance.Get("ReleaseDate");
            string titleVersion = SingletonBase<Localization>.Instance.Get("Version");

            for (int i = 0; i < releaseList.Count; i++)
            {
                Release target = releaseList[i];
                // A note holding no "***" becomes a single line; empty segments still produce
                // lines.
                string[] notes = target.note.Split(new string[] { "***" }, StringSplitOptions.None);
                SB.AppendFormat("\n      ● {0} : {1}            ● {2} : {3}\n", titleVersion, target.version, titleDate, target.date);
                for (int j = 0; j < notes.Length; j++)
                    SB.AppendFormat("         - {0}\n", notes[j]);
            }

            return SB.ToString();
        }
    }
}
