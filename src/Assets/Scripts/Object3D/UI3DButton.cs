/*
 * A billboard whose Refresh takes the button and background from a UICommonButton on the same
 * object when either is null.
 */
using UnityEngine;

public class UI3DButton : UI3DBilboardBase
{
  public UICommonButton button;

  public override void Refresh()
  {
    base.Refresh();
    if (button == null || background == null) {
      var btn = GetComponent<UICommonButton>();
      if (btn != null) {
        button = btn;
        background = button.background;
      }
    }
  }
}
