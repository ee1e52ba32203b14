/*
 * Routes Unity's life-cycle callbacks into overridable hooks, forwards pointer events to an
 * observer, and picks one colour hook from three state fields. Setting EventState, EnabledState or
 * SelectedState calls _UpdateColor at once. Update runs a pending refresh, then passes keys to
 * OnKey while IsFocused, then calls OnUpdate. The mouse handlers do nothing without an observer;
 * otherwise they send the matching Trigger along with the cached game object.
 */
using UnityEngine;

public class Object3D : CachedComponentBase
{
  public int disableColorIndex = 0;
  public int enableColorIndex = 0;
  public int selectedColorIndex = 0;
  public int hoverColorIndex = 0;
  public int pressColorIndex = 0;
  public Object3DObserver observer;

  /// <summary>
  /// When true, the next enabled Update clears it and runs OnRefresh once.
  /// </summary>
  bool refreshNow;

  public bool IsFocused { get; set; }

  [SerializeField]
  ButtonState _eventState;
  public ButtonState EventState
  {
    get {
      return _eventState;
    }
    set {
      _eventState = value;
      _UpdateColor();
    }
  }

  [SerializeField]
  EnableState _enableState;
  public EnableState EnabledState
  {
    get {
      return _enableState;
    }
    set {
      _enableState = value;
      _UpdateColor();
    }
  }

  [SerializeField]
  SelectedState _focusState;
  public SelectedState SelectedState
  {
    get {
      return _focusState;
    }
    set {
      _focusState = value;
      _UpdateColor();
    }
  }

  #region life cycle

  protected void Awake()
  {
    OnAwake();
  }

  protected void Start()
  {
    OnStart();
  }

  protected void Update()
  {
    if (!enabled) {
      return;
    }

    if (refreshNow) {
      refreshNow = false;
      OnRefresh();
    }

    // Both held keys and keys pressed this frame count, so OnKey fires on every frame a key is
    // held.
    if (IsFocused) {
      if (Input.anyKey || Input.anyKeyDown) {
        OnKey();
      }
    }
    
    OnUpdate();
  }

  protected void LateUpdate()
  {
    OnLateUpdate();
  }

  protected virtual void OnRefresh()
  {
    // The subclass Refresh runs first, so the colour hook sees any state it changed.
    Refresh();
    _UpdateColor();
  }
  

  public virtual void OnAwake() { }
  public virtual void OnStart() { }
  public virtual void OnKey() { }
  public virtual void OnUpdate() { }
  public virtual void OnLateUpdate() { }
  
  public virtual void Refresh()
  {     
  }

  #endregion

  #region Mouse Event

  /// <summary>
  /// The observer sets its focused object on OnPress and clears it on OnRelease.
  /// </summary>
  protected virtual void OnPress(bool pressed)
  {
    if (observer == null) {
      return;
    }

    if (pressed) {
      observer.Notify(CachedGameObject, Trigger.OnPress);
    } else {
      observer.Notify(CachedGameObject, Trigger.OnRelease);
    }
  }

  protected virtual void OnDrag(Vector2 dragMount)
  {
    if (observer == null) {
      return;
    }

    
  }

  protected virtual void OnHover(bool hovered)
  {
    if (observer == null) {
      return;
    }

    if (hovered) {
      observer.Notify(CachedGameObject, Trigger.OnMouseOver);
    } else {
      observer.Notify(CachedGameObject, Trigger.OnMouseOut);
    }
  }

  protected virtual void OnClick()
  {
    if (observer == null) {
      return;
    }
    observer.Notify(CachedGameObject, Trigger.OnClick);
        
  }

  protected virtual void OnDoubleClick()
  {
    if (observer == null) {
      return;
    }
    observer.Notify(CachedGameObject, Trigger.OnDoubleClick);

  }

  public enum Trigger
  {
    OnClick,
    OnMouseOver,
    OnMouseOut,
    OnPress,
    OnRelease,
    OnDoubleClick,
  }
  #endregion

  #region color controller
  /// <summary>
  /// Each call runs at most one hook, and Disabled outranks every event state. An EventState other
  /// than MouseOvered, Pressed or Normal runs no hook. Example: an enabled object with EventState
  /// Normal and SelectedState Selected1 calls OnLeftSelectState; any other selected state calls
  /// OnRightSelectState.
  /// </summary>
  protected void _UpdateColor()
  {
    if (EnabledState == EnableState.Disabled) {
      OnDisableState();
    } else {
      if (EventState == ButtonState.MouseOvered) {
        OnHoverState();
      } else if (EventState == ButtonState.Pressed) {
        OnPressState();
      } else if (EventState == ButtonState.Normal) {
        // use SelectedState
        if (SelectedState == SelectedState.Selected1) {
          OnLeftSelectState();
        } else {
          OnRightSelectState();
        }
      }
    }
  }
  
  protected virtual void OnRightSelectState()
  {
    
  }
  

  protected virtual void OnLeftSelectState()
  {
  }
  
  protected virtual void OnPressState()
  {
  }
  

  protected virtual void OnHoverState()
  {
    
  }
  

  protected virtual void OnDisableState()
  {
  }
  #endregion



}
