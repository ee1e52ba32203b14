// Stand-in for Unity's static services: Application, Time, Debug, PlayerPrefs, Resources, Screen, QualitySettings, SystemInfo, Gizmos, WWW.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		internal static string _dataPath, _persistentDataPath;
		static bool _cancelQuit;

		/// <summary>
		/// Unlike Unity, which gives the player's data folder, this searches up from the working
		/// directory for src/Assets and falls back to the working directory itself.
		/// </summary>
		public static string dataPath { get { return _dataPath ?? (_dataPath = FindDataPath()); } }
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
					_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config/unity3d/ROBOTIS/R+ Manager 2.0 Light");
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
		}
		/// <summary>
		/// These values are fixed in this stub, unlike Unity, which reports the real platform,
		/// editor state and system language.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; }

		/// <summary>
		/// This stub only prints the address, where Unity opens it in the default browser.
		/// </summary>
		public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
		/// <summary>
		/// This stub loads no scene, unlike Unity.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(int index) { return new AsyncOperation(); }
		public static void CancelQuit() { _cancelQuit = true; }
		public static void Quit()
		{
			_cancelQuit = false;
			foreach (MonoBehaviour mb in Engine.behaviours.ToArray())
				if (!mb._destroyed && mb._gameObject.activeInHierarchy) Engine.Call(mb, "OnApplicationQuit");
			if (_cancelQuit) return;
			if (PlayerPrefs._changed) PlayerPrefs.Save();
			Host.QuitRequested = true;
		}

		static string FindDataPath()
		{
			for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "src/Assets"))) return Path.Combine(d.FullName, "src/Assets");
			return Directory.GetCurrentDirectory();
		}
	}

	public static class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();
		internal static float _time, _deltaTime;
		internal static int _frameCount;
		static Time() { timeScale = 1f; }

		public static float time { get { return _time; } }
		public static float deltaTime { get { return _deltaTime; } }
		public static float timeScale { get; set; }
		public static int frameCount { get { return _frameCount; } }
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
	}

	public static class Debug
	{
		public static void Log(object message) { Host.WriteLog("Log", message); }
		/// <summary>
		/// This stub ignores the context object, which Unity uses to link the message to that
		/// object.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Host.WriteLog("Warning", message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Host.WriteLog("Error", message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Host.WriteLog("Exception", exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
	}

	// Kept as lines "key=value" (both URI-escaped) in Host.PlayerPrefsPath; loaded on first use, written by Save().
	public static class PlayerPrefs
	{
		static Dictionary<string, string> _prefs;
		internal static string _loadedFrom;
		internal static bool _changed;

		static Dictionary<string, string> Prefs
		{
			get
			{
				string path = Host.PlayerPrefsPath;
				if (_prefs != null && _loadedFrom == path) return _prefs;
				_prefs = new Dictionary<string, string>();
				_loadedFrom = path;
				_changed = false;
				if (File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						int i = line.IndexOf('=');
						if (i > 0) _prefs[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return _prefs;
			}
		}

		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Prefs[key] = value ?? string.Empty; _changed = true; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Prefs) sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value)).Append('\n');
			string dir = Path.GetDirectoryName(Path.GetFullPath(_loadedFrom));
			Directory.CreateDirectory(dir);
			File.WriteAllText(_loadedFrom, sb.ToString());
			_changed = false;
		}
	}

	public static class Resources
	{
		static readonly string[] _textExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		static readonly string[] _imageExtensions = { ".png", ".jpg", ".jpeg" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			// This reads loose files under Assets/Resources by extension, where Unity loads built
			// assets.
			string file = Path.Combine(Path.Combine(Application.dataPath, "Resources"), path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in _textExtensions)
					if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
			if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)))
				foreach (string ext in _imageExtensions)
					if (File.Exists(file + ext)) { Texture2D t = Texture2D.FromImage(File.ReadAllBytes(file + ext)); t.name = Path.GetFileName(path); return t; }
			return null;
		}

		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.ToArray(type, Engine.FindAll(type, true, false)); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public static class Screen
	{
		static Screen() { width = 1280; height = 720; }
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen { get; set; }
		/// <summary>
		/// This is fixed at 96, unlike Unity, which reports the display's DPI.
		/// </summary>
		public static float dpi { get { return 96f; } }
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
	}

	public static class QualitySettings
	{
		static int _level;
		public static int vSyncCount { get; set; }
		public static int GetQualityLevel() { return _level; }
		public static void SetQualityLevel(int index) { _level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = index; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// This is fixed in this stub, where Unity reports the graphics device's limit.
		/// </summary>
		public static int maxTextureSize { get { return 8192; } }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		/// <summary>
		/// This stub draws nothing.
		/// </summary>
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	// Only file:// addresses are read (synchronously); others get an error.
	public sealed class WWW : IDisposable
	{
		readonly byte[] _bytes;
		public WWW(string url)
		{
			this.url = url;
			string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring(7)) : null;
			if (path == null) error = "Cannot connect to destination host";
			else if (!File.Exists(path)) error = "Couldn't open file " + path;
			else _bytes = File.ReadAllBytes(path);
		}
		public string url { get; private set; }
		public string error { get; private set; }
		public float progress { get { return 1f; } }
		public byte[] bytes { get { return _bytes ?? new byte[0]; } }
		public string text { get { return TextAsset.Decode(bytes); } }
		public Texture2D texture { get { return Texture2D.FromImage(bytes); } }
		public void Dispose() { }
	}
}
