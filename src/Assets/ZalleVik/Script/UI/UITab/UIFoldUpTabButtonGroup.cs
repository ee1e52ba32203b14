/*
 * Lets a selected tab be closed by clicking it again when it has no window or its window is open;
 * other clicks fall through to normal tabbing.
 */
using UnityEngine;

public class UIFoldUpTabButtonGroup : UITabButtonGroup
{
	public override void Tab(UITabButton2 tab)
	{
		if (tab == _currentTab && tab.SelectedState == SelectedState.Selected1)
		{
			// is not window ? or window is opened ?
			if (_currentTab.targetWindow == null || _currentTab.targetWindow.IsOpened)
			{
				this.Untab(this._currentTab);
				return;
			}
		}

		base.Tab(tab);
	}	
}
