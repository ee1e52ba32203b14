using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: loads a scene (ManagerMain's by default) and runs the frame loop in real time, reading commands
/// from standard input between frames, one a line (end of input ends the program):
///   click PATH | dblclick PATH | type PATH TEXT | key [MODIFIER+]KEYCODE | wait SECONDS | screen | quit
///   rclick PATH (right button) | hold KEYCODE / release KEYCODE (a key held across commands, e.g. LeftShift for a Shift-click)
///   scroll PATH DELTA (the wheel over it) | drag PATH DX DY (press, hold, move by DX DY pixels, release) | hover PATH
/// PATH names objects from the scene's root ("ManagerMain/homeWindow/firmwareInfoButton1"); a list's row is
/// the list's path, '#' and the row's index ("ManagerMain/homeWindow/allProductWindow/productList#2").
/// </summary>
public static class Program
{
	static readonly Dictionary<string, Func<GameObject>> _scenes = new Dictionary<string, Func<GameObject>> { { "ManagerMain", ManagerScene.Build }, { "Controls", ControlsScene.Build },
		{ "View3D", View3DScene.Build }, { "Graph", GraphScene.Build } };
	/// <summary>
	/// Commands read by the input thread, in order; a null marks the end of input.
	/// </summary>
	static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
	static readonly Stopwatch _clock = Stopwatch.StartNew();
	static double _lastFrame;

	public static int Main(string[] args)
	{
		string scene = args.Length > 0 ? args[0] : "ManagerMain";
		if (!_scenes.ContainsKey(scene))
		{
			Console.Error.WriteLine("No scene " + scene + ". Scenes: " + string.Join(", ", _scenes.Keys));
			return 1;
		}
		Host.DataPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/Assets"));
		GameObject root = _scenes[scene]();

		// ReadLine blocks, so input is read on its own thread and frames keep coming while no
		// command is pending.
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				_lines.Enqueue(line);
			_lines.Enqueue(null);
		});
		// A background thread does not keep the process alive once the main loop exits.
		reader.IsBackground = true;
		reader.Start();

		double waitUntil = 0;
		while (true)
		{
			string line;
			// Queued commands run back to back until a wait holds them back; between them there is
			// no frame beyond those a command makes itself.
			while (_clock.Elapsed.TotalSeconds >= waitUntil && _lines.TryDequeue(out line))
			{
				if (line == null)
					Environment.Exit(0);
				// Every command but wait returns 0, which the clock has always passed.
				waitUntil = Run(root, line.Trim());
			}
			Frame();
			if (Host.QuitRequested)
				Environment.Exit(0);
		}
	}

	// One frame of the player loop, its delta the real time since the last one; frames come at most 60 a second, as the
	// program asks (Application.targetFrameRate; its reads count time in frames) and as the tests' device stand-in needs the CPU.
	public static void Frame()
	{
		// Sleeps out the rest of 1/60 s since the last frame: last frame at 2.000 s and now 2.010
		// s, it sleeps about 0.0067 s.
		double sleep = _lastFrame + 1.0 / 60 - _clock.Elapsed.TotalSeconds;
		if (sleep > 0)
			Thread.Sleep(TimeSpan.FromSeconds(sleep));
		double now = _clock.Elapsed.TotalSeconds;
		// The delta is the real time, so it exceeds 1/60 s when a command or a frame ran long.
		Host.Frame((float)(now - _lastFrame));
		_lastFrame = now;
	}

	public static double Now { get { return _clock.Elapsed.TotalSeconds; } }

	// Runs a command; returns the time until which the next one waits.
	public static double Run(GameObject root, string line)
	{
		// At most three words, the last keeping its spaces, so type's TEXT and drag's "DX DY"
		// arrive whole.
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return 0;
		GameObject target = null;
		// These commands need an object; an unknown path prints a note and runs nothing.
		if (words[0] == "click" || words[0] == "dblclick" || words[0] == "type" || words[0] == "rclick" || words[0] == "scroll" || words[0] == "drag" || words[0] == "hover")
		{
			target = words.Length > 1 ? Find(root, words[1]) : null;
			if (target == null)
			{
				Console.WriteLine("! no object " + (words.Length > 1 ? words[1] : string.Empty));
				return 0;
			}
		}
		switch (words[0])
		{
			case "click":
			case "dblclick":
			case "type":
			case "rclick":
				// the pointer over the object, the button pressed and released; NGUI sends the press, release and click(s)
				int button = words[0] == "rclick" ? 1 : 0;
				UICamera.Hover(target, true);
				Host.MouseButton(button, true);
				// A frame between press and release, so each is seen in a frame of its own.
				Frame();
				Host.MouseButton(button, false);
				Frame();
				if (words[0] == "dblclick")
					UICamera.DoubleClick(target);
				else
					UICamera.Click(target);
				Frame();
				if (words[0] != "type")
					break;
				// The text goes in only after the click's frames.
				Host.Type(words.Length > 2 ? words[2] : string.Empty);
				Frame();
				break;
			case "key":
				List<KeyCode> keys = new List<KeyCode>();
				foreach (string name in (words.Length > 1 ? words[1] : string.Empty).Split('+'))
				{
					// Names are case-insensitive; one unknown name stops the command before any
					// key goes down.
					try { keys.Add((KeyCode)Enum.Parse(typeof(KeyCode), name, true)); }
					catch (ArgumentException) { Console.WriteLine("! no key " + name); return 0; }
				}
				// Down in the order written, up in reverse, so modifiers wrap the key:
				// "LeftControl+C" is Ctrl down, C down, C up, Ctrl up.
				foreach (KeyCode key in keys)
					Host.KeyDown(key);
				Frame();
				for (int i = keys.Count - 1; i >= 0; --i)
					Host.KeyUp(keys[i]);
				Frame();
				break;
			case "hold":
			case "release":
				KeyCode held;
				if (words.Length < 2 || !Enum.TryParse(words[1], true, out held))
				{
					Console.WriteLine("! no key " + (words.Length > 1 ? words[1] : string.Empty));
					return 0;
				}
				if (words[0] == "hold")
					Host.KeyDown(held);
				else
					Host.KeyUp(held);
				Frame();
				break;
			case "scroll":
				float amount = 0f;
				// Without DELTA the wheel moves by 0.
				if (words.Length > 2 && !Number(words[2], out amount))
				{
					Console.WriteLine("! scroll PATH DELTA");
					return 0;
				}
				UICamera.Scroll(target, amount);
				Frame();
				break;
			case "hover":
				UICamera.Hover(target, true);
				Frame();
				break;
			case "drag":
				// pressed, held a little (as a drag starts after a moment), moved, released
				string[] xy = (words.Length > 2 ? words[2] : "0 0").Split(' ');
				float dx, dy = 0f;
				if (!Number(xy[0], out dx) || (xy.Length > 1 && !Number(xy[1], out dy)))
				{
					Console.WriteLine("! drag PATH DX DY");
					return 0;
				}
				Vector2 delta = new Vector2(dx, dy);
				UICamera.Hover(target, true);
				Host.MouseButton(0, true);
				Frame();
				UICamera.Press(target, true);
				// Frames for 0.3 s of real time with the button down, at least 15 ms apart.
				for (double until = Now + 0.3; Now < until; Thread.Sleep(15))
					Frame();
				UICamera.Drag(target, delta);
				Frame();
				UICamera.Press(target, false);
				Host.MouseButton(0, false);
				Frame();
				break;
			case "wait":
				double seconds;
				// The wait is an absolute clock time; a bad value prints the usage and waits for
				// nothing.
				if (words.Length > 1 && double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
					return _clock.Elapsed.TotalSeconds + seconds;
				Console.WriteLine("! wait SECONDS");
				break;
			case "screen":
				Console.Write(Screen(root));
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				// Anything else goes whole to PartsCommands; false means it did not know the
				// command.
				if (!PartsCommands.Run(root, line))
					Console.WriteLine("! unknown command: " + line);
				break;
		}
		return 0;
	}

	// A number as the commands write it (a point for decimals, whatever the machine's culture).
	static bool Number(string word, out float value)
	{
		return float.TryParse(word, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
	}

	// The object at the path of names from the root; "list#N" is the list's row N.
	public static GameObject Find(GameObject root, string path)
	{
		string[] names = path.Split('/');
		// The first name is the root's own.
		if (names[0] != root.name)
			return null;
		Transform t = root.transform;
		for (int i = 1; i < names.Length && t != null; ++i)
		{
			string name = names[i];
			int row = -1;
			int hash = name.IndexOf('#');
			if (hash >= 0)
			{
				// The text after '#' must be a whole number; "list#" or "list#x" finds nothing.
				if (!int.TryParse(name.Substring(hash + 1), out row))
					return null;
				name = name.Substring(0, hash);
			}
			Transform child = null;
			// With several children of one name, the first wins.
			for (int k = 0; k < t.childCount && child == null; ++k)
				if (t.GetChild(k).name == name)
					child = t.GetChild(k);
			t = child;
			if (t != null && row >= 0)
			{
				UIItemsRootBase list = t.GetComponent<UIItemsRootBase>();
				// N indexes the list's items in their current order; a row past the end, or an
				// object with no list, finds nothing.
				t = list != null && row < list.items.Count ? list.items[row].transform : null;
			}
		}
		return t != null ? t.gameObject : null;
	}

	// The open windows (opened and active) and the text of each active, shown label in them.
	public static string Screen(GameObject root)
	{
		StringBuilder sb = new StringBuilder();
		Walk(root.transform, root.name, (t, path) =>
		{
			Window window = t.GetComponent<Window>();
			if (window == null || !window.IsOpened)
				return;
			sb.AppendLine("[" + path + "]");
			// Labels whose nearest window is a nested one are left to that window, so each label
			// is listed once.
			Walk(t, string.Empty, (lt, labelPath) =>
			{
				// an IMGUI text (a text editor's, UILogger2's) shows as a label does
				string imgui = lt.GetComponent<UITextEditor>() != null ? lt.GetComponent<UITextEditor>().Text : lt.GetComponent<UILogger2>() != null ? lt.GetComponent<UILogger2>().cacheText : null;
				if (!string.IsNullOrEmpty(imgui) && Window.FindWindow(lt) == window)
					sb.AppendLine("  " + PathOf(lt, t) + ": " + imgui.TrimEnd('\n').Replace("\n", "\n    "));
				UILabel label = lt.GetComponent<UILabel>();
				// A label squashed to almost zero width counts as hidden.
				if (label == null || !label.enabled || string.IsNullOrEmpty(label.text) || Window.FindWindow(lt) != window || lt.localScale.x < 0.001f)
					return;
				// a list row's label tells the row's state: picked (right-button pick: picked 2) or disabled
				UIItemBase row = lt.parent.GetComponent<UIItemBase>();
				string state = row == null ? string.Empty : !row.IsEnabled ? " (disabled)" : row.SelectedState == SelectedState.Selected1 ? " (picked)"
					: row.SelectedState == SelectedState.Selected2 ? " (picked 2)" : string.Empty;
				// a button's label tells a disabled button, and a toggle that is on
				UIStateButton button = lt.parent.GetComponent<UIStateButton>();
				// A button's own label shows the button's state instead of the row's.
				if (button != null && button.label == label)
					state = (button.IsEnabled ? string.Empty : " (disabled)") + (button is UIToggleButton && ((UIToggleButton)button).IsChecked ? " (on)" : string.Empty);
				sb.AppendLine("  " + PathOf(lt, t) + ": " + label.text.Replace("\n", "\n    ") + state);
			});
		});
		if (!string.IsNullOrEmpty(UITooltip.text))
			sb.AppendLine("(tooltip) " + UITooltip.text);
		return sb.ToString();
	}

	// The path from top down to t, a list's row named as PATH names it (list#N).
	static string PathOf(Transform t, Transform top)
	{
		string path = string.Empty;
		for (; t != null && t != top; t = t.parent)
		{
			string name = t.name;
			UIItemBase row = t.GetComponent<UIItemBase>();
			// A row is named through its list, so the path goes on from the list and skips
			// whatever lies between them.
			if (row != null && row.itemsRootControl != null)
			{
				t = row.itemsRootControl.transform;
				name = t.name + "#" + row.ItemID;
			}
			path = path.Length == 0 ? name : name + "/" + path;
		}
		return path;
	}

	// Calls visit on the object and each active object under it, with its path.
	static void Walk(Transform t, string path, Action<Transform, string> visit)
	{
		// An inactive object hides its whole subtree.
		if (!t.gameObject.activeInHierarchy)
			return;
		visit(t, path);
		for (int i = 0; i < t.childCount; ++i)
			Walk(t.GetChild(i), path + "/" + t.GetChild(i).name, visit);
	}
}
