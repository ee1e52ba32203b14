/*
 * Shows a progress window with one or two spinners and a localized tip. A coroutine started in
 * Awake runs every frame for the object's life. It rotates the spinners only while _isSpinning,
 * which onOpen sets and onClose clears. Opening while already open closes first, so the open and
 * close callbacks stay paired.
 */
using System.Collections;
using UnityEngine;

public class UIProgressWindow : Window
{
	public UILabel contentLabel;
	public UILabel tipLabel;
	public GameObject spinner;
	public GameObject spinner2;
	public float speed = 5f;
	public float speed2 = -5f;

	bool _firstTip = true;

	private Transform _spinnerTransfrom;
	private Transform _spinnerTransfrom2;
	private bool _isSpinning;

	public UIProgressWindow()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		_spinnerTransfrom = spinner.transform;
		_spinnerTransfrom2 = spinner2.transform;

		onOpen += _StartProgress;
		onClose += _StopProgress;

		StartCoroutine(_Spin());
	}

	public override void Open()
	{
		if(IsOpened)
        {
			Close();
		}

		if (tipLabel != null)
        {
			int tip_count = 4;
			// The first opening shows tip 0; later ones pick 0 to 3, since the upper bound is
			// exclusive.
			int idx = _firstTip ? 0 : Random.Range(0, tip_count);

			// 밝은 색이 0번 인덱스의 색이니 기본 색상으로 두었음
			if (idx == 0)
			{
				// Tip 0's text splits into lines: the first is used on computers, the second
				// otherwise.
				tipLabel.text = string.Format("Tip : {0}", Tool.SplitNewline(SingletonBase<Localization>.Instance.Get("msg_tip" + idx))[PlatformPluginsManager.IsComputer ? 0 : 1]);
			}
			else
				tipLabel.text = string.Format("Tip : {0}", SingletonBase<Localization>.Instance.Get("msg_tip" + idx));

			_firstTip = false;
		}


		base.Open();
	}

	public void SetText(string title, string content)
	{
		titleText.text = title;
		contentLabel.text = content;
	}

	private void _StartProgress()
	{
		_isSpinning = true;
	}

	private void _StopProgress()
	{
		_isSpinning = false;
	}

	IEnumerator _Spin()
	{
		while (true)
		{
			if (_isSpinning)
			{
				// Adds speed degrees about z each frame, so the turning rate follows the frame
				// rate.
				_spinnerTransfrom.localEulerAngles = _spinnerTransfrom.localEulerAngles + Vector3.back * speed;
				if (_spinnerTransfrom2 != null)
				{
					_spinnerTransfrom2.localEulerAngles = _spinnerTransfrom2.localEulerAngles + Vector3.back * speed2;
				}
			}

			yield return null;
		}
	}
}
