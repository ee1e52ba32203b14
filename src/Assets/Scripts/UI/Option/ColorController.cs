/*
 * Colours the UIWidget on this object with the ColorLibrary entry for _colorKey. While playing,
 * ForceUpdate applies a key only when it differs from the last one applied. Outside play mode it
 * always applies, and Update applies changed keys. ResetColorKey clears the remembered key, so the
 * next ForceUpdate applies again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorController : MonoBehaviour
{
  UIWidget       _widget;
  ColorLibrary   _library;

  [SerializeField]
  protected string _colorKey = string.Empty;

  [HideInInspector]
  [SerializeField]
  protected string _prevColorKey = string.Empty;

  protected UIWidget _Widget
  {
    get {
      if (_widget == null) {
        _widget = GetComponent<UIWidget>();
      }

      return _widget;
    }
  }

  protected ColorLibrary _Library
  {
    get {
      if (_library == null) {
        _library = ColorLibrary.Instance;
      }

      return _library;
    }
  }

  void Refresh()
  {
    ForceUpdate();
  }

  void Update()
  {
    if (Application.isPlaying) {
      return;
    }

    if (_colorKey != _prevColorKey) {
      ForceUpdate();
    }
  }

  public void SetColorKey(string key)
  {
    _colorKey = key;
    ForceUpdate();
  }

  public void SetSkinColor(string key, int idx)
  {
    SetColorKey(_Library.FindKey(key, idx));
  }

  public virtual void ForceUpdate()
  {
    UIWidget widget = _Widget;

    // Equal keys in play mode mean nothing changed. For example, calling SetColorKey twice with
    // one key sets the colour once.
    if (Application.isPlaying && _colorKey == _prevColorKey) {
      return;
    }
    widget.color = _Library.Find(_colorKey);

    UISprite s = widget as UISprite;
    if (s != null) s.CachedTransform.hasChanged = true;
    _prevColorKey = _colorKey;
  }

  public string GetColorKey()
  {
    return _colorKey;
  }

  public void ResetColorKey()
  {
    _prevColorKey = string.Empty;
  }

  /// <summary> skin color indices of ColorLibrary.FindKey </summary>
  public static class State
  {
    public const int Disabled = 0, Enabled = 1, MouseOvered = 2, Pressed = 3, Highlight2 = 4, Highlight3 = 5;
  }
}
