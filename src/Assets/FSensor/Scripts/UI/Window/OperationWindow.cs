/*
 * Window classes that edit a single long value held by ControlWindow, each binding a different set
 * of widgets to it. Open wires widget callbacks to SetValue, and SetRange pushes limits into the
 * widgets. Each SetValue override returns early when the value is unchanged, updates its widgets
 * with their callbacks muted, and then calls down to OperationWindow.SetValue. That base either
 * waits for the save button to report Value through onChangeValue or, when the save button is not
 * active in the hierarchy, reports every change at once. The state window needs SetStateLabel
 * before SetRange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edits the value through one numeric controller.
/// </summary>
public class OperationIntWindow : OperationWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIValueController valueController;

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();

		// Outside play mode only the base setup runs and no widget callbacks are attached.
		if (!Application.isPlaying)
		{
			return;
		}

		valueController.CtrlValue.onChangeValue = delegate(double value)
		{
			SetValue((long)value);
		};
	}

	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);
		
		valueController.CtrlValue.min = min;
		valueController.CtrlValue.max = max;
	}
	
	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}

		// The flag keeps the controller's onChangeValue, set in Open, from calling back into
		// SetValue while Value is written. The value is then read back, so base stores whatever
		// the controller accepted rather than the raw request.
		valueController.CtrlValue.ignoreCallback = true;
		valueController.CtrlValue.Value = value;
		value = (long)valueController.CtrlValue.Value;
		base.SetValue(value);
		valueController.CtrlValue.ignoreCallback = false;
	}

}

/// <summary>
/// Shows the value as text and offers a button that sets it to zero.
/// </summary>
public class OperationResetWindow : OperationWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UILabel valueLabel;
	public UICommonButton resetButton;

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

		resetButton.onClick = delegate
		{
			SetValue(0);
		};
	}
	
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
/// Holds a speed and a direction in one long: the magnitude, with directionValue OR-ed in when
/// clockwise is chosen.
/// </summary>
public class OperationSpeedWindow : OperationWindow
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
	/// <summary>
	/// The bits OR-ed into a magnitude: directionValue while cw is checked, else zero.
	/// </summary>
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

		valueController.CtrlValue.onChangeValue = delegate(double value)
		{
			Debug.Log(valueController.CtrlValue.ignoreCallback);
			SetValue((long)value | CurrentDirectionValue);
		};
		
		valueSlider.onValueChange = delegate(float normalValue)
		{
			var value = (long)((double)normalValue * Length + MinOrigin);
			SetValue(value | CurrentDirectionValue);
		};
		
		// cw and ccw act as a pair. Each handler mutes the other, sets it to the opposite state,
		// then re-sends the controller's magnitude with the new direction bits.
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

		// The label and controller work in magnitudes, so directionValue is taken off the upper
		// limits; with directionValue 1024 and maxOrigin 1524 the label reads 500.
		minLabel.text = minOrigin.ToString();
		maxLabel.text = (maxOrigin - directionValue).ToString();

		valueController.CtrlValue.min = min;
		valueController.CtrlValue.max = max - directionValue;
		
		// Marks are placed along the slider width in proportion to their offset from MinOrigin
		// over Length. Max also loses directionValue so the max mark sits at the magnitude limit.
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

		// Direction is read from the size of the value: anything at or above directionValue counts
		// as clockwise. With directionValue 1024, 1524 checks cw and leaves magnitude 500 for the
		// widgets, and base stores 500 | 1024 = 1524. A value of 300 checks ccw and keeps 300.
		cwButton.IsChecked = value >= directionValue;
		ccwButton.IsChecked = !cwButton.IsChecked;

		var v = value - CurrentDirectionValue;
		valueController.CtrlValue.Value = v;
		// The magnitude is read back from the controller before it is stored and drawn, so base
		// and slider follow what the controller holds.
		v = (long)valueController.CtrlValue.Value;
		base.SetValue(v | CurrentDirectionValue);
		valueSlider.sliderValue = (float)((double)(v - MinOrigin) / Length);

		cwButton.IgnoreCallback = false;
		ccwButton.IgnoreCallback = false;
		valueSlider.ignoreCallback = false;
		valueController.CtrlValue.ignoreCallback = false;
	}
}

public class OperationStateWindow : OperationWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UIList3 stateList;
	/// <summary>
	/// Raised while a pick from the list is applied, so SetValue does not pick the list again.
	/// </summary>
	private bool ignoreCallback;
	private string stateLabel;
	/// <summary>
	/// Label positions that get no list item; assigned only by SetStateLabel, which must run before
	/// SetRange.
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

		// A double pick reports the current Value at once, as the save button does.
		stateList.onDoublePick = delegate(UIItemBase item)
		{
			if (null != onChangeValue)
			{
				onChangeValue(Value);
			}
		};
	}

	public override void SetRange(long minOrigin, long maxOrigin, long min, long max, string direction)
	{
		base.SetRange(minOrigin, maxOrigin, min, max, direction);
		
		var splitLabelList = SplitLabel(stateLabel, min, max);
		
		stateList.Clear();

		var j = 0;
		var k = 0;
		// i is the value an item stands for, starting at min; j walks the labels and k counts the
		// items actually added, so Bind uses the list position. Labels that fail CheckValidLabel
		// or are in notUsedIndices are skipped but still use up a value. E.g. min 0, max 2, four
		// valid labels and notUsedIndices {1}: items for 0, 2 and 3 go to positions 0 to 2, and
		// the one for 3 is disabled because it is above max.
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
		
		if (!ignoreCallback)
		{
			for (var i = 0; i < stateList.ItemCount; i++)
			{
				// Only a matching item not already Selected1 is picked and scrolled into view; the
				// first match ends the search.
				if (stateList.items[i].GetData<long>(1) == value && stateList.items[i].SelectedState != SelectedState.Selected1)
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
		// A null list becomes an empty one so SetRange can call Contains on it.
		if (null == notUsedIndices)
		{
			notUsedIndices = new List<int>();
		}
		this.notUsedIndices = notUsedIndices;
	}
}

/// <summary>
/// Base of the editing windows: adds a save button that reports Value through onChangeValue.
/// </summary>
public abstract class OperationWindow : ControlWindow
{
	///////////////////////////////////////////////////////////////////////
	// Variables
	///////////////////////////////////////////////////////////////////////
	public UICommonButton saveButton;

	///////////////////////////////////////////////////////////////////////
	// Functions
	///////////////////////////////////////////////////////////////////////
	public override void Open()
	{
		base.Open();
		
		saveButton.onClick = delegate
		{
			if (null != onChangeValue)
			{
				onChangeValue(Value);
			}
		};
	}

	public override void SetValue(long value)
	{
		if (Value == value)
		{
			return;
		}

		base.SetValue(value);
		
		// With no active save button every change is reported immediately; otherwise the report
		// waits for the save click.
		if (!saveButton.CachedGameObject.activeInHierarchy && null != onChangeValue)
		{
			onChangeValue(Value);
		}
	}
}
