/*
 * Reads and writes clipboard text. On mobile the clipboard is a static string kept here; elsewhere
 * it is GUIUtility.systemCopyBuffer, reached by reflection. Text is read as a first line naming
 * the format, followed by the content.
 */
using System;
using UnityEngine;
using System.Reflection;

public class ClipboardHelper
{
  static PropertyInfo _systemCopyBuffer = null;
  static PropertyInfo _SystemCopyBuffer
  {
    get {
      // The property is cached after the first successful lookup; a failed lookup throws on every
      // access.
      if (_systemCopyBuffer == null) {
        // Access internal UnityEngine.GUIUtility.systemCopyBuffer property.
        // Throw exception if not found (it may have been removed)
        var guiUtilityType = typeof (GUIUtility);
        _systemCopyBuffer = guiUtilityType.GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);

        if (_systemCopyBuffer == null) {
          throw new Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
        }
      }

      return _systemCopyBuffer;
    }
  }

  protected static string _clipboard = string.Empty;
  protected static string _Clipboard
  {
    get {
      if (PlatformPluginsManager.IsMobile) {
        return _clipboard;
      } else {
        var property = _SystemCopyBuffer;
        // The property is static, so no instance is passed.
        return (string)property.GetValue(null, null);
      }
    }
    set {
      if (PlatformPluginsManager.IsMobile) {
        _clipboard = value;
      } else {
        var property = _SystemCopyBuffer;
        property.SetValue(null, value, null);
      }
    }
  }

  public static bool IsCopied
  {
    get {
      return !string.IsNullOrEmpty(_Clipboard);
    }
  }

  public static string GetFormat()
  {
    var text = _Clipboard;
    // Example: fmt, then a newline, then data gives fmt from GetFormat and data from GetContent.
    // Text without a newline gives an empty string from both.
    int indexOfNL = text.IndexOf('\n');
    if (indexOfNL > -1) {
      return text.Remove(indexOfNL, text.Length - indexOfNL);
    }
    return string.Empty;
  }

  public static string GetContent()
  {
    var text = _Clipboard;
    int indexOfNL = text.IndexOf('\n');
    if (indexOfNL > -1) {
      return text.Remove(0, indexOfNL + 1);
    }
    return string.Empty;
  }

  public static string GetText()
  {
    return _Clipboard;
  }

  public static void SetText(string text)
  {
    _Clipboard = text;
  }
}
