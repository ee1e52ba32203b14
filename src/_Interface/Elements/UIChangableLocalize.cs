/*
 * When changeMonitoring is on, the label is localized again whenever its text differs from the
 * text recorded after the last Localize call, and _ChangeKey also stores the new key.
 */
using UnityEngine;

public class UIChangableLocalize : UILocalize
{
	protected string _prevText;
	
	public bool changeMonitoring;

	protected override void _ChangeKey(string text)
	{
		base._ChangeKey(text);
		key = text;
	}	
	
    protected void LateUpdate()
    {
        if (CachedGameObject.activeInHierarchy && changeMonitoring && _prevText != label.text)
        {
            Localize();
        }
    }

    public override void Localize()
    {
        base.Localize();

        if (label != null)
            _prevText = label.text;
    }

    public void ResetChangableKey()
    {
        key = string.Empty;
        mLanguage = string.Empty;
    }
}
