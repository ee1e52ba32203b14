/*
 * Reposite defers billboard placement to the next Open, which broadcasts ForceReposite to the
 * children once. Clear destroys every child except the background.
 */
using UnityEngine;

public class UI3DWindow : Window
{
  bool _forcedReposite = false;

  public override void Open()
  {
    base.Open();

    if (_forcedReposite) {
      _forcedReposite = false;
      BroadcastMessage("ForceReposite", SendMessageOptions.DontRequireReceiver);
    }
  }

  public void Clear()
  {
    for (int i = 0, max = CachedTransform.childCount; i < max; i++) {
      var t = CachedTransform.GetChild(i);
      if (t == background.CachedTransform) {
        continue;
      }

      Destroy(t.gameObject);
    }
  }

  public void Reposite()
  {
    _forcedReposite = true;
  }
}
