using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Firmware update and recovery from the start, against the device stand-in's bootloader in-process on its own
// links (/dev/ttyUSB98-99), and the rules they rest on.
public class FirmwareTests
{
	const string Dialog = SceneRun.Dialog;

	// Update & Test with "All" to the update step, searching 57600 bps (and 1 Mbps).
	static SceneRun ToUpdate(string link, bool both = false)
	{
		// Row 0 is "All". Passing true also searches 1 Mbps.
		SceneRun run = SceneRun.OpenProduct(0, "managementButton").ToPort(link).Search(both);
		run.WaitFor("A newer firmware is available");
		return run;
	}

	[Fact]
	public void UpdateNowEntersEachLoaderWritesTheImageAndRestoresBaudRateAndProtocol()
	{
		// Each device is model:ID:baud rate:protocol:firmware version. The servo at 1 Mbps and
		// protocol 1 is only found by the 1 Mbps search.
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB98", "OpenCM9.04:200:57600:2:14", "XL430-W250:4:1000000:1:38", "XL-320:5:57600:2:21"))
		using (SceneRun run = ToUpdate("/dev/ttyUSB98", true))
		{
			run.Do("click " + Dialog + "nextButton1");
			string log = run.WaitFor("The firmware was installed.", 40);
			Assert.Contains("▶ OpenCM9.04  ID[200] Update in progress...\n        ▶ OpenCM9.04  ID[200] Update is complete.", log);
			Assert.Contains("▶ XL430-W250  ID[4] Update in progress...\n        ▶ XL430-W250  ID[4] Update is complete.", log);
			Assert.Contains("▶ XL-320  ID[5] Update in progress...\n        ▶ XL-320  ID[5] Update is complete.", log); // in 128-byte blocks
			VirtualDevice controller = bus.Devices[0], servo = bus.Devices[1];
			// Versions 14, 38 and 21 become 16, 46 and 22.
			Assert.Equal(new[] { 16, 46, 22 }, bus.Devices.Select(d => d.FirmwareVersion));
			Assert.False(controller.InBoot || servo.InBoot);
			Assert.Equal(new[] { 1, 1000000 }, new[] { servo.Protocol, servo.Baudrate }); // back as found (1 Mbps: behind the controller)
			Assert.Equal(0, servo["Torque Enable"]);
		}
	}

	// The device runs the image that the program sent: a release's file that holds V44 leaves the servo at 44.
	[Fact]
	public void TheVersionAfterAnUpdateIsTheSentImages()
	{
		// The data path is kept so the finally block can put it back for later tests.
		string data = Path.Combine(Path.GetTempPath(), "rplus-data"), dataPath = Host.DataPath;
		Directory.CreateDirectory(Path.Combine(data, "Assets"));
		Directory.CreateDirectory(Path.Combine(data, "ExternalBin"));
		// The file name says v46 while its contents say V44.
		File.WriteAllText(Path.Combine(data, "ExternalBin", "XL430-W250_v46.bin"), "ROBOTIS placeholder firmware XL430-W250 V44\n");
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB98", "XL430-W250:4:57600:2:38"))
		using (SceneRun run = ToUpdate("/dev/ttyUSB98"))
		{
			try
			{
				// ExternalBin sits beside this Assets folder.
				Host.DataPath = Path.Combine(data, "Assets");
				run.Do("click " + Dialog + "nextButton1");
				run.WaitFor("The firmware was installed.", 20);
				Assert.Equal(44, bus.Devices[0].FirmwareVersion);
			}
			finally { Host.DataPath = dataPath; }
		}
	}

	[Fact]
	public void ALoaderThatNeverAnswersFailsTheUpdateAndUpdateLaterGoesToTheTestStep()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB98", "XL-320:1:57600:2:21")) // above the minimum version: may wait
		using (SceneRun run = ToUpdate("/dev/ttyUSB98"))
		{
			// Replies that start with 0xFF pass through, and every other reply is emptied.
			bus.Tamper = reply => reply.Length > 0 && reply[0] == 0xFF ? reply : new byte[0]; // packets answered, the loader's text lost
			run.Do("click " + Dialog + "nextButton1");
			string screen = run.WaitFor("The firmware could not be installed.", 20);
			Assert.Contains("The firmware could not be installed.", screen);
			Assert.Contains("Update Now", run.WaitFor("Update Now", 2)); // back to the update step
			Assert.EndsWith("▶ XL-320  ID[1] Update in progress...\n    ▶ XL-320  ID[1] Update failed.",
				run.Find(Dialog + "progressWindow").GetComponent<DialogProgressWindow>().messageViewer.Text);
			// A failed update leaves version 21.
			Assert.Equal(21, bus.Devices[0].FirmwareVersion);

			bus.Tamper = null;
			lock (bus.Devices) bus.Devices[0].InLoader = false; // turned off and on
			// nextButton2 is Update Later, which leads to the test step.
			run.Do("click " + Dialog + "nextButton2");
			Assert.Contains("controlItemList#0/column2", run.WaitFor("controlItemList#0/column2"));
		}
	}

	// Firmware Recovery of the product (row of "All"): its first caution, the port, its second caution while the loader is searched.
	static SceneRun ToSecondCaution(int product, string link)
	{
		SceneRun run = SceneRun.OpenProduct(product, "recoveryButton").Do("click " + Dialog + "nextButton1", "wait 0.2", "click " + Dialog + "nextButton1", "wait 0.2");
		Assert.Contains("● Before recovering the controller (OpenCM9.04)", run.Screen);
		return run.ToPort(link);
	}

	[Fact]
	public void RecoveryFindsTheControllersLoaderShowsBothVersionsAndRestoresIt()
	{
		// The trailing "loader" puts the device in its loader from the start.
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB98", "OpenCM9.04:200:57600:2:14:loader"))
		using (SceneRun run = ToSecondCaution(1, "/dev/ttyUSB98"))
		{
			Assert.Contains("The boot loader was found.", run.WaitFor("The boot loader was found."));
			Assert.Contains("noticeLabel: Keep the USB cable connected", run.WaitFor("noticeLabel: Keep", 2)); // it blinks
			run.Do("click " + Dialog + "nextButton1", "wait 0.3");
			string versions = run.Screen;
			// Both the loader's version (1.00) and the image's version (16) are shown.
			Assert.Contains("- OpenCM9.04 (Boot loader)\n    \n    \n    ● Version\n    \n      - 1.00", versions);
			Assert.Contains("- OpenCM9.04\n    \n    \n    ● Version\n    \n      - 16", versions);
			run.Do("click " + Dialog + "nextButton1");
			Assert.Contains("The firmware was installed.", run.WaitFor("The firmware was installed.", 20));
			Assert.Equal(16, bus.Devices[0].FirmwareVersion);
			Assert.False(bus.Devices[0].InLoader);
			// the notice goes with the recovery: Update & Test's message after it has none
			run.Do("click " + Dialog + "nextButton1", "wait 0.2", "click ManagerMain/managingWindow/functionButtons/managementButton", "wait 0.2")
				.ToPort("/dev/ttyUSB98").Search();
			Assert.Contains("OpenCM9.04 is up to date", run.WaitFor("is up to date"));
			Assert.DoesNotContain("Keep the USB cable connected", run.Screen);
		}
	}

	[Fact]
	public void RecoveryWithoutALoaderGoesBackAndALoaderOfAnotherNameIsRefused()
	{
		using (VirtualBus bus = SceneRun.Bus("/dev/ttyUSB98", "OpenCM9.04:200:57600:2"))
		using (SceneRun run = ToSecondCaution(1, "/dev/ttyUSB98"))
		{
			Assert.Contains("The boot loader was not found.", run.WaitFor("The boot loader was not found."));
			run.WaitFor("/portWindow]", 2);
			lock (bus.Devices)
			{
				bus.Devices[0].InLoader = true;
				// A loader named CM-530 does not match the OpenCM9.04 product.
				bus.Devices[0].BootloaderName = "CM-530";
			}
			run.Do("click " + Dialog + "nextButton1");
			run.WaitFor("The boot loader was found.");
			run.Do("click " + Dialog + "nextButton1", "wait 0.3");
			Assert.Contains("- CM-530 (Boot loader)", run.Screen);
			Assert.Contains("The boot loader does not match the selected product.", run.WaitFor("does not match"));
		}
	}

	[Fact]
	public void SelfCheckAndCalibrationSayComingSoon()
	{
		using (SceneRun run = SceneRun.OpenProduct(1, "managementButton").Do("click " + Dialog + "cancelButton", "click ManagerMain/confirmWindow/okButton", "wait 0.3"))
		{
			ManagingWindow managing = run.Find("ManagerMain/managingWindow").GetComponent<ManagingWindow>();
			// the program disables both buttons for every product (RepoisiteFunctionButton): their handlers run them
			foreach (UICommonButton button in new[] { managing.selfChecklistButton, managing.calibrationButton })
			{
				button.onClick();
				Assert.Contains("This function is coming soon.", run.Do("wait 0.2").Screen);
				run.Do("click " + Dialog + "nextButton1", "wait 0.3");
				// Closing the notice leaves no dialog frame open.
				Assert.DoesNotContain("dialogFrameWindow]", run.Screen);
			}
		}
	}
}
