// The stand-in's player loop (not a Unity API): what the Unity player does around the scripts.
// Frame(dt) runs one frame in Unity's order:
//   advance Time; take the queued input into Input for this frame; Start (components enabled, not started yet);
//   Update; coroutines (null, elapsed WaitForSeconds); LateUpdate; OnGUI (Layout + each queued key event, then Layout + Repaint);
//   WaitForEndOfFrame coroutines; pending Destroy; clear the per-frame input (inputString, scroll; GetKeyDown/Up at the next frame's input,
//   so that the host's input entries between frames, e.g. NGUI's click after a release, see the frame's presses and releases).
// Input given between frames (KeyDown, KeyUp, Type, MouseButton, Scroll) takes effect at the next Frame; a release queued
// in the same frame as its press waits for the following frame, so the key is seen held for one frame. As in Unity, OnGUI
// gets for a key a KeyDown event with its keyCode, then (for a typed character) a KeyDown event with the character and KeyCode.None.
// Reset() empties the scene (OnDisable, OnDestroy for every object) so a test can build a scene again in the same process.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		struct Queued { public int kind; public KeyCode key; public string text; public float value; } // kind: 0 down, 1 up, 2 type, 3 scroll

		static readonly List<Queued> _queue = new List<Queued>();
		static string _prefsPath;

		/// <summary>Set when Application.Quit() ran and nobody called Application.CancelQuit().</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>The PlayerPrefs file; default: PlayerPrefs.txt in Application.persistentDataPath. Setting it reloads PlayerPrefs from the file.</summary>
		public static string PlayerPrefsPath
		{
			get { return _prefsPath ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
			set { _prefsPath = value; PlayerPrefs._loadedFrom = null; }
		}
		/// <summary>Application.dataPath (default: the src/Assets folder above the current directory).</summary>
		public static string DataPath { get { return Application.dataPath; } set { Application._dataPath = value; } }

		public static void KeyDown(KeyCode key) { _queue.Add(new Queued { kind = 0, key = key }); }
		public static void KeyUp(KeyCode key) { _queue.Add(new Queued { kind = 1, key = key }); }
		public static void Type(string text) { _queue.Add(new Queued { kind = 2, text = text }); }
		public static void MouseButton(int button, bool down) { _queue.Add(new Queued { kind = down ? 0 : 1, key = KeyCode.Mouse0 + button }); }
		public static void Scroll(float delta) { _queue.Add(new Queued { kind = 3, value = delta }); }
		/// <summary>The text of the IMGUI labels (GUI.Label) of the last frame's repaint.</summary>
		public static string[] GuiLabels { get { return GUI._labels.ToArray(); } }
		public static Vector3 MousePosition { get { return Input.mousePosition; } set { Input.mousePosition = value; } }
		/// <summary>The text the IME is composing (Input.compositionString), until it is set empty.</summary>
		public static string Composition { get { return Input._composition; } set { Input._composition = value ?? string.Empty; } }

		/// <summary>The GameObjects without a parent, in creation order.</summary>
		public static GameObject[] AllRootObjects
		{
			get { return Engine.objects.FindAll(g => !g._destroyed && g.transform._parent == null).ToArray(); }
		}

		public static void Frame(float deltaTime)
		{
			Time._frameCount++;
			// deltaTime is not capped here, while Unity limits it to Time.maximumDeltaTime.
			Time._deltaTime = deltaTime * Time.timeScale;
			Time._time += Time._deltaTime;
			List<Event> events = TakeInput();

			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
				if (mb._isEnabled && !mb._started && !mb._destroyed) { mb._started = true; Engine.Call(mb, "Start"); }
			// No FixedUpdate pass runs in this loop, unlike Unity, which calls FixedUpdate before
			// Update whenever fixed steps are due.
			Each("Update");
			Engine.Resume(false);
			Each("LateUpdate");

			foreach (Event e in events) { GuiPass(new Event(EventType.Layout)); GuiPass(e); }
			GuiPass(new Event(EventType.Layout));
			GUI._labels.Clear();
			GuiPass(new Event(EventType.Repaint));
			Event.current = null;

			Engine.Resume(true);
			Engine.ProcessDestroy();
			Input._inputString = string.Empty;
			Input._scroll = 0;
		}

		public static void Reset()
		{
			foreach (GameObject go in AllRootObjects) Engine.DestroyNow(go);
			Engine.objects.Clear();
			Engine.behaviours.Clear();
			Engine.coroutines.Clear();
			Engine.pendingDestroy.Clear();
			_queue.Clear();
			Input.held.Clear(); Input.down.Clear(); Input.up.Clear();
			Input._inputString = Input._composition = string.Empty;
			Input._scroll = 0;
			Input.mousePosition = Vector3.zero;
			QuitRequested = false;
			Time._frameCount = 0;
			Time._time = Time._deltaTime = 0;
			GUIUtility.Reset();
			Event.current = null;
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
				if (mb._isEnabled && mb._started && !mb._destroyed) Engine.Call(mb, message);
		}

		static void GuiPass(Event e)
		{
			Event.current = e;
			GUIUtility.BeginPass();
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
				if (mb._isEnabled && !mb._destroyed) Engine.Call(mb, "OnGUI");
		}

		static List<Event> TakeInput()
		{
			var events = new List<Event>();
			// pressed/released in the last frame until now: the host's pointer events between frames belong to that frame
			Input.down.Clear();
			Input.up.Clear();
			int i = 0;
			for (; i < _queue.Count; i++)
			{
				Queued q = _queue[i];
				if (q.kind == 1 && Input.down.Contains(q.key)) break;
				if (q.kind == 0)
				{
					if (!Input.held.Add(q.key)) continue;
					Input.down.Add(q.key);
					// Mouse buttons and the wheel send OnGUI no event here, while Unity sends
					// MouseDown, MouseUp and ScrollWheel events.
					if (q.key >= KeyCode.Mouse0) continue;
					char c = CharOf(q.key);
					if (c != '\0') Input._inputString += c;
					AddKey(events, q.key, c);
				}
				else if (q.kind == 1)
				{
					if (!Input.held.Remove(q.key)) continue;
					Input.up.Add(q.key);
					if (q.key < KeyCode.Mouse0) events.Add(new Event(EventType.KeyUp) { keyCode = q.key, modifiers = Input.Modifiers });
				}
				else if (q.kind == 2)
				{
					foreach (char c in q.text)
					{
						Input._inputString += c;
						AddKey(events, KeyOf(c), c);
					}
				}
				else Input._scroll += q.value;
			}
			_queue.RemoveRange(0, i);
			return events;
		}

		// As Unity: a key event (keyCode, no character), then for a typed character a character event (KeyCode.None).
		static void AddKey(List<Event> events, KeyCode key, char c)
		{
			if (key != KeyCode.None) events.Add(new Event(EventType.KeyDown) { keyCode = key, modifiers = Input.Modifiers });
			if (c != '\0' && c != '\b') events.Add(new Event(EventType.KeyDown) { character = c, modifiers = Input.Modifiers });
		}

		static char CharOf(KeyCode k)
		{
			bool shift = Input.held.Contains(KeyCode.LeftShift) || Input.held.Contains(KeyCode.RightShift);
			// with Ctrl a letter types its control character (Ctrl+A: 1), as on Windows
			if (k >= KeyCode.A && k <= KeyCode.Z && (Input.held.Contains(KeyCode.LeftControl) || Input.held.Contains(KeyCode.RightControl))) return (char)(k - KeyCode.A + 1);
			if (k >= KeyCode.A && k <= KeyCode.Z) return shift ? char.ToUpperInvariant((char)k) : (char)k;
			if (k >= KeyCode.Space && k <= KeyCode.Tilde) return (char)k;
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
			switch (k)
			{
				case KeyCode.Return: case KeyCode.KeypadEnter: return '\n';
				case KeyCode.Backspace: return '\b';
				case KeyCode.KeypadPeriod: return '.';
				case KeyCode.KeypadDivide: return '/';
				case KeyCode.KeypadMultiply: return '*';
				case KeyCode.KeypadMinus: return '-';
				case KeyCode.KeypadPlus: return '+';
				default: return '\0';
			}
		}

		static KeyCode KeyOf(char c)
		{
			if (c >= 'A' && c <= 'Z') c = char.ToLowerInvariant(c);
			if (c == '\n' || c == '\r') return KeyCode.Return;
			if (c == '\b') return KeyCode.Backspace;
			return c >= ' ' && c <= '~' && Enum.IsDefined(typeof(KeyCode), (int)c) ? (KeyCode)c : KeyCode.None;
		}

		internal static void WriteLog(string level, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			TextWriter w = level == "Log" || level == "Warning" ? Console.Out : Console.Error;
			w.WriteLine("[" + level + "] " + text);
		}
	}
}
