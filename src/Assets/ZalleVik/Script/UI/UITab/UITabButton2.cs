/*
 * A selectable tab button that asks its group to select it on click and, when arrow keys are
 * enabled, moves between tabs with left and right.
 */
using UnityEngine;

public class UITabButton2 : UIStateButton
{
	public Window targetWindow;
	public UITabButtonGroup tabGroup;

	protected override void OnAwake()
	{
		base.OnAwake();

		if (useKeyFocus && useArrowKey)
		{
			arrowLeftKey.onProcess = _TabBackward;
			arrowRightKey.onProcess = _TabForward;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (tabGroup != null && tabGroup.autotab)
		{
			// In an autotab group only the first tab takes key focus when enabled.
			if (tabGroup.tabList.IndexOf(this) == 0)
			{
				KeyFocus();
			}
		}
	}

	protected override void OnClick()
	{
		base.OnClick();

		// Clicks are ignored during multi-touch, while disabled, or while a long tooltip shows.
		if (Root3D.IsMultiTouching ||
			IsEnabled == false ||
			isLongTooltip == true)
		{
			return;
		}
		tabGroup.Tab(this);
	}
}
