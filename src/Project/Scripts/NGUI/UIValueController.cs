/*
 * A numeric control that keeps a clamped, rounded double and shows it in a text input. Arrow keys,
 * scrolling on the control or its child buttons, and submitted text all change the value through
 * the Value setter. Update then compares the value against the last shown value and rewrites the
 * text. A flag forces that rewrite when the value is resubmitted unchanged.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class UIValueController : RNguiIncreaseDecrease
{
	[Serializable]
	public class ControlValue
	{
		[SerializeField] double value;
		public ControlValueEvent onChangeValue;
		public double stepSize;
		public double min;
		public double max;
		public string format = "0.00";
		public string measure = string.Empty;
		public bool ignoreCallback;

		public double PrevValue { get; private set; }
		public double Value
		{
			get { return this.value; }
			set
			{
				if (format != "0" && format != string.Empty)
				{
					// The number of decimal places is the format length minus two: "0.00" keeps 2,
					// so 1.2345 becomes 1.23.
					value = Math.Round(value, format.Length - 2);
				}

				if (value < min)
				{
					value = min;
				}
				else if (value > max)
				{
					value = max;
				}

				// Rounding and clamping happen before the old value is saved and the callback
				// fires, so listeners only see in-range values.
				PrevValue = this.value;
				this.value = value;

				if (!ignoreCallback && onChangeValue != null)
				{
					onChangeValue.Invoke(this.value);
				}
			}
		}

		public string ViewFormat
		{
			get
			{
				return format + measure;
			}
		}
	}

	/// <summary>
	/// Starts at double.MinValue so the first Update normally sees a change and draws the text.
	/// </summary>
	private double _prevValue = double.MinValue;

	[SerializeField] protected UINumericInput _input;
	[SerializeField] protected UISprite _background;

	[SerializeField] protected ControlValue _controlValue;
	public ControlValue CtrlValue
	{
		get { return _controlValue; }
		set { _controlValue = value; }
	}

	public override bool Selected
	{
		get { return _input.selected; }
		set { _input.selected = value; }
	}

	private bool _isForceChanged = false;
	private bool _initCollierDone = false;
	[SerializeField] protected UIStateButton[] scrollChilds;

	protected override void Scroll(float delta)
	{
		base.Scroll(delta);

		if (PrevSelected) return;

		// Scrolling steps ten times faster than the arrows: a delta of 0.1 with a step of 0.5 adds
		// 0.5.
		_controlValue.Value += delta * 10 * _controlValue.stepSize;
	}

	protected override void OnClick()
	{
		base.OnClick();

		keyFocusedStack.Current = this;
	}

	protected virtual void OnSubmit(string input)
	{
		if (Input.GetKey(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Escape))
		{
			// Setting the same value again re-runs the setter and callback, and the forced flag
			// restores the shown text.
			CtrlValue.Value = CtrlValue.Value;
			_isForceChanged = true;
			return;
		}

		input = input.Replace(" ", string.Empty);
		if (!string.IsNullOrEmpty(_controlValue.measure))
		{
			input = input.Replace(_controlValue.measure, string.Empty);
		}

		// The remaining text is evaluated by the calculator helper, and the setter rounds and
		// clamps the result.
		_controlValue.Value = SybeVel.Math.Calculator(input);
		_input.defaultText = _input.text;

		_isForceChanged = true;
	}

	protected virtual void OnChange()
	{
		string changeText = _controlValue.Value.ToString(_controlValue.ViewFormat);
		// The text is left alone while the field is selected so it doesn't overwrite what the user
		// is typing.
		if (!Selected)
		{
			_input.text = changeText;
		}

		_input.defaultText = changeText;
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		OnChange();

		_input.arrowUpKey.onProcess = Increase;
		_input.arrowDownKey.onProcess = Decrease;
		for(int ix = 0; ix < scrollChilds.Length; ++ix)
		{
			scrollChilds[ix].onScroll = Scroll;
		}
	}

	protected override void Update()
	{
		base.Update();

		if (_IsChangedValue() || _isForceChanged)
		{
			OnChange();
			_prevValue = _controlValue.Value;
			_isForceChanged = false;
		}
	}

	protected void LateUpdate()
	{
		// Collider fitting waits for LateUpdate, and repeats after a resolution change, so it uses
		// the background's scale and position as they stand after the frame's updates.
		if (!_initCollierDone)
		{
			_initCollierDone = true;

			BoxCollider collier = collider as BoxCollider;
			if (collier != null)
			{
				collier.size = new Vector3(_background.CachedTransform.localScale.x, _background.CachedTransform.localScale.y, 0f);
				collier.center = new Vector3(_background.CachedTransform.localPosition.x, _background.CachedTransform.localPosition.y, collier.center.z);
			}
		}
	}

	public override void Increase()
	{
		_controlValue.Value += _controlValue.stepSize;
	}

	public override void Decrease()
	{
		_controlValue.Value -= _controlValue.stepSize;
	}

	bool _IsChangedValue()
	{
		return (_controlValue.Value != _prevValue);
	}

	protected override void OnChangeResolution()
	{
		_initCollierDone = false;
	}

	public void Initialize(double min, double max, double value, double stepSize, string format, string measure)
	{
		CtrlValue.min = min;
		CtrlValue.max = max;
		CtrlValue.stepSize = stepSize;
		CtrlValue.format = format;
		CtrlValue.measure = measure;
		// Value is set last so the setter clamps and rounds with the new bounds and format.
		CtrlValue.Value = value;
	}
}
