/*
 * Turns mouse and two-finger touch input into moves of Root3D's camera controller and tracks which
 * 3D object is pressed. LateUpdate first checks whether the pointer is over nothing, or over an
 * object whose layer is outside ignoreLayer. Only in that case can a gesture start or the wheel
 * zoom. Two or more touches pan and pinch through MultiTouchProcess. Otherwise mouse button 1
 * starts a drag, and DragProcess feeds per-frame mouse deltas to OnDrag. The gesture setters
 * record a baseline when a gesture begins, so the first delta is measured from the current
 * position.
 */
using UnityEngine;

public class Object3DObserver : MonoBehaviour
{
  public LayerMask ignoreLayer;

  bool _isDragging = false;
  Vector3 _prevMouse;
  bool _isMultiTouch = false;
  Vector2 _prevTouchCenter;
  float _prevTouchDistance;
  /// <summary>
  /// Index 1 in Unity's mouse numbering is the secondary button.
  /// </summary>
  int _buttonIndex = 1;
  GameObject _focusedObject;
  bool _isTracking = false;
  Vector3 _firstGapPos = Vector3.zero;

  public GameObject FocusedObject
  {
    get {
      return _focusedObject;
    }
  }

  public Vector3 TouchPos
  {
    get {
      return Input.mousePosition;
    }
  }

  public bool Is3DTouching
  {
    get {
      return IsDragging || IsMultiTouching;
    }
  }

  /// <summary>
  /// Acts only on a change. Starting a drag records the mouse position, so the first DragProcess
  /// delta is zero. Ending a drag drops the focused object and the tracking flag.
  /// </summary>
  public bool IsDragging {
    get {
      return _isDragging;
    }
    set {
      if (_isDragging != value) {
        _isDragging = value;
        if (value) {
          _prevMouse = TouchPos;
        } else {
          _focusedObject = null;
          _isTracking = false;
        }
      }
    }
  }

  public bool IsMultiTouching
  {
    get {
      return _isMultiTouch;
    }
    // Starting records the touch baseline and switches billboards off. Ending resets the mouse
    // baseline, so a following drag starts from the current position, and switches billboards back
    // on.
    set {
      if (_isMultiTouch != value) {
        _isMultiTouch = value;
        if (value) {
          BeginMultiTouch();
          UI3DBilboardRoot.Instance.SetEnable(false);
        } else {
          _prevMouse = TouchPos;      
          UI3DBilboardRoot.Instance.SetEnable(!IsMultiTouching);
        }
      }
    }
  }

  public Root3D Root
  {
    get {
      return Root3D.Instance;
    }
  }

  /// <summary>
  /// Press and release update the focused object before subclasses see the event in OnEvent.
  /// </summary>
  public void Notify(GameObject object3D, Object3D.Trigger trigger)
  {
    if (trigger == Object3D.Trigger.OnPress) {
      _focusedObject = object3D;
    } else if (trigger == Object3D.Trigger.OnRelease) {
      _focusedObject = null;
      _isTracking = false;
    }
    OnEvent(trigger, object3D);
  }

  public virtual void OnEvent(Object3D.Trigger trigger, GameObject object3D)
  {
    switch (trigger) {
      case Object3D.Trigger.OnClick:
        break;
      case Object3D.Trigger.OnMouseOver:
        break;
      case Object3D.Trigger.OnMouseOut:
        break;
      case Object3D.Trigger.OnPress:
        break;
      case Object3D.Trigger.OnRelease:
        break;
      case Object3D.Trigger.OnDoubleClick:
        break;
    }
  }

  public void DragProcess()
  {
    Root.camera3DController.OnDrag(TouchPos - _prevMouse);
    _prevMouse = TouchPos;
  }

  public void BeginMultiTouch()
  {
    // Reads touches 0 and 1, so at least two touches must be active.
    Vector2 pos1 = Input.GetTouch(0).position;
    Vector2 pos2 = Input.GetTouch(1).position;
    Vector2 center = (pos1 + pos2) * 0.5f * 0.001f;
    float distance = Vector2.Distance(pos1, pos2) * 0.001f;
    _prevTouchCenter = center;
    _prevTouchDistance = distance;
  }

  public void MultiTouchProcess()
  {
    Vector2 pos1 = Input.GetTouch(0).position;
    Vector2 pos2 = Input.GetTouch(1).position;
    Vector2 center = (pos1 + pos2) * 0.5f * 0.001f;
    // Pixel values are scaled by 0.001. For example, fingers moving 200 px further apart raise the
    // distance by 0.2, which then goes to OnScroll.
    float distance = Vector2.Distance(pos1, pos2) * 0.001f;
    // Vertical movement of the centre moves the camera height with its sign reversed; horizontal
    // movement is ignored.
    if (center.y != _prevTouchCenter.y) {
      Root.camera3DController.OnUpDownKey(-(center.y - _prevTouchCenter.y));    
    }
    if (distance != _prevTouchDistance) {
      Root.camera3DController.OnScroll(distance - _prevTouchDistance);
    }
    
    _prevTouchCenter = center;
    _prevTouchDistance = distance;
  }

  void LateUpdate()
  {
    var hovered = UICamera.hoveredObject;
    var isNone = hovered == null;
    // The hovered object counts as 3D when its layer bit is not in ignoreLayer; for example, layer
    // 5 tests bit 1<<5 = 32 against the mask.
    var isObject3D = hovered != null && ((1 << hovered.layer) & ignoreLayer.value) == 0 ? true : false;
    var is3DTouch = isNone || isObject3D;

    if (Input.touchCount >= 2) {
      if (is3DTouch) {
        IsMultiTouching = true;
      }

      if (IsMultiTouching) {
        MultiTouchProcess();
      }
    } else {
      // mouse pressed 
      var isPress      = Input.GetMouseButtonDown(_buttonIndex);
      var isRelease    = Input.GetMouseButtonUp(_buttonIndex);
      var isMouseButon = Input.GetMouseButton(_buttonIndex);
      var scroll       = Input.GetAxis("Mouse ScrollWheel");
      if (scroll != 0 && is3DTouch) {
        Root.camera3DController.OnScroll(scroll);
      }

      if (is3DTouch && isPress) {
        IsDragging = true;
      }

      // Any frame with fewer than two touches ends multi-touch, before release is checked.
      IsMultiTouching = false;
      if (isRelease) {
        IsDragging = false;
      }

      if (IsDragging && isMouseButon) {
        DragProcess();
      }
    }
  }
}
