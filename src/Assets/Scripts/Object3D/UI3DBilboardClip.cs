/*
 * Clips the panel each frame to the opened view port. The view port's local position is the centre
 * and its background's scale is the size. With no view port open, the last clip range stays.
 */
using UnityEngine;

public class UI3DBilboardClip : CachedComponentBase
{
  public UIPanel panel;
  public UI3DWindow window;

  void Awake()
  {
    if (window == null) {
      window = GetComponent<UI3DWindow>();
    }
  }

  void Update()
  {
    var viewPort = ViewPortRoot.Instance.OpenedViewPort;
    if (viewPort != null) {
      var pos = (Vector2)viewPort.CachedTransform.localPosition;
      var size = (Vector2)viewPort.background.CachedTransform.localScale;
      panel.clipRange = new Vector4(pos.x, pos.y, size.x, size.y);
    }
  }
}
