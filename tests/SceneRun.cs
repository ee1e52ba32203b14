using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A scene built by the start's scene class and driven by the start's console commands, in real time.
public sealed class SceneRun : IDisposable
{
	public readonly GameObject Root;

	public SceneRun(Func<GameObject> build = null, bool keepPrefs = false)
	{
		Host.Reset();
		Context.Menu.Product = null; // a static of the program's, empty in a new process
		string prefs = Path.Combine(Path.GetTempPath(), "rplus-test-prefs.txt");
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
		while (!(screen = Screen).Contains(text) && Program.Now < until)
			Do("wait 0.05");
		return screen;
	}

	// Runs a coroutine of the program's on PlatformPluginsManager, frame by frame, until it ends (10 s at most).
	public void Await(IEnumerator routine)
	{
		bool done = false;
		PlatformPluginsManager.Instance.StartCoroutine(Then(routine, () => done = true));
		for (double until = Program.Now + 10; !done && Program.Now < until;)
			Do("wait 0.01");
		Assert.True(done);
	}

	static IEnumerator Then(IEnumerator routine, Action end)
	{
		yield return PlatformPluginsManager.Instance.StartCoroutine(routine);
		end();
	}

	public string Screen { get { return Program.Screen(Root); } }

	public GameObject Find(string path) { return Program.Find(Root, path); }

	public void Dispose() { Host.Reset(); }
}
