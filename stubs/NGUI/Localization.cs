// Stand-in for NGUI's Localization (the project's copy makes it a SingletonBase). The language file is the
// TextAsset Resources/Localization/<language name>: one "key = value" a line, "//" comment lines and blank
// lines ignored, "\n" in a value meaning a new line. Get returns the key itself where the file has none.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Localization : SingletonBase<Localization>
{
	private static readonly string[,] _languages =
	{
		{ "en", "English" }, { "ko", "Korean" }, { "ja", "Japanese" }, { "zh", "Chinese" },
		{ "de", "German" }, { "fr", "French" }, { "es", "Spanish" }, { "ru", "Russian" },
	};

	internal static Localization _loaded;

	public string currentLanguageCode;
	public Action<string> onChangeLanguage;

	private readonly Dictionary<string, string> _dictionary = new Dictionary<string, string>();

	// The texts of the current language.
	public ICollection<string> data { get { return _dictionary.Values; } }

	// The SystemLanguage name ("Korean") of an ISO 639-1 code ("ko"); English for a code it does not know.
	public static string ConvertIso639_1ToSystemLanguage(string code)
	{
		for (int i = 0; i < _languages.GetLength(0); ++i)
			if (string.Equals(_languages[i, 0], code, StringComparison.OrdinalIgnoreCase)) return _languages[i, 1];
		return "English";
	}

	public void InitializeData()
	{
		_dictionary.Clear();
		currentLanguageCode = null;
	}

	// Loads the language's file (English where there is none), then has every UILocalize show it.
	public void ChangeLanguage(string languageName)
	{
		TextAsset asset = Resources.Load<TextAsset>("Localization/" + languageName);
		if (asset == null && languageName != "English")
		{
			Debug.LogWarning("No localization for " + languageName + ", using English");
			ChangeLanguage("English");
			return;
		}
		_dictionary.Clear();
		if (asset != null)
		{
			foreach (string raw in Encoding.UTF8.GetString(asset.bytes).TrimStart('\uFEFF').Split('\n'))
			{
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				if (line.Length == 0 || line.StartsWith("//") || eq <= 0) continue;
				_dictionary[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			}
		}
		currentLanguageCode = "en";
		for (int i = 0; i < _languages.GetLength(0); ++i)
			if (_languages[i, 1] == languageName) currentLanguageCode = _languages[i, 0];
		_loaded = this;
		if (onChangeLanguage != null) onChangeLanguage(languageName);
		foreach (UnityEngine.Object o in FindObjectsOfType(typeof(UILocalize))) ((UILocalize)o).Localize();
	}

	public string Get(string key)
	{
		string value;
		return key != null && _dictionary.TryGetValue(key, out value) ? value : key;
	}
}
