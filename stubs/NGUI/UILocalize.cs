// Stand-in for NGUI's UILocalize (the project's copy derives from CachedComponentBase and lets a subclass
// take a new key from its label's text through _ChangeKey). Shows Localization.Get(key) in the label on the
// same object; with no key, the label's text is the key.
using UnityEngine;

public class UILocalize : CachedComponentBase
{
	public string key;

	protected string mLanguage;

	private UILabel _label;
	private string _localizedText;

	public UILabel label
	{
		get
		{
			if (_label == null) _label = GetComponent<UILabel>();
			return _label;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Localize();
	}

	protected void Start()
	{
		Localize();
	}

	public virtual void Localize()
	{
		Localization loc = Localization._loaded;
		if (loc == null || label == null) return;
		if (!string.IsNullOrEmpty(label.text) && label.text != _localizedText) _ChangeKey(label.text);
		if (!string.IsNullOrEmpty(key)) label.text = loc.Get(key);
		_localizedText = label.text;
		mLanguage = loc.currentLanguageCode;
	}

	// The label shows a text that was not localized here: a UILocalize without key takes it as its key.
	protected virtual void _ChangeKey(string text)
	{
		if (string.IsNullOrEmpty(key)) key = text;
	}
}
