/*
 * Abstract base that runs a subclass's _Command when the event named by _trigger arrives. Unity
 * and the UI camera deliver OnEnable, OnDisable, OnHover, OnPress, OnClick and OnScroll as
 * messages. Each handler checks enabled and the trigger, and press, click and double-click also
 * pass an optional UIStateButton gate. A subclass overriding Awake or Start has to call the base
 * to keep the button lookup and the started flag.
 */
using UnityEngine;

public abstract class Commander : CachedComponentBase
{
    public enum Trigger
    {
        OnClick,
        OnMouseOver,
        OnMouseOut,
        OnPress,
        OnRelease,
        OnDoubleClick,
        OnThrow,
        OnDrop,
        OnEnable,
        OnDisable,
        OnScrollUp,
        OnScrollDown,
    }

    [System.Serializable]
    public class CommandOption
    {
        public GameObject target;
        public string functionName;
    }

	[SerializeField] protected Trigger _trigger;
    bool _started;
    bool _highlighted;
    UIPanel _panel;
    protected UIStateButton _stateButton;
    protected abstract void _Command();

    protected UIPanel _Panel
    {
        get
        {
            if (_panel == null)
            {
                _panel = UIPanel.Find(CachedTransform);
            }

            return _panel;
        }
    }

	protected virtual void Awake()
    {
        if (_stateButton == null) _stateButton = GetComponent<UIStateButton>();
    }

    protected virtual void Start() { _started = true; }

    protected override void OnEnable()
    {
        base.OnEnable();
		// _started is set in Start, so the first enable skips this step. On later enables a
		// remembered hover is re-checked, which can fire OnMouseOver or OnMouseOut commands.
		if (_started && _highlighted) OnHover(UICamera.IsHighlighted(CachedGameObject));
        if (_trigger == Trigger.OnEnable)
        {
            _Command();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (_trigger == Trigger.OnDisable)
        {
            _Command();
        }
    }

    protected void OnHover(bool isOver)
    {
        if (enabled)
        {
            if (isOver && _trigger == Trigger.OnMouseOver || !isOver && _trigger == Trigger.OnMouseOut)
                _Command();
            _highlighted = isOver;
        }
    }

    protected void OnPress(bool isPressed)
    {
        if (enabled)
        {
            if (isPressed)
            {
                if (_trigger == Trigger.OnPress)
				{
                    // With a state button present, the command runs only when no multi-touch is
                    // active, the button is enabled and no long tooltip is showing.
                    if(_stateButton == null || (Root3D.IsMultiTouching == false && _stateButton.IsEnabled && _stateButton.isLongTooltip == false))
                        _Command();
				}
            }
            else
            {
                if (_trigger == Trigger.OnRelease) _Command();

                if (_Panel == null) return;

                if (_trigger != Trigger.OnThrow && _trigger != Trigger.OnDrop) return;

                Bounds b = NGUIMath.CalculateRelativeWidgetBounds(_panel.CachedTransform, CachedTransform);
                Vector3 corner = _panel.CalculateConstrainOffset(b.min, b.max);

                // Throw and drop need a BoxCollider here. When the vertical part of the panel's
                // constraint offset exceeds 60% of the collider height the release counts as a
                // throw, otherwise as a drop: with height 100, an offset of 80 throws and 30
                // drops.
                BoxCollider box = collider as BoxCollider;
                Vector3 scale = box.size * 0.6f;

                if (Mathf.Abs(corner.y) > scale.y)
                {
                    if (_trigger == Trigger.OnThrow) _Command();
                }
                else if (_trigger == Trigger.OnDrop) _Command();
            }
        }
    }

    protected void OnClick()
    {
        if (enabled && _trigger == Trigger.OnClick)
		{
            if(_stateButton == null || (Root3D.IsMultiTouching == false && _stateButton.IsEnabled && _stateButton.isLongTooltip == false))
                _Command();
		}

		// Fires when this click comes within 0.35 s of the previous one, for example at 1.00 and
		// 1.20 s. The time is stored on every click, so three quick clicks fire twice.
		if (Time.time - _lateClickTime < 0.35f && enabled && _trigger == Trigger.OnDoubleClick)
		{
            if(_stateButton == null || (Root3D.IsMultiTouching == false && _stateButton.IsEnabled && _stateButton.isLongTooltip == false))
                _Command();
		}
		
        _lateClickTime = Time.time; 
    }

    float _lateClickTime;
    protected void OnScroll(float delta)
    {
        if (enabled)
        {
            if (delta > 0f && _trigger == Trigger.OnScrollUp)
            {
                // One command runs per whole 0.1 of delta, with the remainder dropped: 0.25 runs
                // it twice and 0.05 not at all.
                for (int i = 0, imax = (int)(delta/0.1f); i < imax; i++)
                    _Command();
            }
            else if (delta < 0f && _trigger == Trigger.OnScrollDown)
            {
                for (int i = 0, imax = (int)(delta/-0.1f); i < imax; i++)
                    _Command();
            }
        }
    }
}
