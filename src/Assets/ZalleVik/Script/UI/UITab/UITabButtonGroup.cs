/*
 * Keeps at most one tab of tabList selected, opening that tab's window and closing the others. Tab
 * and Untab drive both the button state and the window, and report changes through onTab: the
 * tab's index, or -1 when a selected tab is released. Refresh resets every tab, then selects
 * defaultTabIndex when it lies within the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UITabButtonGroup : MonoBehaviour
{
	public Window window;
	public List<UITabButton2> tabList;

	[HideInInspector]
	[SerializeField]
	protected UITabButton2 _currentTab;

	public System.Action<int> onTab = null;
	public int defaultTabIndex = -1;
	public bool autotab = true;

	protected void Awake()
	{
		if (Application.isPlaying)
		{
			this.Refresh();
		}
	}

	public void Refresh()
	{
		if (window == null)
		{
			window = this.GetComponent<Window>();
		}

		// Attaches each button to this group, and Untab closes its window and clears _currentTab.
		foreach (UITabButton2 tab in tabList)
		{
			tab.tabGroup = this;
			Untab(tab);
		}
		if (defaultTabIndex > -1 && defaultTabIndex < tabList.Count)
		{
			if (_currentTab == null)
			{
				Tab(defaultTabIndex);
			}
			else
			{
				if (tabList[defaultTabIndex] != _currentTab)
				{
					Tab(defaultTabIndex);
				}
				else
				{
					Tab(_currentTab);
				}
			}
		}		
		else
		{
			// An out-of-range default is set to -1 and nothing is selected.
			defaultTabIndex = -1;
			this._currentTab = null;
		}

	}

	public void RefreshTab()
	{
		if (_currentTab == null) return;

		Tab(_currentTab);
	}

	public virtual void Tab(int idx)
	{
		Tab(tabList[idx]);
	}

	public virtual void Tab(UITabButton2 tab)
	{
		
		// Re-selecting the selected current tab does nothing while it has no window or its window
		// is open. With a closed window, the code below opens it again.
		if (tab == _currentTab && tab.SelectedState == SelectedState.Selected1)
		{
			// is not window ? or window is opened ?
			if (_currentTab.targetWindow == null || _currentTab.targetWindow.IsOpened)
			{
				return;
			}
		}
		// Untabbing the previous tab first means listeners get -1 before the new index.
		if (_currentTab != null)
		{
			this.Untab(_currentTab);
		}

		tab.SelectedState = SelectedState.Selected1;
		this._currentTab = tab;

		// The index is -1 for a tab outside tabList.
		if (onTab != null) onTab(tabList.IndexOf(tab));

		if (tab.targetWindow != null)
		{
			// The window's GameObject is activated before Open is called.
			if (!tab.targetWindow.CachedGameObject.activeSelf)
			{
				tab.targetWindow.SetActive(true);
			}
			tab.targetWindow.Open();
		}
	}


	public virtual void Untab(int idx)
	{
		Untab(tabList[idx]);
	}

	public virtual void Untab(UITabButton2 tab)
	{
		SelectedState oldState = tab.SelectedState;

		tab.SelectedState = SelectedState.Deselected;
		// _currentTab is cleared whichever tab is passed in.
		this._currentTab = null;
		if (tab.targetWindow != null)
		{
			tab.targetWindow.Close();
		}

		// onTab(-1) fires only for a tab that was selected before.
		if (oldState != SelectedState.Deselected)
		{
			if (onTab != null) onTab(-1);
		}
	}

	public int GetCurrentTabIndex()
	{
		if (_currentTab != null)
		{
			// is not window ? or window is opened ?
			if (_currentTab.targetWindow == null || (_currentTab.targetWindow != null && _currentTab.targetWindow.IsOpened))
			{
				return tabList.IndexOf(_currentTab);
			}
		}
		return -1;
	}

	public UITabButton2 GetCurrentTab()
	{
		return _currentTab;
	}

}
