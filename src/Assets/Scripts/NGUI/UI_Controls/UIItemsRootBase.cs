/*
 * Abstract base for a scrolling list of UIItemBase rows, each positioned by a subclass's _CalcPos
 * from its ItemID. Selection lives in _pickedItems in pick order, so PickedFirst and PickedLast
 * mean first and most recently picked. The scrollbar and FocusedFloatIndex map to each other
 * through _UpdateScrollbar and _DoScroll, and _ignoreScrollCallbacks stops that loop from feeding
 * back on itself. A drag begins in PressDownItem, moves the picked items in Drag, and ends in
 * PressUpItem, which lets the subclass reorder them and pushes an undo snapshot. Key handlers
 * wired in OnAwake move or extend the selection and then AutoScroll brings the last pick into
 * view.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public abstract class UIItemsRootBase : UIControlBase
{
    #region Public Variables
    /// <summary>
    /// Layout axis; None is a valid value, and as keyDirection it leaves the arrow keys unbound in
    /// OnAwake.
    /// </summary>
    public enum Direction : int
    {
        None,
        Vertical,
        Horizontal,
    }
    public Direction direction = Direction.Vertical;

    public GameObject   listItemPrefab;
    /// <summary>
    /// List order and ItemID can differ: positions come from ItemID, and Reorder or _SortByItemID
    /// bring the two back in line.
    /// </summary>
    public List<UIItemBase> items = new List<UIItemBase>();
    public Transform    itemsRoot;
    public Transform    poolRoot;
    public UIScrollBar  scrollbar;
    public UIPanel      panel;

    public Action<UIItemBase>   onPick;
    public Action               onScroll;
    public Action               onDrag;
    public Action               onDrop;
    public Action               onUpdateFrame;
    public Action               onClear;
    public Action<int>          onFocusByIndex;
    public Action<UIItemBase>   onDoublePick;
    #endregion

    #region Private/protected Variables
    protected float             _deltaTime;
    /// <summary>
    /// Kept in pick order without duplicates while filled through ForcePick; PickedFirst,
    /// PickedLast and the range picks of the key handlers depend on that order.
    /// </summary>
    protected List<UIItemBase>  _pickedItems = new List<UIItemBase>();
    /// <summary>
    /// NaN means "not measured yet"; these four caches are filled lazily from the prefab's
    /// BoxCollider on first read.
    /// </summary>
    protected float             _itemWidth = float.NaN;
    protected float             _itemHeight = float.NaN;
    protected float             _itemScale = float.NaN;
    protected float             _itemXYRatio = float.NaN;

    /// <summary>
    /// Subtracted from ToleranceCount to get the scrollbar's size, so the bar can represent fewer
    /// rows than are visible.
    /// </summary>
    public float toleranceCountOffset;
    /// <summary>
    /// Raised while _UpdateScrollbar writes to the scrollbar so that _DoScroll ignores the change
    /// it would otherwise receive and turn back into a focus call.
    /// </summary>
    protected bool  _ignoreScrollCallbacks;
    public float    scrollSpeed = 1f;
    protected bool  _isDragging;
    /// <summary>
    /// Set by Scroll and reset by StopScrolling; _scrollMount is only reset in the code shown here.
    /// </summary>
    protected float _scrollValue;
    protected float _scrollMount;

    protected float _accumulationDragDelta;
    protected List<UIItemBase> _dragItems = new List<UIItemBase>();
    /// <summary>
    /// Touch position and root position captured in PressDownItem; Drag measures movement from
    /// these two baselines.
    /// </summary>
    protected Vector2 _downScreenPostion;     
    /// <summary>
    /// When true, pressing an item collects the picked items for dragging and releasing it reorders
    /// them; when false, PressUpItem returns immediately.
    /// </summary>
    public  bool      useDragdropOrScroll;
    protected Vector3 _downRootPosition;
    public float      dragThreshold = 0.2f;

    /// <summary>
    /// Added to the widget depth and subtracted from local z while an item is being dragged, so
    /// that it draws above the rest.
    /// </summary>
    public int      itemZOffset = 5;
    [SerializeField]
    protected UICommonButton    _undoButton;
    [SerializeField]
    protected UICommonButton    _redoButton;
    protected UndoRedoBuffer    _undoRedoBuffer = new UndoRedoBuffer();

    public bool useDualPicker;
    /// <summary>
    /// Enables Shift-range selection in the page and arrow key handlers; without it those keys only
    /// move a single pick.
    /// </summary>
    public bool useMultiPicker;
    /// <summary>
    /// Passed to the pooler when Pooler first creates it.
    /// </summary>
    public int maxPoolCount;

    /// <summary>
    /// Chooses which arrow-key pair picks the previous and next item in OnAwake; the other pair
    /// tabs.
    /// </summary>
    public Direction keyDirection = Direction.Vertical;
    protected ItemBasePooler _pooler;
    #endregion

    /// <summary>
    /// Static, so it is shared by every list root; HoverFocus changes it and selects the window
    /// only when the root changes.
    /// </summary>
    public static UIItemsRootBase HoveredRoot { get; protected set; }
    public int ItemCount { get { return items.Count; } }   
    public List<UIItemBase> PickedItems { get { return _pickedItems; } }
    /// <summary>
    /// Builds a new list of ItemIDs in pick order on each read, so changing the result leaves the
    /// selection alone.
    /// </summary>
    public List<int> PickedIndexes
    {
        get
        {
            List<int> pickedIndexes = new List<int>();
            for (int i = 0; i < PickedItems.Count; i++)
            {
                pickedIndexes.Add(PickedItems[i].ItemID);
            }
            return pickedIndexes;
        }
    }
    /// <summary>
    /// Sorts the fresh list from PickedIndexes, so PickedItems keeps its pick order.
    /// </summary>
    public List<int> SortedPickedIndexes
    {
        get {
            List<int> pickedIndexes = PickedIndexes;
            pickedIndexes.Sort();
            return pickedIndexes;
        }
    }
    public List<SelectedState> PickedStates
    {
        get
        {
            List<SelectedState> pickedStates = new List<SelectedState>();
            for (int i = 0; i < PickedItems.Count; i++)
            {
                pickedStates.Add(PickedItems[i].SelectedState);
            }
            return pickedStates;
        }
    }
    public bool IsPicked { get { return PickedItems.Count > 0; } }
    public UIItemBase PickedLast { get { return IsPicked == true ? PickedItems[PickedItems.Count-1] : null; } }
    public UIItemBase PickedFirst { get { return IsPicked == true ? PickedItems[0] : null; } }
    public bool IsUpdateFrame { get; set; }

    #region Virtual methods
    /// <summary>
    /// Returns items to the pooler when GUIMainBase has a pool root and destroys their GameObjects
    /// otherwise, then empties both lists, so the scrollbar is refreshed against zero items before
    /// onClear fires.
    /// </summary>
    public virtual void Clear()
    {
        if (SingletonBase<GUIMainBase>.Instance.poolRoot != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Pooler.ReleaseObject(items[i]);
            }
        }
        else
        {
            for (int i = 0; i < items.Count; i++)
            {
                Destroy(items[i].CachedGameObject);
            }
        }
        _pickedItems.Clear();
        items.Clear();
        RefreshScrollbar();

        if (onClear != null) onClear();
    }
    /// <summary>
    /// After sorting, index i holds the i-th smallest ItemID; RepositeAll still places each item by
    /// its own ItemID.
    /// </summary>
    protected void _SortByItemID()
    {
        items.Sort(
            delegate(UIItemBase item1, UIItemBase item2) { return item1.ItemID.CompareTo(item2.ItemID); }
        );
        RepositeAll();
    }

    /// <summary>
    /// Cached width of the prefab's BoxCollider; later changes to the prefab are not seen once this
    /// value is set.
    /// </summary>
    public virtual float ItemWidth
    {
        get
        {
            if (float.IsNaN(_itemWidth))
            {
                _itemWidth = (listItemPrefab.collider as BoxCollider).size.x;
            }
            return _itemWidth;
        }
    }
    /// <summary>
    /// Width divided by the x/y ratio, which in this base class is the collider height, e.g. 200x50
    /// gives ratio 4 and height 50.
    /// </summary>
    public virtual float ItemHeight
    {
        get
        {
            if (float.IsNaN(_itemHeight))
            {
                _itemHeight = ItemWidth / _ItemXYRatio;
            }
            return _itemHeight;
        }
    }
    /// <summary>
    /// With the base ItemWidth this is always 1; it differs only when a subclass overrides
    /// ItemWidth.
    /// </summary>
    protected virtual float _ItemScale
    {
        get
        {
            if (float.IsNaN(_itemScale))
            {
                _itemScale = ItemWidth / (listItemPrefab.collider as BoxCollider).size.x;
            }
            return _itemScale;
        }
    }
    protected virtual float _ItemXYRatio
    {
        get
        {
            if (float.IsNaN(_itemXYRatio))
            {
                _itemXYRatio = (listItemPrefab.collider as BoxCollider).size.x / (listItemPrefab.collider as BoxCollider).size.y;
            }
            return _itemXYRatio;
        }
    }
    /// <summary>
    /// Zoom is the y scale of itemsRoot; the setter re-focuses the current float index so the same
    /// rows stay in view after scaling.
    /// </summary>
    protected virtual float _ZoomScale
    {
        get
        {
            return itemsRoot.localScale.y;
        }
        set
        {
            itemsRoot.localScale = new Vector3(itemsRoot.localScale.x, value, itemsRoot.localScale.z);
            FocusByFloatIndex(FocusedFloatIndex);
        }
    }
    /// <summary>
    /// Row spacing in itemsRoot's parent space, e.g. height 50 at zoom 2 gives 100.
    /// </summary>
    protected virtual float _ItemGapsize { get { return ItemHeight * _ZoomScale; } }
    protected virtual float _ToleranceFloatCount { get; private set; }
    /// <summary>
    /// Rounded up so a partly visible row counts, e.g. 4.2 visible rows gives 5.
    /// </summary>
    public int ToleranceCount { get { return Mathf.CeilToInt(_ToleranceFloatCount); } }

    #endregion -------------------------------------------------------------------------------------------------------
    #region public Methods
    /// <summary>
    /// Makes every ItemID equal its list index; call it after inserting or removing items and
    /// before positioning.
    /// </summary>
    public void Reorder()
    {
        for (int n = 0; n < items.Count; n++)
        {
            items[n].ItemID = n;
        }
    }

    /// <summary>
    /// Positions the item from its ItemID, not from where it sits in the items list.
    /// </summary>
    public void RepositeItem(UIItemBase item)
    {
        item.CachedTransform.localPosition = _CalcPos(item.ItemID);
    }
    /// <summary>
    /// idx is a list index, and an index out of range throws.
    /// </summary>
    public void RepositeByID(int idx)
    {
        RepositeItem(items[idx]);
    }
    public void RepositeAll()
    {
        for (int i = 0; i < items.Count; i++)
        {
            RepositeByID(i);
        }
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region Variables of panel
    /// <summary>
    /// Whole row at the top of the view, e.g. 3.7 gives 3.
    /// </summary>
    public int FocusedIndex { get { return Mathf.FloorToInt(FocusedFloatIndex); } }
    public float FocusedFloatIndex { get; set; }

    protected virtual float _ScrollbarSize { get { return ToleranceCount - toleranceCountOffset; } }
    protected virtual float _ScrollbarMax { get; private set; }

    public bool IsScrolling { get; protected set; }
    public bool IsGrabbing { get; set; }
    public float downTime { get; set; }

    protected abstract Vector3 _CalcPos(int idx);
    /// <summary>
    /// Maps the top float index onto 0..1 over the scrollable rows, e.g. max 20, size 5 and index 6
    /// give 6/15 = 0.4 and a bar size of 5/20 = 0.25; the bar size is capped at 0.999 and left
    /// alone when max is 0 or less.
    /// </summary>
    protected virtual void _UpdateScrollbar(float floatIndex, float size, float max)
    {
        if (scrollbar != null)
        {
            _ignoreScrollCallbacks = true;
            // No scrollable range, so the value is pinned at 0 rather than dividing by zero.
            if (max == size) scrollbar.scrollValue = 0f;
            else scrollbar.scrollValue = floatIndex / (max - size);

            if (max > 0f)
            {
                float ratio = size / max;
                scrollbar.barSize = (ratio > 0.999f ? 0.999f : ratio);
            }
            _ignoreScrollCallbacks = false;
        }
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region HoverMethods
    public void HoverFocus()
    {
        if (HoveredRoot != this)
        {
            window.Select();
            HoveredRoot = this;
        }
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region FocusByIndex
    public void RefreshScrollbar()
    {
        _UpdateScrollbar(FocusedFloatIndex, _ScrollbarSize, _ScrollbarMax);
    }
    public abstract void FocusByFloatIndex(float floatIndex);
    #endregion .-------------------------------------------------------------------------------------------------------
    #region Scrollbar
    public virtual void StopScrolling()
    {
        _scrollValue = 0f;
        _scrollMount = 0f;
        IsScrolling = false;
    }
    /// <summary>
    /// Only records the delta and the scrolling flag; nothing moves here.
    /// </summary>
    public void Scroll(float delta)
    {
        _scrollValue = delta;
        IsScrolling = true;

        if (onScroll != null) onScroll();
    }
    /// <summary>
    /// Inverse of _UpdateScrollbar, e.g. value 0.4 with max 20 and size 5 gives float index 6;
    /// values outside 0..1 are logged and ignored.
    /// </summary>
    protected void _DoScroll(UIScrollBar scrollbar)
    {
        if (_ignoreScrollCallbacks) return;

        if (scrollbar.scrollValue < 0f || scrollbar.scrollValue > 1f)
        {
            Debug.LogError("Scrollbar의 scrollvalue 값의 범위는 0~1이어야 합니다.");
            return;
        }
        float height = _ScrollbarMax - _ScrollbarSize;
        FocusByFloatIndex(scrollbar.scrollValue * height);
    }

    /// <summary>
    /// Tiny deltas are dropped, and a result at or below zero is clamped to 0; the upper limit is
    /// left to FocusByFloatIndex.
    /// </summary>
    protected void _FocusByDeltaFloatIndex(float deltaFloatIndex)
    {
        if (Mathf.Abs(deltaFloatIndex) < 0.0001f) return;

        if ((FocusedFloatIndex + deltaFloatIndex) <= 0f) FocusByFloatIndex(0f);
        else FocusByFloatIndex(FocusedFloatIndex + deltaFloatIndex);
    }
    protected virtual int _ConvertFloatIndexToIntIndex(float focusedIndex)
    {
        return Mathf.FloorToInt(focusedIndex);
    }
    /// <summary>
    /// True when ItemID lies in the visible window from FocusedIndex through ToleranceCount rows,
    /// e.g. focus 3.7 and ToleranceCount 5 give IDs 3 to 7.
    /// </summary>
    protected bool _IsFocusedItem(UIItemBase item)
    {
        int i = item.ItemID;
        int focusedIndex = FocusedIndex;
        int toleranceLastIndex = focusedIndex + ToleranceCount - 1;
        return (i >= focusedIndex) && (i <= toleranceLastIndex);
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region AutoScroll

    /// <summary>
    /// When the last pick is inactive or outside the panel, focuses so it lands near the middle,
    /// e.g. ItemID 20 with ToleranceCount 5 gives 20 - 2 + 1 = 19.
    /// </summary>
    public virtual void AutoScroll()
    {
        UIItemBase item = PickedLast;
        if (item != null && (item.Active == false || panel.IsVisible(item.CachedTransform.position) == false))
        {
            int itemID = item.ItemID;
            int idx = itemID - (int)(ToleranceCount * 0.5f) + 1;
            FocusByFloatIndex(idx);
        }
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region Interaction

    protected UIItemBase _DownItem { get; set; }
    /// <summary>
    /// Drag delta is the touch movement since the press in height-scaled units, minus how far
    /// itemsRoot itself moved since then, divided by zoom, so scrolling the root during a drag does
    /// not carry the items along twice.
    /// </summary>
    public void Drag()
    {
        _isDragging = true;
        if (onDrag != null) onDrag();

        if (useDragdropOrScroll == true)
        {
            // Nothing moves unless IsGrabbing has been set by the caller.
            if (IsGrabbing == false) return;

            Vector2 localPosition = itemsRoot.localPosition - _downRootPosition;

            Vector2 sp = UICamera.lastTouchPosition - _downScreenPostion;
            Vector2 touchDelta = sp / ScreenResolution.HeightScale;
            Vector2 dragDelta = (touchDelta - localPosition) / _ZoomScale;

            for (int i = 0, size = _dragItems.Count; i < size; ++i)
            {
                UIItemBase item = _dragItems[i];
                item.DragPosition(dragDelta);
            }
        }
    }
    /// <summary>
    /// Records the press baselines for Drag; in drag mode every picked item joins the drag set, in
    /// pick order, and stores its own start position.
    /// </summary>
    public void PressDownItem(UIItemBase item)
    {
        _ResetDragDelta();
        _downScreenPostion = UICamera.lastTouchPosition;
        _downRootPosition = itemsRoot.localPosition;
        downTime = Time.time;
        _DownItem = item;

        if (useDragdropOrScroll == true)
        {
            for (int i = 0, size = _pickedItems.Count; i < size; i++)
            {
                UIItemBase dragItem = _pickedItems[i];
                _AddDragItem(dragItem);

                dragItem.UpdateDownPosition();
            }
        }
    }
    protected virtual void _ResetDragDelta()
    {
        _accumulationDragDelta = 0f;
    }

    /// <summary>
    /// Drag items are sorted by ItemID before _SortByPosition, so the first entry's ID can be
    /// compared after the subclass reorders; an undo snapshot is pushed only when that ID changed.
    /// </summary>
    public void PressUpItem()
    {
        if (useDragdropOrScroll == false) return;

        bool dragged = _isDragging;
        if (dragged && _dragItems.Count > 0)
        {
            _dragItems.Sort(
                delegate(UIItemBase item1, UIItemBase item2) { return item1.ItemID.CompareTo(item2.ItemID); }
            );

            int prevItemID = _dragItems[0].ItemID;
            _SortByPosition(_dragItems);
            _RefreshActive();
            
            if(onDrop != null) onDrop();

            if (_dragItems[0].ItemID != prevItemID) PushUndoBuffer();
        }

        // Removes from the end until empty, so each item's depth is lowered and its z reset even
        // when no drag took place.
        for (; _dragItems.Count > 0; )
        {
            _RemoveDragItem(_dragItems[_dragItems.Count - 1]);
        }
        RefreshScrollbar();
    }
    /// <summary>
    /// Does not check for duplicates; adding an item twice would raise its depth twice, while
    /// _RemoveDragItem lowers it once.
    /// </summary>
    private void _AddDragItem(UIItemBase dragItem)
    {
        _dragItems.Add(dragItem);
        dragItem.EventState = ButtonState.Pressed;
        dragItem.AddWidgetDepth(itemZOffset);
        dragItem.CachedTransform.localPosition -= new Vector3(0, 0, itemZOffset);
    }
    /// <summary>
    /// Restores depth and the idle state, but sets local z to -1 instead of restoring the earlier
    /// z.
    /// </summary>
    private void _RemoveDragItem(UIItemBase dragItem)
    {
        if (_dragItems.Contains(dragItem) == true)
        {
            _dragItems.Remove(dragItem);
            dragItem.EventState = ButtonState.Idle;
            dragItem.AddWidgetDepth(-itemZOffset);
            dragItem.CachedTransform.localPosition = new Vector3(dragItem.CachedTransform.localPosition.x, dragItem.CachedTransform.localPosition.y, -1);
        }
    }
    protected abstract void _SortByPosition(List<UIItemBase> dragItems);
    /// <summary>
    /// After a drop, only items inside the visible window stay active; SetActive is called only
    /// when the state actually changes.
    /// </summary>
    private void _RefreshActive()
    {
        for (int i = 0; i < ItemCount; i++)
        {
            UIItemBase item = items[i];
            if (_IsFocusedItem(item))
            {
                if (item.Active == false) item.SetActive(true);
            }
            else
            {
                if (item.Active == true) item.SetActive(false);
            }
        }
    }

    #endregion -------------------------------------------------------------------------------------------------------
    #region PickItem

    /// <summary>
    /// No bounds check here; an index out of range throws.
    /// </summary>
    public void PickProcess(int idx)
    {
        PickProcess(items[idx]);
    }
    public abstract void PickProcess(UIItemBase item);
    /// <summary>
    /// Indexes at or past the end are warned about and skipped; a negative index throws inside the
    /// try and only the index is logged.
    /// </summary>
    public void ForcePick(int idx, SelectedState selectedState)
    {
        if (items.Count <= idx)
        {
            Debug.LogWarning("idx out of range!");
            return;
        }

        try
        {
            ForcePick(items[idx], selectedState);
        }
        catch (Exception)
        {
            Debug.LogError(idx);
        }
    }
    /// <summary>
    /// Disabled items are ignored and onPick is not fired for them; Selected1 and Selected2 append
    /// once, Deselected removes, and any other state is set without touching the list.
    /// </summary>
    public virtual void ForcePick(UIItemBase item, SelectedState state)
    {
        if (item.IsEnabled == false) return;

        item.SelectedState = state;
        switch (state)
        {
            case SelectedState.Deselected:
                _pickedItems.Remove(item);
                break;
            case SelectedState.Selected1:
                if (_pickedItems.Contains(item) == false)
                {
                    _pickedItems.Add(item);
                }
                break;
            case SelectedState.Selected2:
                if (_pickedItems.Contains(item) == false)
                {
                    _pickedItems.Add(item);
                }
                break;
        }

        if (onPick != null) onPick(item);
    }
    /// <summary>
    /// Both ends are inclusive and picking follows the given direction, e.g. Pick(5, 2) picks 5, 4,
    /// 3, 2, making 5 PickedFirst; equal ends pick one item.
    /// </summary>
    public void Pick(int startIndex, int endIndex, SelectedState state)
    {
        ResetPickedItems();

        if (startIndex < endIndex)
        {
            for (int i = startIndex;i <= endIndex; i++)
            {
                ForcePick(i, state);
            }
        }
        else
        {
            for (int i = startIndex; i >= endIndex; i--)
            {
                ForcePick(i, state);
            }
        }
    }
    public void Pick(List<int> indexes, SelectedState state)
    {
        ResetPickedItems();

        for (int i = 0; i < indexes.Count; i++)
        {
            ForcePick(indexes[i], state);
        }
    }
    public void Pick(int itemIndex, SelectedState state)
    {
        Pick(itemIndex, state, false);
    }
    public void Pick(UIItemBase item, SelectedState state)
    {
        Pick(item, state, false);
    }
    /// <summary>
    /// Indexes out of range are ignored silently, unlike ForcePick(int), which logs them.
    /// </summary>
    public void Pick(int itemIndex, SelectedState state, bool changeCursor)
    {
        if (itemIndex < 0 || itemIndex >= items.Count) return;
        Pick(items[itemIndex], state, changeCursor);
    }
    public abstract void ResetPickedItems();
    public abstract void Pick(UIItemBase item, SelectedState state, bool changeCursor);
    /// <summary>
    /// Alternates the selection kind: if the first item is Selected1, every item becomes Selected2,
    /// otherwise Selected1.
    /// </summary>
    public virtual void PickAll()
    {
        if (ItemCount > 0)
        {
            ResetPickedItems();
            var selectedState = (items[0].SelectedState == SelectedState.Selected1) ? SelectedState.Selected2 : SelectedState.Selected1;
            for (int i = 0; i < ItemCount; i++)
            {
                ForcePick(i, selectedState);
            }
        }
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region Undo&Redo

    public void ClearUndoBuffer()
    {
        _undoRedoBuffer.Clear();
        _CheckUndoRedo();
    }
    /// <summary>
    /// Stores whatever _CollectUndoData returns (null in this base class) and updates the button
    /// states.
    /// </summary>
    public void PushUndoBuffer()
    {
        _undoRedoBuffer.Add(_CollectUndoData());
        _CheckUndoRedo();
    }


    /// <summary>
    /// Button states are refreshed even when there was nothing to undo.
    /// </summary>
    public void OnUndo()
    {
        if (_undoRedoBuffer.CanUndo) _UndoProcess(_undoRedoBuffer.Undo());
        _CheckUndoRedo();
    }
    public void OnRedo()
    {
        if (_undoRedoBuffer.CanRedo) _RedoProcess(_undoRedoBuffer.Redo());
        _CheckUndoRedo();
    }

    protected virtual void _CheckUndoRedo()
    {
        if (_undoButton != null) _undoButton.IsEnabled = _undoRedoBuffer.CanUndo;
        if (_redoButton != null) _redoButton.IsEnabled = _undoRedoBuffer.CanRedo;
    }


    /// <summary>
    /// Subclasses override these three to capture and restore their own state; the base versions
    /// only log.
    /// </summary>
    protected virtual void _UndoProcess(object data)
    {
        Debug.LogWarning("_UndoProcess does not do anything");
    }
    protected virtual void _RedoProcess(object data)
    {
        Debug.LogWarning("_RedoProcess does not do anything");
    }
    protected virtual object _CollectUndoData()
    {
        Debug.LogWarning("_CollectUndoData does not do anything");
        return null;
    }
    #endregion -------------------------------------------------------------------------------------------------------
    #region Key process

    /// <summary>
    /// Target is the last pick moved back by ToleranceCount - 3 rows and clamped, e.g. 10 with
    /// ToleranceCount 8 gives 5, then moved to the nearest enabled item at or before it. Shift here
    /// is tested as a bit, so other modifiers may be held too.
    /// </summary>
    public virtual void PickPageUp()
    {
        if (!IsPicked)
            return;

        int firstPickedIndex = PickedFirst.ItemIndex;
        int lastIndex = _GetBoundIndex(PickedLast.ItemIndex - (ToleranceCount - 3));
        lastIndex = _GetEnablePrev(lastIndex);
        var selectedType = PickedFirst.SelectedState;
        var keyCombine = GUIMainBase.CurrentKeyCombine;

        // Range mode keeps PickedFirst as the anchor and uses its selection kind for the whole new
        // range.
        if (useMultiPicker && (keyCombine & KeyCombine.Shift) == KeyCombine.Shift)
        {
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else
        {
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        AutoScroll();
    }
    /// <summary>
    /// Mirror of PickPageUp, moving forward by ToleranceCount - 3 rows and searching forward for an
    /// enabled item.
    /// </summary>
    public virtual void PickPageDown()
    {
        if (!IsPicked)
            return;

        int firstPickedIndex = PickedFirst.ItemIndex;
        int lastIndex = _GetBoundIndex(PickedLast.ItemIndex + (ToleranceCount - 3));
        lastIndex = _GetEnableNext(lastIndex);
        var selectedType = PickedFirst.SelectedState;
        var keyCombine = GUIMainBase.CurrentKeyCombine;

        if (useMultiPicker && (keyCombine & KeyCombine.Shift) == KeyCombine.Shift)
        {
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else
        {
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        AutoScroll();
    }
    /// <summary>
    /// Ctrl+Shift extends to the end, Ctrl jumps to the end, Shift extends by one row, and no
    /// modifier moves by one row; these modifiers must match exactly, unlike the page keys.
    /// </summary>
    public virtual void PickNext()
    {
        if (!IsPicked)
            return;

        int lastIndex;
        int firstPickedIndex = PickedFirst.ItemIndex;
        var selectedType = PickedFirst.SelectedState;
        var keyCombine = GUIMainBase.CurrentKeyCombine;


        if (useMultiPicker && keyCombine == KeyCombine.Ctrl_Shift)
        {
            lastIndex = ItemCount - 1;
            lastIndex = _GetEnableNext(lastIndex);
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else if (keyCombine == KeyCombine.Ctrl)
        {
            lastIndex = ItemCount - 1;
            lastIndex = _GetEnableNext(lastIndex);
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        else if (useMultiPicker && keyCombine == KeyCombine.Shift)
        {
            lastIndex = _GetBoundIndex(PickedLast.ItemIndex + 1);
            lastIndex = _GetEnableNext(lastIndex);
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else
        {
            lastIndex = _GetBoundIndex(PickedLast.ItemIndex + 1);
            lastIndex = _GetEnableNext(lastIndex);
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        AutoScroll();
    }
    /// <summary>
    /// Mirror of PickNext toward index 0.
    /// </summary>
    public virtual void PickPrev()
    {
        if (!IsPicked)
            return;

        int lastIndex;
        int firstPickedIndex = PickedFirst.ItemIndex;
        var selectedType = PickedFirst.SelectedState;
        var keyCombine = GUIMainBase.CurrentKeyCombine;

        if (useMultiPicker && keyCombine == KeyCombine.Ctrl_Shift)
        {
            lastIndex = 0;
            lastIndex = _GetEnablePrev(lastIndex);
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else if (keyCombine == KeyCombine.Ctrl)
        {
            lastIndex = 0;
            lastIndex = _GetEnablePrev(lastIndex);
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        else if (useMultiPicker && keyCombine == KeyCombine.Shift)
        {
            lastIndex = _GetBoundIndex(PickedLast.ItemIndex - 1);
            lastIndex = _GetEnablePrev(lastIndex);
            ResetPickedItems();
            Pick(firstPickedIndex, lastIndex, selectedType);
        }
        else
        {
            lastIndex = _GetBoundIndex(PickedLast.ItemIndex - 1);
            lastIndex = _GetEnablePrev(lastIndex);
            ResetPickedItems();
            Pick(lastIndex, selectedType);
        }
        AutoScroll();
    }



    /// <summary>
    /// Clamps to 0..Count-1, e.g. -3 gives 0 and 12 in a 10-item list gives 9; callers check
    /// IsPicked first, so the list is not empty.
    /// </summary>
    protected int _GetBoundIndex(int idx)
    {
        if (items.Count == 1) return 0;

        if (idx < 0) return 0;
        if (idx >= items.Count) return items.Count - 1;
        return idx;
    }
    /// <summary>
    /// Walks forward past disabled items; if it runs off the end it falls back to the last enabled
    /// index, which can lie before the start, and if none is enabled, to PickedLast's index.
    /// </summary>
    protected int _GetEnableNext(int next)
    {
        while (items[next].IsEnabled == false)
        {
            next++;
            if (next >= ItemCount)
            {
                next = _GetLastEnableIndex();
                if (next >= ItemCount) 
                    next = PickedLast.ItemIndex;
                break;
            }
        }
        return next;
    }
    /// <summary>
    /// Mirror of _GetEnableNext: walks backward, then falls back to the first enabled index or to
    /// PickedLast's index.
    /// </summary>
    protected int _GetEnablePrev(int prev)
    {
        while (items[prev].IsEnabled == false)
        {
            prev--;
            if (prev < 0)
            {
                prev = _GetFirstEnableIndex();
                if (prev < 0) 
                    prev = PickedLast.ItemIndex;
                break;
            }
        }
        return prev;
    }
    /// <summary>
    /// Returns -1 when no item is enabled.
    /// </summary>
    protected int _GetFirstEnableIndex()
    {
        for (int i = 0; i < ItemCount; i++)
        {
            if (items[i].IsEnabled) return i;
        }
        return -1;
    }
    /// <summary>
    /// Returns ItemCount rather than -1 when no item is enabled, so callers test for &gt;=
    /// ItemCount.
    /// </summary>
    protected int _GetLastEnableIndex()
    {
        for (int i = ItemCount - 1; i >= 0; i--)
        {
            if (items[i].IsEnabled) return i;
        }
        return ItemCount;
    }
    #endregion
    #region Pool methods

    /// <summary>
    /// Created on first access, parented to itemsRoot, with the prefab's UIItemBase as template and
    /// maxPoolCount as its limit; Clear can create it this way too.
    /// </summary>
    public virtual ItemBasePooler Pooler
    {
        get
        {
            if (_pooler == null)
            {
                _pooler = ItemPooler<UIItemBase>.Create<ItemBasePooler>(itemsRoot, listItemPrefab.GetComponent<UIItemBase>(), maxPoolCount);
            }
            return _pooler;
        }
    }

    /// <summary>
    /// Items taken from the pool are resized to this list's background before being handed out.
    /// </summary>
    protected UIItemBase _AddItemBase()
    {
        UIItemBase itemBase = Pooler.GetObject(itemsRoot);
        Resize(itemBase);
        return itemBase;
    }
    #endregion
    #region Common methods
    /// <summary>
    /// Vertical position of this control in the UI camera's local space.
    /// </summary>
    public float ScreenPosY { get { return SingletonBase<ScreenResolution>.Instance.cameraUI.CachedTransform.InverseTransformPoint(CachedTransform.position).y; } }

    /// <summary>
    /// Copies this control's background x scale and x position onto the item's collider and
    /// background, keeping their y and z, so every row matches the list's current width.
    /// </summary>
    public virtual void Resize(UIItemBase item)
    {
        BoxCollider col = item.collider as BoxCollider;
        col.size = new Vector3(background.CachedTransform.localScale.x, col.size.y, col.size.z);
        col.center = new Vector3(background.CachedTransform.localPosition.x, col.center.y, col.center.z);

        Transform bg = item.background.CachedTransform;
        bg.localScale = new Vector3(background.CachedTransform.localScale.x, bg.localScale.y, bg.localScale.z);
        bg.localPosition = new Vector3(background.CachedTransform.localPosition.x, bg.localPosition.y, bg.localPosition.z);
    }
    #endregion
    /// <summary>
    /// Undo and redo buttons are wired only when assigned. For Vertical, up and down pick and left
    /// and right tab; Horizontal swaps the pairs.
    /// </summary>
    protected override void OnAwake()
    {
        if (_undoButton != null) _undoButton.onClick = OnUndo;
        if (_redoButton != null) _redoButton.onClick = OnRedo;


        if (usePageKey)
        {
            pageUpKey.onProcess = PickPageUp;
            pageDownKey.onProcess = PickPageDown;
        }

        if (useArrowKey)
        {
            switch (keyDirection)
            {
                case Direction.Horizontal:
                    arrowUpKey.onProcess = _TabBackward;
                    arrowDownKey.onProcess = _TabForward;
                    arrowLeftKey.onProcess = PickPrev;
                    arrowRightKey.onProcess = PickNext;
                    break;
                case Direction.Vertical:
                    arrowUpKey.onProcess = PickPrev;
                    arrowDownKey.onProcess = PickNext;
                    arrowLeftKey.onProcess = _TabBackward;
                    arrowRightKey.onProcess = _TabForward;
                    break;
            }
        }
    }
    protected override void OnUpdate()
    {
    }

    public abstract void StartPooling();
}

/// <summary>
/// Row of untyped attribute slots held in an ArrayList.
/// </summary>
public class DataListItem
{
	public ArrayList attributes;

	/// <summary>
	/// Starts with attributeCount null slots so values can be set by index; a count of 0 gives an
	/// empty row.
	/// </summary>
	public DataListItem( int attributeCount )
	{
		attributes = new ArrayList();

		for( int i = 0; i < attributeCount; i++ )
			attributes.Add( null );
	}
	
	/// <summary>
	/// New list holding the same element objects: replacing a slot in one row leaves the other
	/// alone, while changes inside a shared reference-type element show in both.
	/// </summary>
	public DataListItem(DataListItem dataListItem)
	{
		attributes = new ArrayList();
		
		foreach(var attribute in dataListItem.attributes)
		{
			attributes.Add(attribute);
		}
	}
}
