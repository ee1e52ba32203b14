/*
 * Builds small scenes (View3DScene, GraphScene, ControlsScene), drives their parts through
 * SceneRun's console commands and checks the resulting transforms, labels and states. The later
 * tests call static helpers such as SybeVel.Math, Util.DeepCopy and KeyInputProcessor directly,
 * with worked inputs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Xunit;

// The 3D view, the graph, the behaviours, the utilities and the iOS Bluetooth transport, each through the
// console in its scene; then the rules they rest on.
public class PartsTests
{
	const string Parts = "Controls/parts/";

	/// <summary>
	/// Reads a label's text by its scene path; a path that is not found throws when GetComponent is
	/// called on the null result.
	/// </summary>
	static string Text(SceneRun run, string path) { return run.Find(path).GetComponent<UILabel>().text; }

	[Fact]
	public void View3DOrbitsZoomsAndSwitchesViewPortsAndLowEndMode()
	{
		using (SceneRun run = new SceneRun(View3DScene.Build).Do("wait 0.2"))
		{
			Transform camera = run.Find("View3D/camera3D").transform, model = run.Find("View3D/object3D/model").transform;
			Camera camera3D = camera.GetComponent<Camera>();
			Assert.Equal(0.59f, camera3D.rect.width, 2); // the virtual viewport's 600 of the 1024 pixels
			Vector3 before = camera.position;
			// A right-drag by 100, 0 orbits the camera, so its position must change.
			run.Do("rdrag 100 0", "wait 0.1");
			Assert.NotEqual(before, camera.position);
			float far = Vector3.Distance(camera.position, model.parent.position);
			Assert.True(Mathf.Abs(camera3D.WorldToViewportPoint(model.parent.position).x - 0.5f) < 0.01f); // it looks at the model
			Assert.NotEqual(Vector3.zero, run.Find("View3D/bilboards/bilboard0/label").transform.localPosition); // the billboard followed
			run.Do("wheel 0.5", "wait 0.1");
			Assert.True(Vector3.Distance(camera.position, model.parent.position) < far);

			// Opening viewPort1 closes viewPort0, and low-end mode turns off the 3D camera and
			// shows the low-end label, as the next asserts check.
			run.Do("call View3D/viewPortRoot/viewPort1 Open", "call View3D/root3D SetLowEndMode true");
			Assert.False(run.Find("View3D/viewPortRoot/viewPort0").GetComponent<Window>().IsOpened);
			Assert.False(camera.gameObject.activeSelf);
			Assert.True(run.Find("View3D/root3D/lowEndLabel").GetComponent<UILabel>().enabled);
			Assert.False(run.Find("View3D/autoDisable/item0").activeSelf); // outside the corners
			Assert.True(run.Find("View3D/autoDisable/item3").activeSelf);
			run.Find("View3D/autoDisable/item3").transform.localPosition = new Vector3(0f, 300f, 0f); // within x, above
			run.Do("call View3D/autoDisable Reposition");
			Assert.False(run.Find("View3D/autoDisable/item3").activeSelf);

			// a model on a layer that neither 3D camera has: its billboard stays where it is
			Transform label = run.Find("View3D/bilboards/bilboard0/label").transform;
			Vector3 at = label.localPosition;
			model.gameObject.layer = 8;
			label.GetComponent<UI3DLabel>().Reposite();
			Assert.Equal(at, label.localPosition);
		}
	}

	[Fact]
	public void GraphRedrawKeepsOnePointPerValue()
	{
		using (SceneRun run = new SceneRun(GraphScene.Build).Do("wait 0.2", "call Graph/graphSample/graph0 Redraw"))
		{
			Transform graph = run.Find("Graph/graphSample/graph0").transform;
			// Redraw makes one child per value: 20 here.
			Assert.Equal(20, graph.childCount);
			// a point taken from the middle leaves no gap: the segments stay one step apart
			run.Do("call Graph/graphSample/graph0 RemoveDataAndPoint 5");
			// Each neighbour pair must sit exactly 1 apart in x (to 3 decimals), so after removing
			// index 5 the later points shifted left instead of leaving a 2-wide step.
			for (int i = 1; i < graph.childCount; ++i)
				Assert.Equal(1f, graph.GetChild(i).localPosition.x - graph.GetChild(i - 1).localPosition.x, 3);
		}
	}

	[Fact]
	public void BehavioursRespondToTheirInputAndCalls()
	{
		using (SceneRun run = new SceneRun(ControlsScene.Build).Do("wait 0.3"))
		{
			// selfDestruction is gone after the 0.3 s wait, so it destroyed itself within that
			// time.
			Assert.Null(run.Find(Parts + "selfDestruction"));
			Assert.NotEqual(Quaternion.identity, run.Find(Parts + "spin").transform.rotation);
			run.Do("click " + Parts + "soundButton", "call " + Parts + "gauge SetPercentGauge 105",
				"call " + Parts + "colorSprite SetSkinColor button 2", "call " + Parts + "tutorial OpenByName step2");
			Assert.Equal("click", run.Find("Controls").GetComponent<AudioSource>().playedOneShots[0].name);
			Assert.Equal("Out of***Memory", Text(run, Parts + "gauge/valueLabel"));
			// The expression works out to 5, the amount by which 105 passes 100.
			Assert.Equal(110f * 5f / 110f, run.Find(Parts + "gauge/barForegroundOver").transform.localScale.y, 3);
			Assert.Equal(Color.green, run.Find(Parts + "colorSprite/colorLabel").GetComponent<UILabel>().color);
			Assert.True(run.Find(Parts + "tutorialWindow/step2").activeInHierarchy);
			Assert.NotNull(run.Find(Parts + "standBy/step1"));
			run.Do("call " + Parts + "utilities Resize 700 600", "wait 0.1");
			Assert.Equal(800, Screen.width); // the desktop's minimum width (4:3)
		}
	}

	[Fact]
	public void UtilitiesRunOnTheMainThreadInTurnAndThroughFiles()
	{
		using (SceneRun run = new SceneRun(ControlsScene.Build).Do("wait 0.3"))
		{
			string result = Parts + "utilities/result";
			// Each utilities call writes its outcome into the result label, which the asserts read
			// back.
			run.Do("call " + Parts + "utilities RunOnMainThread", "wait 0.1");
			Assert.Equal("ran on the main thread", Text(run, result));
			run.Do("call " + Parts + "utilities RunCoroutines");
			Assert.Equal("coroutines running", Text(run, result));
			// 0.7 s lets the coroutines finish; before that the label still says running.
			run.Do("wait 0.7");
			Assert.Equal("coroutines done", Text(run, result));
			run.Do("call " + Parts + "utilities SaveAndLoad sample");
			Assert.Equal("loaded sample 1,2,3 a,b", Text(run, result));
			run.Do("call " + Parts + "utilities ShowTexture picture");
			Assert.Equal(16, run.Find(Parts + "texturePoller/texture").GetComponent<UITexture>().mainTexture.width);
			run.Do("call " + Parts + "utilities FileFilter tsk,txt");
			// Each extension becomes an "X Files (*.X)|*.X|" pair, trailing bar included.
			Assert.Equal("tsk Files (*.tsk)|*.tsk|txt Files (*.txt)|*.txt|", Text(run, result));
			run.Do("call " + Parts + "utilities Copy format\\ncontent");
			Assert.Equal("copied: format format, content content", Text(run, result));

			// wmplayer.exe by its bare name: found in the current directory, the checkout's root where the start runs
			string directory = System.Environment.CurrentDirectory;
			// Two levels above Application.dataPath is taken as the checkout root.
			System.Environment.CurrentDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, "../.."));
			WMPlayer player = run.Find(Parts + "wmPlayer").GetComponent<WMPlayer>();
			player.PlayExternalAudio(string.Empty); // no file: nothing to play, nor to stop at the next play
			run.Do("call " + Parts + "wmPlayer PlayExternalAudio /tmp/song.wav");
			// Restored right after the play starts, so later code sees the usual directory.
			System.Environment.CurrentDirectory = directory;
			// The process is private to WMPlayer and read through reflection by its field name.
			Process process = (Process)typeof(WMPlayer).GetField("_wmPlayerProcess", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(player);
			Assert.False(process.HasExited);
			process = Process.GetProcessById(process.Id); // the player releases its own at the stop
			run.Do("call " + Parts + "wmPlayer StopExternalAudio");
			Assert.True(process.WaitForExit(5000));
		}
	}

	[Fact]
	public void BluetoothForIOSScansConnectsPingsReadsAndDisconnects()
	{
		using (SceneRun run = new SceneRun(ControlsScene.Build).Do("wait 0.3"))
		{
			string driver = Parts + "bluetooth", result = driver + "/result";
			run.Do("call " + driver + " Scan", "call " + driver + " Connect");
			// Scan and Connect finish asynchronously; up to 6 s is allowed for the connected text.
			Assert.Contains("result: connected BT-410", run.WaitFor("connected BT-410", 6));
			run.Do("call " + driver + " Ping 1", "wait 0.3");
			Assert.Equal("ping 1: RX_SUCCESS model 1060 firmware 46", Text(run, result));
			run.Do("call " + driver + " Read 1 0 2", "wait 0.3");
			Assert.Equal("read 1 @0: RX_SUCCESS 24-04", Text(run, result));
			// ID 7 gets no answer, so the ping ends as RX_TIMEOUT; the longer 0.6 s wait leaves
			// room for that timeout.
			run.Do("call " + driver + " Ping 7", "wait 0.6");
			Assert.Equal("ping 7: RX_TIMEOUT", Text(run, result));
			run.Do("call " + driver + " Disconnect", "wait 1.3");
			Assert.Equal("disconnected", Text(run, result));
		}
	}

	[Fact]
	public void CalculatorAddsEachTermWithTheSignsBeforeIt()
	{
		// Each term adds with the signs before it: 10 + (-3) + (-2) = 5, and in "3--2" the two
		// minuses make +2, so 3 + 2 = 5.
		Assert.Equal(5, SybeVel.Math.Calculator("10+-3-2"));
		Assert.Equal(-3, SybeVel.Math.Calculator("-1+-2"));
		Assert.Equal(5, SybeVel.Math.Calculator("3--2"));
	}

	[Fact]
	public void AnglesWrapToHalfOpenRanges()
	{
		// ConvertAngle180 maps into (-180, 180]: -190 + 360 = 170, -180 becomes 180, and 550 - 720
		// = -170.
		Assert.Equal(170f, SybeVel.Math.ConvertAngle180(-190f));
		Assert.Equal(180f, SybeVel.Math.ConvertAngle180(-180f));
		Assert.Equal(-170f, SybeVel.Math.ConvertAngle180(550f));
		// ConvertAngle360 maps into [0, 360): -10 + 360 = 350, and 720 wraps to 0.
		Assert.Equal(350f, SybeVel.Math.ConvertAngle360(-10f));
		Assert.Equal(0f, SybeVel.Math.ConvertAngle360(720f));
	}

	/// <summary>
	/// A test type for DeepCopy: public fields, an array, a list of nodes, and a private field
	/// reached only through a property.
	/// </summary>
	public class Node
	{
		public string name;
		public int[] values;
		public List<Node> children = new List<Node>();
		Node _hidden;
		public Node Hidden { get { return _hidden; } set { _hidden = value; } }
	}

	/// <summary>
	/// Adds nothing of its own, so copying it must reach the private field declared in Node.
	/// </summary>
	public class Leaf : Node { }

	[Fact]
	public void DeepCopyCopiesArraysListsAndPrivateFields()
	{
		Node original = new Node { name = "a", values = new[] { 1, 2 }, Hidden = new Node { name = "h" } };
		original.children.Add(new Node { name = "c" });
		Node copy = (Node)Util.DeepCopy(original);
		// Changing the original after the copy would show through any array, list or node that the
		// copy shared.
		original.values[0] = 9;
		original.children[0].name = "changed";
		original.Hidden.name = "changed";
		Assert.Equal(new[] { 1, 2 }, copy.values);
		Assert.Equal("c", copy.children[0].name);
		Assert.Equal("h", copy.Hidden.name);
		// Hidden never had values set, and the copy keeps that null.
		Assert.Null(copy.Hidden.values);
		// a derived class: its base's private fields too
		Assert.Equal("h", ((Node)Util.DeepCopy(new Leaf { Hidden = new Node { name = "h" } })).Hidden.name);
	}

	[Fact]
	public void KeyRepeatsAfterHalfASecondEveryTwentieth()
	{
		// Host holds static key and time state; resetting it before and after keeps this test's
		// input apart from the others.
		Host.Reset();
		int count = 0;
		KeyInputProcessor key = new KeyInputProcessor(KeyCode.Space, () => ++count);
		Host.KeyDown(KeyCode.Space);
		Host.Frame(0.1f);
		// CheckPressKey polls once per frame; the first frame after the key down fires the action
		// once.
		key.CheckPressKey();
		Assert.Equal(1, count); // the press
		for (int i = 0; i < 4; ++i) { Host.Frame(0.1f); key.CheckPressKey(); }
		Assert.Equal(1, count); // 0.4 s held: no repeat yet
		// Held time from the first check goes from 0.4 to 0.55 s, past the 0.5 s delay, giving the
		// first repeat; the next 0.05 s frame gives another.
		Host.Frame(0.15f); key.CheckPressKey();
		Assert.Equal(2, count); // past 0.5 s: a repeat, then one each 0.05 s
		Host.Frame(0.05f); key.CheckPressKey();
		Assert.Equal(3, count);
		Host.KeyUp(KeyCode.Space);
		Host.Frame(0.1f); key.CheckPressKey();
		Host.Frame(0.1f); key.CheckPressKey();
		Assert.Equal(3, count);
		Host.Reset();
	}
}
