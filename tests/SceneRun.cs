using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A scene built by the start's scene class and driven by the start's console commands, in real time.
public sealed class SceneRun : IDisposable
{
	/// <summary>
	/// Ends with "/" so it prefixes the paths of the dialog's children; a window's own line in the
	/// screen ends with "]" instead.
	/// </summary>
	public const string Dialog = "ManagerMain/managingWindow/dialogFrameWindow/";
	/// <summary>
	/// Looked up once and shared by every bus the tests start.
	/// </summary>
	static readonly string Xml = BusProgram.FindXmlFolder();

	public readonly GameObject Root;

	public SceneRun(Func<GameObject> build = null, bool keepPrefs = false)
	{
		// Resets the host state left from a previous run before the scene is built.
		Host.Reset();
		Context.Menu.Product = null; // a static of the program's, empty in a new process
		string prefs = Path.Combine(Path.GetTempPath(), "rplus-test-prefs.txt");
		// Without keepPrefs each run starts with no saved settings, such as the recent device or
		// the chosen baud rates.
		if (!keepPrefs && File.Exists(prefs))
			File.Delete(prefs);
		Host.PlayerPrefsPath = prefs;
		Root = (build ?? ManagerScene.Build)();
	}

	// Runs console commands as the start reads them, each waiting as long as it asks.
	public SceneRun Do(params string[] lines)
	{
		foreach (string line in lines)
		{
			// Run returns the time the command waits until. do-while runs at least one frame even
			// when the command asks for no wait.
			double until = Program.Run(Root, line);
			do Program.Frame(); while (Program.Now < until);
		}
		return this;
	}

	// Runs frames until the screen shows the text (or the time is up); returns the screen.
	public string WaitFor(string text, double seconds = 10)
	{
		double until = Program.Now + seconds;
		string screen;
		// The screen is read before the time check, so the last screen is returned on a timeout
		// too, and callers' asserts show it.
		while (!(screen = Screen).Contains(text) && Program.Now < until)
			Do("wait 0.05");
		return screen;
	}

	// Runs a coroutine of the program's on PlatformPluginsManager, frame by frame, until it ends (10 s at most).
	public void Await(IEnumerator routine)
	{
		bool done = false;
		PlatformPluginsManager.Instance.StartCoroutine(Then(routine, () => done = true));
		// After 10 s the loop stops and Assert.True(done) fails the test.
		for (double until = Program.Now + 10; !done && Program.Now < until;)
			Do("wait 0.01");
		Assert.True(done);
	}

	static IEnumerator Then(IEnumerator routine, Action end)
	{
		// Yielding the started coroutine holds Then until routine ends, and only then calls end.
		yield return PlatformPluginsManager.Instance.StartCoroutine(routine);
		end();
	}

	// The device stand-in's bus of the devices ("MODEL:ID:BAUD:PROTOCOL[:FIRMWARE][:loader]") on its own link, in-process.
	public static VirtualBus Bus(string link, params string[] devices)
	{
		VirtualBus bus = new VirtualBus(link, devices.Select(d => BusProgram.Parse(Xml, d)));
		bus.Start();
		return bus;
	}

	// From the start: opens the product (its row on the All tab) and presses the managing window's function button.
	public static SceneRun OpenProduct(int product, string button)
	{
		SceneRun run = new SceneRun();
		run.WaitFor("R+ Manager 2.0 Light supports");
		// The product number is its row on the All tab. The second OK closes the message that
		// opening a product shows.
		return run.Do("click ManagerMain/messageWindow/okButton", "click ManagerMain/homeWindow/allProductButton", "wait 0.1",
			"dblclick ManagerMain/homeWindow/allProductWindow/productList#" + product, "wait 0.1", "click ManagerMain/messageWindow/okButton",
			"click ManagerMain/managingWindow/functionButtons/" + button, "wait 0.1");
	}

	// The port step's row of the line's port (-1 when not listed).
	public int PortRow(string link)
	{
		// Column 1 holds the kind, a newline, then the path, as in "Serial Port\n/dev/ttyUSB91".
		// Ending with "\n" + link matches only the whole path.
		return Find(Dialog + "portWindow").GetComponent<DialogPortWindow>().portList.items.FindIndex(r => r.GetData<string>(1).EndsWith("\n" + link));
	}

	// Next to the port step, then the line's port picked and Next (connects).
	public SceneRun ToPort(string link)
	{
		Do("click " + Dialog + "nextButton1");
		// Waits until the list's first row is filled before picking from it.
		WaitFor("portList#0/column1");
		return Do("click " + Dialog + "portWindow/portList#" + PortRow(link), "click " + Dialog + "nextButton1");
	}

	// At the baud rate step: searches 57600 bps only (or the Basic set), then Next.
	public SceneRun Search(bool basic = false)
	{
		WaitFor("/baudrateWindow]");
		if (!basic)
			Do("click " + Dialog + "baudrateWindow/baudrateButtons3");
		Do("click " + Dialog + "nextButton1");
		// A search may take up to 20 s.
		WaitFor("Search complete.", 20);
		return Do("wait 0.2", "click " + Dialog + "nextButton1");
	}

	public string Screen { get { return Program.Screen(Root); } }

	public GameObject Find(string path) { return Program.Find(Root, path); }

	/// <summary>
	/// Host.Reset is all the cleanup here; the constructor resets again as well.
	/// </summary>
	public void Dispose() { Host.Reset(); }
}
