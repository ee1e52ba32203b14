using UnityEngine;

public class UINumericInput : UIInput
{
	protected override void OnInput (string input)
	{
		if (_doInit) _Initialize();
		input = SybeVel.Helper.FilterNumeric(input);
		if (selected && enabled && NGUITools.GetActive(CachedGameObject))
		{
			if (Application.platform == RuntimePlatform.Android) return;
			if (Application.platform == RuntimePlatform.IPhonePlayer) return;

			if (UICamera.selectedObject != CachedGameObject) UICamera.selectedObject = CachedGameObject;

			for (int i = 0, imax = input.Length; i < imax; ++i)
			{
				char ch = input[i];

				if (ch == Keyword.Char.Back)
				{
					continue;
				}
				else if (ch == '\r' || ch == '\n')
				{
					if (!label.multiLine || (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl)))
						return;

					if (validator != null) ch = validator(_text, ch);
					if (ch == 0) continue;

					if (ch != '\n' && ch != '\r')
					{
						_text = UIInput._Insert(_text, ch.ToString(), ref mSelectionStart, ref mSelectionEnd);
					}

					SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
				}
				else if (ch >= Keyword.Char.Space)
				{
					if (validator != null) ch = validator(_text, ch);
					if (ch == 0) continue;
					_text = UIInput._Insert(_text, ch.ToString(), ref mSelectionStart, ref mSelectionEnd);
					SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
				}
			}
			_UpdateLabel();
		}
	}
}
