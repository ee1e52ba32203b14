/*
 * Follows a master list. Each focus, pick, force-pick and clear is applied first to master at the
 * same index and then to this list, and _ignoreEvent blocks the echo when the master's handling
 * calls back in. Rows in both lists must line up by index.
 */
using UnityEngine;

public class UISlaveList : UIList3
{
	public UIList3 master;

	private bool _ignoreEvent = false;

	public override void FocusByFloatIndex(float floatIndex) 
	{
		// Because of child of uiScrollbar is uiScrollbar
		if (_ignoreEvent == false)
		{
			_ignoreEvent = true;
			master.FocusByFloatIndex(floatIndex);
			_ignoreEvent = false;
			base.FocusByFloatIndex(floatIndex);
		}
	}

	public override void ResetPickedItems()
	{
		if (useLastPickEvent == false)
		{
			// Picks are removed from last to first so lower indices stay valid, and each index is
			// dropped from master before this list.
			for (int i = this.PickedItems.Count - 1; i >= 0; i--)
			{
				if (_ignoreEvent == false)
				{
					_ignoreEvent = true;
					master.RemovePicked(i);
					_ignoreEvent = false;
					RemovePicked(i);
				}
			}
		}
		else
		{
			for (int i = PickedItems.Count - 1; i >= 0; i--)
			{
				// With useLastPickEvent the picked rows are deselected without touching master.
				this.ForceMultiPick(this.PickedItems[i], SelectedState.Deselected, false);
			}
		}
	}

	public override void Pick(UIItemBase item, SelectedState state, bool changeCursor)
	{
		if (_ignoreEvent == false)
		{
			_ignoreEvent = true;
			// The master row is found by this row's ItemIndex.
			master.Pick(master.items[item.ItemIndex], state, changeCursor);
			_ignoreEvent = false;
			base.Pick(item, state, changeCursor);
		}
	}

	public override void ForcePick(UIItemBase item, SelectedState state)
	{
		if (_ignoreEvent == false)
		{
			_ignoreEvent = true;
			master.ForcePick(master.items[item.ItemIndex], state);
			_ignoreEvent = false;
			base.ForcePick(item, state);
		}
	}

	public override void Clear()
	{
		if (_ignoreEvent == false)
		{
			_ignoreEvent = true;
			master.Clear();
			_ignoreEvent = false;
			base.Clear();
		}
	}
}
