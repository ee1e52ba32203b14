/*
 * Keeps a UI element placed over a 3D transform by projecting it through the matching 3D camera
 * into the UI camera's space. OnLateUpdate calls Reposite after ForceReposite or once the
 * transform has moved since the last placement. Reposite sets the local position and uses the
 * rounded camera distance as both z and widget depth. It also enables or disables the collider and
 * child widgets by whether the point lies in front of an active camera.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class UI3DBilboardBase : UIControlBase
{
  public int depth;
  public Camera camera3D;
  public Camera cameraUI;
  public Transform transform3D;

  private Vector3 _prev3DObjectPos;
  private UIWidget[] widgets = null;

  private bool _forcedReposite = false;
  private bool _prevIsVisible = true;

  protected override void OnAwake()
  {
    Refresh();
  }

  protected override void OnStart() { }

  protected override void OnLateUpdate()
  {
    // 強制反映
    if (_forcedReposite) {
      _forcedReposite = false;
      Reposite();
    }

    // 位置変更で反映
    if (transform3D == null) {
      return;
    }

    if (transform3D.position != _prev3DObjectPos) {
      Reposite();
    }
  }

  protected override void OnUpdate()
  {
  }

  public void ForceReposite()
  {
    _forcedReposite = true;
  }

  public void Reposite()
  {
    if (transform3D == null) {
      return;
    }

    _prev3DObjectPos = transform3D.position;

    _InitCamera();
    if (camera3D == null) {
      return;
    }
    var screenPoint = camera3D.WorldToScreenPoint(transform3D.position);
    var isVisible = camera3D.gameObject.activeInHierarchy && camera3D.enabled && screenPoint.z > 0;
    // Once hidden, later calls that are still hidden return here, so widgets keep the state set on
    // the frame they went hidden.
    if (!_prevIsVisible && !isVisible) {
      return;
    }
    _prevIsVisible = isVisible;

    var distance = Vector3.Distance(camera3D.transform.position, transform3D.position);
    // Example: a target 12.6 units away gives depth 13, so a widget at local z 2 gets depth
    // -(13+2) = -15. Farther objects get lower depths.
    depth = Mathf.RoundToInt(distance);

    var uiPoint = cameraUI.ScreenToWorldPoint(screenPoint);
    var depthPoint = Parent.InverseTransformPoint(uiPoint);
    CachedTransform.localPosition = new Vector3(depthPoint.x, depthPoint.y, depth);

    if (collider) {
      collider.enabled = isVisible;
    }

    // Child widgets are collected once and reused; the search repeats only while none have been
    // found.
    if (widgets == null || widgets.Length == 0) {
      widgets = GetComponentsInChildren<UIWidget>();
    }

    if (widgets == null) {
      return;
    }

    for (int i = 0; i < widgets.Length; i++) {
      // widgetの再描画
      var widget = widgets[i];
      if (widget) {
        widget.enabled = isVisible;
      }
      if (widget && widget.collider) {
        widget.collider.enabled = isVisible;
      }

      if (widget != null) {
        widget.depth = -(depth + (int)widget.CachedTransform.localPosition.z);
      }
    }
  }

  void _InitCamera()
  {
    // The camera is picked by matching the target's layer with the perspective or orthographic
    // camera object. When neither matches, camera3D becomes null and Reposite stops.
    var targetLayer = transform3D.gameObject.layer;
    if (Root3D.Instance.Camera3DGameObject.layer == targetLayer) {
      // normal camera
      camera3D = Root3D.Instance.camera3D;
    } else if (Root3D.Instance.CameraOrthoGameObject.layer == targetLayer) {
      // orthogonal camera
      camera3D = Root3D.Instance.caemra3DOrthographic;
    } else {
      camera3D = null;
    }
    cameraUI = Root3D.Instance.cameraUI;
  }
}
