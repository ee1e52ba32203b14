/*
 * Asks for an integer and closes itself once the field loses focus while no confirm window is
 * open.
 */
using System.Collections;
using UnityEngine;


public class UIValueInputWindow : Window
{
	public UINumericInput numericInput;
	public int defaultValue = int.MinValue;

	public GUIMainBase Main
	{
		get
		{
			return SingletonBase<GUIMainBase>.Instance;
		}
	}

	public int Value
	{
		get
		{
			int value;
			if (int.TryParse(numericInput.text, out value))
				return value;
			// Unparsable text gives defaultValue, which is int.MinValue unless set.
			return defaultValue;
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Open()
	{
		base.Open();
		StartCoroutine(_PollInputFocused());
	}

	public void Initialize(int value)
	{
		string valueStr = value.ToString();
		numericInput.defaultText = valueStr;
		numericInput.text = valueStr;
	}

	IEnumerator _PollInputFocused()
	{
		numericInput.selected = true;
		// Waiting while the confirm window is open keeps focus moving to it from closing this one.
		while (numericInput.selected || Main.confirmWindow.IsOpened)
		{
			yield return null;
		}
		// The field is emptied on close, so Initialize must run before each use.
		numericInput.defaultText = string.Empty;
		numericInput.text = string.Empty;
		Close();
	}
}
