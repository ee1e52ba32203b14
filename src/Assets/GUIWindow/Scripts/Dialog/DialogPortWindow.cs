/*
 * Lists the serial and Bluetooth ports the app can connect through and lets the user pick one for
 * the dialog's next step. Ports arrive either as a whole list through LoadPortList or one at a
 * time through OnFindedBluetooth. Each row stores a type label in column 0 and the port text in
 * column 1, whose second newline-separated line is treated as the address. OnClickSearchPort sets
 * autoSelectOption, which lets the first reported device whose address matches the platform
 * manager's recent address be picked automatically. On computers, AutoSearch probes each listed
 * port at several baud rates to find one with a responding device.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The type of a listed port, plus the text shown for it.
/// </summary>
public class PortInfo
{
	public enum PortType
	{
		SerialPort,
		TCP_IP,
		Bonded_Bluetooth,
		Searched_Bluetooth,
		Recently_Device
	}

	public PortType portType;
	public string portName;
}

public class DialogPortWindow : DialogFunctionWindow
{
	public BluetoothBase Bluetooth { get { return PlatformPluginsManager.bluetooth; } }
	public UIList3 portList;
	public UICommonButton autoSearch;
	public UICommonButton refresh;
	public UICommonButton filter;
	public UILabel supportedBle;
	public UILabel supportedClassic;
	/// <summary>
	/// Backed by the filter button's label, so the text shown on the button and the filter value
	/// are the same string.
	/// </summary>
	public string FilterText { get { return filter.label.text; } private set { filter.label.text = value; } }
	public bool autoSelectOption = false;
	public bool autoConnectOption = false;

	public override void OnRegisterEvent()
	{
		base.OnRegisterEvent();
		// If a row is picked, double-clicking acts like pressing the dialog's first next button.
		portList.onDoublePick += (item) =>
		{
			if (portList.IsPicked == false) return;
			GUIMain.managingWindow.dialogFrameWindow.nextButton1.onClick();
		};
		if (PlatformPluginsManager.IsMobile)
		{
			string filterText = Configuration.GetValue("filterText");
			// The mobile filter defaults to "??", which IsValidFilter rejects until the user sets
			// two characters.
			FilterText = string.IsNullOrEmpty(filterText) ? "??" : filterText;
			filter.onClick = OnClickChangeFilter;
		}
		refresh.onClick = OnClickSearchPort;
		if (PlatformPluginsManager.IsComputer && autoSearch != null)
			autoSearch.onClick = AutoSearch;
		if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
		{
			SingletonBase<PlatformPluginsManager>.Instance.onFindDeviceAction = OnFindedBluetooth;
		}
	}

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		OnClickSearchPort();
	}

	/// <summary>
	/// Adds a newly reported device only if its address isn't listed yet and its upper-cased info
	/// string ends with FilterText. For example, with the filter "A1", info ending in "a1" is
	/// listed.
	/// </summary>
	public void OnFindedBluetooth(string findedDeviceInfo)
	{
		if (Exist(findedDeviceInfo) == false)
		{
			if (findedDeviceInfo.ToUpper().EndsWith(FilterText))
				AddPort(new PortInfo { portType = PortInfo.PortType.Searched_Bluetooth, portName = findedDeviceInfo });
		}
		// While autoSelectOption is set, a report whose address equals the recent address picks
		// that row and clears both flags, so only the first such match is auto-picked per search.
		if (autoSelectOption)
		{
			string deviceAddress = Tool.SplitNewline(findedDeviceInfo)[1];
			if (SingletonBase<PlatformPluginsManager>.Instance.recentAddress == deviceAddress)
			{
				for (int i = 0, iMax = portList.ItemCount; i < iMax; i++)
				{
					UIItemBase item = portList.items[i];
					string address = Tool.SplitNewline(item.GetData<string>(1))[1];
					if (deviceAddress == address)
					{
						portList.Pick(item, SelectedState.Selected1);
						portList.AutoScroll();
						if (autoConnectOption)
						{
							if (GUIMain.promptWindow.IsOpened)
							{
								GUIMain.promptWindow.Close();
							}

							GUIMain.confirmWindow.titleText.text = SingletonBase<Localization>.Instance.Get("Confirm");
							GUIMain.confirmWindow.textViewer.Text = "Connect to a recently connected device?";
							GUIMain.confirmWindow.onCancel = null;
							GUIMain.confirmWindow.onOK = () =>
							{
							};
							GUIMain.confirmWindow.Open();
						}
						autoConnectOption = false;
						autoSelectOption = false;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Arms auto-selection for the coming results and starts a device search through the platform
	/// manager.
	/// </summary>
	public void OnClickSearchPort()
	{
		autoSelectOption = true;
		autoConnectOption = false;
		GUIMain.StartCoroutine(SingletonBase<PlatformPluginsManager>.Instance.RequestSearchBluetooth());
	}

	public void AutoSearch()
	{
		GUIMain.StartCoroutine(_AutoSearch());
	}

	/// <summary>
	/// Goes through the listed ports one at a time. It connects to each port, then tries every baud
	/// rate in the search mask with a controller ping and a broadcast ping. If a device answers, or
	/// if writing an empty line brings back a reply that reads up to a newline or carriage return,
	/// it disconnects, picks that row and stops. Ports that fail to connect are skipped, and ports
	/// that never answer are disconnected before the next one. The progress window is closed on
	/// each of the three exits.
	/// </summary>
	IEnumerator _AutoSearch()
	{
		GUIMain.progressWindow.titleText.text = SingletonBase<Localization>.Instance.Get("msg_wait");
		GUIMain.progressWindow.Open();

		yield return StartCoroutine(SingletonBase<PlatformPluginsManager>.Instance.RequestSearchBluetooth());

		for (int i = 0; i < portList.ItemCount; i++)
		{
			string port = Tool.SplitNewline(portList.items[i].GetData<string>(1))[1];
			CoroutineBool succeed = new CoroutineBool();
			CoroutineCommResult commResult = new CoroutineCommResult();
			CoroutinePingList pingList = new CoroutinePingList();
			Debug.LogWarning("AUTO SEARCH : " + port);
			yield return StartCoroutine(SingletonBase<PlatformPluginsManager>.Instance.RequestConnectBluetooth(port, succeed));
			if (succeed.data)
			{
				BaudrateV2Type[] baudrateMask = Baudrate.GetSearchMask(Bluetooth.isMicroUSB, Bluetooth.isBluetoothSerial);
				for (int k = 0; k < baudrateMask.Length; k++)
				{
					Bluetooth.SetBaudrate(Baudrate.Get(baudrateMask[k]));
					yield return StartCoroutine(Bluetooth.PingControllerAsync(commResult));
					yield return StartCoroutine(Bluetooth.BroadcastPingAsync(commResult, pingList));

					if (pingList.data.Count > 0)
					{
						yield return StartCoroutine(Bluetooth.DoDisconnect());
						portList.ResetPickedItems();
						portList.Pick(i, SelectedState.Selected1);
						GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_FoundBluetooth", true);
						GUIMain.progressWindow.Close();
						yield break;
					}

					Bluetooth.WriteLineSafe(string.Empty, true);
					yield return null;
					if (Bluetooth.BufferCount > 0)
					{
						CoroutineString rxData = new CoroutineString();
						// Sets a short read timeout just for this probe and puts it back to 0
						// right after.
						Bluetooth.SetReadTimeout(10);
						yield return StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "\n", "\r" }));
						Bluetooth.SetReadTimeout(0);
						if (rxData.data != null)
						{
							yield return StartCoroutine(Bluetooth.DoDisconnect());
							portList.ResetPickedItems();
							portList.Pick(i, SelectedState.Selected1);
							GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_FoundBluetooth", true);
							GUIMain.progressWindow.Close();
							yield break;
						}
					}
				}
				yield return StartCoroutine(Bluetooth.DoDisconnect());
			}
		}

		GUIMain.progressWindow.Close();
	}

	/// <summary>
	/// If the recent-address row isn't already first, rebuilds the list with that row first,
	/// labeled Recently_Device, and keeps the other rows in their order. The old first row is
	/// relabeled, because LoadPortList can give it the Recently_Device label. It becomes
	/// Searched_Bluetooth if its name contains "BT-410", otherwise Bonded_Bluetooth. Example: rows
	/// [A, B, R] with R recent become [R, A, B], and R is picked.
	/// </summary>
	public void ReloadPortList()
	{
		UIItemBase foundRecentPortItem = _FindRecentPortItem();

		int index = portList.items.IndexOf(foundRecentPortItem);
		Debug.LogWarning("ReloadPortList : " + index);
		if (index > -1 && index !=0)
		{
			string[] portTypeStrings = portList.GetColumns<string>(0);
			string[] portNameStrings = portList.GetColumns<string>(1);
			int j = 0;
			portList.Clear();
			DataListItem item = new DataListItem(2);
			item.attributes[0] = _GetPortStateString(PortInfo.PortType.Recently_Device);
			item.attributes[1] = portNameStrings[index];
			portList.AddItem();
			portList.Bind(j, item);
			++j;
			for (int i = 0; i < portTypeStrings.Length; i++)
			{
				if (i == index) continue;

				if (i == 0)
				{
					portTypeStrings[i] = _GetPortStateString(portNameStrings[i].Contains("BT-410")
						? PortInfo.PortType.Searched_Bluetooth
						: PortInfo.PortType.Bonded_Bluetooth);
				}

				item = new DataListItem(2);
				item.attributes[0] = portTypeStrings[i];
				item.attributes[1] = portNameStrings[i];
				portList.AddItem();
				portList.Bind(j, item);
				++j;
			}
			portList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
			if (portList.ItemCount > 0)
			{
				portList.Pick(0, SelectedState.Selected1);
				portList.AutoScroll();
			}
		}
	}

	/// <summary>
	/// Replaces the list with the given port names. Names containing COM, serial, USB or SPPDev,
	/// and unknown names, become SerialPort; names containing BT-110, BT-210 or BT-410 become
	/// Bonded_Bluetooth. Only the first entry can be labeled Recently_Device, when it contains the
	/// saved recentDevice value. Afterwards the row matching the recent address is picked,
	/// otherwise the first row.
	/// </summary>
	public void LoadPortList(string[] ports)
	{
		portList.Clear();
		// A null array returns here with the list empty and logs no error.
		if (ports == null) return;

		PortInfo[] portInfos = new PortInfo[ports.Length];

		string recentDevice = Configuration.GetValue("recentDevice");
		for (int i = 0, iMax = ports.Length; i < iMax; i++)
		{
			PortInfo.PortType type = PortInfo.PortType.SerialPort;
			if (ports[i].Contains("COM") ||
			    ports[i].Contains("serial") ||
			    ports[i].Contains("USB") ||
			    ports[i].Contains("SPPDev"))
			{
				type = (i == 0 && ports[i].Contains(recentDevice))
						? PortInfo.PortType.Recently_Device
						: PortInfo.PortType.SerialPort;
			}
			else if (ports[i].Contains("BT-110") ||
					ports[i].Contains("BT-210") ||
					ports[i].Contains("BT-410"))
			{
				type = (i == 0 && ports[i].Contains(recentDevice))
						? PortInfo.PortType.Recently_Device
						: PortInfo.PortType.Bonded_Bluetooth;
			}
			else
			{
				Debug.LogWarning("UnknownType : " + ports[i]);
				type = (i == 0 && ports[i].Contains(recentDevice))
						? PortInfo.PortType.Recently_Device
						: PortInfo.PortType.SerialPort;
			}

			portInfos[i] = new PortInfo { portType = type, portName = ports[i] };
		}
		for (int i = 0, iMax = portInfos.Length; i < iMax; i++)
		{
			DataListItem item = new DataListItem(2);
			item.attributes[0] = _GetPortStateString(portInfos[i].portType);
			item.attributes[1] = portInfos[i].portName;
			portList.AddItem();
			portList.Bind(i, item);
		}
		portList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

		UIItemBase foundRecentPortItem = _FindRecentPortItem();
		if (foundRecentPortItem != null)
		{
			portList.Pick(foundRecentPortItem, SelectedState.Selected1, true);
			portList.AutoScroll();
		}
		else if (portList.ItemCount > 0)
		{
			portList.Pick(0, SelectedState.Selected1, true);
			portList.AutoScroll();
		}

		if (PlatformPluginsManager.IsWindows)
		{
			if (ports == null || ports.Length == 0)
			{
				GUIMainBase.Log(GUIMainBase.LogType.Error, "Can not find a serial port.", true);
			}
		}
	}

	/// <summary>
	/// A row label is the localized text for the PortType name, looked up with a key such as
	/// "SerialPort".
	/// </summary>
	private string _GetPortStateString(PortInfo.PortType portType)
	{
		return SingletonBase<Localization>.Instance.Get(portType.ToString());
	}

	/// <summary>
	/// Returns the first row whose address line equals the platform manager's recentAddress, or
	/// null if none does.
	/// </summary>
	private UIItemBase _FindRecentPortItem()
	{
		UIItemBase foundRecentPortItem = null;
		for (int i = 0, iMax = portList.ItemCount; i < iMax; i++)
		{
			UIItemBase item = portList.items[i];
			string address = Tool.SplitNewline(item.GetData<string>(1))[1];
			if (SingletonBase<PlatformPluginsManager>.Instance.recentAddress == address)
			{
				foundRecentPortItem = item;
				break;
			}
		}

		return foundRecentPortItem;
	}

	/// <summary>
	/// Expects portName to hold at least two newline-separated lines. Returns true if any listed
	/// row's text contains that second line.
	/// </summary>
	public bool Exist(string portName)
	{
		string[] splited = Tool.SplitNewline(portName);
		string[] portInfos = portList.GetColumns<string>(1);
		for (int i = 0; i < portInfos.Length; i++)
		{
			if (portInfos[i].Contains(splited[1]))
			{
				return true;
			}
		}
		return false;
	}

	public void AddPort(PortInfo port)
	{
		DataListItem item = new DataListItem(2);
		item.attributes[0] = _GetPortStateString(port.portType);
		item.attributes[1] = port.portName;
		portList.AddItem();
		portList.Bind(portList.ItemCount - 1, item);
		portList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	/// <summary>
	/// Upper-cases the input and pads it with '?' to at least two characters, so "a" becomes "A?",
	/// then saves it. Longer input is kept as it is and then fails IsValidFilter.
	/// </summary>
	public void SetFilter(string filterText)
	{
		string newFilterText = filterText.ToUpper();
		while (newFilterText.Length < 2)
		{
			newFilterText += '?';
		}
		FilterText = newFilterText;
		Configuration.SetValue("filterText", newFilterText);
	}

	/// <summary>
	/// Off mobile the filter isn't used and the check passes. On mobile the filter must be exactly
	/// two characters with no '?'.
	/// </summary>
	public bool IsValidFilter()
	{
		if (PlatformPluginsManager.IsMobile == false) return true;
		if (FilterText.Contains("?")) return false;
		if (FilterText.Length != 2) return false;
		return true;
	}

	/// <summary>
	/// Returns the address line of the first picked row, or null if nothing is picked.
	/// </summary>
	public string GetSelectedPortName()
	{
		if (portList.IsPicked == false) return null;
		return Tool.SplitNewline(portList.PickedFirst.GetData<string>(1))[1];
	}

	public override bool CheckValid()
	{
		return portList.IsPicked;
	}

	/// <summary>
	/// Does nothing unless the window is open and the filter button is enabled. Otherwise it opens
	/// a prompt filled with the current filter, and OK saves the new filter and restarts the
	/// search.
	/// </summary>
	public void OnClickChangeFilter()
	{
		if (!IsOpened) return;
		if (!filter.IsEnabled) return;
		autoConnectOption = false;
		GUIMain.promptWindow.textEditor.SetText(FilterText, 2);
		GUIMain.promptWindow.textViewer.Text = "Please enter the last 2 digits (number/letter) of the Bluetooth to search for.";
		GUIMain.promptWindow.Open();
		GUIMain.promptWindow.onCancel = null;
		GUIMain.promptWindow.onOK = () =>
		{
			SetFilter(GUIMain.promptWindow.textEditor.Text);
			OnClickSearchPort();
		};
	}
}
