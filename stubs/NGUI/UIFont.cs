// Stand-in for NGUI's UIFont. No glyphs: text is measured with a fixed advance, in units of the font's
// size (every character is 0.5 wide, every line 1 high); multiply by a label's localScale for pixels.
using System.Collections.Generic;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None }

	private const float CharWidth = 0.5f;

	public Font dynamicFont;
	public int dynamicFontSize = 16;

	public void Request(string text)
	{
		if (dynamicFont != null && !string.IsNullOrEmpty(text)) dynamicFont.RequestCharactersInTexture(text, dynamicFontSize);
	}

	public Vector2 CalculatePrintedSize(string text, SymbolStyle symbolStyle)
	{
		return PrintedSize(text);
	}

	internal static Vector2 PrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
		return new Vector2(longest * CharWidth, lines.Length);
	}

	// The end of the text that fits on one line of the given width.
	public string GetEndOfLineThatFits(string text, float lineWidth, bool encoding, SymbolStyle symbolStyle)
	{
		int count = Mathf.Max(0, Mathf.FloorToInt(lineWidth / CharWidth));
		return text.Length <= count ? text : text.Substring(text.Length - count);
	}

	// Breaks the text into lines of the given width (at spaces where it can); false if it needs more lines
	// than the height (or maxLines, when above 0) allows, the rest being cut off.
	public bool WrapText(string text, out string finalText, float width, float height, int maxLines, SymbolStyle symbolStyle)
	{
		finalText = Wrap(text, width, height, maxLines);
		return finalText == Wrap(text, width, 0f, 0);
	}

	internal static string Wrap(string text, float width, float height, int maxLines)
	{
		int perLine = width > 0f ? Mathf.Max(1, Mathf.FloorToInt(width / CharWidth)) : int.MaxValue;
		int lineLimit = height > 0f ? Mathf.Max(1, Mathf.FloorToInt(height)) : int.MaxValue;
		if (maxLines > 0) lineLimit = Mathf.Min(lineLimit, maxLines);
		List<string> lines = new List<string>();
		foreach (string paragraph in (text ?? string.Empty).Split('\n'))
		{
			string rest = paragraph;
			while (rest.Length > perLine)
			{
				int cut = rest.LastIndexOf(' ', perLine);
				if (cut <= 0) cut = perLine;
				lines.Add(rest.Substring(0, cut));
				rest = rest.Substring(cut).TrimStart(' ');
			}
			lines.Add(rest);
		}
		if (lines.Count > lineLimit) lines.RemoveRange(lineLimit, lines.Count - lineLimit);
		return string.Join("\n", lines.ToArray());
	}
}
