// Stand-in for Unity's immediate-mode GUI (Event, GUI, GUILayout, GUIStyle, GUIContent, GUISkin, GUIUtility, TextEditor):
// it draws nothing; text areas keep their text and take the typed keys when they have keyboard control.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public sealed class Event
	{
		EventType _type, _rawType;
		public Event() { }
		public Event(EventType type) { _type = _rawType = type; }

		public EventType type { get { return _type; } set { _type = _rawType = value; } }
		public EventType rawType { get { return _rawType; } }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public EventModifiers modifiers { get; set; }
		public Vector2 mousePosition { get; set; }
		public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
		public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
		public bool command { get { return (modifiers & EventModifiers.Command) != 0; } }
		public bool isKey { get { return _type == EventType.KeyDown || _type == EventType.KeyUp; } }
		public void Use() { _type = EventType.Used; }

		public static Event current { get; set; }
		public override string ToString() { return string.Format("Event:{0} Character:{1} Modifiers:{2} KeyCode:{3}", _type, (int)character, modifiers, keyCode); }
	}

	public class GUIContent
	{
		public string text, tooltip;
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public RectOffset padding = new RectOffset(), margin = new RectOffset();
		public TextClipping clipping;
		public Font font;
		public int fontSize;
		public bool wordWrap;

		public GUIStyle() { }
		/// <summary>
		/// Copies only clipping, font, size, word wrap and the normal text color, so padding,
		/// margin and the normal background start fresh, whereas Unity's copy constructor copies
		/// every setting.
		/// </summary>
		public GUIStyle(GUIStyle other) { clipping = other.clipping; font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; normal.textColor = other.normal.textColor; }

		// No font metrics: each character is 0.6 of the font size wide, each line 1.2 of it high.
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : 13, longest = 0;
			string[] lines = (content.text ?? string.Empty).Split('\n');
			foreach (string l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(longest * size * 0.6f + padding.horizontal, lines.Length * size * 1.2f + padding.vertical);
		}
	}

	public sealed class GUISettings { public Color cursorColor = Color.white; }

	public sealed class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(), textField = new GUIStyle(), textArea = new GUIStyle();
		public Font font;
		readonly GUISettings _settings = new GUISettings();
		public GUISettings settings { get { return _settings; } }
	}

	public sealed class GUILayoutOption { }

	public class TextEditor
	{
		public string text = string.Empty;
		public int cursorIndex, selectIndex;
		public bool multiline;
		public bool hasSelection { get { return cursorIndex != selectIndex; } }
		public void SelectAll() { selectIndex = 0; cursorIndex = text.Length; }

		internal void Replace(string s)
		{
			int from = Math.Min(cursorIndex, selectIndex), to = Math.Max(cursorIndex, selectIndex);
			text = text.Substring(0, from) + s + text.Substring(to);
			cursorIndex = selectIndex = from + s.Length;
		}
	}

	public class GUIUtility
	{
		static readonly Dictionary<int, object> _states = new Dictionary<int, object>();
		static readonly Dictionary<string, int> _names = new Dictionary<string, int>();
		static int _lastId;
		internal static string _nextName;
		static string _focused; // keyboard focus stays with the control of this name: its ID in each pass that draws it, else none

		public static int keyboardControl { get; set; }
		public static int hotControl { get; set; }
		// The system's clipboard: the X display's (the program runs under Xvfb), through xclip, which serves what it was given after it returns.
		internal static string systemCopyBuffer { get { return Xclip("-o", null); } set { Xclip("-i", value ?? string.Empty); } }

		static string Xclip(string direction, string input)
		{
			var info = new ProcessStartInfo("xclip", "-selection clipboard " + direction) { UseShellExecute = false };
			info.RedirectStandardInput = input != null;
			info.RedirectStandardOutput = info.RedirectStandardError = input == null; // not with -i: the copy it leaves serving keeps them open
			using (Process xclip = Process.Start(info))
			{
				if (input != null) { xclip.StandardInput.Write(input); xclip.StandardInput.Close(); }
				string output = input == null ? xclip.StandardOutput.ReadToEnd() : string.Empty;
				xclip.WaitForExit();
				return output;
			}
		}

		internal static void BeginPass() { _lastId = keyboardControl = 0; _nextName = null; _names.Clear(); }
		internal static void Reset() { _states.Clear(); _focused = null; hotControl = 0; BeginPass(); }
		internal static void Focus(string name) { _focused = name; int id; keyboardControl = name != null && _names.TryGetValue(name, out id) ? id : 0; }

		public static int GetControlID(FocusType focus)
		{
			int id = ++_lastId;
			if (_nextName != null) { _names[_nextName] = id; if (_nextName == _focused) keyboardControl = id; _nextName = null; }
			return id;
		}

		public static object GetStateObject(Type t, int controlID)
		{
			object o;
			if (!_states.TryGetValue(controlID, out o) || o == null || o.GetType() != t) _states[controlID] = o = Activator.CreateInstance(t);
			return o;
		}

		internal static string DoTextField(string text, int maxLength, bool multiline)
		{
			text = text ?? string.Empty;
			int id = GetControlID(FocusType.Keyboard);
			var ed = (TextEditor)GetStateObject(typeof(TextEditor), id);
			ed.multiline = multiline;
			if (ed.text != text)
			{
				ed.text = text;
				ed.cursorIndex = Math.Min(ed.cursorIndex, text.Length);
				ed.selectIndex = Math.Min(ed.selectIndex, text.Length);
			}
			Event e = Event.current;
			if (keyboardControl != id || e == null || e.type != EventType.KeyDown) return text;
			char c = e.character;
			// Only Backspace, Delete, Enter (in multiline areas) and printable characters edit the
			// text; arrows, Home, End and copy or paste keys are passed over, though Unity's text
			// areas handle them.
			if (e.keyCode == KeyCode.Backspace)
			{
				if (!ed.hasSelection && ed.cursorIndex > 0) ed.selectIndex = ed.cursorIndex - 1;
				ed.Replace(string.Empty);
			}
			else if (e.keyCode == KeyCode.Delete)
			{
				if (!ed.hasSelection && ed.cursorIndex < ed.text.Length) ed.selectIndex = ed.cursorIndex + 1;
				ed.Replace(string.Empty);
			}
			else if (c == '\n' || c == '\r') { if (!multiline) return text; ed.Replace("\n"); }
			else if (c >= ' ') ed.Replace(c.ToString());
			else return text;
			if (maxLength >= 0 && ed.text.Length > maxLength)
			{
				ed.text = ed.text.Substring(0, maxLength);
				ed.cursorIndex = ed.selectIndex = Math.Min(ed.cursorIndex, maxLength);
			}
			e.Use();
			GUI.changed = true;
			return ed.text;
		}
	}

	public class GUI
	{
		static GUISkin _skin;
		public static GUISkin skin { get { return _skin ?? (_skin = new GUISkin()); } set { _skin = value; } }
		public static Color color { get; set; }
		public static bool changed { get; set; }
		static GUI() { color = Color.white; }

		// Not drawn: the text of each label of the last repaint is kept for the host (Host.GuiLabels).
		internal static readonly List<string> _labels = new List<string>();
		public static void Label(Rect position, string text) { if (Event.current != null && Event.current.type == EventType.Repaint) _labels.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
		/// <summary>
		/// Takes a control ID as a real button does but always returns false, as GUILayout.Button
		/// does too, so no click is ever reported, unlike Unity, which returns true when the button
		/// is clicked.
		/// </summary>
		public static bool Button(Rect position, string text) { GUIUtility.GetControlID(FocusType.Passive); return false; }
		public static string TextArea(Rect position, string text) { return GUIUtility.DoTextField(text, -1, true); }
		public static void SetNextControlName(string name) { GUIUtility._nextName = name; }
		public static void FocusControl(string name) { GUIUtility.Focus(name); }
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		/// <summary>
		/// The scroll position comes back unchanged and nothing scrolls, while Unity returns the
		/// position the user scrolled to.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		/// <summary>
		/// Draws nothing and, unlike GUI.Label here, keeps no text for the host.
		/// </summary>
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { GUIUtility.GetControlID(FocusType.Passive); return false; }
		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { return GUIUtility.DoTextField(text, -1, true); }
		public static string TextArea(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { return GUIUtility.DoTextField(text, maxLength, true); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }
	}
}
