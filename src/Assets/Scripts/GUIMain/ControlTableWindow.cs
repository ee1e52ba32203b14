/*
 * Drives a control-table editor for devices found on a serial bus: lists of found baudrates, of
 * the devices at the picked baudrate and of the picked device's control items, with reads and
 * writes of item values. Each pick cascades through onPick handlers: a baudrate rebuilds the
 * device list, a device rebuilds the item list, and an item sets up a tabbed control window. A
 * coroutine started by Open runs most bus traffic while the window is open, handling per pass one
 * button request, else pending writes, else a full table read. Edits reach it through a
 * per-address Command dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControlTableWindow : SubWindowBase
{
	/// <summary>
	/// Pending write for one control-table address: a value plus its byte width. Reading BytesValue
	/// marks the command Used and SetValue clears Used, so the write loop takes each value once and
	/// a later edit re-arms the same object. Example: Length 2 with value 0x1234 serializes lowest
	/// byte first as {0x34, 0x12}; bytes of the long beyond Length are dropped.
	/// </summary>
	public class Command
	{
		private long _value = 0;
		private int _length = 0;
		/// <summary>
		/// Optional callback the write loop runs after a successful write; the item pick handler
		/// sets it to copy the written value into the list row.
		/// </summary>
		public System.Action action;
		public Command(int length)
		{
			this._length = length;
		}
		public bool Used { get; private set; }
		public int Length { get { return this._length; } }
		public byte[] BytesValue {
			get
			{
				// Used is the flag the write loop filters on, so taking the bytes consumes the
				// value until the next SetValue.
				this.Used = true;
				var bytes = new byte[this._length];
				// Byte i takes bits 8i to 8i+7 of the value, lowest byte first.
				for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(this._value >> (i * 8) & 0xFF);
				return bytes;
			}
		}
		public long Value { get { return this._value; } }
		/// <summary>
		/// Re-arms the command: a new value makes it eligible for the next write pass again.
		/// </summary>
		public void SetValue(long value)
		{
			this.Used = false;
			this._value = value;
		}
	}

	/// <summary>
	/// Prefix stripped from range and sign-condition strings that refer to another item by address,
	/// as in "addr10".
	/// </summary>
	const string keyAddr = "addr";
	public UILabel portLabel;
	public UIList3 baudrateList, deviceList, controlItemList;
	public SelectionWindow selectionWindow;
	public UICommonButton searchButton, torqueOnOffButton, factoryResetButton, rebootButton;
	public UILabel txLedLabel;
	public UISprite txLedSprite;
	public UILabel rxLedLabel;
	public UISprite rxLedSprite;
	public UILabel communicationStatusLabel2;
	public UILabel communicationStatusLabel3;
	public UILabel nameLabel;
	public UITexture previewImage;
	public UISprite previewImageBackground;
	public UILabel protocolLabel;
	public UISprite protocolBackground;
	public GameObject profileGroup;
	public UILabel movingStatusTitleLabel, movingStatusLabel;
	public UISprite movingBackground;
	public UILabel profileStatusLabel;
	public UISprite profileBackground;
	public UISprite eepromColorSprite;
	public UISprite ramColorSprite;
	public UISprite readOnlyColorSprite;
	public UISprite readWriteColorSprite;
	public UILabel controlNameLabel;
	public UISprite controlNameBackground;
	public UISprite controlBackground;
	public UITabWindowGroup controlTabGroup;
	public Color colorEEPROM, colorRAM, colorReadOnly, colorReadWrite;

	/// <summary>
	/// Latest requested value per control address. One Command per address is reused, so several
	/// edits made before the loop reaches it collapse into the last value.
	/// </summary>
	Dictionary<int, Command> candidateWriteCommands = new Dictionary<int, Command>();
	/// <summary>
	/// Snapshot of the candidates not yet Used, rebuilt each loop pass so the write loop iterates a
	/// dictionary that the edit handlers do not add to.
	/// </summary>
	Dictionary<int, Command> scheduledWriteCommands = new Dictionary<int, Command>();
	/// <summary>
	/// Row whose onChangeValue currently forwards value updates to the control window; its handler
	/// is detached when another row is picked.
	/// </summary>
	UIItemBase prevPicked;
	/// <summary>
	/// Button handlers only set these must* flags; the coroutine loop does the work and clears
	/// them, so button operations never overlap. mustUpdateReadValue stops a row decode in progress
	/// after an edit, and mustUpdateValueControl asks for EEPROM rows to be decoded, pending writes
	/// dropped and the saved item pick restored.
	/// </summary>
	bool mustReloadPick = false, mustSearchDevice = false, mustFactoryReset = false, mustReboot = false, eepromlock = false, mustToggleEEPROMLock = false
			, mustUpdateReadValue, mustUpdateValueControl;
	/// <summary>
	/// Saved item pick restored after a list rebuild, and the device ID and address of the last
	/// write; int.MinValue marks no recorded write.
	/// </summary>
	int mustUpdatePickIndex = 0, writtenID = int.MinValue, writtenAddress = int.MinValue;
	/// <summary>
	/// Name of the item to re-pick; preferred over the index because rows can shift when the list
	/// is rebuilt.
	/// </summary>
	string mustUpdatePickName = null;
	/// <summary>
	/// Last written value, shown once when the same device and address are picked again;
	/// long.MinValue means none.
	/// </summary>
	long writtenValue = long.MinValue;
	/// <summary>
	/// Key focus saved before a post-write rebuild and restored once the value controls are
	/// refreshed.
	/// </summary>
	UIControlBase prevFocus = null;
	protected DialogRootWindow DialogWindow { get { return GUIMain.managingWindow.dialogFrameWindow; } }
	protected BluetoothBase Bluetooth { get { return PlatformPluginsManager.bluetooth; } }
	/// <summary>
	/// Shared result slot reused by most bus calls; UpdateCommunicationStatus reads its data and
	/// errorByte.
	/// </summary>
	CoroutineCommResult commResult = new CoroutineCommResult();
	/// <summary>
	/// Buffer for the whole-table read, recreated only when the table length changes.
	/// </summary>
	CoroutineByteArray received;
	/// <summary>
	/// Error byte and hardware error last shown; both start at -1 so the first status update always
	/// rebuilds the labels.
	/// </summary>
	int prevErrorByte = -1;
	long prevHwErrorValue = -1;
	/// <summary>
	/// Seconds left before the TX and RX indicators return to grey; Update counts them down.
	/// </summary>
	float txColorResetTime = 0.0f, rxColorResetTime = 0.0f;
	/// <summary>
	/// Set by UpdateCommunicationStatus so the next Update recolors the indicators from
	/// prevCommResult.
	/// </summary>
	bool mustUpdateResult = false;
	COMM_RESULT prevCommResult = COMM_RESULT.UNKNOWN;
	//  ========================================================================= //
	//  Events & Delegations
	//  ========================================================================= //

	protected int SelectedID
	{
		get
		{
			// The device row's Id column holds an int ID, or the string "All" for an all-devices
			// row, whose failed int read maps to the broadcast ID. With no device picked,
			// PickedFirst is null and the result is -1; the bus routines stop on a negative ID.
			try { return this.deviceList.PickedFirst.GetData<int>((int)E.Id); }
			catch (System.InvalidCastException) { return Dynamixel.ID_BROADCAST; }
			catch (System.NullReferenceException) { return -1; }
		}
	}

	/// <summary>
	/// Last value read from the item named "Hardware Error Status"; combined with the error byte
	/// when building the alert text.
	/// </summary>
	long hwErrorValue = 0;

	/// <summary>
	/// Wires the pick cascade and the buttons. It starts with Close so the window begins closed,
	/// which also disconnects a port that is open.
	/// </summary>
	public override void OnRegisterEvent()
	{
		this.Close();
		this.baudrateList.onPick += (item) =>
		{
			if (!this.baudrateList.IsPicked) return;
			UIItemBase baudratePicked = this.baudrateList.PickedFirst;
			int pickIndex = (this.deviceList.IsPicked ? this.deviceList.PickedFirst.ItemIndex : 0);
			// The picked baudrate becomes the test context's baudrate and is applied to the port
			// before any device is addressed.
			Context.Test.Baudrate = (BaudrateV2Type)baudratePicked.GetData<int>((int)E.Baudrate);
			this.Bluetooth.SetBaudrate(Baudrate.Get(Context.Test.Baudrate));
			// The Value column holds the search results for this baudrate: model number mapped to
			// the devices found with it.
			Dictionary<int, List<FindedModel>> boundData = baudratePicked.GetData<Dictionary<int, List<FindedModel>>>((int)E.Value);
			this.deviceList.Clear();
			int i = 0;
			foreach (KeyValuePair<int, List<FindedModel>> kvp in boundData)
			{
				DeviceDescriptionData ddd = SingletonBase<ManagerDataBase>.Instance.FindDescription(kvp.Key);
				if (ddd == null)
				{
					// Unknown model numbers fall back to the description stored under -1, the same
					// number the search gives devices outside the selected products.
					Debug.LogWarning("Not Found ModelNumber : " + kvp.Key);
					ddd = SingletonBase<ManagerDataBase>.Instance.FindDescription(-1);
				}
				// Servo-type models get an extra "All" row ahead of their devices; its string Id
				// is what SelectedID turns into the broadcast ID.
				if (ddd.type == DeviceType.Dynamixel1 || ddd.type == DeviceType.Dynamixel2)
				{
					DataListItem dli1 = new DataListItem((int)E.Length);
					dli1.attributes[(int)E.Id] = "All";
					dli1.attributes[(int)E.Name] = ddd.name;
					dli1.attributes[(int)E.Value] = ddd;
					this.deviceList.AddItem();
					this.deviceList.Bind(i++, dli1);
				}
				foreach (FindedModel model in kvp.Value)
				{
					// After Open or a search, the first real device row becomes the pick;
					// otherwise the previous device index is kept. Example: one model with IDs 1
					// and 3 gives rows All, 1, 3, and the pick lands on index 1.
					if (this.mustReloadPick)
					{
						pickIndex = i;
						this.mustReloadPick = false;
					}
					DataListItem dli2 = new DataListItem((int)E.Length);
					dli2.attributes[(int)E.Id] = model.id;
					dli2.attributes[(int)E.Name] = ddd.name;
					dli2.attributes[(int)E.Value] = ddd;

					this.deviceList.AddItem();
					this.deviceList.Bind(i++, dli2);
				}
			}

			// An out-of-range index falls back to the first row, and an "All" row at the pick is
			// stepped over, so the automatic pick is a single device.
			if (pickIndex >= this.deviceList.ItemCount || pickIndex < 0) pickIndex = 0;
			if (this.deviceList.items[pickIndex].GetData().attributes[(int)E.Id] is string) pickIndex++;
			// Picks without focusing, which fires the device onPick handler.
			this.deviceList.UpdateItems(pickIndex, UIItemsRootControl.AutoFocus.PickAndNotFocused);
		};
		this.deviceList.onPick += (item) =>
		{
			if (!this.deviceList.IsPicked) return;
			UIItemBase devicePicked = this.deviceList.PickedFirst;
			DataListItem dli = devicePicked.GetData();
			// all is true for the "All" row; it hides the profile group, filters out
			// non-broadcastable items and switches the reset, reboot, torque and write commands to
			// per-device loops.
			bool all = (dli.attributes[(int)E.Id] as string) != null;
			DeviceDescriptionData selectedDevice = dli.attributes[(int)E.Value] as DeviceDescriptionData;
			ProductData product = SingletonBase<ManagerDataBase>.Instance.FindProduct(selectedDevice.name);

			Context.Test.Description = selectedDevice;

			this.nameLabel.text = selectedDevice.name;
			this.previewImage.mainTexture = product != null ? product.descriptionImage : null;
			GUIMainBase.RescaleSquare(this.previewImage, this.previewImageBackground.CachedTransform.localScale.x - 2, this.previewImageBackground.CachedTransform.localScale.y - 2);
			// The moving/profile display appears only for a single device whose description has a
			// moving status address.
			this.profileGroup.SetActive(!all && Context.Test.MovingStatusAddress > -1);

			var id = this.SelectedID;
			// In broadcast mode the protocol is All when the description has a protocol version
			// address and v2.0 otherwise; a single device uses the protocol stored with its found
			// model.
			if (id == Dynamixel.ID_BROADCAST)
			{
				if (selectedDevice.protocolVersionAddress > -1) Context.Test.Protocol = ProtocolType.All;
				else Context.Test.Protocol = ProtocolType.ProtocolV2;
			}
			else
			{
				Context.Test.Protocol = Context.Test.FindModel(id).protocol;
			}
			switch (Context.Test.Protocol)
			{
				case ProtocolType.ProtocolV1:
					this.protocolLabel.text = string.Format("{0} v1.0", SingletonBase<Localization>.Instance.Get("Protocol"));
					this.protocolBackground.color = Color.red;
					break;
				case ProtocolType.ProtocolV2:
					this.protocolLabel.text = string.Format("{0} v2.0", SingletonBase<Localization>.Instance.Get("Protocol"));
					this.protocolBackground.color = Color.blue;
					break;
				case ProtocolType.All:
					this.protocolLabel.text = SingletonBase<Localization>.Instance.Get("All Protocols");
					this.protocolBackground.color = Color.black;
					break;
			}

			// Clears the error byte and hardware error so the status labels do not carry over from
			// the previous device.
			this.ResetCommunicationStatus();

			// Controllers and unknown devices have the lock cleared; for the "All" row of servo
			// devices the lock comes from reading each model in CheckAllDeviceEEPROM.
			if (Context.Test.IsController)
			{
				this.rebootButton.IsEnabled = false;
				this.torqueOnOffButton.IsEnabled = false;
				this.EEPROMLock = false;
			}
			else if (Context.Test.IsDynamixel)
			{
				this.rebootButton.IsEnabled = !all;
				this.torqueOnOffButton.IsEnabled = true;
				if (all) this.StartCoroutine(this.CheckAllDeviceEEPROM());
			}
			else if (Context.Test.IsUnknown)
			{
				this.rebootButton.IsEnabled = true;
				this.torqueOnOffButton.IsEnabled = false;
				this.EEPROMLock = false;
			}
			// Whatever the device type, the reboot button stays disabled unless the protocol is
			// v2.0.
			if (Context.Test.Protocol != ProtocolType.ProtocolV2) this.rebootButton.IsEnabled = false; // Reboot is prohibited other than v2.0

			// The picked item is saved by index and name so _UpdatePrevPick can restore it once
			// the first read after the rebuild finishes.
			this.mustUpdatePickIndex = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.ItemIndex : 0;
			this.mustUpdatePickName = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.GetData<string>((int)E.Name) : null;
			// Together these request a full refresh: the loop drops pending writes and the next
			// read also decodes EEPROM rows.
			this.mustUpdateReadValue = true;
			this.mustUpdateValueControl = true;
			this.controlItemList.Clear();
			int index = 0;

			for (int i = 0; i < selectedDevice.controlItemDescriptionList.Count; i++)
			{
				DeviceDescriptionData.ControlItemCategory controlItem = selectedDevice.controlItemDescriptionList[i];
				// Items whose broadcast is disallowed are left out of the "All" view.
				if (all && controlItem.Broadcastable == BroadCastType.DisAllowed) continue;
				DataListItem dli1 = new DataListItem((int)E.Size);
				dli1.attributes[(int)E.Id] = controlItem.Address;
				dli1.attributes[(int)E.Name] = controlItem.Name;
				// An empty string marks a value not read yet. Later GetData<long> calls fail with
				// InvalidCastException on it, which several handlers catch to use defaults;
				// broadcast rows keep it because no read runs for them.
				dli1.attributes[(int)E.Value] = string.Empty;
				dli1.attributes[(int)E.Memory] = (controlItem.Memory == MemoryType.EEPROM ? this.colorEEPROM : this.colorRAM);
				// Read-only color when the item is read-only, or when it is in EEPROM while the
				// lock is on.
				dli1.attributes[(int)E.RW] = (controlItem.RW == RwType.R || (controlItem.Memory == MemoryType.EEPROM && this.EEPROMLock)) ? this.colorReadOnly : this.colorReadWrite;
				dli1.attributes[(int)E.Ui] = controlItem.IsChangable;
				dli1.attributes[(int)E.Object] = controlItem;
				UIListItem3 newItem = this.controlItemList.AddItem();
				this.controlItemList.Bind(index++, dli1);
				// With protocol v1.0, rows above address 255 are disabled and their value widget
				// hidden.
				if (Context.Test.Protocol == ProtocolType.ProtocolV1 && controlItem.Address > 255)
				{
					newItem.IsEnabled = false; // Cannot control if protocol does not match
					newItem.GetRowWidget((int)E.Value).CachedGameObject.SetActive(false);
				}
				else
				{
					newItem.GetRowWidget((int)E.Value).CachedGameObject.SetActive(true);
				}
				UICommonButton button = newItem.GetRowWidget((int)E.Ui) as UICommonButton;
				// Pressing the row's selector button picks the row first, so the control panel
				// matches the item being changed.
				button.onPressDown = () =>
				{
					this.controlItemList.Pick(newItem, SelectedState.Selected1);
				};
				button.onClick = () =>
				{
					this.selectionWindow.Open();
					// The selector lists the alternative forms of this control item. Confirming
					// switches it with Change, rewrites every column of the row from the changed
					// item and re-picks the row to rebuild the control panel.
					this.selectionWindow.SetItems(controlItem.GetCurrentName(), controlItem.GetChangableNames());
					this.selectionWindow.SetPosition(button.CachedTransform.position.x, button.CachedTransform.position.y);
					System.Action confirm = () =>
					{
						controlItem.Change(this.selectionWindow.list.PickedFirst.GetData<string>((int)E.Id));
						newItem.SetData((int)E.Id, controlItem.Address);
						newItem.SetData((int)E.Name, controlItem.Name);
						newItem.SetData((int)E.Memory, controlItem.Memory == MemoryType.EEPROM ? this.colorEEPROM : this.colorRAM);
						newItem.SetData((int)E.RW, (controlItem.RW == RwType.R || (controlItem.Memory == MemoryType.EEPROM && this.EEPROMLock)) ? this.colorReadOnly : this.colorReadWrite);
						newItem.SetData((int)E.Ui, controlItem.IsChangable);
						newItem.SetData((int)E.Object, controlItem);
						this.controlItemList.Pick(newItem, SelectedState.Selected1);
					};
					this.selectionWindow.onOK = confirm;
					// Double-clicking an entry closes the selector and confirms in one step; the
					// OK button calls confirm alone.
					this.selectionWindow.list.onDoublePick = (doublePicked) =>
					{
						if (!this.selectionWindow.list.IsPicked) return;
						this.selectionWindow.Close();
						confirm();
					};
				};
			}
			this.controlItemList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		};
		this.controlItemList.onPick += (picked) =>
		{
			if (!this.controlItemList.IsPicked) return;
			UIItemBase item = this.controlItemList.PickedFirst;
			Context.Test.Item = item.GetData<DeviceDescriptionData.ControlItem>((int)ControlTableWindow.E.Object);
			bool isMemoryEEPROM = Context.Test.ItemIsEEPROM;
			// Editable means read-write and, for EEPROM, also unlocked. The background collider is
			// enabled only for items that are not editable.
			bool isEditable = (!isMemoryEEPROM && Context.Test.ItemIsRW) || (isMemoryEEPROM && !this.EEPROMLock && Context.Test.ItemIsRW);
			this.controlNameLabel.text = Context.Test.ItemName;
			this.controlNameBackground.color = isMemoryEEPROM ? this.colorEEPROM : this.colorRAM;
			this.controlBackground.color = isEditable ? this.colorReadWrite : this.colorReadOnly;
			this.controlBackground.collider.enabled = !isEditable;
			// When the current tab already has this item's UI type it is untabbed first, so Tab is
			// called on a closed tab even when the type stays the same.
			if (this.controlTabGroup.GetCurrentTabIndex() == (int)Context.Test.ItemUiType) this.controlTabGroup.Untab((int)Context.Test.ItemUiType);
			this.controlTabGroup.Tab((int)Context.Test.ItemUiType);
			ControlWindow cw = this.controlTabGroup.GetCurrentTab() as ControlWindow;
			// Ranges come back as pairs: index 0 is the item's own bound and index 1 the bound
			// taken from a referenced item's current value, when Max or Min names another address.
			var maxV = this._GetMaxOrReferenceMax(Context.Test.ItemMax);
			var minV = this._GetMinOrReferenceMin(Context.Test.ItemMin);
			// Edits from the control window. While EEPROM is locked an EEPROM edit is dropped and
			// a re-read restores the shown value; otherwise a value that differs from the row, or
			// any value when ForceWritten is set, goes into this address's Command, whose action
			// copies it into the row after a successful write.
			cw.onChangeValue = (value) =>
			{
				try
				{
					if (this.EEPROMLock && Context.Test.ItemIsEEPROM)
					{
						mustUpdateReadValue = true;
						return;
					}
					if (item.GetData<long>((int)E.Value) != value || cw.ForceWritten)
					{
						if (!candidateWriteCommands.ContainsKey(Context.Test.ItemAddress))
							candidateWriteCommands.Add(Context.Test.ItemAddress, new Command(Context.Test.ItemLength));
						candidateWriteCommands[Context.Test.ItemAddress].SetValue(value);
						candidateWriteCommands[Context.Test.ItemAddress].action = () =>
						{
							item.IgnoreCallback = true;
							item.SetData((int)E.Value, value);
							item.IgnoreCallback = false;
						};
						mustUpdateReadValue = true;
					}
				}
				catch (System.InvalidCastException) //from Broadcast
				{
					// The row still holds its unread empty string, as on the "All" view, so the
					// value is queued with no row action.
					Debug.LogWarning("Broadcast SetValue : " + value);
					if (!candidateWriteCommands.ContainsKey(Context.Test.ItemAddress))
						candidateWriteCommands.Add(Context.Test.ItemAddress, new Command(Context.Test.ItemLength));
					candidateWriteCommands[Context.Test.ItemAddress].SetValue(value);
				}
			};
			cw.AngleRange = Context.Test.AngleRange;
			if (cw is OperationStateWindow)
			{
				OperationStateWindow tmpC = (OperationStateWindow)cw;
				// For the ID item, the state window gets each ID found at the current baudrate.
				if (Context.Test.ItemAddress == Context.Test.IdAddress)
				{
					List<int> ids = new List<int>();
					foreach (KeyValuePair<BaudrateV2Type, Dictionary<int, List<FindedModel>>> kvp in Context.Test.All)
					{
						if (kvp.Key != Context.Test.Baudrate) continue;
						foreach (KeyValuePair<int, List<FindedModel>> kvp2 in kvp.Value)
						{
							foreach (FindedModel model in kvp2.Value)
							{
								ids.Add(model.id);
							}
						}
					}
					tmpC.SetStateLabel(Context.Test.ItemLabel, ids);
				}
				else
				{
					tmpC.SetStateLabel(Context.Test.ItemLabel, null);
				}
			}
			else if (cw is ViewStateWindow)
			{
				ViewStateWindow tmpC = (ViewStateWindow)cw;
				if (Context.Test.ItemAddress == Context.Test.IdAddress)
				{
					List<int> ids = new List<int>();
					foreach (KeyValuePair<BaudrateV2Type, Dictionary<int, List<FindedModel>>> kvp in Context.Test.All)
					{
						if (kvp.Key != Context.Test.Baudrate) continue;
						foreach (KeyValuePair<int, List<FindedModel>> kvp2 in kvp.Value)
						{
							foreach (FindedModel model in kvp2.Value)
							{
								ids.Add(model.id);
							}
						}
					}
					tmpC.SetStateLabel(Context.Test.ItemLabel, ids);
				}
				else
				{
					tmpC.SetStateLabel(Context.Test.ItemLabel, null);
				}
			}
			else if (cw is OperationFlagWindow)
			{
				OperationFlagWindow tmpC = (OperationFlagWindow)cw;
				tmpC.SetStateLabel(Context.Test.ItemLabel);
			}
			else if (cw is ViewFlagWindow)
			{
				ViewFlagWindow tmpC = (ViewFlagWindow)cw;
				tmpC.SetStateLabel(Context.Test.ItemLabel);
			}
			// A sign condition has the form "addr<address>==<value>". When the referenced item
			// holds that value the full range applies; otherwise, or when the item is missing or
			// unread, the minimum is clamped to 0. Example: "addr10==1" with item 10 reading 1
			// keeps a negative minimum.
			string signCondition = Context.Test.ItemSignCondition;
			if (!string.IsNullOrEmpty(signCondition))
			{
				string[] splited = signCondition.Split(new[] { "==" }, StringSplitOptions.None);
				int refAddress = int.Parse(splited[0].Replace(keyAddr, String.Empty));
				long refValue = long.Parse(splited[1]);
				try
				{
					if (this.FindControlItem(refAddress).GetData<long>((int)E.Value) == refValue)
					{
						cw.SetRange(minV[0], maxV[0], minV[1], maxV[1], Context.Test.ItemDirection);
					}
					else
					{
						cw.SetRange(0, maxV[0], 0, maxV[1], Context.Test.ItemDirection);
					}
				}
				catch (System.Exception)
				{
					cw.SetRange(0, maxV[0], 0, maxV[1], Context.Test.ItemDirection);
				}
			}
			else
			{
				cw.SetRange(minV[0], maxV[0], minV[1], maxV[1], Context.Test.ItemDirection);
			}
			// A recorded write counts only for the same device and address; picking anything else
			// discards it.
			if (this.SelectedID != writtenID || Context.Test.ItemAddress != writtenAddress)
			{
				writtenID = int.MinValue;
				writtenAddress = int.MinValue;
				writtenValue = long.MinValue;
			}
			long notUpdatedValue;
			// The written value is shown once, because the rebuilt row may still hold its unread
			// empty string; an unread row otherwise shows the item's initial value.
			if (this.writtenValue != long.MinValue)
			{
				notUpdatedValue = this.writtenValue;
				this.writtenValue = long.MinValue;
			}
			else
			{
				try
				{
					notUpdatedValue = item.GetData<long>((int)E.Value);
				}
				catch (System.InvalidCastException)
				{
					notUpdatedValue = Context.Test.ItemInitValue;
				}
			}
			cw.SetValue(notUpdatedValue);
			// Detaching the previous row's handler leaves only the picked row driving the control
			// window when reads update values.
			if (prevPicked != null) prevPicked.onChangeValue = null;
			prevPicked = item;
			item.onChangeValue = (attributeIndex, value) =>
			{
				if (attributeIndex == (int)ControlTableWindow.E.Value)
				{
					cw.SetValue((long)value);
				}
			};
			// The save button is shown only for editable EEPROM items; a control window that is
			// not an OperationWindow only logs a warning.
			if (isEditable)
			{
				try
				{
					(cw as OperationWindow).saveButton.SetActive(isMemoryEEPROM);
				}
				catch (System.Exception)
				{
					Debug.LogWarning("잘못 지정된 UI");
				}
			}
		};
		// The buttons only raise flags that _TestValueProcess acts on; the torque button toggles
		// the EEPROM lock.
		this.searchButton.onClick = this.SearchDevice;
		this.factoryResetButton.onClick = this.FactoryReset;
		this.rebootButton.onClick = this.Reboot;
		this.torqueOnOffButton.onClick = this.ToggleEEPROMLock;
	}

	public override void OnLoadData()
	{
		// Legend swatches reuse the state colors, but an alpha below 0.01 becomes 0.5 so a
		// transparent state color still shows; a read-write color with alpha 0 draws at half
		// opacity.
		this.readOnlyColorSprite.color = new Color(this.colorReadOnly.r, this.colorReadOnly.g, this.colorReadOnly.b, this.colorReadOnly.a < 0.01f ? 0.5f : this.colorReadOnly.a);
		this.readWriteColorSprite.color = new Color(this.colorReadWrite.r, this.colorReadWrite.g, this.colorReadWrite.b, this.colorReadWrite.a < 0.01f ? 0.5f : this.colorReadWrite.a);
		this.eepromColorSprite.color = new Color(this.colorEEPROM.r, this.colorEEPROM.g, this.colorEEPROM.b, this.colorEEPROM.a < 0.01f ? 0.5f : this.colorEEPROM.a);
		this.ramColorSprite.color = new Color(this.colorRAM.r, this.colorRAM.g, this.colorRAM.b, this.colorRAM.a < 0.01f ? 0.5f : this.colorRAM.a);
	}

	/// <summary>
	/// Asks for confirmation before the base cancel; declining returns key focus to the cancel
	/// button.
	/// </summary>
	protected override void Cancel()
	{
		UIConfirmWindow confirmWindow = GUIMain.confirmWindow;
		confirmWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
		confirmWindow.textViewer.Text = SingletonBase<Localization>.Instance.Get("Are you sure?");
		confirmWindow.Open();
		confirmWindow.onOK = () => base.Cancel();
		confirmWindow.onCancel = () =>
		{
			if (this.cancelButton != null)
			{
				Window.FocusedCancelButton = this.cancelButton;
				this.cancelButton.KeyLastFocus();
			}
		};
	}

	//  ========================================================================= //
	//  Command Methods
	//  ========================================================================= //

	public override void Open()
	{
		base.Open();
		// Stops here outside play mode, so editor calls do not touch the port or start coroutines.
		if (!Application.isPlaying) return;
		this.Bluetooth.isDownloadingBigData = false;
		this.movingStatusTitleLabel.text = "Moving Status";
		// Makes the first device at the first baudrate the automatic pick.
		this.mustReloadPick = true;
		// Loading the baudrate list picks its first row and starts the pick cascade; the loop
		// below then runs until the window closes.
		this.LoadBaudrateListUi();
		this.StartCoroutine(this._TestValueProcess());
	}

	public override void Close()
	{
		base.Close();
		// Closing with the port open disconnects it; the disconnect coroutine runs on the
		// GUIMainBase singleton, not on this window.
		if (this.Bluetooth.IsOpen())
		{
			SingletonBase<GUIMainBase>.Instance.StartCoroutine(this.Bluetooth.DoDisconnect());
			Debug.Log("DISCONNECT");
			GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format("{0}\n\n[{1}]", SingletonBase<Localization>.Instance.Get("msg_DeviceDisconnected"), PlatformPluginsManager.Selected), true);
		}
		this.DialogWindow.SetPortName("-");
	}

	/// <summary>
	/// Rebuilds the baudrate list from Context.Test.All, one row per baudrate with its localized
	/// name, enum value and found devices, then picks the first row, which fires the baudrate
	/// onPick handler.
	/// </summary>
	void LoadBaudrateListUi()
	{
		int index = 0;
		this.baudrateList.Clear();
		foreach (KeyValuePair<BaudrateV2Type, Dictionary<int, List<FindedModel>>> kvp in Context.Test.All)
		{
			DataListItem dli = new DataListItem((int)E.Length);
			dli.attributes[(int)E.Id] = SingletonBase<Localization>.Instance.Get(kvp.Key.ToString());
			dli.attributes[(int)E.Baudrate] = (int)kvp.Key;
			dli.attributes[(int)E.Value] = kvp.Value;
			this.baudrateList.AddItem();
			this.baudrateList.Bind(index, dli);
			index++;
		}
		this.baudrateList.UpdateItems(0, UIItemsRootControl.AutoFocus.PickAndFocused);
	}

	public void SearchDevice()
	{
		this.mustSearchDevice = true;
	}
	/// <summary>
	/// Searches for devices and rebuilds Context.Test.All. Which searches run depends on the device
	/// types of the products in Context.Menu.Products: controller types are pinged at each
	/// controller baudrate, servo types are broadcast-pinged at each listed baudrate with both
	/// protocol versions. Devices whose model number is not among those products are stored with
	/// model number -1.
	/// </summary>
	IEnumerator _SearchDevices()
	{
		float progress = 0;
		GUIMain.progressWindow.contentLabel.text = string.Format("{0:f1}%", progress * 100.0f);
		GUIMain.progressWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Searching...");
		GUIMain.progressWindow.Open();

		var ctrlBaudrateMask = Baudrate.GetControllerMask();
		var dxlBaudrateMask = Context.Test.BaudrateList.ToArray();

		int retryCount = 1;

		bool tryController = false, tryDxlProtocol = false;
		var deviceNames = Context.Menu.Products;
		var modelNumbers = new List<int>();
		foreach (var deviceName in deviceNames)
		{
			var description = SingletonBase<ManagerDataBase>.Instance.FindDescription(deviceName);
			if (description == null)
			{
				Debug.LogWarning("Could not find product : " + deviceName);
				continue;
			}
			modelNumbers.Add(description.modelNumber);
			switch (description.type)
			{
				case DeviceType.Controller2:
					tryController = true;
					break;
				case DeviceType.Dynamixel2:
					tryDxlProtocol = true;
					break;
				case DeviceType.Unknown:
				case DeviceType.Controller1:
				case DeviceType.Dynamixel1:
					Debug.LogWarning("미지원 : " + description.name + " : " + description.type);
					break;
			}
		}
		int processCount = 0;
		// One progress step per controller baudrate and two per servo baudrate, for the v2 and v1
		// pings. Example: 3 controller and 4 servo baudrates give 3 + 8 = 11 steps of about 9.1%
		// each.
		if (tryController) processCount += ctrlBaudrateMask.Length * retryCount;
		if (tryDxlProtocol) processCount += dxlBaudrateMask.Length * retryCount * 2;
		float progressStep = 1.0f / processCount;

		// Old results are discarded before searching, so a search that finds nothing leaves the
		// lists empty.
		Context.Test.All.Clear();

		if (tryController)
		{
			//Ping, baudrate 57600
			var crControllerPing = new CoroutineCommResult();
			// Before the controller pings, the same write is sent twice at the IR baudrate.
			Bluetooth.SetBaudrate(Baudrate.IR);
			yield return this.StartCoroutine(this.Bluetooth.WriteByteAsync(crControllerPing, 200, 36, byte.MaxValue, false));
			yield return this.StartCoroutine(this.Bluetooth.WriteByteAsync(crControllerPing, 200, 36, byte.MaxValue, false));

			for (int i = 0; i < ctrlBaudrateMask.Length; i++)
			{
				PingInfo controllerPing = new PingInfo();

				Bluetooth.SetBaudrate(Baudrate.Get(ctrlBaudrateMask[i]));
				Bluetooth.DiscardInBuffer(false);
				crControllerPing.data = COMM_RESULT.UNKNOWN;
				// Each baudrate is pinged twice into the same PingInfo; an id other than -1
				// afterwards means a controller answered.
				yield return this.StartCoroutine(this.Bluetooth.PingDxlAsync(crControllerPing, 200, controllerPing, false));
				yield return this.StartCoroutine(this.Bluetooth.PingDxlAsync(crControllerPing, 200, controllerPing, false));

				progress += progressStep;
				GUIMain.progressWindow.contentLabel.text = string.Format("{0:f1}%", progress * 100.0f);
				if (controllerPing.id != -1)
				{
					if (modelNumbers.Contains(controllerPing.modelNumber) == false)
					{
						Debug.LogWarning("선택된 제품에 포함되지 않는 장치가 검색됨!");
						controllerPing.modelNumber = -1;
					}
					// Controllers are stored under BPS57600 whichever baudrate answered.
					Context.Test.TryAddDictonary(BaudrateV2Type.BPS57600, controllerPing);
				}
			}
		}

		if (tryDxlProtocol)
		{
			for (int i = 0; i < dxlBaudrateMask.Length; i++)
			{
				var searchedDxl = new List<PingInfo>();
				BaudrateV2Type baudrateType = dxlBaudrateMask[i];
				Bluetooth.SetBaudrate(Baudrate.Get(dxlBaudrateMask[i]));

				for (int rc = 0; rc < retryCount; ++rc)
				{
					//v2
					{
						var crPing = new CoroutineCommResult();
						var listPing = new CoroutinePingList();

						Bluetooth.DiscardInBuffer(false);
						// Both protocol versions are tried at every baudrate and their results
						// merged into one list.
						yield return this.StartCoroutine(this.Bluetooth.BroadcastPingAsync(crPing, listPing));
						for (int j = 0; j < listPing.data.Count; j++) searchedDxl.Add(listPing.data[j]);
					}
					progress += progressStep;
					//v1
					{
						var crPing = new CoroutineCommResult();
						var listPing = new CoroutinePingList();

						Bluetooth.DiscardInBuffer(false);
						yield return this.StartCoroutine(this.Bluetooth.BroadcastPingAsyncOld(crPing, listPing));
						for (int j = 0; j < listPing.data.Count; j++) searchedDxl.Add(listPing.data[j]);
					}
					progress += progressStep;

					GUIMain.progressWindow.contentLabel.text = string.Format("{0:f1}%", progress * 100.0f);
				}

				// Sorting by ID keeps each baudrate's entries in ID order; entries with id -1 are
				// skipped when storing.
				searchedDxl.Sort((p1, p2) => { return p1.id.CompareTo(p2.id); });

				for (int j = 0; j < searchedDxl.Count; j++)
				{
					if (searchedDxl[j].id == -1) continue;
					if (modelNumbers.Contains(searchedDxl[j].modelNumber) == false)
					{
						Debug.LogWarning("선택된 제품에 포함되지 않는 장치가 검색됨!");
						searchedDxl[j].modelNumber = -1;
					}
					Context.Test.TryAddDictonary(baudrateType, searchedDxl[j]);
				}
			}
		}
		Context.Test.SortAllByID();
		progress = 1.0f;
		GUIMain.progressWindow.contentLabel.text = string.Format("{0:f1}%", progress * 100.0f);

		GUIMainBase.Log(GUIMainBase.LogType.Notice, "Search complete.", true);

		yield return new WaitForSeconds(0.05f);
		// Reloading the list with mustReloadPick set picks the first found device.
		this.mustReloadPick = true;
		this.LoadBaudrateListUi();
		GUIMain.progressWindow.Close();
	}

	public void FactoryReset()
	{
		this.mustFactoryReset = true;
	}
	/// <summary>
	/// Factory-resets the selected device, or each entry of Context.Test.Models for "All", each
	/// with its own protocol. Afterwards "All" re-reads the lock state of the models, while a
	/// single controller on micro USB or Bluetooth serial is reconnected; Repick then rebuilds the
	/// lists from the updated context.
	/// </summary>
	IEnumerator _FactoryResetProcess()
	{
		var id = this.SelectedID;
		if (id < 0) yield break;

		UIProgressWindow progress = GUIMain.progressWindow;
		progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_FactoryReset");
		progress.contentLabel.text = string.Empty;
		progress.Open();
		if (id == Dynamixel.ID_BROADCAST)
		{
			for (int i = 0; i < Context.Test.Models.Count; i++)
			{
				var item = Context.Test.Models[i];
				yield return StartCoroutine(this._FactoryResetProcess2(item.protocol, item.id));
			}
			yield return new WaitForSeconds(0.5f);
			// The progress window is already open here, so CheckAllDeviceEEPROM does not open or
			// close its own.
			yield return this.StartCoroutine(this.CheckAllDeviceEEPROM());
		}
		else
		{
			yield return StartCoroutine(this._FactoryResetProcess2(Context.Test.Protocol, id));
			if (Context.Test.IsController)
			{
				if (this.Bluetooth.isMicroUSB || this.Bluetooth.isBluetoothSerial)
				{
					yield return StartCoroutine(this._Reconnect());
				}
			}
			yield return new WaitForSeconds(0.5f);
			this.baudrateList.Repick();
		}
		progress.Close();
	}
	/// <summary>
	/// Sends the reset in the given protocol, then records v2.0 as the device's protocol in the
	/// context when its model number is known; other protocol values only log.
	/// </summary>
	IEnumerator _FactoryResetProcess2(ProtocolType protocol, int id)
	{
		switch (protocol)
		{
			case ProtocolType.ProtocolV1:
				yield return this.StartCoroutine(this.Bluetooth.FactoryResetAsyncOld(this.commResult, id));
				break;
			case ProtocolType.ProtocolV2:
				yield return this.StartCoroutine(this.Bluetooth.FactoryResetAsync(this.commResult, id, 2));
				break;
			default:
				Debug.LogWarning("@@@@@");
				break;
		}
		this.UpdateCommunicationStatus();
		FindedModel target = Context.Test.FindModel(id);
		if (target.modelNumber >= 0) Context.Test.ChangeProtocol(target, ProtocolType.ProtocolV2);
	}
	/// <summary>
	/// Drops the port, waits 3.5 s, reconnects to the selected port and saves its name on success,
	/// then pings the controller after another 0.5 s.
	/// </summary>
	IEnumerator _Reconnect()
	{
		var succeed = new CoroutineBool();
		var commResult = new CoroutineCommResult();

		yield return StartCoroutine(this.Bluetooth.DoDisconnect());
		yield return new WaitForSeconds(3.5f);
		yield return StartCoroutine(SingletonBase<PlatformPluginsManager>.Instance.RequestConnectBluetooth(PlatformPluginsManager.Selected, succeed));
		if (succeed.data)
		{
			DialogWindow.SetPortName(PlatformPluginsManager.Selected);
			DialogWindow.SavePortName(PlatformPluginsManager.Selected);
		}
		SingletonBase<PlatformPluginsManager>.Instance.ConnectedMessage(succeed.data);
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(this.Bluetooth.PingControllerAsync(commResult));
	}

	public void Reboot()
	{
		this.mustReboot = true;
	}
	/// <summary>
	/// Same flow as the factory reset without a reconnect; each device gets RebootAsync whatever
	/// its protocol.
	/// </summary>
	IEnumerator _RebootProcess()
	{
		var id = this.SelectedID;
		if (id < 0) yield break;

		UIProgressWindow progress = GUIMain.progressWindow;
		progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_Reboot");
		progress.contentLabel.text = string.Empty;
		progress.Open();
		if (id == Dynamixel.ID_BROADCAST)
		{
			for (int i = 0; i < Context.Test.Models.Count; i++)
			{
				yield return StartCoroutine(this._RebootProcess2(Context.Test.Models[i].id));
			}
			yield return new WaitForSeconds(0.5f);
			yield return this.StartCoroutine(this.CheckAllDeviceEEPROM());
		}
		else
		{
			yield return StartCoroutine(this._RebootProcess2(id));
			yield return new WaitForSeconds(0.5f);
			this.baudrateList.Repick();
		}
		progress.Close();
	}
	IEnumerator _RebootProcess2(int id)
	{
		yield return this.StartCoroutine(this.Bluetooth.RebootAsync(this.commResult, id));
		this.UpdateCommunicationStatus();
	}

	/// <summary>
	/// Whether EEPROM items are locked, following the torque value read at RamLockAddress. A new
	/// value relabels the torque button and recolors the RW column of every EEPROM row; assigning
	/// the current value does nothing.
	/// </summary>
	public bool EEPROMLock
	{
		get { return this.eepromlock; }
		set
		{
			if (this.eepromlock != value)
			{
				this.eepromlock = value;
				this.torqueOnOffButton.label.text = this.eepromlock ? SingletonBase<Localization>.Instance.Get("Torque Off") : SingletonBase<Localization>.Instance.Get("Torque On");
				for (int i = 0; i < this.controlItemList.ItemCount; i++)
				{
					DeviceDescriptionData.ControlItem info = this.controlItemList.items[i].GetData<DeviceDescriptionData.ControlItem>((int)E.Object);
					if (info.Memory == MemoryType.EEPROM)
					{
						this.controlItemList.items[i].SetData((int)E.RW, (info.RW == RwType.R || (info.Memory == MemoryType.EEPROM && this.EEPROMLock)) ? this.colorReadOnly : this.colorReadWrite);
					}
				}
			}
		}
	}

	public void ToggleEEPROMLock()
	{
		this.mustToggleEEPROMLock = true;
	}
	/// <summary>
	/// Toggles the value at RamLockAddress, doing nothing when the description has none. For "All"
	/// the new value is the inverse of the current lock and is written to each model; for one
	/// device it comes from the row's last read value, where 1 becomes 0 and any other value
	/// becomes 1 (0 or 2 give 1).
	/// </summary>
	IEnumerator _ToggleTorqueProcess()
	{
		var id = this.SelectedID;
		if (id < 0) yield break;
		UIProgressWindow progress = GUIMain.progressWindow;
		progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
		progress.contentLabel.text = string.Empty;
		progress.Open();
		var address = Context.Test.RamLockAddress;
		if (address > -1)
		{
			if (id == Dynamixel.ID_BROADCAST)
			{
				long value = this.EEPROMLock ? 1 : 0;
				long newValue = value == 1 ? 0 : 1;
				for (int i = 0; i < Context.Test.Models.Count; i++)
				{
					var item = Context.Test.Models[i];
					yield return this.StartCoroutine(this._ToggleTorqueProcess2(item.protocol, item.id, address, (byte)newValue));
				}
			}
			else
			{
				var item = this.FindControlItem(address);
				long value = item.GetData<long>((int)ControlTableWindow.E.Value);
				long newValue = value == 1 ? 0 : 1;
				yield return this.StartCoroutine(this._ToggleTorqueProcess2(Context.Test.Protocol, id, address, (byte)newValue));
				this.baudrateList.Repick();
			}
		}
		progress.Close();
	}
	/// <summary>
	/// Writes one byte and, only on a received reply, sets the lock from the written value so the
	/// UI follows the device.
	/// </summary>
	IEnumerator _ToggleTorqueProcess2(ProtocolType protocol, int id, int address, byte newValue)
	{
		switch (protocol)
		{
			case ProtocolType.ProtocolV1:
				yield return this.StartCoroutine(this.Bluetooth.WriteByteAsyncOld(this.commResult, id, address, newValue, true));
				break;
			case ProtocolType.ProtocolV2:
				yield return this.StartCoroutine(this.Bluetooth.WriteByteAsync(this.commResult, id, address, newValue, true));
				break;
			default:
				Debug.LogWarning("@@@@@");
				break;
		}
		this.UpdateCommunicationStatus();
		if (this.commResult.data == COMM_RESULT.RX_SUCCESS)
		{
			this.EEPROMLock = newValue > 0;
		}
	}

	/// <summary>
	/// Reads one byte at the lock address from each model and sets the lock when any reads
	/// non-zero, stopping at the first. It opens its own progress window only if none is open, so a
	/// caller's window stays up. It ends by requesting a value-control refresh with the current
	/// item pick saved.
	/// </summary>
	IEnumerator CheckAllDeviceEEPROM()
	{
		if (Context.Test.Description.IsDynamixel == false) yield break;

		var isProgressing = GUIMain.progressWindow.IsOpened;
		if (!isProgressing)
		{
			GUIMain.progressWindow.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
			GUIMain.progressWindow.contentLabel.text = string.Empty;
			GUIMain.progressWindow.Open();
		}
		yield return new WaitForSeconds(0.1f);

		bool existTorqueOn = false;
		for (int i = 0; i < Context.Test.Models.Count; i++)
		{
			var rxData = new CoroutineByteArray(1);
			var model = Context.Test.Models[i];
			switch (model.protocol)
			{
				case ProtocolType.ProtocolV1:
					yield return this.StartCoroutine(this.Bluetooth.ReadDxlAsyncOld(this.commResult, model.id, Context.Test.Description.ramLockAddress, 1, rxData));
					break;
				case ProtocolType.ProtocolV2:
					yield return this.StartCoroutine(this.Bluetooth.ReadDxlAsync(this.commResult, model.id, Context.Test.Description.ramLockAddress, 1, rxData));
					break;
				default:
					Debug.LogWarning("@@@@@");
					break;
			}
			if (rxData.data[0] > 0)
			{
				existTorqueOn = true;
				break;
			}
			this.UpdateCommunicationStatus();
		}
		this.EEPROMLock = existTorqueOn;

		this.mustUpdatePickIndex = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.ItemIndex : 0;
		this.mustUpdatePickName = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.GetData<string>((int)E.Name) : null;
		this.mustUpdateValueControl = true;

		if (!isProgressing) GUIMain.progressWindow.Close();
	}

	/// <summary>
	/// Writes one Command to the selected device, or for "All" to each model with its own protocol,
	/// showing the progress window only for EEPROM items. succeed becomes true when any of these
	/// writes gets a reply; _PostWriteProcess then updates the context and lists.
	/// </summary>
	IEnumerator _WriteProcess(CoroutineBool succeed, int address, Command command)
	{
		var id = this.SelectedID;
		if (id < 0) yield break;

		if (id == Dynamixel.ID_BROADCAST)
		{
			UIProgressWindow progress = GUIMain.progressWindow;
			if (Context.Test.ItemIsEEPROM)
			{
				progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
				progress.contentLabel.text = string.Empty;
				progress.Open();
			}
			for (int i = 0; i < Context.Test.Models.Count; i++)
			{
				var item = Context.Test.Models[i];
				yield return StartCoroutine(this._WriteProcess2(succeed, item.protocol, item.id, address, command));
			}
			progress.Close();
		}
		else
		{
			yield return StartCoroutine(this._WriteProcess2(succeed, Context.Test.Protocol, id, address, command));
		}

		yield return StartCoroutine(this._PostWriteProcess(id, address, command));
	}
	/// <summary>
	/// Reading BytesValue in the write calls marks the command Used.
	/// </summary>
	IEnumerator _WriteProcess2(CoroutineBool succeed, ProtocolType protocol, int id, int address, Command command)
	{
		switch (protocol)
		{
			case ProtocolType.ProtocolV1:
				yield return this.StartCoroutine(this.Bluetooth.WriteDxlAsyncOld(this.commResult, id, address, command.Length, true, command.BytesValue));
				break;
			case ProtocolType.ProtocolV2:
				yield return this.StartCoroutine(this.Bluetooth.WriteDxlAsync(this.commResult, id, address, command.Length, true, command.BytesValue));
				break;
			default:
				Debug.LogWarning("@@@@@");
				break;
		}
		this.UpdateCommunicationStatus();
		if (this.commResult.data == COMM_RESULT.RX_SUCCESS)
		{
			succeed.data = true;
		}
		else
		{
			Debug.LogWarning("WriteProcess : " + this.commResult.data);
		}
	}
	/// <summary>
	/// Records the write so the next pick shows the written value, then, for EEPROM writes,
	/// rebuilds what the value changed: a new ID renames the device and re-picks it, a new baudrate
	/// moves devices and picks that baudrate's row, which also switches the port, and a new
	/// protocol updates the devices' protocol. Other EEPROM writes re-pick the same baudrate to
	/// refresh the lists.
	/// </summary>
	IEnumerator _PostWriteProcess(int id, int address, Command command)
	{
		int prevBaudrateItemIndex = this.baudrateList.PickedFirst.ItemIndex;
		int prevControlItemIndex = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.ItemIndex : -1;
		string prevControlItemName = this.controlItemList.IsPicked ? this.controlItemList.PickedFirst.GetData<string>((int)E.Name) : null;
		this.writtenID = id;
		this.writtenAddress = address;
		this.writtenValue = command.Value;
		this.prevFocus = ItemsRootFocuser.keyFocused.Current;
		if (Context.Test.IsDynamixel || Context.Test.IsUnknown)
		{
			if (Context.Test.ItemIsEEPROM)
			{
				if (address == Context.Test.IdAddress)
				{
					Debug.LogWarning("Post Writing [ID] : " + id + " => " + command.Value);
					var newID = (int)command.Value;
					Context.Test.FindModel(id).id = newID;
					Context.Test.SortModelsByID();
					this.baudrateList.Pick(prevBaudrateItemIndex, SelectedState.Selected1);
					// Re-picking the baudrate rebuilds the device list, so the new ID has a row to
					// pick.
					this.deviceList.Pick(this.FindDeviceItem(newID), SelectedState.Selected1);
				}
				else if (address == Context.Test.BaudrateAddress)
				{
					BaudrateV2Type newBaudrate = (BaudrateV2Type)(int)command.Value;
					if (id == Dynamixel.ID_BROADCAST)
					{
						UIProgressWindow progress = GUIMain.progressWindow;
						progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
						progress.contentLabel.text = string.Empty;
						progress.Open();
						// Walking Models from the end keeps the loop in range if ChangeBaudrate
						// removes entries.
						for (int i = Context.Test.Models.Count - 1; i >= 0; i--)
						{
							Context.Test.ChangeBaudrate(Context.Test.Models[i], newBaudrate);
						}
						progress.Close();
					}
					else
					{
						Context.Test.ChangeBaudrate(Context.Test.FindModel(id), newBaudrate);
					}
					this.LoadBaudrateListUi();
					// The written value is used directly as a BaudrateV2Type and looked up in the
					// Baudrate column of the rebuilt list.
					int index = Array.IndexOf(this.baudrateList.GetColumns<int>((int)E.Baudrate), (int)newBaudrate);
					this.baudrateList.Pick(index, SelectedState.Selected1);
				}
				else if (address == Context.Test.ProtocolAddress)
				{
					ProtocolType newProtocol = (ProtocolType)(byte)command.Value;
					if (id == Dynamixel.ID_BROADCAST)
					{
						UIProgressWindow progress = GUIMain.progressWindow;
						progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
						progress.contentLabel.text = string.Empty;
						progress.Open();
						for (int i = Context.Test.Models.Count - 1; i >= 0; i--)
						{
							Context.Test.ChangeProtocol(Context.Test.Models[i], newProtocol);
						}
						progress.Close();
					}
					else
					{
						Context.Test.ChangeProtocol(Context.Test.FindModel(id), newProtocol);
					}
					// Re-picking the baudrate rebuilds the device list, so the device handler
					// reads the updated protocol.
					this.baudrateList.Pick(prevBaudrateItemIndex, SelectedState.Selected1);
					yield return new WaitForSeconds(0.1f);
				}
				else
				{
					this.baudrateList.Pick(prevBaudrateItemIndex, SelectedState.Selected1);
				}
				// Restores the control pick index and name captured before the rebuild, for
				// _UpdatePrevPick.
				this.mustUpdatePickIndex = prevControlItemIndex;
				this.mustUpdatePickName = prevControlItemName;
			}
		}
		else if (Context.Test.IsController && Context.Test.ItemIsEEPROM)
		{
			if (address == Context.Test.BaudrateAddress)
			{
				BaudrateV2Type newBaudrate = (BaudrateV2Type)(int)command.Value;
				if (id == Dynamixel.ID_BROADCAST)
				{
					UIProgressWindow progress = GUIMain.progressWindow;
					progress.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
					progress.contentLabel.text = string.Empty;
					progress.Open();
					for (int i = Context.Test.Models.Count - 1; i >= 0; i--)
					{
						Context.Test.ChangeBaudrate(Context.Test.Models[i], newBaudrate);
					}
					progress.Close();
				}
				else
				{
					Context.Test.ChangeBaudrate(Context.Test.FindModel(id), newBaudrate);
				}
				this.LoadBaudrateListUi();
				int index = Array.IndexOf(this.baudrateList.GetColumns<int>((int)E.Baudrate), (int)newBaudrate);
				this.baudrateList.Pick(index, SelectedState.Selected1);
			}
			else
			{
				this.baudrateList.Pick(prevBaudrateItemIndex, SelectedState.Selected1);
			}
			this.mustUpdatePickIndex = prevControlItemIndex;
			this.mustUpdatePickName = prevControlItemName;
		}
		yield break;
	}

	/// <summary>
	/// Reads the selected device's whole control table from address 0 in one request and decodes
	/// each row. Length runs to the end of the last control item for the current protocol; a last
	/// item at address 146 with length 1 reads 147 bytes. RAM rows update every pass, EEPROM rows
	/// only on a requested refresh; for "All" only the pending pick restore runs.
	/// </summary>
	IEnumerator _ReadProcess()
	{
		var id = this.SelectedID;
		if (id < 0) yield break;

		DeviceDescriptionData.ControlItemCategory lastData = this.deviceList.PickedFirst.GetData<DeviceDescriptionData>((int)E.Value)
				.GetLastControlItem(Context.Test.Protocol);
		int length = lastData.Address + lastData.Length;
		if (this.received == null || this.received.data.Length != length) this.received = new CoroutineByteArray(length);

		// Cleared before the read; an edit during the read sets it again and stops decoding, so
		// older values do not overwrite the edit.
		if (this.mustUpdateReadValue)
		{
			this.mustUpdateReadValue = false;
		}
		if (id == Dynamixel.ID_BROADCAST)
		{
			if (this.mustUpdateValueControl)
			{
				this.mustUpdateValueControl = false;
				this._UpdatePrevPick();
				if (this.prevFocus != null)
				{
					ItemsRootFocuser.keyFocused.Current = prevFocus;
					this.prevFocus = null;
				}
			}
			yield break;
		}
		switch (Context.Test.Protocol)
		{
			case ProtocolType.ProtocolV1:
				yield return this.StartCoroutine(this.Bluetooth.ReadDxlAsyncOld(this.commResult, id, 0, length, this.received));
				break;
			case ProtocolType.ProtocolV2:
				yield return this.StartCoroutine(this.Bluetooth.ReadDxlAsync(this.commResult, id, 0, length, this.received));
				break;
			default:
				Debug.LogWarning("@@@@@");
				break;
		}
		this.UpdateCommunicationStatus();
		// A failed transmit closes the window and logs a retry message a second later.
		if (this.commResult.data == COMM_RESULT.TX_FAIL)
		{
			GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotFoundBluetooth", true);
			this.Close();
			yield return new WaitForSeconds(1.0f);
			GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_TryAgain", true);
			yield return null;
		}
		else if (this.commResult.data == COMM_RESULT.RX_SUCCESS)
		{
			int ix = 0;
			for (; ix < this.controlItemList.ItemCount; ix++)
			{
				if (mustUpdateReadValue) yield break;
				UIListItem3 item = this.controlItemList.items[ix] as UIListItem3;
				var description = item.GetData<DeviceDescriptionData.ControlItem>((int)E.Object);
				if (description.Memory == MemoryType.RAM || (description.Memory == MemoryType.EEPROM && this.mustUpdateValueControl))
				{
					long value = 0;
					// Bytes combine lowest first: 0x00 and 0x02 at Address and Address+1 give
					// 0x0200 = 512. An index past the buffer resets the accumulated value to 0.
					for (int j = 0; j < description.Length; j++)
					{
						int index = description.Address + j;
						if (this.received.data.Length <= index) value = 0;
						else value += this.received.data[index] << ((j * 8) & 0x1F);
					}

					// Signning applies the item's sign rule; setting the row value also drives the
					// control window through the picked row's onChangeValue handler.
					long signned = description.Signning(value);
					if (signned != value) value = signned;
					item.SetData((int)E.Value, value);
					// Reading the lock address keeps EEPROMLock in step with the device: any
					// non-zero value locks.
					if (description.Address == Context.Test.RamLockAddress) this.EEPROMLock = value == 0 ? false : true;
					if (description.Name == "Hardware Error Status") this.hwErrorValue = value;
					if (description.Address == Context.Test.MovingStatusAddress)
					{
						// The low 4 bits give the moving state and bits 4 and 5 the profile type.
						// Example: 0x31 shows In-Position and Trapezoidal; a low nibble of 3
						// matches no case and leaves the moving label unchanged.
						byte movingStatus = (byte)(value & 0x0F);
						switch (movingStatus)
						{
							case 0x08:
								this.movingStatusLabel.text = "Following Error";
								this.movingStatusLabel.color = Color.red;
								this.movingBackground.color = Color.white;
								break;
							case 0x04:
								this.movingStatusLabel.text = "-";
								this.movingStatusLabel.color = Color.white;
								this.movingBackground.color = Color.black;
								break;
							case 0x02:
								this.movingStatusLabel.text = "Profile Ongoing";
								this.movingStatusLabel.color = Color.black;
								this.movingBackground.color = Color.white;
								break;
							case 0x01:
								this.movingStatusLabel.text = "In-Position";
								this.movingStatusLabel.color = Color.white;
								this.movingBackground.color = Color.black;
								break;
						}

						byte profileType = (byte)(value & 0x30);
						switch (profileType)
						{
							case 0x30:
								this.profileStatusLabel.text = "Trapezoidal Velocity Profile";
								this.profileStatusLabel.color = Color.black;
								this.profileBackground.color = Color.yellow;
								break;
							case 0x20:
								this.profileStatusLabel.text = "Triangle Velocity Profile";
								this.profileStatusLabel.color = Color.black;
								this.profileBackground.color = Color.green;
								break;
							case 0x10:
								this.profileStatusLabel.text = "Rectangle Velocity Profile";
								this.profileStatusLabel.color = Color.black;
								this.profileBackground.color = Color.cyan;
								break;
							case 0x00:
								this.profileStatusLabel.text = "Step (Not Use Profile)";
								this.profileStatusLabel.color = Color.black;
								this.profileBackground.color = Color.gray;
								break;
							default:
								this.profileStatusLabel.text = "Unknown";
								this.profileStatusLabel.color = Color.black;
								this.profileBackground.color = Color.gray;
								break;
						}
					}
				}
			}
			// Controllers and unknown devices never keep the lock on.
			if (Context.Test.IsController || Context.Test.IsUnknown) this.EEPROMLock = false;
			// Restores the item pick and key focus once, after the first read that includes EEPROM
			// rows.
			if (this.mustUpdateValueControl)
			{
				this.mustUpdateValueControl = false;
				this._UpdatePrevPick();
				if (this.prevFocus != null)
				{
					ItemsRootFocuser.keyFocused.Current = prevFocus;
					this.prevFocus = null;
				}
			}
		}
		else
		{
			// Any other result waits 0.1 s before the loop tries again.
			yield return new WaitForSeconds(0.1f);
		}
	}
	/// <summary>
	/// Re-picks the saved item by name when a name was saved, falling back to the first row if that
	/// name is gone, otherwise by the saved index.
	/// </summary>
	void _UpdatePrevPick()
	{
		if (!string.IsNullOrEmpty(this.mustUpdatePickName))
		{
			UIItemBase found = this.controlItemList.items.Find((x) => (x.GetData<string>((int)E.Name)) == this.mustUpdatePickName);
			if (found != null) this.controlItemList.Pick(found, SelectedState.Selected1);
			else this.controlItemList.Pick(0, SelectedState.Selected1);
		}
		else
		{
			this.controlItemList.Pick(this.mustUpdatePickIndex, SelectedState.Selected1);
		}
	}
	/// <summary>
	/// A requested refresh waits a frame and drops every pending write. Then one button operation
	/// runs, checked in the order search, reboot, factory reset, torque toggle, and its flag is
	/// cleared only after it ends, so presses during it are absorbed. Otherwise pending writes go
	/// out one by one, or a full read runs when none are pending.
	/// </summary>
	IEnumerator _TestValueProcess()
	{
		if (!Application.isPlaying) yield break;
		while (this.IsOpened)
		{
			if (this.mustUpdateValueControl)
			{
				yield return null;
				this.candidateWriteCommands.Clear();
				this.scheduledWriteCommands.Clear();
			}

			if (mustSearchDevice)
			{
				yield return this.StartCoroutine(this._SearchDevices());
				this.mustSearchDevice = false;
			}
			else if (mustReboot)
			{
				yield return this.StartCoroutine(this._RebootProcess());
				this.mustReboot = false;
			}
			else if (mustFactoryReset)
			{
				yield return this.StartCoroutine(this._FactoryResetProcess());
				this.mustFactoryReset = false;
			}
			else if (mustToggleEEPROMLock)
			{
				yield return this.StartCoroutine(this._ToggleTorqueProcess());
				this.mustToggleEEPROMLock = false;
			}
			else
			{
				this.scheduledWriteCommands.Clear();
				// Only commands not yet Used are sent; a command becomes Used when its bytes are
				// taken and eligible again on its next SetValue.
				foreach (KeyValuePair<int, Command> kvp in this.candidateWriteCommands) if (kvp.Value.Used == false) this.scheduledWriteCommands.Add(kvp.Key, kvp.Value);
				if (this.scheduledWriteCommands.Count > 0)
				{
					foreach (KeyValuePair<int, Command> kvp in this.scheduledWriteCommands)
					{
						// A refresh request during the writes abandons the rest; the next pass
						// drops them.
						if (mustUpdateValueControl) break;
						CoroutineBool succeed = new CoroutineBool();
						yield return this.StartCoroutine(this._WriteProcess(succeed, kvp.Key, kvp.Value));
						// The row is updated only after a write got a reply.
						if (succeed.data && kvp.Value.action != null) kvp.Value.action();
					}
				}
				else
				{
					yield return this.StartCoroutine(this._ReadProcess());
				}
			}
		}
	}

	/// <summary>
	/// Zeroes the error byte and hardware error, then refreshes the labels from those zeros.
	/// </summary>
	void ResetCommunicationStatus()
	{
		this.commResult.errorByte = 0;
		this.hwErrorValue = 0;
		UpdateCommunicationStatus();
	}

	/// <summary>
	/// Stores the last result for the indicators and rebuilds the two status labels only when the
	/// error byte or hardware error changed. Bit 7 of the error byte (mask 128) goes with the
	/// hardware error value into the alert text, bits 0 to 6 (mask 127) into the status text;
	/// descriptions with model number 350 use CheckHwAlertXL320.
	/// </summary>
	void UpdateCommunicationStatus()
	{
		if (this.prevCommResult != this.commResult.data)
		{
			this.prevCommResult = this.commResult.data;
		}
		if (this.prevErrorByte != commResult.errorByte || this.prevHwErrorValue != this.hwErrorValue)
		{
			this.prevHwErrorValue = this.hwErrorValue;
			this.prevErrorByte = commResult.errorByte;
			string strErr = Context.Test.Description.modelNumber == 350 ?
					SingletonBase<Localization>.Instance.Get(Dynamixel.CheckHwAlertXL320(commResult.errorByte & 128, hwErrorValue))
					: SingletonBase<Localization>.Instance.Get(Dynamixel.CheckHwAlert(commResult.errorByte & 128, hwErrorValue));
			this.communicationStatusLabel2.text = strErr;
			string strSta = SingletonBase<Localization>.Instance.Get(Dynamixel.CheckStatusError(commResult.errorByte & 127));
			this.communicationStatusLabel3.text = strSta;
		}
		// Set on every call, so a repeated identical result relights the indicators.
		this.mustUpdateResult = true;
	}

	protected override void Update()
	{
		base.Update();
		if (!this.IsOpened) return;
		float deltaTime = Time.deltaTime;
		if (this.mustUpdateResult)
		{
			this.mustUpdateResult = false;
			// Indicator hold time starts from a secondsPerByte value chosen by port type and
			// baudrate; failures hold ten times longer. Example: at BPS57600 a success stays green
			// for 0.0416 s and a timeout keeps RX yellow for 0.416 s.
			float secondsPerByte;
			if (this.Bluetooth.isMicroUSB)
			{
				secondsPerByte = 0.001f;
			}
			else
			{
				switch (Context.Test.Baudrate)
				{
					case BaudrateV2Type.BPS9600: secondsPerByte = 0.25f; break;
					case BaudrateV2Type.BPS57600: secondsPerByte = 0.0416f; break;
					case BaudrateV2Type.BPS115200: secondsPerByte = 0.0208f; break;
					case BaudrateV2Type.BPS1000000: secondsPerByte = 0.0024f; break;
					case BaudrateV2Type.BPS2000000: secondsPerByte = 0.0012f; break;
					case BaudrateV2Type.BPS3000000: secondsPerByte = 0.0009f; break;
					case BaudrateV2Type.BPS4000000: secondsPerByte = 0.0006f; break;
					case BaudrateV2Type.BPS4500000: secondsPerByte = 0.00053f; break;
					case BaudrateV2Type.BPS10500000: secondsPerByte = 0.00023f; break;
					default: secondsPerByte = 0.0833f; break;
				}
			}
			switch (this.prevCommResult)
			{
				case COMM_RESULT.TX_SUCCESS:
					this.txLedSprite.color = Color.green;
					this.txLedLabel.text = string.Empty;
					this.txColorResetTime = secondsPerByte;
					break;
				case COMM_RESULT.TX_FAIL:
					this.txLedSprite.color = Color.red;
					this.txLedLabel.text = SingletonBase<Localization>.Instance.Get("Fail");
					this.txLedLabel.color = Color.white;
					this.txColorResetTime = secondsPerByte * 10;
					break;
				case COMM_RESULT.RX_SUCCESS:
					this.txLedSprite.color = Color.green;
					this.txLedLabel.text = string.Empty;
					this.txColorResetTime = secondsPerByte;

					this.rxLedSprite.color = Color.green;
					this.rxLedLabel.text = string.Empty;
					this.rxColorResetTime = secondsPerByte;
					break;
				case COMM_RESULT.RX_TIMEOUT:
					this.txLedSprite.color = Color.green;
					this.txLedLabel.text = string.Empty;
					this.txColorResetTime = secondsPerByte;

					this.rxLedSprite.color = Color.yellow;
					this.rxLedLabel.text = SingletonBase<Localization>.Instance.Get("Timeout");
					this.rxLedLabel.color = Color.black;
					this.rxColorResetTime = secondsPerByte * 10;
					break;
				case COMM_RESULT.RX_CORRUPT:
					this.txLedSprite.color = Color.green;
					this.txLedLabel.text = string.Empty;
					this.txColorResetTime = secondsPerByte;

					this.rxLedSprite.color = Color.red;
					this.rxLedLabel.text = SingletonBase<Localization>.Instance.Get("Corrupt");
					this.rxLedLabel.color = Color.white;
					this.rxColorResetTime = secondsPerByte * 10;
					break;
				default:
					break;
			}
		}
		// Counts down by frame time; at or below zero the indicator returns to grey with no text.
		if (this.txColorResetTime > 0) this.txColorResetTime -= deltaTime;
		else
		{
			this.txLedSprite.color = Color.grey;
			this.txLedLabel.text = string.Empty;
		}
		if (this.rxColorResetTime > 0) this.rxColorResetTime -= deltaTime;
		else
		{
			this.rxLedSprite.color = Color.grey;
			this.rxLedLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// A numeric string gives [value, value]. Otherwise the string names another item as
	/// "addr&lt;address&gt;", with any '-' removed, and the result is [that item's own maximum,
	/// resolved recursively, that item's current value], or its maximum twice while unread.
	/// Example: "addr44" with item 44 max 1023 and value 500 gives [1023, 500]. An unlisted address
	/// logs and returns long.MinValue twice.
	/// </summary>
	private long[] _GetMaxOrReferenceMax(string valueStr)
	{
		long max;
		if (long.TryParse(valueStr, out max)) return new long[] { max, max };
		long refAddress = long.Parse(valueStr.Replace(ControlTableWindow.keyAddr, string.Empty).Replace("-", string.Empty));
		foreach (UIItemBase item in this.controlItemList.items)
		{
			int itemAddress = item.GetData<int>((int)ControlTableWindow.E.Id);
			if (refAddress == itemAddress)
			{
				long init = this._GetMaxOrReferenceMax(item.GetData<DeviceDescriptionData.ControlItem>((int)ControlTableWindow.E.Object).MaxStr)[1];
				try { return new long[] { init, item.GetData<long>((int)ControlTableWindow.E.Value) }; }
				catch (InvalidCastException) { return new long[] { init, init }; }
			}
		}
		Debug.LogError(refAddress);
		return new long[] { long.MinValue, long.MinValue };
	}

	/// <summary>
	/// Works like the maximum, but "-addr&lt;address&gt;" negates the referenced item's maximum and
	/// value: max 1023 and value 500 give [-1023, -500]. Without '-', the referenced item's own
	/// minimum and its current value are used.
	/// </summary>
	private long[] _GetMinOrReferenceMin(string valueStr)
	{
		long min;
		if (long.TryParse(valueStr, out min)) return new long[] { min, min };
		long refAddress = long.Parse(valueStr.Replace(ControlTableWindow.keyAddr, string.Empty).Replace("-", string.Empty));
		foreach (UIItemBase item in this.controlItemList.items)
		{
			int itemAddress = item.GetData<int>((int)ControlTableWindow.E.Id);
			if (refAddress == itemAddress)
			{
				if (valueStr.Contains("-"))
				{
					long init = this._GetMaxOrReferenceMax(item.GetData<DeviceDescriptionData.ControlItem>((int)ControlTableWindow.E.Object).MaxStr)[1];
					try { return new long[] { -init, -item.GetData<long>((int)ControlTableWindow.E.Value) }; }
					catch (InvalidCastException) { return new long[] { -init, -init }; }
				}
				else
				{
					long init = this._GetMinOrReferenceMin(item.GetData<DeviceDescriptionData.ControlItem>((int)ControlTableWindow.E.Object).MinStr)[1];
					try { return new long[] { init, item.GetData<long>((int)ControlTableWindow.E.Value) }; }
					catch (InvalidCastException) { return new long[] { init, init }; }

				}
			}
		}
		Debug.LogError(refAddress);
		return new long[] { long.MinValue, long.MinValue };
	}

	/// <summary>
	/// Returns the device row with this ID, or null; "All" rows fail the int read and are skipped.
	/// </summary>
	private UIItemBase FindDeviceItem(int deviceId)
	{
		return this.deviceList.items.Find(it =>
		{
			try { return it.GetData<int>((int)ControlTableWindow.E.Id) == deviceId; }
			catch (Exception) { return false; }
		});
	}

	/// <summary>
	/// Returns the control row at this address, or null when the item is not listed, for example
	/// when filtered out of the "All" view.
	/// </summary>
	private UIItemBase FindControlItem(int address)
	{
		return this.controlItemList.items.Find(it =>
		{
			try { return it.GetData<int>((int)ControlTableWindow.E.Id) == address; }
			catch (Exception) { return false; }
		});
	}

	/// <summary>
	/// Hands key focus back to the cancel button, as the decline path of Cancel does.
	/// </summary>
	void FocusCancelButton()
	{
		if (this.cancelButton != null)
		{
			Window.FocusedCancelButton = this.cancelButton;
			this.cancelButton.KeyLastFocus();
		}
	}

	/// <summary> Column indices of the lists' items (baudrate list: Id, Baudrate, Value; device list: Id, Name, Value; control item list: Id(address), Name, Value, Memory, RW, Ui, Object) </summary>
	public enum E { Id, Name, Value, Memory, RW, Ui, Object, Baudrate, Length, Size = Length }
}
