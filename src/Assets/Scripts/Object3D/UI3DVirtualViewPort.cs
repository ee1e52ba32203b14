/*
 * Keeps a view port matched to this object's position and scale, and turns pointer messages on it
 * into camera control. Update reruns Refresh when the local position or scale changes, and pins
 * bilboardWindow's z to bilboardActiveDepth. OnPress passes the press to any 3D object hit under
 * the mouse, then starts a drag or multi-touch on the shared observer. OnDrag and OnScroll steer
 * the camera controller.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI3DVirtualViewPort : CachedComponentBase
{
  public UI3DViewPort viewPort;
  public Window         bilboardWindow;

  private Vector3 _prevPosition;
  private Vector3 _prevScale;

  private int buttonIndex = 1;
  public Root3D Root
  {
    get {
      return Root3D.Instance;
    }
  }

  public float bilboardActiveDepth = -400f;

  void Update()
  {
    if (viewPort == null) {
      return;
    }

    // Each check calls Refresh on its own, so a frame where both position and scale change
    // refreshes twice.
    if (_prevPosition != CachedTransform.localPosition) {
      Refresh();
      _prevPosition = CachedTransform.localPosition;
    }

    if (_prevScale != CachedTransform.localScale) {
      Refresh();
      _prevScale = CachedTransform.localScale;
    }

    if (bilboardWindow != null) {
      if (bilboardWindow.CachedTransform.localPosition.z != bilboardActiveDepth) {
        bilboardWindow.CachedTransform.localPosition = new Vector3(bilboardWindow.CachedTransform.localPosition.x, 
                                                                   bilboardWindow.CachedTransform.localPosition.y, 
                                                                   bilboardActiveDepth);
      }
    }
  }

  void OnScroll(float mount)
  {
    Root.camera3DController.OnScroll(mount);
  }

  void OnDrag(Vector2 dragMount)
  {
    if (!CachedGameObject.activeInHierarchy) {
      return;
    }

    // Repeats the observer's own gesture handling from LateUpdate, without its test of what lies
    // under the pointer.
    if (Input.touchCount >= 2) {
      Root.object3DObserver.IsMultiTouching = true;
      if (Root.object3DObserver.IsMultiTouching) {
        Root.object3DObserver.MultiTouchProcess();
      }
    } else {
      var isMouseButton = Input.GetMouseButton(buttonIndex);
      var scroll        = Input.GetAxis("Mouse ScrollWheel");
      if (scroll != 0) {
        Root.camera3DController.OnScroll(scroll);
      }

      Root.object3DObserver.IsMultiTouching = false;
      if (Root.object3DObserver.IsDragging && isMouseButton) {
        Root.object3DObserver.DragProcess();
      }
    }
  }

  void OnPress(bool pressed)
  {
    var isMouseButton = Input.GetMouseButton(buttonIndex);
    // The hit object gets the OnPress message only when button 1 is not held at that moment;
    // receivers without that method are skipped.
    if (!isMouseButton) {
      var ray = Root.camera3D.ScreenPointToRay(Input.mousePosition);
      RaycastHit hit;
      if (Physics.Raycast(ray, out hit)) {
        hit.transform.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver );
      }
    }

    if (pressed) {
      if (Input.touchCount >= 2) {
        Root.object3DObserver.IsMultiTouching = true;
      } else {
        Root.object3DObserver.IsDragging = true;
      }
    } else {
      Root.object3DObserver.IsMultiTouching = false;
      Root.object3DObserver.IsDragging = false;
    }
  }

  protected override void OnDisable()
  {
    base.OnDisable();
    if (bilboardWindow != null) {
      bilboardWindow.Root.Refresh();
    }
  }

  public void Refresh()
  {
    viewPort.background.CachedTransform.localScale = CachedTransform.localScale;
    // Only x and y follow this object; the view port keeps its own z.
    viewPort.CachedTransform.position = new Vector3(CachedTransform.position.x, CachedTransform.position.y, viewPort.CachedTransform.position.z);
    // Every component under the view port that has a Refresh method is asked to update.
    viewPort.BroadcastMessage("Refresh", SendMessageOptions.DontRequireReceiver);
  }
}
