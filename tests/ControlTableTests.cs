using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The control table jobs from the start, and the rules they rest on, against the device stand-in started
// in-process on its own links (/dev/ttyUSB95-97). Each test opens the table once (a search at 57600, or 1 Mbps too).
public class ControlTableTests
{
	const string T = "ManagerMain/managingWindow/controlTableWindow/";
	const string Dialog = SceneRun.Dialog;
	const string Tabs = T + "controlTabGroup/tabWindowList";

	// From the start through Update & Test's search (57600 only, or with 1 Mbps) to the control table.
	static SceneRun Open(string link, bool with1M = false)
	{
		SceneRun run = SceneRun.OpenProduct(0, "managementButton").ToPort(link).Search(with1M).Do("wait 0.3");
		// The dialog's next button depends on whether an update was offered ("Update Later"
		// shown). The test clicks whichever one the dialog has.
		run.Do("click " + Dialog + (run.Screen.Contains("Update Later") ? "nextButton2" : "nextButton1"));
		// Waits until the first item row is filled before any test reads the lists.
		run.WaitFor("controlItemList#0/column2");
		return run;
	}

	static UIList3 List(SceneRun run, string name) { return run.Find(T + name).GetComponent<UIList3>(); }

	// A row's column, as its list holds it ("All", an ID, a name, a value).
	static string Cell(SceneRun run, string list, int row, ControlTableWindow.E column) { return List(run, list).items[row].GetData().attributes[(int)column].ToString(); }

	/// <summary>
	/// Gives -1 when no row has that name. The "All" test relies on this for items its list leaves
	/// out.
	/// </summary>
	static int Row(SceneRun run, string name) { return List(run, "controlItemList").items.FindIndex(r => r.GetData<string>((int)ControlTableWindow.E.Name) == name); }

	static string Value(SceneRun run, string name) { return Cell(run, "controlItemList", Row(run, name), ControlTableWindow.E.Value); }

	// Clicks the control item's row, the list scrolled (the wheel over a row) until the row shows.
	static void Pick(SceneRun run, string name)
	{
		UIList3 list = List(run, "controlItemList");
		int row = Row(run, name);
		// Takes at most 50 scroll steps, and a row still hidden after them is clicked anyway. The
		// wheel goes over the first shown row: up (0.05) for a row above it, down (-0.05) for one
		// below.
		for (int n = 0; n < 50 && !list.items[row].gameObject.activeInHierarchy; n++)
		{
			int shown = list.items.FindIndex(r => r.gameObject.activeInHierarchy);
			run.Do("scroll " + T + "controlItemList#" + shown + (row < shown ? " 0.05" : " -0.05"));
		}
		run.Do("click " + T + "controlItemList#" + row, "wait 0.2");
	}

	static void Until(SceneRun run, Func<bool> done, double seconds = 5)
	{
		// Ends without failing at the timeout. Each caller asserts afterwards, so a failure shows
		// the value actually seen.
		for (double until = Program.Now + seconds; !done() && Program.Now < until;)
			run.Do("wait 0.05");
	}

	/// <summary>
	/// Runs under the Devices lock, because the bus thread reads and changes the devices under that
	/// same lock.
	/// </summary>
	static void Set(VirtualBus bus, int device, string item, long value) { lock (bus.Devices) bus.Devices[device][item] = value; }

	[Fact]
	public void OpenListsBaudRatesAllRowsAndIdsShowsLiveValuesAndClosesWhenTheDeviceIsGone()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB95", "XL430-W250:1:57600:2", "XL430-W250:2:57600:2", "XM430-W350:3:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB95"))
		{
			Assert.Equal("57,600 bps", Cell(run, "baudrateList", 0, ControlTableWindow.E.Id));
			string[] rows = List(run, "deviceList").items.Select(r => r.GetData().attributes[0] + " " + r.GetData().attributes[1]).ToArray();
			Assert.Equal(new[] { "All XL430-W250", "1 XL430-W250", "2 XL430-W250", "All XM430-W350", "3 XM430-W350" }, rows);
			string screen = run.Screen;
			Assert.Contains("deviceList#1/column0: 1 (picked)", screen);
			Assert.Contains("nameLabel: XL430-W250", screen);
			Assert.Contains("protocolLabel: Protocol v2.0", screen);
			Assert.Contains("torqueOnOffButton/label: Torque On", screen);
			Assert.Contains("communicationStatusLabel2: No Alert", screen);
			Assert.Contains("communicationStatusLabel3: No Error", screen);
			Assert.Equal("1060", Value(run, "Model Number"));

			// RAM items each pass; EEPROM items when asked (the device picked again)
			Set(bus, 0, "Present Temperature", 41);
			Set(bus, 0, "Temperature Limit", 70);
			Until(run, () => Value(run, "Present Temperature") == "41");
			Assert.Equal("41", Value(run, "Present Temperature"));
			// Still the value read at open, because EEPROM items are not read again on each pass.
			Assert.Equal("72", Value(run, "Temperature Limit"));
			run.Do("click " + T + "deviceList#1");
			Until(run, () => Value(run, "Temperature Limit") == "70");
			Assert.Equal("70", Value(run, "Temperature Limit"));

			// Hardware Error Status, with the status's alert bit, and Moving Status
			Set(bus, 0, "Hardware Error Status", 0x24);
			Set(bus, 0, "Moving Status", 0x01);
			// 0x24 sets bits 2 and 5, which show as the two names. Status packets carry the alert
			// bit while this item is nonzero.
			screen = run.WaitFor("Overheating Error, Overload Error", 3);
			Assert.Contains("communicationStatusLabel2: Overheating Error, Overload Error", screen);
			Assert.Contains("movingStatusLabel: In-Position", screen);

			// the line gone: the write fails (TX_FAIL), msg_NotFoundBluetooth, the table closes (disconnecting), then msg_TryAgain
			bus.Dispose();
			// The using's own Dispose at the end then returns at once, since the bus is already
			// stopped.
			screen = run.WaitFor("Please try again.", 5);
			Assert.Contains("Please try again.", screen);
			Assert.DoesNotContain("controlTableWindow]", screen);
		}
	}

	// _ReadProcess: little-endian bytes, signed where the item has a Sign (2 and 4 bytes), unsigned where not.
	[Fact]
	public void MultiByteValuesAndTheirSignsAreDecodedAsTheItemSays()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB96", "XL430-W250:1:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB96"))
		{
			// Values are two's complement. 0x10000 - 500 in 2 bytes reads -500, and 0x100000000 -
			// 70000 in 4 bytes reads -70000. 0xFF00 (65280) has no Sign, so it stays positive.
			Set(bus, 0, "Present Load", 0x10000 - 500);
			Set(bus, 0, "Present Velocity", 0x100000000 - 70000);
			Set(bus, 0, "Present Position", 70000);
			Set(bus, 0, "Velocity I Gain", 0xFF00);
			Until(run, () => Value(run, "Present Load") == "-500");
			Assert.Equal("-500", Value(run, "Present Load"));
			Assert.Equal("-70000", Value(run, "Present Velocity"));
			Assert.Equal("70000", Value(run, "Present Position"));
			Assert.Equal("65280", Value(run, "Velocity I Gain"));
		}
	}

	[Fact]
	public void WriteAnItemInItsOperationWindowTorqueOnRefusesEepromWritesAndMinMaxFollowTheReferencedItem()
	{
		// xUnit runs a class's tests one after another, so these tests can share /dev/ttyUSB96.
		// Each using disposes the bus, which removes the link.
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB96", "XL430-W250:1:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB96"))
		{
			VirtualDevice device = bus.Devices[0];
			// a RAM item: the state list writes as picked
			Pick(run, "LED");
			run.Do("click " + Tabs + (int)UiType.StateOperation + "/stateList#1");
			Until(run, () => Value(run, "LED") == "1");
			Assert.Equal(1, device["LED"]);
			// an EEPROM item: typed, written with Save
			Pick(run, "Return Delay Time");
			string op = Tabs + (int)UiType.IntOperation + "/";
			run.Do("type " + op + "valueController/_input 100", "key Return", "wait 0.3");
			// Return alone leaves the EEPROM item at its old value (250); only Save writes it.
			Assert.Equal(250, device["Return Delay Time"]);
			run.Do("click " + op + "saveButton");
			Until(run, () => Value(run, "Return Delay Time") == "100");
			Assert.Equal(100, device["Return Delay Time"]);
			// the angle's +90 button, the reset button, the gauge (typed)
			Pick(run, "Goal Position");
			run.Do("click " + Tabs + (int)UiType.AngleOperation + "/degreePlus90Button");
			Until(run, () => Value(run, "Goal Position") == "3072");
			Assert.Equal(3072, device["Goal Position"]);
			Set(bus, 0, "Bus Watchdog", 255);
			// 255 in this 1-byte signed item shows as -1.
			Until(run, () => Value(run, "Bus Watchdog") == "-1");
			Pick(run, "Bus Watchdog");
			run.Do("click " + Tabs + (int)UiType.ResetOperation + "/resetButton");
			Until(run, () => Value(run, "Bus Watchdog") == "0");
			Assert.Equal(0, device["Bus Watchdog"]);

			// Goal PWM's range is -PWM Limit..PWM Limit ("-addr36", "addr36"): the gauge clamps to it
			Pick(run, "Goal PWM");
			string gauge = Tabs + (int)UiType.GaugeOperation + "/";
			Assert.Contains("maxLabel: 885", run.Screen);
			run.Do("type " + gauge + "valueController/_input -900", "key Return");
			// -900 clamps to -885 (PWM Limit 885). The device holds it as 2-byte two's complement:
			// 0x10000 - 885 = 64651.
			Until(run, () => Value(run, "Goal PWM") == "-885");
			Assert.Equal(0x10000 - 885, device["Goal PWM"]);

			// Torque On: the label flips, EEPROM items turn read-only and a write is not sent
			run.Do("click " + T + "torqueOnOffButton");
			Until(run, () => run.Screen.Contains("Torque Off"));
			Assert.Equal(1, device["Torque Enable"]);
			Pick(run, "Return Delay Time");
			run.Do("type " + op + "valueController/_input 5", "key Return", "click " + op + "saveButton", "wait 0.5");
			// The write is refused while torque is on, so both the device and the row keep 100.
			Assert.Equal(100, device["Return Delay Time"]);
			Assert.Equal("100", Value(run, "Return Delay Time"));
			run.Do("click " + T + "torqueOnOffButton");
			Until(run, () => run.Screen.Contains("Torque On"));
			Assert.Equal(0, device["Torque Enable"]);
		}
	}

	// Enter and Escape in a value field submit or cancel the typing; they do not press the table's buttons.
	[Fact]
	public void EnterAndEscapeInAValueFieldSubmitOrCancelTheValueNotTheWindow()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB96", "XL430-W250:1:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB96"))
		{
			string op = Tabs + (int)UiType.IntOperation + "/";
			Pick(run, "Velocity I Gain");
			run.Do("type " + op + "valueController/_input 1234", "key Return");
			// Unlike Return Delay Time, this item is written by Return alone.
			Until(run, () => bus.Devices[0]["Velocity I Gain"] == 1234);
			Assert.Equal(1234, bus.Devices[0]["Velocity I Gain"]);
			run.Do("type " + op + "valueController/_input 50", "key Escape", "wait 0.3");
			Assert.DoesNotContain("Are you sure?", run.Screen);
			Assert.Contains("controlTableWindow]", run.Screen);
			// Escape puts the field back to the written value and asks nothing.
			Assert.Equal(1234, bus.Devices[0]["Velocity I Gain"]);
			Assert.Equal("1234", run.Find(op + "valueController/_input").GetComponent<UIInput>().text);
		}
	}

	[Fact]
	public void BaudRateProtocolAndIdChangesMoveTheDeviceInTheListsFactoryResetAndRebootRestoreIt()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB97", "XL430-W250:1:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB97"))
		{
			VirtualDevice device = bus.Devices[0];
			string state = Tabs + (int)UiType.StateOperation + "/";
			// 57600 -> 1 Mbps: the baud rate list gets 1 Mbps, picked, with the device
			Pick(run, "Baud Rate (Bus)");
			// stateList#3 is 1 Mbps. The program then follows the device to the new speed.
			run.Do("click " + state + "stateList#3", "click " + state + "saveButton");
			Assert.Contains("baudrateList#0/column0: 1 Mbps (picked)", run.WaitFor("baudrateList#0/column0: 1 Mbps (picked)", 3));
			Assert.Equal(1000000, device.Baudrate);
			Assert.Contains("deviceList#1/column0: 1 (picked)", run.WaitFor("deviceList#1/column0: 1 (picked)", 3));
			// Protocol 2.0 -> 1.0: read on in 1.0
			Pick(run, "Protocol Version");
			// stateList#0 is Protocol 1.0.
			run.Do("click " + state + "stateList#0", "click " + state + "saveButton");
			Assert.Contains("protocolLabel: Protocol v1.0", run.WaitFor("Protocol v1.0", 3));
			Assert.Equal(1, device.Protocol);
			Set(bus, 0, "Present Temperature", 33);
			Until(run, () => Value(run, "Present Temperature") == "33");
			Assert.Equal("33", Value(run, "Present Temperature"));

			// Factory reset in 1.0 (RESET, all): ID 1, 57600, 2.0; the program puts the device back at 1 Mbps and reads it in 2.0
			Set(bus, 0, "Return Delay Time", 9);
			run.Do("click " + T + "factoryResetButton");
			Assert.Contains("Resetting to the factory settings...", run.WaitFor("Resetting to the factory settings...", 2));
			Assert.Contains("protocolLabel: Protocol v2.0", run.WaitFor("Protocol v2.0", 5));
			Assert.Equal(2, device.Protocol);
			Assert.Equal(1000000, device.Baudrate);
			// 250 is the factory value, so the 9 set above is gone.
			Assert.Equal(250, device["Return Delay Time"]);

			// Reboot (2.0): RAM items back to their initial values
			Set(bus, 0, "LED", 1);
			Set(bus, 0, "Return Delay Time", 9);
			Until(run, () => Value(run, "LED") == "1");
			run.Do("click " + T + "rebootButton");
			Assert.Contains("Rebooting...", run.WaitFor("Rebooting...", 2));
			Until(run, () => Value(run, "LED") == "0");
			Assert.Equal(0, device["LED"]);
			// Reboot resets the RAM item (LED) but keeps the EEPROM item (Return Delay Time stays
			// 9).
			Assert.Equal(9, device["Return Delay Time"]);
			// Factory reset (2.0): all but ID and baud rate
			run.Do("click " + T + "factoryResetButton");
			Until(run, () => Value(run, "Return Delay Time") == "250");
			Assert.Equal("250", Value(run, "Return Delay Time"));
			Assert.Equal(1000000, device.Baudrate);

			// ID 1 -> 5 (the state list leaves out the IDs found)
			Pick(run, "ID");
			UIList3 ids = run.Find(state + "stateList").GetComponent<UIList3>();
			Assert.DoesNotContain(ids.items, r => r.GetData<long>(1) == 1);
			run.Do("click " + state + "stateList#" + ids.items.FindIndex(r => r.GetData<long>(1) == 5), "click " + state + "saveButton");
			Assert.Contains("deviceList#1/column0: 5 (picked)", run.WaitFor("deviceList#1/column0: 5 (picked)", 3));
			Assert.Equal(5, device.Id);
		}
	}

	[Fact]
	public void AllRowWritesEveryDeviceOfTheModelSearchAgainRebuildsTheListsAndTheSelectionWindowSwitchesTheItem()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB95", "XL430-W250:1:57600:2", "XL430-W250:2:57600:2", "XM430-W350:3:57600:2"))
		using (SceneRun run = Open("/dev/ttyUSB95"))
		{
			// "All": only the broadcastable items, no Reboot; a write goes to each XL430-W250
			run.Do("click " + T + "deviceList#0", "wait 0.3");
			Assert.Equal(-1, Row(run, "Model Number"));
			Assert.Contains("rebootButton/label: Reboot (disabled)", run.Screen);
			Pick(run, "LED");
			run.Do("click " + Tabs + (int)UiType.StateOperation + "/stateList#1");
			Until(run, () => bus.Devices[1]["LED"] == 1);
			// Devices 0 and 1 are the XL430-W250s; the XM430-W350 stays at 0.
			Assert.Equal(new long[] { 1, 1, 0 }, bus.Devices.Select(d => d["LED"]));

			// an item's alternatives (a category): the row's button opens the selection window
			run.Do("click " + T + "deviceList#1", "wait 0.3");
			int row = Row(run, "Indirect Data 1");
			Pick(run, "Indirect Data 1");
			run.Do("click " + T + "controlItemList#" + row + "/column5", "wait 0.2");
			Assert.Contains("[ManagerMain/managingWindow/controlTableWindow/selectionWindow]", run.Screen);
			Assert.Contains("list#0/column0: 1 (picked)", run.Screen);
			run.Do("click " + T + "selectionWindow/list#2", "click " + T + "selectionWindow/okButton", "wait 0.3");
			Assert.Equal("Indirect Data 3", Cell(run, "controlItemList", row, ControlTableWindow.E.Name));
			// 226 is Indirect Data 3's address. Setting that table byte directly makes the row
			// show 42.
			Assert.Equal("226", Cell(run, "controlItemList", row, ControlTableWindow.E.Id));
			lock (bus.Devices) bus.Devices[0].Table[226] = 42;
			Until(run, () => Cell(run, "controlItemList", row, ControlTableWindow.E.Value) == "42");
			Assert.Equal("42", Cell(run, "controlItemList", row, ControlTableWindow.E.Value));
			// search again: the lists are rebuilt from what answers now
			lock (bus.Devices) bus.Devices.RemoveAt(1);
			run.Do("click " + T + "searchButton");
			run.WaitFor("Search complete.", 20);
			// Waits for the rebuilt list: two model rows and two device rows.
			Until(run, () => List(run, "deviceList").ItemCount == 4);
			string[] rows = List(run, "deviceList").items.Select(r => r.GetData().attributes[0] + " " + r.GetData().attributes[1]).ToArray();
			Assert.Equal(new[] { "All XL430-W250", "1 XL430-W250", "All XM430-W350", "3 XM430-W350" }, rows);
		}
	}
}
