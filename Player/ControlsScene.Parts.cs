/*
 * Builds the "parts" window of the Controls scene and adds two console-driven test components.
 * AddParts wires each behaviour, utility and the Bluetooth transport with the helpers of
 * ManagerScene, before ManagerScene.Finish fills the remaining references and activates the scene.
 * UtilitiesDriver calls the utilities, and BluetoothDriver steps through the transport one call at
 * a time. Both write every outcome to their own "result" label. BluetoothDriver needs Scan before
 * any other call, because Scan is what creates the transport the others use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

// The parts in the Controls scene, in the window "parts": the behaviours, the utilities and the iOS
// Bluetooth transport. What no script of the program calls is driven by the console's "call" (PartsCommands) on the
// part itself, or on the two drivers here (UtilitiesDriver, BluetoothDriver), which call the program's classes as
// their callers would and show what came back in their "result" label.
public static partial class ControlsScene
{
	static partial void AddParts(Transform root)
	{
		Window parts = Part<Window>(root, "parts");
		// Marking the window as opened keeps its children active, since Finish deactivates the
		// children of every window that is not opened.
		ManagerScene.Set(parts, "_isOpened", true);
		Transform p = parts.transform;
		Transform prefabs = ManagerScene.New(p, "prefabs");
		// The holder stays inactive so the pooler templates placed under it never wake or draw
		// themselves.
		prefabs.gameObject.SetActive(false);
		Camera camera = Part<Camera>(p, "partsCamera");
		camera.orthographic = true;
		// Half of 768, the manual height that Managers gives the UI root, so one world unit maps
		// to one UI pixel.
		camera.orthographicSize = 384f;
		camera.transform.localPosition = new Vector3(0f, 0f, -10f);

		// Behaviours
		Part<Spin>(p, "spin");
		SpinWithMouse spinWithMouse = Part<SpinWithMouse>(p, "spinWithMouse");
		spinWithMouse.target = spinWithMouse.transform;
		// The collider lets the object receive the mouse drags that spin it.
		ManagerScene.On<BoxCollider>(spinWithMouse);
		Part<MouseFollower>(p, "mouseFollower").targetCamera = camera;
		Part<RotateCamera>(p, "rotateCamera");
		Part<SelfDestruction>(p, "selfDestruction");
		ManagerScene.On<ChangeColor>(Part<UISprite>(p, "randomColor"));
		// Only this sprite gets a fixed colour; the other ChangeColor keeps the default from
		// Defaults.
		ManagerScene.Set(ManagerScene.On<ChangeColor>(Part<UISprite>(p, "fixedColor")), "_color", Color.red);
		ColorLibrary colors = Part<ColorLibrary>(p, "colorLibrary");
		colors.colorItems = new List<ColorLibrary.ColorItem> { Item("gray", new Color(0.5f, 0.5f, 0.5f)), Item("white", UnityEngine.Color.white),
			Item("green", UnityEngine.Color.green), Item("red", UnityEngine.Color.red) };
		// Every state of the skin names a key of the four colour items above, so each lookup finds
		// a colour.
		colors.colorSkins = new List<ColorLibrary.ColorSkin> { new ColorLibrary.ColorSkin { key = "button", disable = "gray", enable = "white",
			hover = "green", press = "red", selectL = "white", selectR = "white" } };
		ColorBroadcastController broadcast = ManagerScene.On<ColorBroadcastController>(Part<UISprite>(p, "colorSprite"));
		broadcast.broadcastTargets = new List<ColorController> { ManagerScene.On<ColorController>(Part<UILabel>(broadcast.transform, "colorLabel")) };
		UIPercentGaugeBar gauge = Part<UIPercentGaugeBar>(p, "gauge");
		gauge.barBackground = Part<UISprite>(gauge.transform, "barBackground");
		gauge.barBackground.transform.localScale = new Vector3(20f, 110f, 1f);
		gauge.barForeground = Part<UISprite>(gauge.transform, "barForeground");
		gauge.barForegroundOver = Part<UISprite>(gauge.transform, "barForegroundOver");
		gauge.valueLabel = Part<UILabel>(gauge.transform, "valueLabel");
		ManagerScene.Set(gauge, "_measure", "%");
		UITexturePoller poller = Part<UITexturePoller>(p, "texturePoller");
		ManagerScene.Set(poller, "_textureControl", Part<UITexture>(poller.transform, "texture"));
		UIControlGroup group = Part<UIControlGroup>(p, "controlGroup");
		// One inactive and one active item, so the group has both states to handle.
		ManagerScene.New(group.transform, "item0").gameObject.SetActive(false);
		ManagerScene.New(group.transform, "item1");
		UIList3 pooledList = ManagerScene.List(p, "pooledList", new[] { typeof(UILabel) });
		pooledList.maxPoolCount = 4;
		// The starter is given the list whose pool it fills, capped at four rows.
		Part<PoolStarter>(p, "poolStarter").poolingControllers = new UIItemsRootControl[] { pooledList };
		ItemsRootFocuser focuser = Part<ItemsRootFocuser>(p, "focuser");
		ManagerScene.On<Camera>(focuser).enabled = false;
		focuser.effectWindow = Part<Window>(p, "focusWindow");
		focuser.effectWindow.background = Part<UISprite>(focuser.effectWindow.transform, "background");
		SpriteItemPooler sprites = Part<SpriteItemPooler>(p, "spritePooler");
		sprites.prefab = Part<UISprite>(prefabs, "spritePrefab");
		sprites.poolRoot = ManagerScene.New(sprites.transform, "pool");
		sprites.maxPoolCount = 3;
		StateItemPooler states = Part<StateItemPooler>(p, "statePooler");
		states.prefab = Part<UICommonButton>(prefabs, "buttonPrefab");
		states.poolRoot = ManagerScene.New(states.transform, "pool");
		states.maxPoolCount = 2;
		// Need reuses the ViewPortRoot and ScreenResolution that Managers already added, rather
		// than adding second ones.
		Need<ViewPortRoot>(root).mainViewPortIndex = -1;
		ScreenResolution screen = Need<ScreenResolution>(root);
		// This overrides the false that Managers set, so this scene shows the frame rate.
		screen.fpsView = true;
		UITutorial tutorial = Part<UITutorial>(p, "tutorial");
		tutorial.window = Part<Window>(p, "tutorialWindow");
		tutorial.window.background = Part<UISprite>(tutorial.window.transform, "background");
		Part<UILabel>(tutorial.window.transform, "step1").text = "Step 1: connect the controller";
		Part<UILabel>(tutorial.window.transform, "step2").text = "Step 2: search the devices";
		tutorial.standBy = ManagerScene.New(p, "standBy");
		// The AudioSource is ensured before UIAudioManager, which plays the click clip given here.
		Need<AudioSource>(root);
		UIAudioManager audio = Need<UIAudioManager>(root);
		audio.commonButtonSound = new UIAudioManager.SoundOption { clip = new AudioClip { name = "click" }, volume = 1f };
		Part<UICommonButton>(p, "soundButton");

		// Utilities
		Need<Perform>(root);
		Part<WMPlayer>(p, "wmPlayer");
		ResourceManager resources = Part<ResourceManager>(p, "resourceManager");
		string picture = Path.Combine(Path.GetTempPath(), "rplus-parts-picture.png");
		// The picture is rewritten at a fixed temporary path on every build.
		File.WriteAllBytes(picture, Png(16, 8));
		ManagerScene.Set(resources, "_rootPath", Path.GetTempPath());
		// The path is only the file name, so it resolves against the root path set just above.
		ManagerScene.Set(resources, "_texturePathes", new List<ResourceManager.ResourcePath> { new ResourceManager.ResourcePath { key = "picture", path = Path.GetFileName(picture) } });
		UtilitiesDriver utilities = Part<UtilitiesDriver>(p, "utilities");
		utilities.result = Part<UILabel>(utilities.transform, "result");
		// ShowTexture hands its loaded texture to this poller.
		utilities.poller = poller;

		// The iOS Bluetooth transport
		Need<PlatformPluginsManager>(root);
		BluetoothDriver bluetooth = Part<BluetoothDriver>(p, "bluetooth");
		bluetooth.result = Part<UILabel>(bluetooth.transform, "result");
	}

	static T Part<T>(Transform parent, string name) where T : Component
	{
		// Add sends any UIList3 type to List, so a list asked for by Part also gets its panel,
		// rows root and row prefab.
		return (T)ManagerScene.Add(parent, name, typeof(T));
	}

	// The scene's one component of the type (a manager), added on the root if the scene has none.
	static T Need<T>(Transform root) where T : Component
	{
		// The scene stays inactive until Finish, so inactive objects must be included or nothing
		// would be found; the first match in hierarchy order is used.
		T[] found = root.GetComponentsInChildren<T>(true);
		return found.Length > 0 ? found[0] : ManagerScene.On<T>(root);
	}

	static ColorLibrary.ColorItem Item(string key, Color color)
	{
		return new ColorLibrary.ColorItem { key = key, color = color };
	}

	// A PNG's signature and header (what the stand-in's WWW reads the size from).
	static byte[] Png(int width, int height)
	{
		byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
		// The byte cast keeps only the low eight bits, so a width of 300 would be stored as 44;
		// this scene passes 16 and 8.
		png[19] = (byte)width;
		png[23] = (byte)height;
		return png;
	}
}

// Calls the program's utilities as their callers do; each shows (and returns) what came back.
public class UtilitiesDriver : MonoBehaviour
{
	public UILabel result;
	public UITexturePoller poller;
	/// <summary>
	/// Polls the Space key; every press raises the counter, so the first press shows "space 1".
	/// </summary>
	KeyInputProcessor _space;
	int _spaces;

	// A serializable sample for the XML save and load and the deep copy.
	public class Sample
	{
		public string name;
		public int[] values;
		public List<string> tags;
	}

	void Awake()
	{
		_space = new KeyInputProcessor(KeyCode.Space, () => Show("space " + (++_spaces)));
	}

	void Update()
	{
		// The key is checked once per frame, so a press is only seen while this component is
		// enabled.
		_space.CheckPressKey();
	}

	string Show(string text)
	{
		// Returning the text as well lets the console's call print the same outcome that the label
		// shows.
		result.text = text;
		return text;
	}

	public string RunOnMainThread()
	{
		Thread main = Thread.CurrentThread;
		// The worker thread only queues the task, and the comparison with the captured thread
		// decides which message the task later writes.
		Thread worker = new Thread(() => Perform.OnMainThread(new Task(() => Show(Thread.CurrentThread == main ? "ran on the main thread" : "ran on another thread"))));
		worker.Start();
		// Join makes sure the task is queued before "queued" is shown; the task's own message can
		// replace it afterwards.
		worker.Join();
		return Show("queued");
	}

	public string RunCoroutines()
	{
		// The chain logs, waits half a second and then shows its message, while this method
		// returns at once.
		new CoroutineRunner(this).AddLog("coroutines").AddDelay(0.5f).Add(() => Show("coroutines done")).RunCoroutine();
		return Show("coroutines running");
	}

	public string SaveAndLoad(string name)
	{
		string file = Path.Combine(Path.GetTempPath(), "rplus-parts-sample.xml");
		// The same temporary file is overwritten on every call. A round trip of the name "x" would
		// read back as "loaded x 1,2,3 a,b".
		Util.SerializeObject(new Sample { name = name, values = new[] { 1, 2, 3 }, tags = new List<string> { "a", "b" } }, file);
		Sample loaded = Util.DeserializeObjectByFilePath<Sample>(file);
		return Show("loaded " + loaded.name + " " + string.Join(",", Array.ConvertAll(loaded.values, v => v.ToString())) + " " + string.Join(",", loaded.tags.ToArray()));
	}

	public string DeepCopy()
	{
		Sample original = new Sample { name = "original", values = new[] { 1, 2 }, tags = new List<string> { "a" } };
		Sample copy = (Sample)Util.DeepCopy(original);
		// The original is changed after copying. An independent copy still reports 1 and 1 tag,
		// while a shared array and list would report 9 and 2.
		original.values[0] = 9;
		original.tags.Add("b");
		return Show("copy " + copy.name + " " + copy.values[0] + " " + copy.tags.Count + (copy.values != original.values && copy.tags != original.tags ? " (its own)" : " (shared)"));
	}

	public string Calculate(string input)
	{
		return Show(input + " = " + SybeVel.Math.Calculator(input));
	}

	public string Angle(float angle)
	{
		return Show(angle + " -> " + SybeVel.Math.ConvertAngle180(angle) + " / " + SybeVel.Math.ConvertAngle360(angle));
	}

	public string Copy(string text)
	{
		// A typed "\n" of two characters becomes a real line break, so multi-line text can be
		// entered from the console.
		ClipboardHelper.SetText(text.Replace("\\n", "\n"));
		return Show("copied: format " + ClipboardHelper.GetFormat() + ", content " + ClipboardHelper.GetContent());
	}

	public string Paste()
	{
		return Show("pasted: " + ClipboardHelper.GetText());
	}

	public string ShowTexture(string key)
	{
		// The key is checked first, so an unknown key only reports its name.
		if (!ResourceManager.Instance.IsContainsKey(key))
			return Show("no texture " + key);
		Texture2D texture = ResourceManager.Instance.GetTexture(key);
		poller.SetTexture(texture);
		return Show("texture " + key + " " + texture.width + "x" + texture.height);
	}

	// The open and save dialogs' filter (its NULs shown as |).
	public string FileFilter(string extensions)
	{
		// The filter builder is not public, so it is looked up by name through reflection.
		// "xml,txt" reaches it as the two strings "xml" and "txt".
		MethodInfo filter = typeof(DialogHelper).GetMethod("_MakeFilter", BindingFlags.NonPublic | BindingFlags.Static);
		return Show(((string)filter.Invoke(null, new object[] { extensions.Split(',') })).Replace('\0', '|'));
	}

	public string Resize(int width, int height)
	{
		// The false passed here keeps the player windowed.
		Screen.SetResolution(width, height, false);
		return Show("resolution " + width + "x" + height);
	}

	public string ScreenSize()
	{
		return Show("screen " + Screen.width + "x" + Screen.height);
	}
}

// Drives the iOS Bluetooth transport (BluetoothForIOS) as PlatformPluginsManager drives a transport: enable, scan,
// connect, ping and read a DYNAMIXEL, disconnect; each step shows its outcome.
public class BluetoothDriver : MonoBehaviour
{
	public UILabel result;
	BluetoothForIOS _bluetooth;
	string _found;

	void Show(string text)
	{
		result.text = text;
	}

	public void Scan()
	{
		// Later calls keep the same transport, so its connection state carries over between them.
		_bluetooth = _bluetooth ?? new BluetoothForIOS(this);
		// The flag is set only when the reply equals "True"; any other reply leaves it false.
		_bluetooth.SetBluetoothEnable(true, enabled => _bluetooth.isEnabledBluetooth = enabled == bool.TrueString);
		_bluetooth.DoSearchBluetooth(found => { _found = found; Show("found " + found); });
	}

	public void Connect()
	{
		StartCoroutine(_Connect());
	}

	IEnumerator _Connect()
	{
		CoroutineBool succeed = new CoroutineBool();
		Show("connecting");
		// The transport sets succeed; the steps below run only after its coroutine ends.
		yield return StartCoroutine(_bluetooth.DoConnect(BluetoothLEHardwareInterface.PeripheralName, succeed));
		if (succeed.data)
		{
			yield return StartCoroutine(_bluetooth.WaitForInitialized());
			// The shared flag is raised only after initialization has been waited out, and only on
			// success.
			BluetoothBase.IsConnected = true;
		}
		Show(succeed.data ? "connected " + _found : "not connected");
	}

	public void Ping(int id)
	{
		StartCoroutine(_Ping(id));
	}

	IEnumerator _Ping(int id)
	{
		CoroutineCommResult comm = new CoroutineCommResult();
		PingInfo ping = new PingInfo();
		yield return StartCoroutine(_bluetooth.PingDxlAsync(comm, id, ping));
		// The model and firmware are shown only on RX_SUCCESS, because the ping data is not read
		// otherwise.
		Show("ping " + id + ": " + comm.data + (comm.data == COMM_RESULT.RX_SUCCESS ? " model " + ping.modelNumber + " firmware " + ping.firmwareVersion : string.Empty));
	}

	public void Read(int id, int address, int length)
	{
		StartCoroutine(_Read(id, address, length));
	}

	IEnumerator _Read(int id, int address, int length)
	{
		CoroutineCommResult comm = new CoroutineCommResult();
		// The buffer is sized before the call, and its bytes are shown as hyphen-separated hex, so
		// two bytes print like "00-00".
		CoroutineByteArray data = new CoroutineByteArray { data = new byte[length] };
		yield return StartCoroutine(_bluetooth.ReadDxlAsync(comm, id, address, length, data));
		Show("read " + id + " @" + address + ": " + comm.data + " " + BitConverter.ToString(data.data));
	}

	public void Disconnect()
	{
		StartCoroutine(_Disconnect());
	}

	IEnumerator _Disconnect()
	{
		yield return StartCoroutine(_bluetooth.DoDisconnect());
		// The result counts as disconnected only when neither the shared flag nor the transport's
		// own open state remains.
		Show(BluetoothBase.IsConnected || _bluetooth.IsOpen() ? "still connected" : "disconnected");
	}
}
