/*
 * Holds the app's current selections as static state, grouped by screen: the chosen product and
 * its product-name list, the device-test state, the firmware update targets and the recovery
 * target. Test.All is the shared registry of found devices, keyed by baud rate and then model
 * number, with each entry holding a list of models. TryAddDictonary fills it and returns log text.
 * ChangeBaudrate moves a model between buckets and keeps BaudrateList and the saved configuration
 * in step. The Test shortcut properties read through Baudrate, Description and Item, so those must
 * be set before the shortcuts are read.
 */
using System.Collections.Generic;
using UnityEngine;
using Microsoft.Win32;

/// <summary>
/// 제품(ControlTable), 보조(Teach Data, Alert Indicator)로 나눠야 하는데. 한번에 하나의 타입만 사용 가능함.
/// => 지금 쓰는 제품(ControlTable)을 우선 선택 해 주어야 한다.
/// => 제품이 선택되지 않으면, Data는 보여지지 않는다.
/// </summary>
public static class Context
{
    public static class Menu
    {
        /// <summary> 2017.03.30 과격하지만, 내가 판단한 범위 인해서 일단 i_SelectedProduct를 저장하고, 나머진 그때그때 선택한다. </summary>
        public static ProductBase Product { get; set; }

        /// <summary>
        /// Recomputed from Product on every read, so Product must be set first.
        /// </summary>
        public static List<string> Products { get { return GetProducts(Product); } }

        /// <summary>
        /// Resolves a product selection to product names. The name "All" yields every database
        /// product except the "All" entry itself. A KitData yields its products list. Anything else
        /// yields a one-item list holding its own name. The "All" check comes first, so a kit named
        /// "All" still gets the full list.
        /// </summary>
        public static List<string> GetProducts(ProductBase product)
        {

            List<string> _products;
            if (product.name == "All")
            {
                _products = new List<string>();

                foreach (ProductData productData in ManagerDataBase.Instance.allProductData)
                {
                    if (productData.name == "All") continue;
                    _products.Add(productData.name);
                }
            }
            else if (product is KitData)
            {
                _products = (product as KitData).products;
            }
            else
            {
                _products = new List<string>();
                _products.Add(product.name);
            }
            return _products;
        }
    }

    /// <summary>
    /// In All, an ID appears at most once per model list, because each addition first looks for
    /// that ID.
    /// </summary>
    public static class Test
    {
        /// <summary> 
        /// All("All") 또는 Add("Select")가 제일 먼저 load되므로 따로 초기화 할 필요는 없다. 
        /// 다만, 이게 dontdestoryonload로 되어있어서 씬을 넘어가도 날라가진 않지만 혹시 모르니까 문제가 생길경우 comp->UiMenu로 oninspect->addComponentMenu한다.
        /// </summary>
        public static SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>> All = new SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>>();

        /// <summary>
        /// Baud rates offered for selection; ChangeBaudrate keeps it sorted and saves it through
        /// SaveBaudrateList. It has no initializer here, so it must be assigned before either of
        /// those runs.
        /// </summary>
        public static List<BaudrateV2Type> BaudrateList { get; set; }

        public static BaudrateV2Type Baudrate { get; set; }
        public static ProtocolType Protocol { get; set; }
        /// <summary>
        /// Indexes All with Baudrate and then Description.modelNumber. If either key is absent the
        /// dictionary indexer throws, so both must name an existing bucket.
        /// </summary>
        public static List<FindedModel> Models { get { return All[Baudrate][Description.modelNumber]; } }
        public static DeviceDescriptionData Description { get; set; }

        public static DeviceDescriptionData.ControlItem Item { get; set; }

        /// <summary>
        /// Returns the model in the current list with this ID, or null when none matches.
        /// </summary>
        public static FindedModel FindModel(int id)
        {
            return Models.Find(fm => fm.id == id);
        }


        /// <summary>
        /// Registers one found device, creating the baud-rate and model-number levels on demand,
        /// and returns log text only for what was new. Example: the first device found at a baud
        /// rate gives three lines (baud rate, model name and number, then ID and versions). A
        /// second device of the same model at that rate gives only the ID line. An ID already in
        /// the list adds nothing and returns an empty string.
        /// </summary>
        private static string _TryAddDictonary(BaudrateV2Type baudrateType, int id, int number, int version, ProtocolType protocol)
        {
            string str = string.Empty;
            // Negative IDs are ignored and leave All unchanged.
            if (id < 0) return str;
            SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>> currentConnected = All;
            DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(number);

            // Unknown model numbers fall back to the description stored under -1, which then
            // supplies the name and release notes for the log.
            if (description == null)
                description = ManagerDataBase.Instance.FindDescription(-1);

            if (!currentConnected.ContainsKey(baudrateType))
            {
                currentConnected.Add(baudrateType, new Dictionary<int, List<FindedModel>>());
                str += string.Format("\n\n● {0} : {1}", SingletonBase<Localization>.Instance.Get("Baudrate"), SingletonBase<Localization>.Instance.Get(baudrateType.ToString()));
            }

            if (!currentConnected[baudrateType].ContainsKey(number))
            {
                currentConnected[baudrateType].Add(number, new List<FindedModel>());
                str += string.Format("\n\n    ▶ {0} : {1}({2})", SingletonBase<Localization>.Instance.Get("Name"), description.name, number);
            }

            // id를 key값으로 하기에는 EOL 누락으로 인한 현상등을 고려해야하기에 modelNumber로 찾는다.
            if (currentConnected[baudrateType][number].Find(fm1 => fm1.id == id) == null)
            {
                // The model is created with this baud rate, so its baudrate field matches the
                // bucket it sits in; ChangeBaudrate relies on that to find it again.
                currentConnected[baudrateType][number].Add(new FindedModel(baudrateType, number, id, version, protocol));
                // With no releases the latest version prints as -1; the protocol prints as a float
                // with one decimal.
                DeviceDescriptionData.ReleaseNotes.Release newest = description.releaseNotes.GetLatest();
                str += string.Format("\n        ▷ {0}[{1:000}],   {2} : {3},   {4} : {5}   ({6} v{7:f1})",
                    SingletonBase<Localization>.Instance.Get("ID"), id, SingletonBase<Localization>.Instance.Get("Current Version"), version, SingletonBase<Localization>.Instance.Get("Latest Version"), newest != null ? newest.version : -1, SingletonBase<Localization>.Instance.Get("Protocol"), (float)protocol);
            }

            return str;
        }

        public static string TryAddDictonary(BaudrateV2Type baudrateType, PingInfo ping)
        {
            return _TryAddDictonary(baudrateType, ping.id, ping.modelNumber, ping.firmwareVersion, ping.protocol);
        }

        public static string TryAddDictonary(BaudrateV2Type baudrateType, FindedModel model)
        {
            return _TryAddDictonary(baudrateType, model.id, model.modelNumber, model.firmwareVersion, model.protocol);
        }

        /// <summary>
        /// Moves a model to another baud-rate bucket. Order matters. The model is removed using its
        /// old baudrate value before that field is overwritten. Then the emptied model list and the
        /// emptied baud-rate level are pruned. Only after that is the model re-added under the new
        /// rate.
        /// </summary>
        public static void ChangeBaudrate(FindedModel target, BaudrateV2Type baudrateType)
        {
            BaudrateV2Type prevType = target.baudrate;
            SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>> dictonary = All;
            dictonary[target.baudrate][target.modelNumber].Remove(target);
            if (dictonary[target.baudrate][target.modelNumber].Count == 0) dictonary[target.baudrate].Remove(target.modelNumber);
            if (dictonary[target.baudrate].Count == 0) dictonary.Remove(target.baudrate);
            target.baudrate = baudrateType;
            // Re-adding goes through the ID check, and the returned log text is discarded.
            TryAddDictonary(baudrateType, target);
            // For a non-negative ID the new rate's bucket exists by now, because TryAddDictonary
            // created it if needed.
            dictonary[baudrateType][target.modelNumber].Sort((fm1, fm2) => fm1.id.CompareTo(fm2.id));

            // 수동으로 Sorting해주는 이유는 Dictionary<int, List<FindedModel>>의 각각의 value를 Sorting했을뿐이지, Dictionary의 Key를 Sorting한게 아니기때문.
            List<int> sortingIntKey = new List<int>(dictonary[baudrateType].Keys);
            sortingIntKey.Sort();
            // The model-number level is rebuilt by inserting keys in ascending order; the lists
            // themselves are reused, not copied.
            Dictionary<int, List<FindedModel>> cashIntDict = new Dictionary<int, List<FindedModel>>();
            for (int i = 0; i < sortingIntKey.Count; i++) cashIntDict.Add(sortingIntKey[i], dictonary[baudrateType][sortingIntKey[i]]);
            dictonary[baudrateType] = cashIntDict;

            // 최종적으로 통째로 Sorting 해주는 이유는 Dictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>>의 이중 Dictionary중 Value의 Sorting만 했지 Key를 Sorting 한게 아니기때문.
            List<BaudrateV2Type> sortingBaudrateTypeKey = new List<BaudrateV2Type>(dictonary.Keys);
            sortingBaudrateTypeKey.Sort();
            SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>> cashDict = new SortedDictionary<BaudrateV2Type, Dictionary<int, List<FindedModel>>>();
            for (int i = 0; i < sortingBaudrateTypeKey.Count; i++) cashDict.Add(sortingBaudrateTypeKey[i], dictonary[sortingBaudrateTypeKey[i]]);
            // All now refers to a new dictionary, so a reference to the old one held elsewhere
            // misses later changes; the inner dictionaries and lists are shared between the two.
            All = cashDict;

            // Example: moving the only device at one rate to an unlisted rate removes the old rate
            // from BaudrateList, adds the new one, sorts and saves. Moving one of several devices
            // between two listed rates changes nothing here and saves nothing.
            if (!BaudrateList.Contains(baudrateType) || !All.ContainsKey(prevType))
            {
                if (!All.ContainsKey(prevType))
                    BaudrateList.Remove(prevType);

                if (!BaudrateList.Contains(baudrateType))
                    BaudrateList.Add(baudrateType);
                BaudrateList.Sort();
                SaveBaudrateList();
            }
        }

        /// <summary>
        /// Changes only the model's field and the current Protocol; All is not regrouped because it
        /// is not keyed by protocol.
        /// </summary>
        public static void ChangeProtocol(FindedModel target, ProtocolType protocolType)
        {
            target.protocol = protocolType;
            Protocol = protocolType;
        }

        /// <summary>
        /// Sorts only the list for the current Baudrate and model; SortAllByID sorts every list in
        /// All.
        /// </summary>
        public static void SortModelsByID()
        {
            Models.Sort((fm1, fm2) => fm1.id.CompareTo(fm2.id));
        }

        public static void SortAllByID()
        {
            foreach (Dictionary<int, List<FindedModel>> idxFmList in All.Values)
                foreach (List<FindedModel> fmList in idxFmList.Values)
                    fmList.Sort((fm1, fm2) => fm1.id.CompareTo(fm2.id));
        }

        /// <summary>
        /// These forward to Description, and the Item ones below forward to Item, so each throws if
        /// its source is null.
        /// </summary>
        public static bool IsUnknown { get { return Description.IsUnknown; } }
        public static bool IsController { get { return Description.IsController; } }
        public static bool IsDynamixel { get { return Description.IsDynamixel; } }
        public static int IdAddress { get { return Description.idAddress; } }
        public static int BaudrateAddress { get { return Description.baudrateAddress; } }
        public static int ProtocolAddress { get { return Description.protocolVersionAddress; } }


        public static int RamLockAddress { get { return Description.ramLockAddress; } }
        public static int MovingStatusAddress { get { return Description.movingStatusAddress; } }
        public static float AngleRange { get { return Description.angleRange; } }


        public static bool ItemIsEEPROM { get { return Item.Memory == MemoryType.EEPROM; } }
        public static bool ItemIsRW { get { return Item.RW == RwType.RW; } }
        public static string ItemName { get { return Item.Name; } }
        public static int ItemAddress { get { return Item.Address; } }
        public static int ItemLength { get { return Item.Length; } }
        public static long ItemInitValue { get { return Item.InitValue; } }
        public static UiType ItemUiType { get { return Item.UiType; } }

        public static string ItemLabel { get { return Item.LabelStr; } }
        public static string ItemDirection { get { return Item.DirectionStr; } }
        public static string ItemMax { get { return Item.MaxStr; } }
        public static string ItemMin { get { return Item.MinStr; } }
        public static string ItemSignCondition { get { return Item.SignConditionStr; } }

        /// <summary>
        /// Writes each enum value as an integer followed by a comma under the "baudrates" key. For
        /// example, entries with values 1 and 3 give "1,3,". An empty list stores an empty string.
        /// </summary>
        public static void SaveBaudrateList()
        {
            string list = string.Empty;

            for (int i = 0; i < BaudrateList.Count; i++)
                list += string.Format("{0},", (int)BaudrateList[i]);

            Configuration.SetValue("baudrates", list);
        }

    }

    public static class Update
    {
        /// <summary>
        /// Shared list of models chosen for updating; it starts empty and is never replaced here.
        /// </summary>
        public static List<FindedModel> Targets = new List<FindedModel>();
        public static bool UsedController { get; set; }
    }

    public static class Recovery
    {
        /// <summary>
        /// Fixed bootloader name and version text for Dynamixel devices, alongside the settable
        /// Bootloader and BootloaderVersion.
        /// </summary>
        public const string DynamixelBootloader = "Dynamixel Boot Loader";
        public const string DynamixelBootloaderVersion = "Unknown";

        public static string Bootloader { get; set; }
        public static string BootloaderVersion { get; set; }

        public static bool UsedController;
        public static DeviceDescriptionData Target { get; set; }
    }

}
