/*
 * Windows that show a long value held by ControlWindow through labels, sliders, marks, toggles or
 * a list. Their layout mirrors the operation windows, but they have no save step. Open attaches
 * widget callbacks that turn user input into SetValue calls, and SetRange pushes the origin range
 * and allowed limits into the widgets. Each SetValue returns early on an unchanged value, then
 * writes the new value to every widget with their callbacks muted so the write does not loop back.
 * ViewFlagWindow and ViewStateWindow need SetStateLabel before SetRange, since their labels come
 * from it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the value on a round slider whose arc spans AngleRange, together with a numeric
/// controller.
/// </summary>
public class ViewAngleWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIValueController valueController;
	public UISliderRound valueSlider;
	public UILabel maxLabel;
	public UILabel minLabel;
	
	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();

		if (!Application.isPlaying)
		{
			return;
		}

		valueController.CtrlValue.onChangeValue = delegate(double value)
		{
			SetValue((long)value);
		};

		// The round slider reports a fraction of the origin range, which is scaled by Length and
		// shifted by MinOrigin; e.g. 0.25 with Length 200 and MinOrigin 0 gives 50.
		valueSlider.onValueChange = delegate(double normalValue)
		{
			var value = (normalValue * Length + MinOrigin);
			SetValue((long)value);
		};
	}

	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);

		minLabel.text = minOrigin.ToString();
		maxLabel.text = maxOrigin.ToString();
		// The controller and labels span the whole origin range; only the slider's active arc is
		// narrowed to min..max.
		valueController.CtrlValue.min = minOrigin;
		valueController.CtrlValue.max = maxOrigin;
		
		valueSlider.MaxRange = AngleRange;
		// factor converts value units to slider units. With origin 0..200 and an AngleRange of
		// 360, factor is 1.8, so min 50 and max 150 give an arc from 90 to 270.
		var factor = AngleRange / (double)(maxOrigin - minOrigin);
		
		valueSlider.SetRange((min - minOrigin) * factor, (max - minOrigin) * factor);
	}

	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}

		// Both widgets are muted before they are written, so their handlers from Open do not call
		// SetValue again.
		valueController.CtrlValue.ignoreCallback = true;
		valueSlider.IgnoreCallback = true;
		valueController.CtrlValue.Value = value;
		base.SetValue(value);
		valueSlider.SliderValue = (double)(value - MinOrigin) / Length;
		valueSlider.IgnoreCallback = false;
		valueController.CtrlValue.ignoreCallback = false;
	}
}

/// <summary>
/// Shows eight on/off flags as bits of the value, one toggle per bit from 1 to 128.
/// </summary>
public class ViewFlagWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public List<UIToggleButton> toggleButtonList;
	/// <summary>
	/// Raised while a toggle change is applied, so SetValue does not rewrite the toggles that
	/// produced it.
	/// </summary>
	private bool ignoreCallback;
	private string stateLabel;

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();

		if (!Application.isPlaying)
		{
			return;
		}


		for (var i = 0; i < toggleButtonList.Count; i++)
		{
			var temp = i;
			toggleButtonList[temp].onCheck = delegate(bool isChecked)
			{
				// The value is rebuilt from all eight toggles, not just the one that changed, so
				// toggleButtonList needs at least eight entries; e.g. toggles 0 and 3 checked give
				// 1 + 8 = 9.
				var value = (long)0;
				value += toggleButtonList[0].IsChecked ? 1 : 0;
				value += toggleButtonList[1].IsChecked ? 2 : 0;
				value += toggleButtonList[2].IsChecked ? 4 : 0;
				value += toggleButtonList[3].IsChecked ? 8 : 0;
				value += toggleButtonList[4].IsChecked ? 16 : 0;
				value += toggleButtonList[5].IsChecked ? 32 : 0;
				value += toggleButtonList[6].IsChecked ? 64 : 0;
				value += toggleButtonList[7].IsChecked ? 128 : 0;
				ignoreCallback = true;
				SetValue(value);
				ignoreCallback = false;
			};
		}
	}

	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);
		
		var splitLabelList = SplitLabel(stateLabel, min, max);
		// Each toggle takes the label at its own index, so SplitLabel must return at least as many
		// entries as there are toggles. A toggle with an invalid label is disabled, but its
		// checked state still counts toward the value.
		for (var i = 0; i < toggleButtonList.Count; i++)
		{
			toggleButtonList[i].label.text = SingletonBase<Localization>.Instance.Get(splitLabelList[i]);
			toggleButtonList[i].IsEnabled = CheckValidLabel(splitLabelList[i]);
		}
	}
	
	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}
		
		base.SetValue(value);
		
		if (!ignoreCallback)
		{
			// Each toggle mirrors one bit; e.g. value 5 checks toggles 0 and 2 and clears the
			// rest. Bits above 128 have no toggle.
			toggleButtonList[0].IsChecked = (value & 1) > 0;
			toggleButtonList[1].IsChecked = (value & 2) > 0;
			toggleButtonList[2].IsChecked = (value & 4) > 0;
			toggleButtonList[3].IsChecked = (value & 8) > 0;
			toggleButtonList[4].IsChecked = (value & 16) > 0;
			toggleButtonList[5].IsChecked = (value & 32) > 0;
			toggleButtonList[6].IsChecked = (value & 64) > 0;
			toggleButtonList[7].IsChecked = (value & 128) > 0;	
		}
	}
	
	public void SetStateLabel(string stateLabel)
	{
		this.stateLabel = stateLabel;
	}
}

/// <summary>
/// Shows the value on a linear slider and a controller, with marks for the allowed min and max
/// inside the origin range.
/// </summary>
public class ViewGaugeWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIValueController valueController;
	public UISlider valueSlider;
	public UILabel maxLabel;
	public UILabel minLabel;
	public UISprite maxMark;
	public UISprite minMark;
	
	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();

		if (!Application.isPlaying)
		{
			return;
		}
		
		valueController.CtrlValue.onChangeValue = delegate(double value)
		{
			SetValue((long)value);
		};
		
		// Slider fractions map back through Length and MinOrigin, and the result is truncated to a
		// long.
		valueSlider.onValueChange = delegate(float normalValue)
		{
			var value = ((double)normalValue * Length + MinOrigin);
			SetValue((long)value);
		};
	}
	
	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);

		minLabel.text = minOrigin.ToString();
		maxLabel.text = maxOrigin.ToString();
		valueController.CtrlValue.min = minOrigin;
		valueController.CtrlValue.max = maxOrigin;

		// Each mark sits at the slider width times its offset from MinOrigin over Length; e.g.
		// width 300, Length 100, MinOrigin 0 and Max 80 put the max mark at x 240.
		var factor = (valueSlider.fullSize.x / Length);

		maxMark.CachedTransform.localPosition = new Vector3(factor * (Max - MinOrigin),				maxMark.CachedTransform.localPosition.y, maxMark.CachedTransform.localPosition.z);
		minMark.CachedTransform.localPosition = new Vector3(factor * (Min - MinOrigin),									minMark.CachedTransform.localPosition.y, minMark.CachedTransform.localPosition.z);
	}

	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}

		valueController.CtrlValue.ignoreCallback = true;
		valueSlider.ignoreCallback = true;
		valueController.CtrlValue.Value = value;
		base.SetValue(value);
		valueSlider.sliderValue = (float)((double)(value - MinOrigin) / Length);
		valueSlider.ignoreCallback = false;
		valueController.CtrlValue.ignoreCallback = false;
	}
}

/// <summary>
/// Shows the value as text only.
/// </summary>
public class ViewIntWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UILabel valueLabel;

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}
		
		base.SetValue(value);
		
		valueLabel.text = value.ToString();
	}
}

/// <summary>
/// Uses the same speed-and-direction encoding as OperationSpeedWindow: the magnitude, with
/// directionValue OR-ed in while cw is checked.
/// </summary>
public class ViewSpeedWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIValueController valueController;
	public UISlider valueSlider;
	public UILabel maxLabel;
	public UILabel minLabel;
	public UISprite maxMark;
	public UISprite minMark;
	public UIToggleButton cwButton;
	public UIToggleButton ccwButton;
	public long CurrentDirectionValue
	{
		get
		{
			return cwButton.IsChecked ? directionValue : 0;
		}
	}

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();
		
		if (!Application.isPlaying)
		{
			return;
		}

		// Every input path ORs the current direction bits back in, so editing the magnitude keeps
		// the chosen direction.
		valueController.CtrlValue.onChangeValue = delegate(double value)
		{
			SetValue((long)value | CurrentDirectionValue);
		};
		
		valueSlider.onValueChange = delegate(float normalValue)
		{
			var value = (long)((double)normalValue * Length + MinOrigin);
			SetValue(value | CurrentDirectionValue);
		};
		
		// The two toggles stay opposite. Each mutes the other, flips it, and re-sends the
		// magnitude with the new direction.
		cwButton.onCheck = delegate(bool isChecked)
		{
			ccwButton.IgnoreCallback = true;
			ccwButton.IsChecked = !isChecked;
			ccwButton.IgnoreCallback = false;

			SetValue((long)valueController.CtrlValue.Value | CurrentDirectionValue);
		};
		
		ccwButton.onCheck = delegate(bool isChecked)
		{
			cwButton.IgnoreCallback = true;
			cwButton.IsChecked = !isChecked;
			cwButton.IgnoreCallback = false;

			SetValue((long)valueController.CtrlValue.Value | CurrentDirectionValue);
		};
	}
	
	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);
		
		minLabel.text = minOrigin.ToString();
		maxLabel.text = (maxOrigin - directionValue).ToString();
		
		// The controller's limits span the origin range, less directionValue at the top, so it
		// edits only the magnitude.
		valueController.CtrlValue.min = minOrigin;
		valueController.CtrlValue.max = maxOrigin - directionValue;
		
		var factor = (valueSlider.fullSize.x / Length);
		
		maxMark.CachedTransform.localPosition = new Vector3(factor * (Max - directionValue - MinOrigin),				maxMark.CachedTransform.localPosition.y, maxMark.CachedTransform.localPosition.z);
		minMark.CachedTransform.localPosition = new Vector3(factor * (Min - MinOrigin),									minMark.CachedTransform.localPosition.y, minMark.CachedTransform.localPosition.z);
	}
	
	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}

		valueController.CtrlValue.ignoreCallback = true;
		valueSlider.ignoreCallback = true;
		cwButton.IgnoreCallback = true;
		ccwButton.IgnoreCallback = true;

		// Clockwise is inferred when the value is at least directionValue, and that amount is
		// subtracted to leave the magnitude. E.g. 1524 with directionValue 1024 gives 500, and
		// base stores 500 | 1024 again. The controller value is not read back, so base gets v
		// exactly as computed.
		cwButton.IsChecked = value >= directionValue;
		ccwButton.IsChecked = !cwButton.IsChecked;

		var v = value - CurrentDirectionValue;
		valueController.CtrlValue.Value = v;
		base.SetValue(v | CurrentDirectionValue);
		valueSlider.sliderValue = (float)((double)(v - MinOrigin) / Length);

		cwButton.IgnoreCallback = false;
		ccwButton.IgnoreCallback = false;
		valueSlider.ignoreCallback = false;
		valueController.CtrlValue.ignoreCallback = false;
	}
}

/// <summary>
/// Lists one item per usable label and lets a pick choose the value.
/// </summary>
public class ViewStateWindow : ViewWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIList3 stateList;
	private bool ignoreCallback;
	private string stateLabel;
	/// <summary>
	/// Indices of labels left out of the list; set only by SetStateLabel, so it must be called
	/// before SetRange.
	/// </summary>
	private List<int> notUsedIndices;

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();

		if (!Application.isPlaying)
		{
			return;
		}

		stateList.onPick = delegate(UIItemBase item)
		{
			if (!stateList.IsPicked)
			{
				return;
			}
			
			var selectedValue = stateList.PickedFirst.GetData<long>(1);
			ignoreCallback = true;
			SetValue(selectedValue);
			ignoreCallback = false;
		};
	}

	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);
		
		var splitLabelList = SplitLabel(stateLabel, min, max);
		
		stateList.Clear();

		var j = 0;
		var k = 0;
		// i is the value each item stands for, j the label index and k the next list position;
		// skipped labels still use up a value. E.g. min 3, max 4 and labels A, B, C, all valid,
		// with notUsedIndices {0} yield B for 4 and C for 5, with C disabled because it exceeds
		// max.
		for (var i = min; i < min + splitLabelList.Length; i++)
		{
			if (CheckValidLabel(splitLabelList[j]) && !notUsedIndices.Contains(j))
			{
				var dataListItem = new DataListItem(2);
				dataListItem.attributes[0] = splitLabelList[j];
				dataListItem.attributes[1] = i;
				var item = stateList.AddItem();
				stateList.Bind(k++, dataListItem);
				item.IsEnabled = i <= max;
			}
			j++;
		}

		stateList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}
	
	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}
		
		base.SetValue(value);
		
		// When the change came from a pick the list is left alone. Otherwise the first item whose
		// stored value matches is picked and scrolled to, and nothing is picked if none matches.
		if (!ignoreCallback)
		{
			for (var i = 0; i < stateList.ItemCount; i++)
			{
				if (stateList.items[i].GetData<long>(1) == value)
				{
					stateList.Pick(i, SelectedState.Selected1);
					stateList.AutoScroll();
					break;
				}
			}
		}
	}

	public void SetStateLabel(string stateLabel, List<int> notUsedIndices = null)
	{
		this.stateLabel = stateLabel;
		// Null becomes an empty list so the Contains call in SetRange has a list to check.
		if (null == notUsedIndices)
		{
			notUsedIndices = new List<int>();
		}
		this.notUsedIndices = notUsedIndices;
	}
}

/// <summary>
/// Common base for the view windows; it adds nothing to ControlWindow.
/// </summary>
public abstract class ViewWindow : ControlWindow
{
}
