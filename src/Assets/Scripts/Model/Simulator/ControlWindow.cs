/*
 * These are editors for a ranged long. ControlWindow holds the raw range MinOrigin..MaxOrigin, the
 * allowed range Min..Max, a direction flag and the current Value. SetRange resets Value to
 * long.MinValue so that the equality check in the subclasses' SetValue does not skip the next real
 * value. The angle window maps the value onto a round slider in degrees, the flag window maps its
 * low eight bits onto eight toggles, and the gauge window maps it onto a linear slider with min
 * and max marks. Each subclass wires its control callbacks in Open and silences them while writing
 * a value back, so updates do not loop.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ControlWindow : SubWindowBase
{
	public long directionValue = 0;		// 0 or 1
	
	/* Range */
	public System.Action<long> onChangeValue;
	
	public double AngleRange { get; set; }
		
	public long MaxOrigin { get; protected set; }
	public long MinOrigin { get; protected set; }
	/// <summary>
	/// For example, MinOrigin 0 and MaxOrigin 1023 give a Length of 1023 when directionValue is 0,
	/// and 1022 when it is 1.
	/// </summary>
	public long Length { get { return MaxOrigin - MinOrigin - directionValue; } }
	public long Max { get; protected set; }
	public long Min { get; protected set; }
	
	public long Value { get; protected set; }
	
	public bool ForceWritten { get; protected set; }

	protected ControlWindow ()
	{
	}
	
	public override void OnRegisterEvent ()
	{
	}

	public override void OnLoadData ()
	{
	}
	
	public virtual void SetRange (long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		this.MinOrigin = minOrigin;
		this.MaxOrigin = maxOrigin;
		this.Max = max;
		this.Min = min;
		// A direction string that is not a number leaves directionValue at 0, because TryParse
		// sets its out value to 0 on failure.
		long.TryParse(direction, out directionValue);
		this.Value = long.MinValue;
	}
	
	public virtual void SetValue (long value)
	{
		this.Value = value;
	}

	#region Global

	/// <summary>
	/// A label containing a colon is split by Tool.SplitColon. If that gives null, or there is no
	/// colon, the label is used as a format string for each value from min to max. For example,
	/// "Bit {0}" with min 0 and max 7 gives eight labels, "Bit 0" to "Bit 7".
	/// </summary>
	public static string[] SplitLabel (string labelStr, long min, long max)
	{
		string[] result = null;
		if (labelStr.Contains (":"))
		{
			result = Tool.SplitColon (labelStr);
		}
		if (result == null)
		{
			result = new string[max - min + 1];
			for (int i = 0; i < result.Length; i++)
			{
				result [i] = string.Format (labelStr, min + i);
			}
		}
		return result;
	}
	
	public static bool CheckValidLabel(string label)
	{
		// A "-" label marks a slot that the flag window disables.
		return label != "-";
	}

	#endregion
}

public class OperationAngleWindow : OperationWindow
{
	public UIValueController valueController;
	public UISliderRound valueSlider;
	public UILabel maxLabel;
	public UILabel minLabel;
	
	public UICommonButton degreeZeroButton;
	public UICommonButton degreePlus90Button;
	public UICommonButton degreeMinus90Button;
	
	public override void Open ()
	{
		base.Open ();
		if (!Application.isPlaying)
			return;
		// Typed values go through SetValue, so they get the same equality check and write-back as
		// slider moves.
		this.valueController.CtrlValue.onChangeValue = (value) => this.SetValue ((long)value);
		this.valueSlider.onValueChange = (normalValue) =>
		{
			// The slider's 0..1 position is mapped to raw units. For example, 0.5 * 1023 + 0 =
			// 511.5, which the cast truncates to 511.
			double value = normalValue * Length + MinOrigin;
			SetValue ((long)value);
		};
		
		// position button
		this.degreeZeroButton.onClick = () =>
		{
			// value counts the raw steps in the range. For 0..1023 that is 1024, so the zero
			// position is round(512) = 512.
			long value = MaxOrigin - MinOrigin + 1;
			long position = Mathf.RoundToInt((float)(value * 0.5));
			this.SetValue (position);
			
			Debug.LogWarning("Set 0 : " + position);
		};
		this.degreePlus90Button.onClick = () =>
		{
			long value = MaxOrigin - MinOrigin + 1;
			// The 90-degree offset is value / (MaxRange / 90). With MaxRange 300 and value 1024
			// that is 307.2, so +90 gives round(819.2) = 819 and -90 gives round(204.8) = 205.
			long position = Mathf.RoundToInt((float)(value * 0.5 + (value / (valueSlider.MaxRange / 90f)) ));
			
			this.SetValue (position);
						
			Debug.LogWarning("Set +90 : " + valueSlider.MaxRange + ":" + position);
		};
		this.degreeMinus90Button.onClick = () =>
		{
			long value = MaxOrigin - MinOrigin + 1;
			long position = Mathf.RoundToInt((float)(value * 0.5 - (value / (valueSlider.MaxRange / 90f)) ));
			this.SetValue (position);
			
			Debug.LogWarning("Set -90 : " + valueSlider.MaxRange + ":" + position);
		};
	}

	public override void SetRange (long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange (minOrigin, maxOrigin, min, max, direction);
		this.minLabel.text = minOrigin.ToString();
		this.maxLabel.text = maxOrigin.ToString();
	
		// The number controller is opened to the full int range, so the only limit here is the one
		// given to the slider.
		this.valueController.CtrlValue.min = int.MinValue;
		this.valueController.CtrlValue.max = int.MaxValue;

		//1024 = 300
		this.valueSlider.MaxRange = AngleRange;
		// scale converts raw units to degrees. For example, AngleRange 300 over 0..1023 gives
		// about 0.293, so min 0 and max 1023 become a slider range of 0..300.
		double scale = AngleRange / (maxOrigin - minOrigin);
		this.valueSlider.SetRange ((min - minOrigin) * scale, (max - minOrigin) * scale);
	}

	public override void SetValue (long value)
	{
		if (this.Value == value)
			return;

		// Both controls are silenced while they are written, so their change callbacks do not call
		// SetValue again. The value is then read back from the controller, so whatever the
		// controller applied is what gets stored.
		this.valueController.CtrlValue.ignoreCallback = true;
		this.valueSlider.IgnoreCallback = true;
		
		this.valueController.CtrlValue.Value = value;
		value = (long)this.valueController.CtrlValue.Value;
		
		base.SetValue (value);
		// This is the inverse of the slider mapping in Open: (value - MinOrigin) / Length.
		this.valueSlider.SliderValue = (double)(value - this.MinOrigin) / Length;
		
		this.valueSlider.IgnoreCallback = false;
		this.valueController.CtrlValue.ignoreCallback = false;
	}
}

public class OperationFlagWindow : OperationWindow
{
	public List<UIToggleButton> toggleButtonList;
	private bool ignoreCallback = false;
	private string stateLabel;
	
	public override void Open ()
	{
		base.Open ();
		if (!Application.isPlaying)
			return;
		// Every toggle gets the same handler, which rebuilds the whole value from eight toggles,
		// with toggle i contributing bit i. For example, toggles 0 and 3 checked give 0x09, which
		// is 9. The list needs at least eight toggles. ignoreCallback stops SetValue from writing
		// the toggles back.
		for (int i = 0; i < this.toggleButtonList.Count; i++)
		{
			this.toggleButtonList [i].onCheck = (isChecked) =>
			{
				long value = 0;
				value += this.toggleButtonList [0].IsChecked ? 0x01 : 0x00;
				value += this.toggleButtonList [1].IsChecked ? 0x02 : 0x00;
				value += this.toggleButtonList [2].IsChecked ? 0x04 : 0x00;
				value += this.toggleButtonList [3].IsChecked ? 0x08 : 0x00;
				value += this.toggleButtonList [4].IsChecked ? 0x10 : 0x00;
				value += this.toggleButtonList [5].IsChecked ? 0x20 : 0x00;
				value += this.toggleButtonList [6].IsChecked ? 0x40 : 0x00;
				value += this.toggleButtonList [7].IsChecked ? 0x80 : 0x00;
				this.ignoreCallback = true;
				this.SetValue (value);
				this.ignoreCallback = false;
			};
		}
	}

	public override void SetRange (long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange (minOrigin, maxOrigin, min, max, direction);
		// stateLabel must be set through SetStateLabel before this call. The label array needs at
		// least one entry per toggle; for example, min 0 and max 7 give eight through the format
		// route.
		string[] label = ControlWindow.SplitLabel (stateLabel, min, max);
		for (int i = 0; i < this.toggleButtonList.Count; i++)
		{
			this.toggleButtonList[i].label.text = SingletonBase<Localization>.Instance.Get(label[i]);
			this.toggleButtonList[i].IsEnabled = CheckValidLabel (label[i]);
		}
	}

	public override void SetValue (long value)
	{
		if (this.Value == value)
			return;

		base.SetValue (value);
		if (!this.ignoreCallback)
		{
			// Each bit i sets toggle i. For example, 0x05 checks toggles 0 and 2 and clears the
			// rest.
			this.toggleButtonList [0].IsChecked = (value & 0x01) > 0;
			this.toggleButtonList [1].IsChecked = (value & 0x02) > 0;
			this.toggleButtonList [2].IsChecked = (value & 0x04) > 0;
			this.toggleButtonList [3].IsChecked = (value & 0x08) > 0;
			this.toggleButtonList [4].IsChecked = (value & 0x10) > 0;
			this.toggleButtonList [5].IsChecked = (value & 0x20) > 0;
			this.toggleButtonList [6].IsChecked = (value & 0x40) > 0;
			this.toggleButtonList [7].IsChecked = (value & 0x80) > 0;
		}
	}
	
	public void SetStateLabel(string stateLabel)
	{
		this.stateLabel = stateLabel; 
	}
}

public class OperationGaugeWindow : OperationWindow
{
	public UIValueController valueController;
	public UISlider valueSlider;
	public UILabel maxLabel;
	public UILabel minLabel;
	
	public UISprite maxMark;
	public UISprite minMark;
	
	public override void Open ()
	{
		base.Open ();
		if (!Application.isPlaying)
			return;
		// Typed values go to _ForceSetValue, while slider moves go through SetValue and are
		// rounded rather than truncated. For example, 0.5 * 1023 = 511.5 rounds to 512 under
		// Math.Round's round-half-to-even rule.
		this.valueController.CtrlValue.onChangeValue = (value) => this._ForceSetValue ((long)value);
		this.valueSlider.onValueChange = (normalValue) =>
		{
			double value = (double)normalValue * Length + MinOrigin;
			SetValue ((long)System.Math.Round(value));
		};
	}

	public override void SetRange (long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange (minOrigin, maxOrigin, min, max, direction);
		this.minLabel.text = minOrigin.ToString();
		this.maxLabel.text = maxOrigin.ToString();
		
		// Unlike the angle window, the controller here is limited to the allowed Min..Max.
		this.valueController.CtrlValue.min = min;
		this.valueController.CtrlValue.max = max;
		
		// scale is slider width per raw unit. For example, width 400 and Length 1023 place a Max
		// of 1023 at x 400 and a Min of 0 at x 0.
		float scale = this.valueSlider.fullSize.x / Length;
		this.maxMark.CachedTransform.localPosition = new Vector3(scale * (Max - MinOrigin), this.maxMark.CachedTransform.localPosition.y, this.maxMark.CachedTransform.localPosition.z);
		this.minMark.CachedTransform.localPosition = new Vector3(scale * (Min - MinOrigin), this.minMark.CachedTransform.localPosition.y, this.minMark.CachedTransform.localPosition.z);
	}

	public override void SetValue (long value)
	{
		if (this.Value == value)
			return;

		this.valueController.CtrlValue.ignoreCallback = true;
		this.valueSlider.ignoreCallback = true;
		
		this.valueController.CtrlValue.Value = value;
		value = (long)this.valueController.CtrlValue.Value;
		
		base.SetValue (value);
		this.valueSlider.sliderValue = (float)(value - this.MinOrigin) / Length;
		
		this.valueSlider.ignoreCallback = false;
		this.valueController.CtrlValue.ignoreCallback = false;
	}
	
	/// <summary>
	/// Unlike SetValue, this has no equality check and sets Value directly. ForceWritten is true
	/// only while it runs. onChangeValue fires only when saveButton is not active in the hierarchy.
	/// </summary>
	protected void _ForceSetValue(long value)
	{
		this.ForceWritten = true;
		this.valueController.CtrlValue.ignoreCallback = true;
		this.valueSlider.ignoreCallback = true;
		
		this.valueController.CtrlValue.Value = value;
		value = (long)this.valueController.CtrlValue.Value;
		
		this.Value = value;
		if (this.saveButton.CachedGameObject.activeInHierarchy == false)
		{
			if (this.onChangeValue != null) this.onChangeValue (this.Value);
		}
		this.valueSlider.sliderValue = (float)(value - this.MinOrigin) / Length;
		
		this.valueSlider.ignoreCallback = false;
		this.valueController.CtrlValue.ignoreCallback = false;
		this.ForceWritten = false;
	}
}
