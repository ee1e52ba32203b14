/*
 * Holds the program's shared char and string constants, grouped into nested static classes: single
 * characters and bracket pairs, command and reply tokens, controller model names, device and port
 * names, and general text pieces. Other code reads them directly. For example, Math.Calculator
 * matches Char.Plus and Char.Minus, and Helper.FilterNumeric keeps a set of characters from Char.
 * Every member is a compile-time const except the arrays, which are static readonly fields created
 * once when the class is first used. No methods or mutable state live here.
 */
using System;

public static class Keyword
{
    /// <summary>
    /// Because this nested class is named Char, the bare name Char inside Keyword means
    /// Keyword.Char and not System.Char, so this file writes the type with the char keyword.
    /// </summary>
    public static class Char
    {
        public const char Comma = ',';
        public const char Dot = '.';
        public const char Newline = '\n';
        public const char Space = ' ';
        public const char Colon = ':';
        public const char Equal = '=';
        public const char Delim = '~';
        public const char Bar = '|';
        public const char At = '@';
        /// <summary>
        /// Backspace; Helper.FilterNumeric keeps it, along with Newline, Return_r, Plus, Minus and
        /// Dot, when it reduces a string to numeric input.
        /// </summary>
        public const char Back = '\b';
        public const char Tab = '\t';
        public const char Return_r = '\r';
        public const char Exclamation = '!';
        public const char Plus = '+';
        public const char Minus = '-';
        /// <summary>
        /// readonly fixes only which array the field holds, so each of these fields is one array
        /// instance that every reader shares. Element 0 is the opening character and element 1 the
        /// closing one; for Slashes it is backslash, then forward slash.
        /// </summary>
        public readonly static char[] Parentheses = { '(', ')' };
        public readonly static char[] Braces = { '{', '}' };
        public readonly static char[] Brackets = { '[', ']' };
        public readonly static char[] Slashes = { '\\', '/' };
        /// <summary>
        /// These are multi-character separators in a string array, the form that
        /// String.Split(string[], StringSplitOptions) accepts; splitting on single chars cannot
        /// match these two-character sequences.
        /// </summary>
        public readonly static string[] XmlSplitor = { "=\"", "\" ", "\">" };
    }

    /// <summary>
    /// Each token is a fixed string, so case and whitespace are part of the value. Error and ERROR
    /// are different values, and SYSTEMOK, NewLineSharp, Return and LReturn carry trailing spaces,
    /// newlines or carriage returns.
    /// </summary>
    public static class Command
    {
        public const string v = "v";
        public const string v0 = "v0";
        public const string vE = "vE";
        public const string exit = "exit";
        public const string app = "app";
        public const string go = "go";
        public const string on = "on";
        public const string off = "off";
        public const string play_2 = "play 2";
        public const string ATnGM = "AT&GM";
        public const string ATnCTRST = "AT&CTRST";
        public const string Download = "Download";
        public const string Get = "Get";
        public const string OGet = "OGet";
        public const string Empty = "";
        public const string OSet = "OSet";
        public const string Star = "*";
        public const string Sharp = "#";
        public const string NewLineSharp = "\n#";
        public const string Brace1 = "{";
        public const string Brace2 = "}";
        public const string Bracket1 = "[";
        public const string Bracket2 = "]";
        public const string Parenthesis1 = "(";
        public const string Parenthesis2 = ")";
        public const string String = "String";
        public const string Packet = "Packet";
        public const string None = "None";
        public const string SYSTEM = "SYSTEM";
        public const string Hyphen = "-";
        public const string Success = "Success";
        public const string Fail = "Fail";
        public const string Error = "Error";
        public const string ERROR = "ERROR";

        public const string MTN = "MTN";
        public const string ReadyDotDot = "Ready..";

        public const string Z = "Z";
        public const string O = "O";
        public const string X = "X";
        public const string U = "U";
        public const string G = "G";
        public const string GM = "GM";
        public const string CM9X = "CM9X";
        public const string NoneValue = "----";
        public const string InvalidValue = "????";
        public const string OutRangeValue = "6384";

        public const string Return = "\r";

        public const string L = "L";
        public const string LReturn = "L\r";

        public const string r = "r";

        public const string NewLine = "\n";

        public const string NewLineHypen = "\n-";

        public const string Reset = "Reset";
        public const string Reset2 = "Rese";
        public const string Reset3 = "eset";
        public const string Reset4 = "ese";
        public const string EEPROMControltableResetDot = "EEPROM Control table reset.";
        public const string ResetOperationDotDotDot = "Reset Operation...";
        public const string ResetControl_table = "Reset control_table";

        public const string OK = "OK";
        public const string SYSTEMOK = "SYSTEM O.K. ";
    }

    public static class Controller
    {
        public const string Default = "Default";
        public const string CM200 = "CM-200";
        public const string CM5 = "CM-5";
        public const string CM510 = "CM-510";
        public const string CM530 = "CM-530";
        public const string CM700 = "CM-700";
        public const string OpenCM904 = "OpenCM9.04";
        public const string DARwIn = "DARwIn";
    }

    public static class Device
    {
        public const string BT110 = "BT-110";
        public const string BT210 = "BT-210";
        public const string BT410 = "BT-410";
        public const string SPPDev = "SPPDev";

        public const string Serial = "serial";
        public const string COM = "COM";
        public const string USB = "USB";
        public const string USB_SERIAL_PORT = "USB Serial Port";
        public const string BLUETOOTH_SERIAL_PORT = "Bluetooth Serial Port";
        public const string MICRO_USB_PORT = "NORSALIO Virtual COM Port";
        public const string UNKNOWN_SERIAL_PORT = "Unknown Serial Port";
        public const string SERIAL_PORT = "Serial Port";
    }

    /// <summary>
    /// Like Char, this class hides System.String inside Keyword. That is why Command declares its
    /// members with the string keyword, and why Command.String is a plain constant and not a type.
    /// </summary>
    public static class String
    {
        public const string None = "None";
        public const string All = "All";

        public const string NewLine = "\n";
        public const string Space = " ";
        public const string Question = "?";
        public const string X = "X";
        public const string O = "O";
        public const string Tab = "\t";
        public const string ReturnNewline = "\r\n";
        public const string TabSpace = "    ";
        public const string Exclamation = "!";
        public const string Minus = "-";
        public const string Hyphen = "-";
        public const string Colon = ":";
    }
}
