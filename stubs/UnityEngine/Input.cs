// Stand-in for UnityEngine.Input (and Touch): its state is set by the host (Host.KeyDown/KeyUp/Type/MouseButton/MousePosition/Composition), frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Answers Unity's Input queries from the held, down and up key sets, typed text and scroll
	/// value, but never reports a touch.
	/// </summary>
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		// Mouse buttons are kept as KeyCode.Mouse0.. in the same sets, as anyKey counts them too.
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static string _inputString = string.Empty, _composition = string.Empty;
		internal static float _scroll;

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static string inputString { get { return _inputString; } }
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Other axis names give 0 here, while Unity throws for an axis not set up in its Input
		/// Manager.
		/// </summary>
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? _scroll : 0f; }

		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { return new Touch(); }

		public static string compositionString { get { return _composition; } }
		public static Vector2 compositionCursorPos { get; set; }
		public static IMECompositionMode imeCompositionMode { get; set; }

		internal static EventModifiers Modifiers
		{
			get
			{
				var m = EventModifiers.None;
				if (held.Contains(KeyCode.LeftShift) || held.Contains(KeyCode.RightShift)) m |= EventModifiers.Shift;
				if (held.Contains(KeyCode.LeftControl) || held.Contains(KeyCode.RightControl)) m |= EventModifiers.Control;
				if (held.Contains(KeyCode.LeftAlt) || held.Contains(KeyCode.RightAlt)) m |= EventModifiers.Alt;
				if (held.Contains(KeyCode.LeftCommand) || held.Contains(KeyCode.RightCommand)) m |= EventModifiers.Command;
				return m;
			}
		}
	}
}
