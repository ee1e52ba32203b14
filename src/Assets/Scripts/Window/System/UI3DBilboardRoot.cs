/*
 * Hides and restores the billboard clip windows under this object as one switch. Turning it off
 * records which windows were open and closes them. Turning it on reopens only those, after asking
 * each to reposition when it opens. Setting the current state again changes nothing.
 */
using UnityEngine;

public class UI3DBilboardRoot : SingletonBase<UI3DBilboardRoot>
{
  UI3DBilboardClip[] bilboardClips;
  bool[]             cilpStatus;
  Window             _window;

  public bool IsEnable { get; private set; }

  protected override void OnAwake()
  {
    base.OnAwake();
    _window = GetComponent<Window>();
    bilboardClips  = GetComponentsInChildren<UI3DBilboardClip>();
    cilpStatus     = new bool[bilboardClips.Length];
    // The starting state follows whether this object's own window is open.
    IsEnable = _window.IsOpened;
  }

  public void SetEnable(bool enable)
  {
    Debug.Log( IsEnable + ":" + enable );
    if (IsEnable != enable) {
      if (!enable) {
        for (var i = 0; i < bilboardClips.Length; i++) {
          cilpStatus[i] = bilboardClips[i].window.IsOpened;
          if (cilpStatus[i]) {
            bilboardClips[i].window.Close();
          }
        }
      } else {
        for (var i = 0; i < bilboardClips.Length; i++) {
          if (cilpStatus[i]) {
            bilboardClips[i].window.Reposite();
            bilboardClips[i].window.Open();
          }
        }
      }
    }
    IsEnable = enable;
  }
}
