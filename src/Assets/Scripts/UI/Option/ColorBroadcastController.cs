/*
 * After updating its own widget, hands the same colour key to every listed controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorBroadcastController : ColorController
{
  public List<ColorController> broadcastTargets;

  public override void ForceUpdate()
  {
    base.ForceUpdate();
    foreach (var controller in broadcastTargets) {
      controller.SetColorKey(_colorKey);
    }
  }
}
