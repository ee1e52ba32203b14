/// <summary> String splitters on the separators of Keyword.Char; parts are kept as they are (not trimmed, empties kept) </summary>
public static class Tool
{
    public static string[] SplitNewline(string str) { return str.Split(Keyword.Char.Newline); }
    public static string[] SplitColon(string str) { return str.Split(Keyword.Char.Colon); }
    public static string[] SplitComma(string str) { return str.Split(Keyword.Char.Comma); }
    public static string[] SplitAt(string str) { return str.Split(Keyword.Char.At); }
    /// <summary> "start~end" </summary>
    public static string[] SplitDelim(string str) { return str.Split(Keyword.Char.Delim); }
    /// <summary> "name (port)" : [1] is the part within the parentheses </summary>
    public static string[] SplitParentheses(string str) { return str.Split(Keyword.Char.Parentheses); }
}
