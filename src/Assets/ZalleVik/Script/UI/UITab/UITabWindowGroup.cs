/*
 * Keeps one window of tabWindowList open as the current tab, closing the previous one first. It
 * reports the index through onTab, or -1 when an open window is closed. Refresh closes every
 * window, then opens defaultTabIndex when it is within the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UITabWindowGroup : MonoBehaviour
{
	public Window window;
	public List<Window> tabWindowList;

	[HideInInspector]
    [SerializeField]
	protected Window _currentTab;

	public System.Action<int> onTab = null;
	public int defaultTabIndex = -1;
	public bool autotab = true;

	protected void Awake()
	{
		if (Application.isPlaying == true)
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
	
		foreach (Window tapWindow in tabWindowList)
		{
			Untab(tapWindow);
		}
		if (defaultTabIndex > -1 && defaultTabIndex < tabWindowList.Count)
		{
			if (_currentTab == null)
			{
				Tab(defaultTabIndex);
			}
			else
			{
				if (tabWindowList[defaultTabIndex] != _currentTab)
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
		Tab(tabWindowList[idx]);
	}

	public virtual void Tab(Window tabWindow)
	{
		
		// Selecting the current window while it is open does nothing.
		if (tabWindow == _currentTab && _currentTab.IsOpened == true)
		{
			return;
		}
		if (_currentTab != null)
		{
			// Closing the previous window before opening the new one makes listeners see -1 before
			// the new index.
			this.Untab(_currentTab);
		}

		this._currentTab = tabWindow;

		if (onTab != null) onTab(tabWindowList.IndexOf(tabWindow));

        if (tabWindow != null)
		{
			// The window's GameObject is activated before Open.
			if (!tabWindow.CachedGameObject.activeSelf)
			{
				tabWindow.SetActive(true);
			}
			tabWindow.Open();
		}
	}


	public virtual void Untab(int idx)
	{
		Untab(tabWindowList[idx]);
	}

	public virtual void Untab(Window tab)
	{
		// Whether the window was open is read before Close, so -1 is reported only for a window
		// that was open.
		bool used = tab.IsOpened;
		// _currentTab is cleared whichever window is passed in.
		this._currentTab = null;
		tab.Close();
        if (used == true)
		{
			if (onTab != null) onTab(-1);
		}
	}

	public int GetCurrentTabIndex()
	{
        // An index is returned only while the current window is open; otherwise -1.
        if (_currentTab != null && _currentTab.IsOpened == true)
		{
			return tabWindowList.IndexOf(_currentTab);
		}
		return -1;
	}

	public Window GetCurrentTab()
	{
		return _currentTab;
	}

}
