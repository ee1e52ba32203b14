/*
 * Drives the start screen through SceneRun scripts of click, dblclick, wait and quit commands, and
 * checks the text dump each step returns. Tests that need state carried from one start to the next
 * open a second SceneRun with keepPrefs and read saved values back through Configuration.GetValue.
 * A test that changes process-wide state (the data path, the thread culture, the console writer)
 * restores it in a finally block. The OK-to-quit case runs the program as a child mono process and
 * feeds it commands on standard input.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The start and the jobs that run from it.
public class StartTests
{
	/// <summary>
	/// Path prefix of the home window's controls, joined with child names to build the targets of
	/// click commands.
	/// </summary>
	const string Home = "ManagerMain/homeWindow/";

	[Fact]
	public void StartShowsLoadingThenTheSupportedProductsAndPreselectsTheRecentOne()
	{
		using (SceneRun run = new SceneRun())
		{
			// Half a second in, the screen still shows the loading text; WaitFor returns a screen
			// once it contains the given text.
			Assert.Contains("Loading UI...", run.Do("wait 0.5").Screen);
			string screen = run.WaitFor("R+ Manager 2.0 Light supports");
			Assert.Contains("titleText: R+ Manager 2.0 Light", screen);
			Assert.Contains("- DYNAMIXEL Series (2.0)", screen);
			// On a fresh start no product is picked, so the description viewer has no label.
			Assert.DoesNotContain("descriptionViewer/label:", screen);
			// Double-clicking row 5 of the all-products list picks it, and the next start begins
			// from that saved pick.
			run.Do("click ManagerMain/messageWindow/okButton", "click " + Home + "allProductButton", "wait 0.2", "dblclick " + Home + "allProductWindow/productList#5");
		}
		// keepPrefs keeps what the first run saved, so this start opens on the all-products list
		// with row 5's description, AX-12A.
		using (SceneRun run = new SceneRun(keepPrefs: true))
		{
			string screen = run.WaitFor("R+ Manager 2.0 Light supports");
			Assert.Contains("[" + Home + "allProductWindow]", screen);
			Assert.Contains("descriptionViewer/label: AX-12A", screen);
		}
	}

	[Fact]
	public void EachHomeTabShowsThePickAndOpensTheProduct()
	{
		using (SceneRun run = new SceneRun())
		{
			run.WaitFor("R+ Manager 2.0 Light supports");
			run.Do("click ManagerMain/messageWindow/okButton");
			// tab, list, row, its description, the product, caution, recovery shown
			var cases = new[] {
				new { tab = "educationKitButton", list = "eductionKitWindow", row = 0, text = "OpenCM9.04\n XL-320", product = "NORSALIO MINI", caution = true, recovery = true },
				new { tab = "dynamixelPlatformButton", list = "dynamixelPlatformWindow", row = 1, text = "AX-12A", product = "DYNAMIXEL Series (1.0)", caution = false, recovery = false },
				new { tab = "allProductButton", list = "allProductWindow", row = 3, text = "XL430-W250", product = "XL430-W250", caution = true, recovery = true } };
			// Each case starts from the home tab (tabList0), opens a tab, waits 0.2 s for its
			// list, selects a row with a single click, then opens it with a double click.
			foreach (var c in cases)
			{
				string row = Home + c.list + "/productList#" + c.row;
				run.Do("click ManagerMain/topWindow/mainTab/tabList0", "click " + Home + c.tab, "wait 0.2", "click " + row);
				// The screen dump indents the continuation lines of a label by four spaces, so a
				// two-line description such as OpenCM9.04 / XL-320 is matched with that indent
				// added.
				Assert.Contains("descriptionViewer/label: " + c.text.Replace("\n", "\n    "), run.Screen);
				string screen = run.Do("dblclick " + row).Screen;
				Assert.Contains("[ManagerMain/managingWindow]", screen);
				// Carriage returns are dropped so the check holds for either line ending.
				Assert.Contains("tabList1/label: Manager\n", screen.Replace("\r", ""));
				Assert.Contains("managementButton/label", screen);
				// Comparing against Contains checks both ways: the recovery button or the caution
				// title must appear when the case expects it and be absent otherwise.
				Assert.Equal(c.recovery, screen.Contains("recoveryButton/label"));
				Assert.Equal(c.caution, screen.Contains("titleText: Caution when connecting XL/XM/XH series to the OpenCM9.04"));
				Assert.Equal(c.product, Configuration.GetValue("recentProduct"));
				// Back on the home tab, the selected-product label must show the product just
				// opened.
				run.Do("click ManagerMain/messageWindow/okButton", "click ManagerMain/topWindow/mainTab/tabList0");
				Assert.Contains("selectedProductLabel: " + c.product, run.Screen);
			}
		}
	}

	[Fact]
	public void FirmwareInformationShowsTheReleaseNotesAndGoesOnWithNothingPicked()
	{
		using (SceneRun run = new SceneRun())
		{
			run.WaitFor("R+ Manager 2.0 Light supports");
			// nothing picked: the handler's exception is logged (as Unity does) and nothing opens
			run.Do("click ManagerMain/messageWindow/okButton", "click " + Home + "firmwareInfoButton1");
			Assert.DoesNotContain("[ManagerMain/messageWindow]", run.Screen);

			// Row 0 of the education kit list holds both the controller and the servo, so the
			// firmware information lists an entry for each.
			run.Do("click " + Home + "eductionKitWindow/productList#0", "click " + Home + "firmwareInfoButton2");
			string screen = run.Screen;
			Assert.Contains("titleText: Firmware Information", screen);
			Assert.Contains("[OpenCM9.04]", screen);
			Assert.Contains("[XL-320]", screen);

			// After switching to row 5 of all products, only that product's entry is listed, and
			// nothing from the previous pick is left.
			run.Do("click ManagerMain/messageWindow/okButton", "click " + Home + "allProductButton", "wait 0.2",
				"click " + Home + "allProductWindow/productList#5", "click " + Home + "firmwareInfoButton3");
			screen = run.Screen;
			Assert.Contains("[AX-12A]", screen);
			Assert.DoesNotContain("[XL-320]", screen);

			// the descriptions read alike under a comma-decimal culture: an angle range written "300.0" is 300
			string data = Path.Combine(Path.GetTempPath(), "rplus-xml"), dataPath = Host.DataPath;
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Host.DataPath points at the Assets folder and the description file is read from the
			// ExternalXml folder beside it, so both are created under the temp folder.
			Directory.CreateDirectory(Path.Combine(data, "Assets"));
			Directory.CreateDirectory(Path.Combine(data, "ExternalXml"));
			File.WriteAllText(Path.Combine(data, "ExternalXml", "XL-320.xml"),
				File.ReadAllText(Path.Combine(dataPath, "../ExternalXml/XL-320.xml")).Replace("AngleRange=\"300\"", "AngleRange=\"300.0\""));
			// The data path and the culture are shared with whatever runs next on this thread, so
			// finally restores both even when the assert fails.
			try
			{
				Host.DataPath = Path.Combine(data, "Assets");
				// In de-DE the dot is the group separator, so a culture-bound parse would read
				// 300.0 as 3000, not 300.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				// A ManagerDataBase on a fresh GameObject reads the copied file.
				Assert.Equal(300f, new GameObject().AddComponent<ManagerDataBase>().FindDescription("XL-320").angleRange);
			}
			finally { Host.DataPath = dataPath; Thread.CurrentThread.CurrentCulture = culture; }
		}
	}

	[Fact]
	public void HotkeysToggleHidesAndShowsTheShortcutLabelsAndIsKept()
	{
		// The F1 shortcut label of the first main tab, which appears on the screen only while
		// hotkeys are on.
		const string shortcut = "mainTab/tabList0/shortcut: F1";
		using (SceneRun run = new SceneRun())
		{
			run.Do("wait 0.1");
			Assert.Contains(shortcut, run.Screen);
			run.Do("click " + Home + "settingButton", "click " + Home + "settingWindow/hotkeys");
			Assert.DoesNotContain(shortcut, run.Screen);
			Assert.Equal("False", Configuration.GetValue("hotkeys"));
		}
		// The next start with kept preferences begins with the labels hidden; toggling again
		// brings them back and saves True, leaving the setting on.
		using (SceneRun run = new SceneRun(keepPrefs: true))
		{
			Assert.DoesNotContain(shortcut, run.Do("wait 0.1").Screen);
			run.Do("click " + Home + "settingButton", "click " + Home + "settingWindow/hotkeys");
			Assert.Contains(shortcut, run.Screen);
			Assert.Equal("True", Configuration.GetValue("hotkeys"));
		}
	}

	[Fact]
	public void AboutButtonsOpenTheHomepageAndSupport()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		using (SceneRun run = new SceneRun())
		{
			run.Do("click " + Home + "aboutButton");
			try
			{
				// Output is redirected only around the two clicks, whose OpenURL lines go to
				// standard output; finally restores the console for later tests.
				Console.SetOut(output);
				run.Do("click " + Home + "aboutWindow/homepageButton", "click " + Home + "aboutWindow/supportButton");
			}
			finally { Console.SetOut(console); }
		}
		Assert.Contains("OpenURL: http://www.vendor.example\n", output.ToString());
		Assert.Contains("OpenURL: http://support.vendor.example\n", output.ToString());
	}

	[Fact]
	public void QuitAsksThenCancelKeepsAndOkEnds()
	{
		using (SceneRun run = new SceneRun())
		{
			// The quit command does not end the run; it first asks in the confirm window.
			string screen = run.Do("quit").Screen;
			Assert.Contains("[ManagerMain/confirmWindow]", screen);
			Assert.Contains("Do you want to quit R+ Manager 2.0 Light?", screen);
			screen = run.Do("click ManagerMain/confirmWindow/cancelButton", "wait 0.3").Screen;
			Assert.DoesNotContain("[ManagerMain/confirmWindow]", screen);
			Assert.False(Host.QuitRequested);
		}
		// OK kills the process: run the start itself, its input kept open (end of input would end it too)
		string home = Path.Combine(Path.GetTempPath(), "rplus-test-home");
		// The child runs the assembly holding Program under mono, with input and output redirected
		// so commands can be written in and the screen read back.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"")
		{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		start.EnvironmentVariables["HOME"] = home;
		using (Process player = Process.Start(start))
		{
			// One write carries four commands: quit opens the confirm window, screen prints it so
			// the question reaches the output, and OK ends the process.
			player.StandardInput.WriteLine("quit\nwait 0.3\nscreen\nclick ManagerMain/confirmWindow/okButton");
			player.StandardInput.Flush();
			// Waits up to 20 s; a child still running then is killed before the assert fails, so
			// no process is left behind.
			bool ended = player.WaitForExit(20000);
			if (!ended)
				player.Kill();
			Assert.True(ended);
			Assert.Contains("Do you want to quit R+ Manager 2.0 Light?", player.StandardOutput.ReadToEnd());
		}
	}
}
