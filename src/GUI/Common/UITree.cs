/*
 * NTree<T> is a tree node with ordered children and a fold flag. UITree shows a tree of
 * DataListItem as a flat, indented list of UITreeItem rows. Load walks the tree depth-first from
 * the root, skips the children of folded nodes, and creates one row per visited node; the row's ID
 * is its visit order and its depth sets the indent. FocusByFloatIndex moves the items root to the
 * scroll position and activates only the rows in the visible window. Checking a row's fold button
 * folds its node and calls Redraw, which rebuilds every row and, when a matcher was given,
 * re-picks rows that match the previously picked nodes. OnLateUpdate turns drag and wheel input
 * into damped changes of the float index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NTree<T>
{
	public LinkedList<NTree<T>> Children { get; private set; }
	public T Data { get; private set; }
	public bool IsFolding { get; set; }

	public NTree(T data)
	{
		Data = data;
		Children = new LinkedList<NTree<T>>();
	}

	public void Clear()
	{
		Children.Clear();
	}

	public NTree<T> AddChild(T data)
	{
		return Children.AddLast(new NTree<T>(data)).Value;
	}

	public void AddChildTree(NTree<T> child)
	{
		Children.AddLast(child);
	}

	/// <summary>
	/// Linear walk; the comparison happens before the decrement, so idx 2 returns the third child,
	/// and a negative or too-large index returns null.
	/// </summary>
	public NTree<T> GetChild(int idx)
	{
		foreach (NTree<T> child in Children)
		{
			if (idx-- == 0)
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// Pre-order list of all descendants, excluding this node, regardless of folding.
	/// </summary>
	public List<NTree<T>> GetTree()
	{
		List<NTree<T>> list = new List<NTree<T>>();
		GetTreeRecursively(this, list);
		return list;
	}

	private void GetTreeRecursively(NTree<T> node, List<NTree<T>> output)
	{
		foreach (NTree<T> child in node.Children)
		{
			output.Add(child);
			GetTreeRecursively(child, output);
		}
	}

	/// <summary>
	/// Each node is visited before its children, which get depth + 1. A folded node is still
	/// visited, but its subtree is not.
	/// </summary>
	public void Traverse(NTree<T> node, TreeVisitor<T> visitor, int depth)
	{
		visitor(node, depth++);
		if (node.IsFolding)
		{
			return;
		}
		foreach (NTree<T> child in node.Children)
		{
			Traverse(child, visitor, depth);
		}
	}
}

[RequireComponent(typeof(UIPanel))]
public class UITree : UIItemsRootBase{

	public float tabSpace = 15f;

	public NTree<DataListItem> RootNode { get; private set; }

	private Vector3 _viewSize;
	protected Func<NTree<DataListItem>, UITreeItem, bool> _existData;

	protected override float _ToleranceFloatCount
	{
		get
		{
			// Rows that fit in the view; for example, a height of 300 with a 30 gap gives 10.
			return _viewSize.y / _ItemGapsize;
		}
	}

	protected override float _ScrollbarMax
	{
		get
		{
			// The last row's ID + 1; with the 0..n-1 IDs that Load assigns, this is the row count.
			// An empty list gives 1.
			return ItemCount == 0 ? 1 : items[ItemCount - 1].ItemID + 1;
		} 
	}

	public List<NTree<DataListItem>> PickedNodes
	{
		get
		{
			// A new list is built on each read.
			List<NTree<DataListItem>> pickedNodes = new List<NTree<DataListItem>>();
			for (int i = 0; i < PickedItems.Count; i++)
			{
				UITreeItem treeitem = PickedItems[i] as UITreeItem;
				pickedNodes.Add(treeitem.Node);
			}
			return pickedNodes;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		if (Application.isPlaying)
		{
			Refresh();
		}
	}

	protected override void OnStart()
	{
		if (scrollbar != null)
		{
			RefreshScrollbar();
			scrollbar.onChange = _DoScroll;
		}
	}

	protected override void OnLateUpdate()
	{
		// The frame callback runs before the enabled check, so it fires even while the tree is
		// disabled.
		if (IsUpdateFrame)
		{
			IsUpdateFrame = false;

			if (onUpdateFrame != null)
			{
				onUpdateFrame();
			}
		}

		if (!enabled)
		{
			return;
		}

		//deltatime
		if (_isDragging)
		{
			_deltaTime += RealDeltaTime.GetRealTimeDelta();
		}
		else
		{
			_deltaTime = RealDeltaTime.GetRealTimeDelta();
		}

		//drag off
		if (_isDragging)
		{
			// A drag ends when the pointer leaves this root or no mouse button is held.
			if (HoveredRoot != this || !(GUIMainBase.IsPressMouseLeft || GUIMainBase.IsPressMouseRight))
			{
				_isDragging = false;
			}
		}

		//drag
		if (!useDragdropOrScroll)
		{
			if (_isDragging)
			{
				float gap = 0;
				// Pixels moved become rows; for example, 60 px with a gap of 30 and HeightScale 1
				// is 2 rows. The baseline is then moved, so each frame counts only new movement.
				gap += UICamera.lastTouchPosition.y - _downScreenPostion.y;
				gap /= _ItemGapsize * ScreenResolution.HeightScale;
				_downScreenPostion = UICamera.lastTouchPosition;
				if (gap != 0)
				{
					_FocusByDeltaFloatIndex(gap);
					_accumulationDragDelta += gap;
				}
			}
			else
			{
				// After release, leftover drag momentum keeps moving the list while it decays
				// toward zero.
				if (Mathf.Abs(_accumulationDragDelta) < 0.0001f)
				{
					_isDragging = false;
					_ResetDragDelta();
				}
				_FocusByDeltaFloatIndex(_accumulationDragDelta);
			}
			_accumulationDragDelta = NGUIMath.SpringLerp(_accumulationDragDelta, 0f, 5f, _deltaTime);
		}

		//scroll
		if (IsScrolling)
		{
			// Wheel deltas become momentum scaled by -5 * scrollSpeed. This decays twice as fast
			// as drag momentum, with a rate of 10 against 5.
			_scrollMount += -5f * _scrollValue * scrollSpeed;
			_scrollValue = 0;
			if (Mathf.Abs(_scrollMount) < 0.0001f)
			{
				IsScrolling = false;
			}
			_FocusByDeltaFloatIndex(_scrollMount);
		}
		_scrollMount = NGUIMath.SpringLerp(_scrollMount, 0f, 10f, _deltaTime);
	}

	public override void StartPooling()
	{
		ItemPooler<UIItemBase>.StartPooling(Pooler);
	}

	public override void Refresh()
	{
		base.Refresh();
		_ResetRootObject();
		
		_viewSize = background.CachedTransform.localScale;
		panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, _viewSize.x, _viewSize.y);
	}

	public override void Clear()
	{
		base.Clear();
		// Destroying the root removes all row objects under it; _ResetRootObject then builds a new
		// empty root.
		Destroy(itemsRoot.gameObject);
		itemsRoot = null;
		_ResetRootObject();
	}

	/// <summary>
	/// Row IDs come from items.Count, so loading onto a list that is not empty continues the
	/// numbering; Redraw clears first.
	/// </summary>
	public void Load(NTree<DataListItem> root, Func<NTree<DataListItem>, UITreeItem, bool> ExistData = null)
	{
		RootNode = root;
		_existData = ExistData;
		RootNode.Traverse(RootNode, _Visitor, 0);
		RepositeAll();
		FocusByFloatIndex(FocusedFloatIndex);
	}

	public void Redraw()
	{
		// Picked nodes are captured before Clear destroys their rows.
		List<NTree<DataListItem>> savedNodes = _existData != null ? PickedNodes : null;
		Clear();
		Load(RootNode, _existData);

		if (_existData != null)
		{
			List<UITreeItem> savedItems = new List<UITreeItem>();
			// For each saved node, only the first matching row is re-picked, and always as
			// Selected1; nodes with no matching row are dropped.
			for (int i = 0; i < savedNodes.Count; i++)
			{
				for (int j = 0; j < ItemCount; j++)
				{
					UITreeItem item = (UITreeItem)items[j];
					if (_existData(savedNodes[i], item))
					{
						savedItems.Add(item);
						break;
					}
				}
			}
			for (int i = 0; i < savedItems.Count; i++)
			{
				ForcePick(SelectedState.Selected1, savedItems[i]);
			}
		}
	}

	protected override Vector3 _CalcPos(int idx)
	{
		// Example: depth 2, tabSpace 15, idx 3 and ItemHeight 30 give (30, -90, -1).
		return new Vector3(((UITreeItem)items[idx]).Depth * tabSpace, - idx * ItemHeight, -1f);
	}

	void _Visitor(NTree<DataListItem> node, int depth)
	{
		UITreeItem t = _AddItemBase() as UITreeItem;
		t.itemsRootControl = this;
		// The callback captures the node, so checking this row's fold button folds that node and
		// rebuilds the whole list.
		t.Initialize(node, depth, items.Count, delegate(bool isChecked)
		{
			node.IsFolding = isChecked;
			Redraw();
		});
		items.Add(t);
	}

	private void _ResetRootObject()
	{
		if (itemsRoot == null)
		{
			GameObject root = new GameObject("_Items");
			itemsRoot = root.transform;
			itemsRoot.gameObject.layer = CachedGameObject.layer;
			itemsRoot.parent = CachedTransform;
			itemsRoot.localPosition = Vector3.zero;
			itemsRoot.localRotation = Quaternion.identity;
			itemsRoot.localScale = Vector3.one;
		}

		// Example: a 400 x 300 background with ItemHeight 30 puts the root at (-200, 135, -1), the
		// left edge with the first row half a row below the top.
		itemsRoot.localPosition = new Vector3(background.CachedTransform.localScale.x * -0.5f, (background.CachedTransform.localScale.y - ItemHeight) * 0.5f, -1f);
	}

	public virtual void Open()
	{
		// Both branches activate, so every inactive child is switched on.
		for (int i = 0; i < CachedTransform.childCount; i++)
		{
			Transform child = CachedTransform.GetChild(i);
			GameObject c = child.gameObject;
			if (!c.activeSelf)
			{
				if (child == itemsRoot)
				{
					c.SetActive(true);
				}
				else
				{
					c.SetActive(true);
				}
			}
		}
		enabled = true;
		FocusByFloatIndex(FocusedFloatIndex);
	}

	public override void FocusByFloatIndex(float floatIndex)
	{
		if (!enabled)
		{
			return;
		}

		if (window != null && !window.IsOpened)
		{
			return;
		}

		float mnFloatIndex = 0f;
		if (floatIndex < mnFloatIndex)
		{
			floatIndex = mnFloatIndex;
		}

		float toleranceFloatCount = _ToleranceFloatCount;
		int toleranceCount = ToleranceCount;
		float itemScrollbarMax = _ScrollbarMax;
		float itemScrollbarSize = _ScrollbarSize;
		// The index is clamped to 0..(_ScrollbarMax - _ScrollbarSize); for example, 50 and 10 give
		// 0..40, and a list shorter than the view is pinned at 0.
		float mxFloatIndex = itemScrollbarMax - itemScrollbarSize;
		if (mxFloatIndex < mnFloatIndex)
		{
			mxFloatIndex = mnFloatIndex;
		}
		if (floatIndex > mxFloatIndex)
		{
			floatIndex = mxFloatIndex;
		}

		_UpdateScrollbar(floatIndex, itemScrollbarSize, itemScrollbarMax);

		// Example: 10 visible rows, floatIndex 4 and a gap of 30 give a centre of 9 and a root y
		// of 255.
		float centerIndex = toleranceFloatCount / 2f + floatIndex;
		Vector3 pos = itemsRoot.localPosition;
		itemsRoot.localPosition = new Vector3(pos.x, _ItemGapsize * (centerIndex - 0.5f), pos.z);

		int minimumIndex = _ConvertFloatIndexToIntIndex(floatIndex);
		int maximumIndex = minimumIndex + toleranceCount;

		// Rows outside the window that starts at the converted index and spans ToleranceCount rows
		// are deactivated, so only that window is shown.
		foreach (UITreeItem item in items)
		{
			if (item.ItemIndex >= minimumIndex && item.ItemID < maximumIndex)
			{
				if (!item.Active)
				{
					item.SetActive(true);
				}
			}
			else
			{
				if (item.Active)
				{
					item.SetActive(false);
				}
			}
		}

		if (onFocusByIndex != null)
		{
			// Listeners receive the index truncated to an int.
			onFocusByIndex((int)floatIndex);
		}
		FocusedFloatIndex = floatIndex;
	}

	public override void ResetPickedItems()
	{
		// ToArray copies the list, so ForcePick can remove from _pickedItems while walking the
		// targets.
		ForcePick(SelectedState.Deselected, _pickedItems.ToArray());
	}
	
	public override void Pick(UIItemBase item, SelectedState state, bool changeCursor)
	{
		_NormalPick(state, item);

		if (IsOpened && changeCursor)
		{
			KeyFocus();
		}
	}

	/// <summary>
	/// Applies the state to the target and to every loaded descendant row; folded subtrees have no
	/// rows, and disabled rows are skipped. Contains prevents duplicate entries, and onPick fires
	/// for each row changed.
	/// </summary>
	public void ForcePickHierarchy(SelectedState state, UITreeItem target)
	{
		if (target == null)
		{
			return;
		}
		List<UITreeItem> list = new List<UITreeItem>();

		list.Add(target);
		_FindChildrenRecursively(target.Node, list);

		for (int i = 0; i < list.Count; i++)
		{
			UITreeItem newTarget = list[i];
			if (!newTarget.IsEnabled)
			{
				continue;
			}

			newTarget.SelectedState = state;
			switch (state)
			{
				case SelectedState.Deselected:
					_pickedItems.Remove(newTarget);
					break;
				case SelectedState.Selected1:
					if (!_pickedItems.Contains(newTarget))
					{
						_pickedItems.Add(newTarget);
					}
					break;
				case SelectedState.Selected2:
					if (!_pickedItems.Contains(newTarget))
					{
						_pickedItems.Add(newTarget);
					}
					break;
			}

			if (onPick != null)
			{
				onPick(newTarget);
			}
		}
	}

	/// <summary>
	/// The indexes are positions in items, not IDs.
	/// </summary>
	public void ForcePick(SelectedState state, params int[] indexes)
	{
		UITreeItem[] targets = new UITreeItem[indexes.Length];
		for (int i = 0; i < indexes.Length; i++)
		{
			targets[i] = (UITreeItem)items[indexes[i]];
		}

		ForcePick(state, targets);
	}

	public void ForcePick(SelectedState state, params UIItemBase[] targets)
	{
		if (targets.Length == 0)
		{
			return;
		}

		for (int i = 0; i < targets.Length; i++)
		{
			UITreeItem target = targets[i] as UITreeItem;
			if (!target.IsEnabled)
			{
				continue;
			}

			target.SelectedState = state;
			switch (state)
			{
				case SelectedState.Deselected:
					_pickedItems.Remove(target);
					break;
				case SelectedState.Selected1:
					if (!_pickedItems.Contains(target))
					{
						_pickedItems.Add(target);
					}
					break;
				case SelectedState.Selected2:
					if (!_pickedItems.Contains(target))
					{
						_pickedItems.Add(target);
					}
					break;
			}

			if (onPick != null)
			{
				onPick(target);
			}
		}
	}

	public override void PickProcess(UIItemBase item)
	{
		SelectedState state = SelectedState.Deselected;
		// Holding or releasing either mouse button this frame gives Selected1; otherwise the state
		// is Deselected.
		state = Input.GetMouseButtonUp(1) || Input.GetMouseButton(1) ? SelectedState.Selected1 : state;
		state = Input.GetMouseButtonUp(0) || Input.GetMouseButton(0) ? SelectedState.Selected1 : state;
		if (state != SelectedState.Deselected)
		{
			KeyFocus();
		}

		// In drag-and-drop or scroll mode, a pick replaces the selection with the row and its
		// loaded subtree.
		if (!useDragdropOrScroll)
		{
			_NormalPick(state, item);
		}
		else
		{
			ResetPickedItems();
			ForcePickHierarchy(SelectedState.Selected1, item as UITreeItem);
		}
	}

	protected virtual void _NormalPick(SelectedState state, UIItemBase target)
	{
		if (!target.IsEnabled)
		{
			return;
		}

		// A different state replaces the whole selection with the target alone; the same state
		// leaves the selection as it is and only fires onPick.
		if (target.SelectedState != state)
		{
			ResetPickedItems();
			ForcePick(state, target);
		}
		else
		{
			if (onPick != null)
			{
				onPick(target);
			}
		}
	}

	protected override void _SortByPosition(List<UIItemBase> dragItems)
	{
		if (dragItems != null)
		{
			// Dragged items are stacked one unit apart from the pressed item. The list is then
			// sorted top to bottom with ties by x when vertical, or left to right with ties top
			// first when horizontal, and re-laid out.
			Vector3 downItemPosition = _DownItem.CachedTransform.localPosition;
			foreach (UIItemBase item in dragItems)
			{
				item.CachedTransform.localPosition = downItemPosition;
				switch (direction)
				{
					case Direction.Horizontal:
						downItemPosition = downItemPosition + Vector3.right * 1.0f;
						break;
					case Direction.Vertical:
						downItemPosition = downItemPosition + Vector3.down * 1.0f;
						break;
				}
			}
		}

		switch (direction)
		{
			case Direction.Horizontal:

				items.Sort(delegate(UIItemBase item1, UIItemBase item2)
				{
					if (item1.CachedTransform.localPosition.x == item2.CachedTransform.localPosition.x)
					{
						return item2.CachedTransform.localPosition.y.CompareTo(item1.CachedTransform.localPosition.y);
					}
					else
					{
						return item1.CachedTransform.localPosition.x.CompareTo(item2.CachedTransform.localPosition.x);
					}
				});

				break;

			case Direction.Vertical:

				items.Sort(delegate(UIItemBase item1, UIItemBase item2)
				{
					if (item1.CachedTransform.localPosition.y == item2.CachedTransform.localPosition.y)
					{
						return item1.CachedTransform.localPosition.x.CompareTo(item2.CachedTransform.localPosition.x);
					}
					else
					{
						return item2.CachedTransform.localPosition.y.CompareTo(item1.CachedTransform.localPosition.y);
					}
				});

				break;
		}

		Reorder();
		RepositeAll();
	}

	/// <summary>
	/// Adds rows whose node is a direct child of node, in items order, then recurses into each
	/// child; every node scans the whole items list.
	/// </summary>
	void _FindChildrenRecursively(NTree<DataListItem> node, List<UITreeItem> output)
	{
		for (int i = 0; i < items.Count; i++)
		{
			if (node.Children.Contains(((UITreeItem)items[i]).Node))
			{
				output.Add((UITreeItem)items[i]);
			}
		}

		foreach (NTree<DataListItem> child in node.Children)
		{
			_FindChildrenRecursively(child, output);
		}
	}
}
