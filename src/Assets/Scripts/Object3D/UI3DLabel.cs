/*
 * A billboard that adds only a label reference to the base placement.
 */
using UnityEngine;

public class UI3DLabel : UI3DBilboardBase
{
  public UILabel label;

  public UI3DLabel() :base()
  {
  }
}
