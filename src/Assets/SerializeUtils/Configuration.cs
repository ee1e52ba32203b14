/*
 * Stores string settings in PlayerPrefs under keys prefixed with the key constant, saving after
 * every SetValue.
 */
using System;
using UnityEngine;

public class Configuration : MonoBehaviour
{
  /// 外からの設定ファイルのkeyの保持
  public const string key = "manager2";

  public static void SetValue(string keyStr, string valueStr)
  {
    PlayerPrefs.SetString(key + keyStr, valueStr);
    PlayerPrefs.Save();
  }

  /// キーに対する値の取得
  public static string GetValue(string keyStr)
  {
    return PlayerPrefs.GetString(key + keyStr, string.Empty);
  }

  public static bool GetBool(string keyStr)
  {
    // 未記入の場合は原初ではtrue
    string value = GetValue(keyStr);
    // A missing or empty value reads as true. Other text must be a form Boolean.Parse accepts,
    // such as True or false, or it throws.
    if (string.IsNullOrEmpty(value)) {
      return true;
    } else {
      return Boolean.Parse(GetValue(keyStr));
    }

  }

  public static bool HasKey(string keyStr)
  {
    return PlayerPrefs.HasKey(key + keyStr);
  }

  public static void Save()
  {
    PlayerPrefs.Save();
  }
}
