// Stand-in for NGUI's UILabel: holds its text and layout settings (nothing is drawn).
using UnityEngine;

public class UILabel : UIWidget
{
	public UIFont font;
	public int lineWidth;
	public int lineHeight;
	public bool multiLine = true;
	public bool shrinkToFit;
	public bool showLastPasswordChar;
	public UIFont.SymbolStyle symbolStyle = UIFont.SymbolStyle.None;

	private string _text = string.Empty;

	public string text
	{
		get { return _text; }
		set { _text = value ?? string.Empty; }
	}

	// The printed size of the text (wrapped to lineWidth when multiLine), in units of the font's size.
	public override Vector2 relativeSize
	{
		get
		{
			float scale = CachedTransform.localScale.x;
			if (!multiLine || lineWidth <= 0 || scale == 0f) return UIFont.PrintedSize(_text);
			return UIFont.PrintedSize(UIFont.Wrap(_text, lineWidth / scale, 0f, 0));
		}
	}
}
