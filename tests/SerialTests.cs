using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The serial line jobs (port, auto-search, connect, disconnect, baud rates, search) from the start, and the
// packet rules they rest on, against the device stand-in started in-process on its own links (/dev/ttyUSB91-93).
public class SerialTests
{
	const string Dialog = SceneRun.Dialog;
	const string Baud = Dialog + "baudrateWindow/";

	// From the start to the port step of Update & Test, with the product "All".
	static SceneRun ToPortStep()
	{
		SceneRun run = SceneRun.OpenProduct(0, "managementButton").Do("click " + Dialog + "nextButton1");
		run.WaitFor("portList#0/column1");
		return run;
	}

	/// <summary>
	/// The port step's window component, whose list rows hold each port's kind and link.
	/// </summary>
	static DialogPortWindow Ports(SceneRun run) { return run.Find(Dialog + "portWindow").GetComponent<DialogPortWindow>(); }

	// Picks the port's row and connects (Next): the baud rate step.
	static void Connect(SceneRun run, string link)
	{
		// The link's row is looked up at click time, since the list order is not fixed: a recent
		// device goes first.
		run.Do("click " + Dialog + "portWindow/portList#" + run.PortRow(link), "click " + Dialog + "nextButton1");
		Assert.Contains("The device is connected.", run.WaitFor("The device is connected."));
		run.WaitFor("/baudrateWindow]");
	}

	static bool Checked(SceneRun run, string name) { return run.Find(Baud + name).GetComponent<UIToggleButton>().IsChecked; }

	[Fact]
	public void PortStepListsTheLineWithItsKindAndRefreshFindsANewOne()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91"))
		using (SceneRun run = ToPortStep())
		{
			Assert.Equal("Serial Port\n/dev/ttyUSB91", Ports(run).portList.items[run.PortRow("/dev/ttyUSB91")].GetData<string>(1));
			// The second link has no bus yet, so it is not listed.
			Assert.Equal(-1, run.PortRow("/dev/ttyUSB92"));
			using (VirtualBus second = SceneRun.Bus("/dev/ttyUSB92"))
			{
				// Only a refresh picks up the port that opened after the list was built.
				run.Do("click " + Dialog + "portWindow/refresh", "wait 0.3");
				Assert.True(run.PortRow("/dev/ttyUSB92") >= 0);
			}
			// no port at all (what GetSerialPorts gives on a machine without one)
			Ports(run).LoadPortList(new string[0]);
			// An empty list brings up the no-port message within 1 s.
			Assert.Contains("Can not find a serial port.", run.WaitFor("Can not find a serial port.", 1));
		}
	}

	[Fact]
	public void AutoSearchPicksThePortWhereADeviceAnswers()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91", "XL430-W250:1:57600:2"))
		using (SceneRun run = ToPortStep())
		{
			int row = run.PortRow("/dev/ttyUSB91");
			// Picks a row other than the device's, so the auto-search has to move the pick to it.
			run.Do("click " + Dialog + "portWindow/portList#" + (row == 0 ? 1 : 0), "click " + Dialog + "portWindow/autoSearch");
			Assert.Contains("A device was found.", run.WaitFor("A device was found.", 15));
			Assert.Equal(row, Ports(run).portList.items.IndexOf(Ports(run).portList.PickedFirst));
			Assert.False(PlatformPluginsManager.bluetooth.IsOpen());
		}
	}

	[Fact]
	public void ConnectOpensThePortSavesItAsRecentAndAPortGoneIsNotFound()
	{
		using (VirtualBus older = SceneRun.Bus("/dev/ttyUSB91"))
		using (VirtualBus newer = SceneRun.Bus("/dev/ttyUSB92"))
		using (SceneRun run = ToPortStep())
		{
			Connect(run, "/dev/ttyUSB91");
			Assert.Contains("[/dev/ttyUSB91]", run.Screen);
			Assert.Equal("/dev/ttyUSB91", run.Find(Dialog + "portLabel").GetComponent<UILabel>().text);
			Assert.True(PlatformPluginsManager.bluetooth.IsOpen());
			// The connected link is stored under recentDevice in Configuration.
			Assert.Equal("/dev/ttyUSB91", Configuration.GetValue("recentDevice"));
			run.Do("click " + Dialog + "prevButton", "wait 0.3");
			// Back at the port step, the recent link is moved to row 0, labelled Recent Device in
			// column 0.
			Assert.Equal(0, run.PortRow("/dev/ttyUSB91"));
			Assert.Equal("Recent Device", Ports(run).portList.items[0].GetData<string>(0));

			// The older link's bus goes away while it is still listed, so connecting to it reports
			// the port missing and stays on the port step.
			older.Dispose();
			run.Do("click " + Dialog + "portWindow/portList#0", "click " + Dialog + "nextButton1");
			string screen = run.WaitFor("The port could not be found.");
			Assert.Contains("The port could not be found.", screen);
			Assert.Contains("/portWindow]", screen);
		}
	}

	[Fact]
	public void PrevAndCancellingTheDialogDisconnect()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91"))
		using (SceneRun run = ToPortStep())
		{
			Connect(run, "/dev/ttyUSB91");
			// Prev from the baud-rate step closes the line and resets the port label to "-".
			run.Do("click " + Dialog + "prevButton");
			Assert.Contains("The device is disconnected.", run.WaitFor("The device is disconnected."));
			Assert.Equal("-", run.Find(Dialog + "portLabel").GetComponent<UILabel>().text);
			Assert.False(PlatformPluginsManager.bluetooth.IsOpen());

			run.Do("wait 0.3");
			Connect(run, "/dev/ttyUSB91");
			run.Do("click " + Dialog + "cancelButton", "wait 0.3");
			Assert.Contains("Are you sure?", run.Screen);
			run.Do("click ManagerMain/confirmWindow/okButton");
			string screen = run.WaitFor("The device is disconnected.");
			Assert.Contains("The device is disconnected.", screen);
			Assert.DoesNotContain("dialogFrameWindow]", screen);
			Assert.False(PlatformPluginsManager.bluetooth.IsOpen());
		}
	}

	[Fact]
	public void BaudRateChoiceFollowsTheOptionsIsSavedAndRestoredAndRetryFindingNothingSaysSo()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91", "XL430-W250:1:57600:2"))
		using (SceneRun run = ToPortStep())
		{
			Connect(run, "/dev/ttyUSB91");
			// With the basic option, buttons 1 and 3 start checked.
			Assert.True(Checked(run, "basicOption") && Checked(run, "baudrateButtons1") && Checked(run, "baudrateButtons3"));
			Assert.False(run.Find(Baud + "baudrateButtons6").GetComponent<UIToggleButton>().IsEnabled); // 4 Mbps: not on a plain serial port
			// The advanced option checks button 4 and unchecks basic.
			run.Do("click " + Baud + "advancedOption");
			Assert.True(Checked(run, "baudrateButtons4") && !Checked(run, "basicOption"));
			// Clicking advanced again leaves no rate checked, so Next is refused and the step
			// stays.
			run.Do("click " + Baud + "advancedOption", "click " + Dialog + "nextButton1");
			Assert.Contains("Select at least one baud rate to search.", run.WaitFor("Select at least one baud rate to search.", 2));
			Assert.Contains("/baudrateWindow]", run.Screen);

			// Toggling one rate by hand switches to the custom option.
			run.Do("click " + Baud + "baudrateButtons1");
			Assert.True(Checked(run, "customOption"));
			run.Do("click " + Dialog + "nextButton1");
			// Only button 1 remains, saved as "1," under baudrates before the search runs.
			Assert.Equal("1,", Configuration.GetValue("baudrates"));
			Assert.Contains("ID[001]", run.WaitFor("Search complete.", 15));

			// Retry with the device gone: nothing found, back to the baud rate step, which shows the saved choice
			lock (bus.Devices) bus.Devices.Clear();
			run.Do("wait 0.2", "click " + Dialog + "nextButton2");
			Assert.Contains("No device was found.", run.WaitFor("No device was found.", 15));
			run.WaitFor("/baudrateWindow]", 1);
			// The step comes back with the saved custom choice, not the basic default with button
			// 3.
			Assert.True(Checked(run, "customOption") && Checked(run, "baudrateButtons1"));
			Assert.False(Checked(run, "baudrateButtons3"));
		}
	}

	[Fact]
	public void SearchFindsEachDeviceAndListsTheOutdatedOnes()
	{
		// Three devices at 57600 on protocol 2 and one at 1 Mbps on protocol 1; the fifth field,
		// where given, is the firmware version.
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91", "OpenCM9.04:200:57600:2", "XL430-W250:1:57600:2:38", "XM430-W350:3:57600:2:44", "AX-12A:2:1000000:1:24"))
		using (SceneRun run = ToPortStep())
		{
			Connect(run, "/dev/ttyUSB91");
			run.Do("click " + Dialog + "nextButton1");
			string log = run.WaitFor("Search complete.", 20);
			// The log gives each name with its number in brackets, then the ID padded to three
			// digits with the current and latest versions.
			Assert.Contains("OpenCM9.04(400)\n            ▷ ID[200],   Current Version : 16,   Latest Version : 16   (Protocol v2.0)", log);
			Assert.Contains("XL430-W250(1060)\n            ▷ ID[001],   Current Version : 38,   Latest Version : 46   (Protocol v2.0)", log);
			Assert.Contains("XM430-W350(1020)\n            ▷ ID[003],   Current Version : 44", log);
			Assert.Contains("Baud Rate : 1 Mbps\n    \n        ▶ Name : AX-12A(12)\n            ▷ ID[002]", log);
			Assert.Contains("(Protocol v1.0)", log);

			run.Do("wait 0.2", "click " + Dialog + "nextButton1");
			string update = run.WaitFor("A newer firmware is available");
			// The XM430-W350 at 44 of 46 is only offered an update; the XL430-W250 at 38 is listed
			// as one that must be updated.
			Assert.Contains("▶ XM430-W350,   ID[003],   Current Version : 44,   Latest Version : 46", update);
			Assert.Contains("The following devices must be updated before they can be used:\n    \n        ▶ XL430-W250,   ID[001],   Current Version : 38", update);
			// With a must-update device listed, Update Later is disabled.
			Assert.False(run.Find(Dialog + "nextButton2").GetComponent<UICommonButton>().IsEnabled); // Update Later: off
		}
	}

	[Fact]
	public void SearchWithNothingOutdatedSaysUpToDate()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB91", "OpenCM9.04:200:57600:2"))
		using (SceneRun run = ToPortStep())
		{
			Connect(run, "/dev/ttyUSB91");
			run.Do("click " + Baud + "baudrateButtons3", "click " + Dialog + "nextButton1"); // 57600 only
			Assert.Contains("ID[200]", run.WaitFor("Search complete.", 15));
			run.Do("wait 0.2", "click " + Dialog + "nextButton1");
			// With every found device at its latest version, the update step says so.
			Assert.Contains("The firmware of every device found is the latest version.", run.WaitFor("The firmware of every device found", 2));
		}
	}

	// The line under the packets: PlatformPluginsManager's transport, connected and driven by BluetoothBase's coroutines.
	// A ping, tried again after a timeout (as the search pings twice): the stand-in's thread may be late on a loaded machine.
	static PingInfo Ping(SceneRun run, int id, out COMM_RESULT result, bool protocol1 = false, int tries = 3)
	{
		// comm.data holds the last attempt's result and ping the fields of the answer; a failed
		// ping leaves id at -1, as the tests check.
		CoroutineCommResult comm = new CoroutineCommResult();
		PingInfo ping = new PingInfo();
		BluetoothBase line = PlatformPluginsManager.bluetooth;
		// The first try always runs; later ones run only after RX_TIMEOUT. With tries 3, timeout,
		// timeout, success makes three awaits, while a corrupt reply stops at once.
		for (int i = 0; i < tries && (i == 0 || comm.data == COMM_RESULT.RX_TIMEOUT); i++)
			run.Await(protocol1 ? line.PingDxlAsyncOld(comm, id, ping, false) : line.PingDxlAsync(comm, id, ping, false));
		result = comm.data;
		return ping;
	}

	static SceneRun Connected(string link)
	{
		// A plain start scene; the line is opened directly by link, without the dialog.
		SceneRun run = new SceneRun();
		CoroutineBool succeed = new CoroutineBool();
		run.Await(PlatformPluginsManager.Instance.RequestConnectBluetooth(link, succeed));
		Assert.True(succeed.data);
		return run;
	}

	[Fact]
	public void PingTimesOutWithoutAnswerAndFindsADeviceOnlyAtItsBaudRate()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB93", "XL430-W250:1:115200:2", "AX-12A:2:1000000:1"))
		using (SceneRun run = Connected("/dev/ttyUSB93"))
		{
			COMM_RESULT result;
			// The XL430-W250 runs at 115200, so at 57600 it stays silent; one try keeps the wait
			// short.
			PlatformPluginsManager.bluetooth.SetBaudrate(57600);
			Assert.Equal(-1, Ping(run, 1, out result, false, 1).id);
			Assert.Equal(COMM_RESULT.RX_TIMEOUT, result);

			PlatformPluginsManager.bluetooth.SetBaudrate(115200);
			PingInfo ping = Ping(run, 1, out result);
			Assert.Equal(COMM_RESULT.RX_SUCCESS, result);
			Assert.Equal(1060, ping.modelNumber);

			PlatformPluginsManager.bluetooth.SetBaudrate(1000000);
			// The AX-12A speaks protocol 1.0 at 1 Mbps, so it needs the old ping.
			Assert.Equal(12, Ping(run, 2, out result, true).modelNumber);
		}
	}

	[Fact]
	public void CorruptRepliesAndRepliesFromAnotherIdAreNotTakenForTheDevice()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB93", "XL430-W250:1:57600:2", "AX-12A:2:57600:1"))
		using (SceneRun run = Connected("/dev/ttyUSB93"))
		{
			COMM_RESULT result;
			PlatformPluginsManager.bluetooth.SetBaudrate(57600);
			// XOR with 0x5A changes the last byte, so the check fails while the rest of the reply
			// arrives intact.
			bus.Tamper = reply => { reply[reply.Length - 1] ^= 0x5A; return reply; }; // bad CRC (2.0), bad checksum (1.0)
			// A corrupt reply is not retried by Ping and leaves id at -1.
			Assert.Equal(-1, Ping(run, 1, out result).id);
			Assert.Equal(COMM_RESULT.RX_CORRUPT, result);
			Assert.Equal(-1, Ping(run, 2, out result, true).id);
			Assert.Equal(COMM_RESULT.RX_CORRUPT, result);

			// another ID answers first: skipped, the device's own status taken
			bus.Tamper = reply => VirtualBus.Status2(7, VirtualDevice.Error.None, new byte[] { 0x20, 0x04, 46 }).Concat(reply).ToArray();
			PingInfo ping = Ping(run, 1, out result);
			Assert.Equal(COMM_RESULT.RX_SUCCESS, result);
			Assert.Equal(1, ping.id);
		}
	}
}
