/*
 * Keeps a scrollable list of UIListItem3 rows whose order in items comes either from their local
 * positions or from sorting on a data attribute. Rows are appended with AddItem or inserted with
 * InsertEmptyItem, filled through Bind or SetColumns, and removed by the Delete overloads. Those
 * overloads hand a row back to Pooler when a pool root exists and destroy it otherwise. Most
 * structural changes end in _SortByPosition or Reorder, and Bind, _PasteProcess, GetColumns and
 * SetColumns index items directly by position, so a row's ItemID is expected to match its slot in
 * items.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
public class UIList3 : UIItemsRootControl
{
	public override void StartPooling()
	{
		ItemPooler<UIItemBase>.StartPooling(Pooler);
	}

	public void Bind(int itemIndex, DataListItem data)
	{
		// Only the upper bound is checked. A row must already exist through AddItem before it can
		// be bound; otherwise an error is logged and the data is dropped.
		if (itemIndex >= this.ItemCount)
		{
			UnityEngine.Debug.LogError("UIListItem을 많이 생성하세요. index : " + itemIndex + ", itemsCount :" + this.ItemCount);
			return;
		}
		
		this.items[itemIndex].SetData(data);
	}

	public UIListItem3 AddItem()
	{
		UIListItem3 item = _AddItemBase() as UIListItem3;
		RegisterItem(item, true);
        return item;
	}



	public UIListItem3 RegisterItem(UIListItem3 item, bool repositeNow)
	{
		// IDs follow append order because the ID is the count before the add: the first registered
		// row gets 0, the next 1, and so on.
		item.ItemID = this.ItemCount;
		item.itemsRootControl = this;
		this.items.Add(item);

		// Rows are registered inactive.
		item.SetActive(false);

		// 조절
		if (repositeNow)
		{
			// Passing false skips repositioning. _InitializeDataList does this, then places all
			// rows at once after its name sort.
			this.RepositeItem(item);
		}
		this.RefreshScrollbar();

		return item;
	}

	public virtual UIListItem3 InsertEmptyItem(int itemIndex, bool refreshAll = true)
	{
		UIListItem3 item = _AddItemBase() as UIListItem3;

		item.itemsRootControl = this;

		item.ItemID = itemIndex;

		// The new row sits one unit past the slot position of itemIndex, so the position sort
		// ranks it right after any row exactly on that slot. Horizontally its x is larger;
		// vertically its y is smaller, and y sorts descending.
		Vector3 pos = this._CalcPos(itemIndex);

		switch (direction)
		{
			case Direction.Horizontal:
				pos += Vector3.right;
				break;

			case Direction.Vertical:
				pos += Vector3.down;
				break;
		}

		item.CachedTransform.localPosition = pos;


		this.items.Add(item);
		item.SetActive(false);

		// With refreshAll false the caller must sort and refresh itself, as the list overload does
		// once after inserting every index.
		if (refreshAll)
		{

			this._SortByPosition();
			this.RefreshScrollbar();


		}
		return item;
	}

	public virtual List<UIListItem3> InsertEmptyItem(List<int> itemIndices)
	{
		List<UIListItem3> itemList = new List<UIListItem3>();
		for (int i = 0; i < itemIndices.Count; i++)
		{
			itemList.Add(InsertEmptyItem(itemIndices[i], false));
		}

		this._SortByPosition();
		this.RefreshScrollbar();

		return itemList;
	}


	public virtual void Delete(List<int> itemIndices)
	{
		// Rows are found by ID and only re-sorted after the loop, so every ID in itemIndices
		// refers to the numbering from before this call.
		for (int i = itemIndices.Count - 1; i >= 0; i--)
		{
			UIItemBase item = this.FindItemByID(itemIndices[i]);
			if (this._pickedItems.Contains(item))
			{
				// Because it doesn't have focus by deleting item. so we have to do this.
				this._pickedItems.Remove(item);
			}
			this.items.Remove(item);
			// With a pool root the row goes back to Pooler for reuse; without one its GameObject
			// is destroyed.
			if (SingletonBase<GUIMainBase>.Instance.poolRoot != null)
			{
				Pooler.ReleaseObject(item);
			}
			else
			{
				Destroy(item.CachedGameObject);
			}
		}
		this._SortByPosition();
	}



	public virtual void Delete(int itemIndex)
	{
		UIItemBase delItem = this.FindItemByID(itemIndex);
		if (this._pickedItems.Contains(delItem))
		{
			// Because it doesn't have focus by deleting item. so we have to do this.
			this._pickedItems.Remove(delItem);
		}
		this.items.Remove(delItem);

        if (SingletonBase<GUIMainBase>.Instance.poolRoot != null)
        {
            Pooler.ReleaseObject(delItem);
        }
        else
        {
            Destroy(delItem.CachedGameObject);
        }

        // if we delete other item, must re-sorted itemIndex
        _SortByPosition();
	}


	public void Delete()
	{
		// Deletes every currently picked row.
		Delete(this.PickedItems);
	}

	public void Delete(List<UIItemBase> removeList)
	{

		// IDs are copied out first, so the removal loop reads only this list while Delete(int)
		// removes rows from the picked set.
		List<int> removeIndexList = new List<int>();
		for (int i = 0, length = removeList.Count; i < length; i++)
		{
			removeIndexList.Add(removeList[i].ItemID);
		}

		if (removeIndexList.Count > 1)
		{
			// Ascending order lets the loop below remove the highest ID first, with Delete(int)
			// re-sorting after each removal.
			removeIndexList.Sort();
		}
		for (int i = removeIndexList.Count - 1; i >= 0; i--)
		{
			this.Delete(removeIndexList[i]);
		}

	}


	public override UIItemBase FindItemByDirectionPosition(float directionPostion)
	{
		// A position maps to the nearest slot. With a gap of 40, position 55 gives floor((55 + 20)
		// / 40) = 1, while -25 gives floor(-5 / 40) = -1 and returns null.
		float itemLength = this._ItemGapsize;
		int itemIndex = Mathf.FloorToInt((directionPostion + (itemLength * 0.5f)) / itemLength);
		if (itemIndex < 0 || itemIndex >= ItemCount)
		{
			return null;
		}
		
		return this.items[itemIndex];
	}

	protected override void _InitializeDataList()
	{
		this.items = new List<UIItemBase>();

		// Only children carrying a UIListItem3 become rows, and they are registered without
		// repositioning.
		for (int i = 0; i < itemsRoot.childCount; i++)
		{
			Transform item = itemsRoot.GetChild(i);
			UIListItem3 uiItem = item.GetComponent<UIListItem3>();
			if (uiItem != null)
			{
				this.RegisterItem(uiItem, false);
			}
		}

		this._SortByName();
	}

	protected void _SortByName()
	{
		UnityEngine.Debug.Log("_SortByName");
		// Rows are ordered by GameObject name as text, so "Item10" comes before "Item2". Reorder
		// and RepositeAll then run on that order.
		items.Sort(delegate(UIItemBase item1, UIItemBase item2) { return item1.name.CompareTo(item2.name); });
		Reorder();
		RepositeAll();

	}

	protected override void _SortByPosition(List<UIItemBase> dragItems = null)
	{
		// put back
		if (dragItems != null)
		{
			// Dragged rows are stacked from the drop target's position, the first exactly on it
			// and each next one unit further along the direction. After the sort below they follow
			// one another in the order given.
			Vector3 downPos = this._DownItem.CachedTransform.localPosition;
			foreach (UIItemBase item in dragItems)
			{
				item.CachedTransform.localPosition = downPos;
				switch (direction)
				{
					case Direction.Horizontal:
						downPos += Vector3.right * 1;
						break;

					case Direction.Vertical:
						downPos += Vector3.down * 1;
						break;
				}
			}
		}

		switch (direction)
		{

			case Direction.Horizontal:
				// Horizontal lists order by ascending x, breaking ties by descending y. Vertical
				// lists order by descending y (top first), breaking ties by ascending x.
				items.Sort(delegate(UIItemBase item1, UIItemBase item2)
				{
					if (item1.CachedTransform.localPosition.x.CompareTo(item2.CachedTransform.localPosition.x) == 0)
					{
						// y occur inverse
						return item2.CachedTransform.localPosition.y.CompareTo(item1.CachedTransform.localPosition.y);
					}
					return item1.CachedTransform.localPosition.x.CompareTo(item2.CachedTransform.localPosition.x);
				});
				break;

			case Direction.Vertical:
				items.Sort(delegate(UIItemBase item1, UIItemBase item2)
				{
					if (item1.CachedTransform.localPosition.y.CompareTo(item2.CachedTransform.localPosition.y) == 0)
					{
						return item1.CachedTransform.localPosition.x.CompareTo(item2.CachedTransform.localPosition.x);
					}
					return item2.CachedTransform.localPosition.y.CompareTo(item1.CachedTransform.localPosition.y);
				});
				break;
		}
		Reorder();
		RepositeAll();
	}

	protected override void _PasteProcess()
	{
		List<DataListItem> dataList = this._GetCopiedData();

		if (dataList.Count == 0)
		{
			return;
		}

		// With as many copied rows as picked rows, copied row i goes into picked item i. Otherwise
		// rows are pasted one after another from the lowest picked ID.
		if (dataList.Count == this.PickedItems.Count)
		{
			List<UIItemBase> repickList = new List<UIItemBase>();

			// Paste foreach selected items
			for (int i = 0; i < dataList.Count; i++)
			{
				this.PickedItems[i].Paste(dataList[i]);
				repickList.Add(this.PickedItems[i]);
			}

			this.UpdateItems(0, AutoFocus.None);

			// As the index has changed, but the pointer remains the same ..
			this.ResetPickedItems();

			for (int i = 0; i < repickList.Count; i++)
			{
				this.ForcePick(repickList[i], SelectedState.Selected1);
			}
		}
		else
		{
			// With no picked rows this stays int.MaxValue. Adding the row count then wraps
			// negative, endIdx becomes negative and nothing is pasted.
			int firstSelectedIndex = int.MaxValue;
			foreach (UIItemBase item in PickedItems)
			{
				firstSelectedIndex = item.ItemID < firstSelectedIndex ? item.ItemID : firstSelectedIndex;
			}

			// Pasting is clipped to the list end. With 10 rows, lowest picked ID 7 and 5 copied
			// rows, endIdx = min(10, 12) = 10, so rows 7 to 9 receive copied rows 0 to 2.
			int endIdx = this.ItemCount < dataList.Count + firstSelectedIndex ? this.ItemCount : dataList.Count + firstSelectedIndex;

			for (int i = firstSelectedIndex; i < endIdx; i++)
			{
				// Indexes items by ItemID, relying on IDs matching list slots.
				this.items[i].Paste(dataList[i - firstSelectedIndex]);
			}

			this.UpdateItems(0, AutoFocus.None);

			this.ResetPickedItems();
			for (int i = firstSelectedIndex; i < endIdx; i++)
			{
				this.ForcePick(this.items[i], SelectedState.Selected1);
			}
		}
	}

	public object[] GetColumns(int columnsIndex)
	{
		// Returns one entry per row, taken from the same attribute index of each row's data.
		object[] dataArray = new object[this.ItemCount];

		for (int i = 0; i < this.ItemCount; i++)
		{
			dataArray[i] = this.items[i].GetData().attributes[columnsIndex];
		}
		return dataArray;
	}

	public T[] GetColumns<T>(int columnsIndex)
	{
		T[] dataArray = new T[this.ItemCount];

		for (int i = 0; i < this.ItemCount; i++)
		{
			// The cast unboxes each value, so T must match the stored type exactly; an int
			// attribute read as float throws InvalidCastException.
			dataArray[i] = (T)this.items[i].GetData().attributes[columnsIndex];
		}
		return dataArray;
	}
	public void SetColumns(int columnsIndex, object[] dataArray)
	{
		try
		{
			for (int i = 0; i < this.ItemCount; i++)
			{
				// Disabled rows keep their value. dataArray still needs at least ItemCount
				// entries, because index i follows the row, not the count of enabled rows.
				if (this.items[i].IsEnabled)
				{
					this.items[i].SetData(columnsIndex, dataArray[i]);
				}
			}
		}
		catch (System.Exception)
		{
			// Logs the column index before rethrowing so the failing column shows in the log.
			UnityEngine.Debug.LogError(columnsIndex);
			throw;
		}
	}

	public void SetColumns<T>(int columnsIndex, T[] dataArray)
	{
		try
		{
			for (int i = 0; i < this.ItemCount; i++)
			{
				if (this.items[i].IsEnabled)
				{
					this.items[i].SetData(columnsIndex, dataArray[i]);
				}
			}
		}
		catch (System.Exception)
		{
			UnityEngine.Debug.LogError(columnsIndex);
			throw;
		}
	}


	public void Sort(SortOrder sortOrder, int attributeIndex)
	{
		Sort(sortOrder, attributeIndex, true);
	}

	public void Sort(SortOrder sortOrder, int attributeIndex, bool updateUI)
	{
		// Values are read with GetData<T>, so the chosen order must match the attribute's stored
		// type. An unlisted SortOrder leaves items unsorted but still reorders.
		switch (sortOrder)
		{
			// string
			case SortOrder.AscendingString:
				this._AscendingSortBy<string>(attributeIndex);
				break;
			case SortOrder.DesendingString:
				this._DescendingSortBy<string>(attributeIndex);
				break;

			// int
			case SortOrder.AscendingInt:
				this._AscendingSortBy<int>(attributeIndex);
				break;
			case SortOrder.DesendingInt:
				this._DescendingSortBy<int>(attributeIndex);
				break;

			// float
			case SortOrder.AscendingFloat:
				this._AscendingSortBy<float>(attributeIndex);
				break;
			case SortOrder.DesendingFloat:
				this._DescendingSortBy<float>(attributeIndex);
				break;
		}

		// Reorder always runs on the sorted list; _SortByItemID only follows when updateUI is
		// true.
		Reorder();
		if (updateUI)
		{
			this._SortByItemID();
		}
	}

	protected void _AscendingSortBy<T>(int attributeIndex) where T : System.IComparable
	{
		items.Sort(delegate(UIItemBase a, UIItemBase b) {
			return a.GetData<T>(attributeIndex).CompareTo(b.GetData<T>(attributeIndex));
		});
	}

	protected void _DescendingSortBy<T>(int attributeIndex) where T : System.IComparable
	{
		items.Sort(delegate(UIItemBase a, UIItemBase b) {
			return b.GetData<T>(attributeIndex).CompareTo(a.GetData<T>(attributeIndex));
		});
	}

	public void Repick()
	{
		// Picks the row at the first picked item's index again, with the Selected1 state.
		int idx = PickedFirst.ItemIndex;
		Pick(idx, SelectedState.Selected1);
	}
}
