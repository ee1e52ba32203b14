/*
 * Base for a scrolling list or grid of UIItemBase items laid out in columsCount columns between
 * two boundary transforms. A float focus index, clamped by the scrollbar range, sets the itemsRoot
 * offset. FocusByFloatIndex also records the visible ItemID range, and on every sixth frame
 * LateUpdate activates only items inside it. LateUpdate turns pointer drags and wheel input into
 * focus deltas that decay by spring interpolation. Clicks go to normal, Shift range or Ctrl toggle
 * picking, which keeps the picked list and each item's state in step; copy writes picked
 * attributes as typed text that _GetCopiedData parses back for pasting.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

[RequireComponent(typeof(UIPanel))]
public abstract class UIItemsRootControl : UIItemsRootBase
{
    /// <summary>
    /// Chooses what UpdateItems does after relayout: None picks nothing, the other values pick the
    /// item at pickIndex and auto-scroll, and only PickAndFocused passes changeCursor so Pick takes
    /// key focus while the list is open.
    /// </summary>
    public enum AutoFocus
    {
        None = 0,
        PickAndNotFocused = 1,
        PickAndFocused = 2,
    }
    /// <summary>
    /// Items per line across the scroll direction. It divides the background into item slots and
    /// scales float indices, so it must be at least 1 for those divisions.
    /// </summary>
    public int columsCount = 1;
    /// <summary>
    /// Multiplies the background scale to give the panel's clip size in Refresh; 1 clips exactly to
    /// the background.
    /// </summary>
    public Vector2 clipScale = Vector2.one;
    /// <summary>
    /// Ends of the visible window. Refresh puts boundary1 at the left or top edge of the background
    /// and boundary2 at the opposite edge, and their distance sets how many items fit.
    /// </summary>
    public Transform boundary1;
    public Transform boundary2;
    /// <summary>
    /// Extra objects that Open switches on besides the direct children.
    /// </summary>
    public Transform[] exceptionItem;

    /// <summary>
    /// With useMultiPicker also set, a left click cycles the clicked item's state and toggles it as
    /// with Ctrl, so no modifier key is needed.
    /// </summary>
    public bool useMobileMultiPicker = false;

    public bool useCopyPaste = false;
    /// <summary>
    /// Header line written first by copy; CopiedFocus picks the open list whose value equals the
    /// clipboard's format.
    /// </summary>
    public string copiedFormat = string.Empty;
    /// <summary>
    /// When set, clearing and Shift range picks go through ForceMultiPick: clearing raises no
    /// onPick, and a range raises it only for the clicked item.
    /// </summary>
    public bool useLastPickEvent = false;

    /// <summary>
    /// Set when Refresh runs while the object is inactive; OnEnable then performs the deferred
    /// Refresh.
    /// </summary>
    protected bool _shouldRefresh;
    /// <summary>
    /// Dirty flag and half-open ItemID range [_activeStart, _activeLast) written by
    /// FocusByFloatIndex and read by _RefreshActiveItems.
    /// </summary>
    protected bool _refreshActive;
    protected int _activeStart;
    protected int _activeLast;

    public System.Action onUpdateItems;
    public System.Action onCopy;
    public System.Action onCut;
    public System.Action onPaste;

    public abstract UIItemBase FindItemByDirectionPosition(float directionPostion);

    /// <summary>
    /// Computed lazily and cached; NaN means not yet computed, and ResetLayoutParameters sets it
    /// back. Horizontal lists take the prefab collider width, vertical ones split the background
    /// width by columns, e.g. width 600 and 3 columns give 200.
    /// </summary>
    public override float ItemWidth
    {
        get
        {
            if (float.IsNaN(_itemWidth))
            {
                switch (direction)
                {
                    case Direction.Horizontal :
                        _itemWidth = (listItemPrefab.collider as BoxCollider).size.x;
                        break;
                    case Direction.Vertical :
                        _itemWidth = background.CachedTransform.localScale.x / columsCount;
                        break;
                }
            }
            return _itemWidth;
        }
    }
    /// <summary>
    /// Cached like ItemWidth. Horizontal lists split the background height by columns; vertical
    /// lists derive it from width and _ItemXYRatio, e.g. width 200 and ratio 4 give 50.
    /// </summary>
    public override float ItemHeight
    {
        get
        {
            if (float.IsNaN(_itemHeight))
            {
                switch (direction)
                {
                    case Direction.Horizontal :
                        _itemHeight = background.CachedTransform.localScale.y / columsCount;
                        break;
                    case Direction.Vertical :
                        _itemHeight = ItemWidth / _ItemXYRatio;
                        break;
                }
            }
            return _itemHeight;
        }
    }
    protected override float _ItemScale
    {
        get
        {
            if (float.IsNaN(_itemScale))
            {
                switch (direction)
                {
                    case Direction.Horizontal:
                        _itemScale = 1f;
                        break;
                    case Direction.Vertical:
                        _itemScale = 1f;
                        break;
                }
            }
            return _itemScale;
        }
    }
    /// <summary>
    /// Number of item slots between the boundaries plus one extra line. Vertical example:
    /// boundaries at y 300 and -300, gap 50 and 2 columns give 600 / 50 * 2 + 2 = 26. A zero gap
    /// returns -1 instead of dividing by zero.
    /// </summary>
    protected override float _ToleranceFloatCount
    {
        get
        {
            if (_ItemGapsize == 0)
            {
                return -1;
            }
            switch (direction)
            {
                case Direction.Horizontal:
                    return (boundary2.localPosition.x - boundary1.localPosition.x) / _ItemGapsize * columsCount + columsCount;
                case Direction.Vertical:
                    return (boundary1.localPosition.y - boundary2.localPosition.y) / _ItemGapsize * columsCount + columsCount;
                default:
                    return -1;
            }
        }
    }

    /// <summary>
    /// One past the last item's ItemID, which is the highest once items are sorted by ItemID; an
    /// empty list yields 1.
    /// </summary>
    protected override float _ScrollbarMax
    {
        get
        {
            if (ItemCount == 0)
            {
                return 1;
            }
            return items[ItemCount - 1].ItemID + 1;
        }
    }

    /// <summary>
    /// Visible span on the scrollbar: the tolerance count less two lines of columns and
    /// toleranceCountOffset.
    /// </summary>
    protected override float _ScrollbarSize
    {
        get { return ToleranceCount - columsCount * 2 - toleranceCountOffset; }
    }

    protected float _XPositionOffset
    {
        get
        {
            return ItemWidth * -0.5f;
        }
    }
    protected float _YPositionOffset
    {
        get
        {
            return ItemHeight * -0.5f;
        }
    }

    /// <summary>
    /// Midpoint between the boundaries, moved back by half an item; FocusByFloatIndex scales it by
    /// the zoom to place itemsRoot.
    /// </summary>
    protected float _BoundaryCenterX
    {
        get
        {
            return (boundary1.localPosition.x + boundary2.localPosition.x) * 0.5f + _XPositionOffset;
        }
    }
    protected float _BoundaryCenterY
    {
        get
        {
            return (boundary1.localPosition.y + boundary2.localPosition.y) * 0.5f + _YPositionOffset;
        }
    }
    /// <summary>
    /// Distance between consecutive lines along the scroll axis, zoom included; -1 for an unknown
    /// direction.
    /// </summary>
    protected override float _ItemGapsize
    {
        get
        {
            switch (direction)
            {
                case Direction.Horizontal:
                    return ItemWidth * _ZoomScale;
                case Direction.Vertical:
                    return ItemHeight * _ZoomScale;
                default:
                    return -1f;
            }
        }
    }

    /// <summary>
    /// Zoom is stored in itemsRoot's local scale along the scroll axis only.
    /// </summary>
    protected override float _ZoomScale
    {
        get
        {
            switch (direction)
            {
                case Direction.Horizontal :
                    return itemsRoot.localScale.x;
                case Direction.Vertical :
                    return itemsRoot.localScale.y;
                default :
                    return -1f;
            }
        }
        set
        {
            switch (direction)
            {
                case Direction.Horizontal :
                    itemsRoot.localScale = new Vector3(value, itemsRoot.localScale.y, itemsRoot.localScale.z);
                    break;
                case Direction.Vertical :
                    itemsRoot.localScale = new Vector3(itemsRoot.localScale.x, value, itemsRoot.localScale.z);
                    break;
            }
            // Refocusing at the current index re-clamps it and repositions itemsRoot with the new
            // gap size; otherwise the view keeps the offset computed for the old zoom.
            FocusByFloatIndex(FocusedFloatIndex);
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // Only in play mode, since Refresh switches items off and lays them out.
        if (Application.isPlaying)
        {
            Refresh();
        }
    }

    protected override void OnStart()
    {
        if (scrollbar != null)
        {
            // The scrollbar is synced first, then its changes drive scrolling through _DoScroll.
            RefreshScrollbar();
            scrollbar.onChange = _DoScroll;
        }
    }

    protected override void OnRefresh()
    {
        Debug.Log("OnRefresh : " + name);
        _InitializeDataList();
        base.OnRefresh();
    }
    protected override void OnLateUpdate()
    {
        // The update-frame callback fires once per request and runs before the enabled check, so
        // it fires even when the component is disabled.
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
        // While dragging, elapsed time accumulates across frames, so the spring decay below uses
        // the time since the drag began; otherwise only this frame's time is used.
        if (_isDragging)
        {
            _deltaTime += RealDeltaTime.GetRealTimeDelta();
        }
        else
        {
            _deltaTime = RealDeltaTime.GetRealTimeDelta();
        }

        if (_isDragging)
        {
            // A drag ends once the pointer leaves this root or neither mouse button is held.
            if (UIItemsRootBase.HoveredRoot != this || (!GUIMainBase.IsPressMouseLeft && !GUIMainBase.IsPressMouseRight))
            {
                _isDragging = false;
            }
        }

        // Pointer drags scroll the list only when useDragdropOrScroll is false.
        if (!useDragdropOrScroll)
        {
            if (_isDragging)
            {
                float gap = 0;
                switch (direction)
                {
                    case Direction.Horizontal:
                        gap = -UICamera.lastTouchPosition.x + _downScreenPostion.x;
                        break;
                    case Direction.Vertical:
                        gap = UICamera.lastTouchPosition.y - _downScreenPostion.y;
                        break;
                }
                // Turns pixel movement into a float index delta: e.g. 100 pixels, 2 columns, gap
                // 50 and HeightScale 1 give 100 * 2 / 50 = 4. Moving left or up increases the
                // index.
                gap = gap * columsCount / (_ItemGapsize * ScreenResolution.HeightScale);
                // Resetting the anchor makes the next frame measure only new movement.
                _downScreenPostion = UICamera.lastTouchPosition;
                if (gap != 0)
                {
                    _FocusByDeltaFloatIndex(gap);
                    _accumulationDragDelta += gap;
                }
            }
            else
            {
                // After release, the delta gathered during the drag keeps being applied as
                // momentum while the spring lerp below shrinks it; below 0.0001 the drag state is
                // cleared.
                if (Mathf.Abs(_accumulationDragDelta) < 0.0001f)
                {
                    _isDragging = false;
                    _ResetDragDelta();
                }
                _FocusByDeltaFloatIndex(_accumulationDragDelta);
            }
            _accumulationDragDelta = NGUIMath.SpringLerp(_accumulationDragDelta, 0, 5f, _deltaTime);
        }

        if (IsScrolling)
        {
            // Wheel input is consumed once into _scrollMount, scaled by -5 and scrollSpeed; the
            // mount then decays every frame with spring strength 10, and scrolling stops below
            // 0.0001.
            _scrollMount += -5 * _scrollValue * scrollSpeed;
            _scrollValue = 0;
            if (Mathf.Abs(_scrollMount) < 0.0001f)
            {
                IsScrolling = false;
            }
            _FocusByDeltaFloatIndex(_scrollMount);
        }
        _scrollMount = NGUIMath.SpringLerp(_scrollMount, 0, 10f, _deltaTime);
        _RefreshActiveItems();
    }

    protected void _RefreshActiveItems()
    {
        // Runs only on frames divisible by 6 and only after a focus change, so item activation can
        // lag the scroll by up to five frames.
        if (Time.frameCount % 6 == 0 && _refreshActive)
        {
            _refreshActive = false;
            for (int i = 0; i < ItemCount; i++)
            {
                UIItemBase item = items[i];
                // Items being dragged in drag-and-drop mode stay active even outside the visible
                // range.
                if ((useDragdropOrScroll && _dragItems.Contains(item)) || IsViewArea(item.ItemID, _activeStart, _activeLast))
                {
                    if (!item.Active)
                        item.SetActive(true);
                }
                else
                {
                    if (item.Active)
                        item.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Half-open range: start is inside, last is not.
    /// </summary>
    public bool IsViewArea(int current, int start, int last)
    {
        return current >= start && current < last;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (_shouldRefresh)
        {
            _shouldRefresh = false;
            Refresh();
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        // Inactive objects defer the refresh to OnEnable.
        if (!CachedGameObject.activeInHierarchy)
        {
            _shouldRefresh = true;
            return;
        }

        Vector2 backscale = background.CachedTransform.localScale;
        // Clip size follows the background scale times clipScale; the clip center is kept.
        panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, backscale.x * clipScale.x, backscale.y * clipScale.y);
        // Scales go back to 1, which also resets the zoom.
        itemsRoot.localScale = Vector3.one;
        boundary1.localScale = Vector3.one;
        boundary2.localScale = Vector3.one;

        // Boundaries sit on the background edges at z -1; the span formulas subtract in the order
        // that keeps the distance positive.
        switch (direction)
        {
            case Direction.Horizontal :
                boundary1.localPosition = new Vector3(backscale.x * -0.5f, 0, -1f);
                boundary2.localPosition = new Vector3(backscale.x * 0.5f, 0, -1f);
                break;
            case Direction.Vertical :
                boundary1.localPosition = new Vector3(0, backscale.y * 0.5f, -1f);
                boundary2.localPosition = new Vector3(0, backscale.y * -0.5f, -1f);
                break;
        }

        _SortByItemID();

        // All items start inactive; FocusByFloatIndex(0) sets the active range and
        // _RefreshActiveItems shows the visible ones on a later frame.
        if (Application.isPlaying)
        {
            for (int i = 0; i < ItemCount; i++)
            {
                UIItemBase item = items[i];
                item.SetActive(false);
                item.CachedTransform.localScale = new Vector3(_ItemScale, _ItemScale, 1);
            }
        }
        FocusByFloatIndex(0);
    }

    /// <summary>
    /// Clears the cached sizes so the next access recomputes them, e.g. after the background size
    /// or column count changes.
    /// </summary>
    public void ResetLayoutParameters()
    {
        _itemWidth = float.NaN;
        _itemHeight = float.NaN;
        _itemScale = float.NaN;
        _itemXYRatio = float.NaN;
    }

    public override void Resize(UIItemBase item)
    {
        // Column width: the full background width for one column or fewer, otherwise an even
        // split. Collider and background are rewritten only where they differ, centered on the
        // background's x.
        float width = (columsCount <= 1) ? background.CachedTransform.localScale.x : background.CachedTransform.localScale.x / columsCount;
        BoxCollider boxCollider = item.collider as BoxCollider;
        if (boxCollider.size.x != width)
        {
            boxCollider.size = new Vector3(width, boxCollider.size.y, boxCollider.size.z);
        }

        if (boxCollider.center.x != background.CachedTransform.localPosition.x)
        {
            boxCollider.center = new Vector3(background.CachedTransform.localPosition.x, boxCollider.center.y, boxCollider.center.z);
        }

        Transform itemBackgroundTransform = item.background.CachedTransform;
        itemBackgroundTransform.localScale = new Vector3(width, itemBackgroundTransform.localScale.y, itemBackgroundTransform.localScale.z);
        itemBackgroundTransform.localPosition = new Vector3(background.CachedTransform.localPosition.x, itemBackgroundTransform.localPosition.y, itemBackgroundTransform.localPosition.z);
    }

    /// <summary>
    /// Re-sorts, re-clamps focus for the new item count and notifies listeners. It then optionally
    /// picks the item at pickIndex and scrolls to it; with no items nothing is picked.
    /// </summary>
    public virtual void UpdateItems(int pickIndex = 0, AutoFocus autoPick = AutoFocus.None)
    {
        _SortByItemID();
        FocusByFloatIndex(FocusedFloatIndex);
        if (onUpdateItems != null)
        {
            onUpdateItems();
        }

        if (autoPick != AutoFocus.None && ItemCount > 0)
        {
            Pick(pickIndex, SelectedState.Selected1, autoPick == AutoFocus.PickAndFocused);
            AutoScroll();
        }
    }

    public override void FocusByFloatIndex(float floatIndex)
    {
        // Clamps into [0, limit], where limit is scrollbarMax minus the visible span and never
        // below 0. E.g. IDs 0 to 99 and a span of 20 allow 0 to 80, and a list shorter than the
        // span pins focus at 0.
        float min = 0;
        if (floatIndex < min)
        {
            floatIndex = min;
        }
        float toleranceFloatCount = _ToleranceFloatCount;
        int toleranceCount = ToleranceCount;
        float scrollbarMax = _ScrollbarMax;
        float scrollbarSize = _ScrollbarSize;
        float limit = scrollbarMax - scrollbarSize;
        if (limit < min)
        {
            limit = min;
        }
        if (floatIndex > limit)
        {
            floatIndex = limit;
        }
        FocusedFloatIndex = floatIndex;
        // The clamped value is stored even while disabled or while the window is closed; Open
        // calls this again to lay it out.
        if (!enabled)
        {
            return;
        }
        if (window != null && !window.IsOpened)
        {
            return;
        }
        _UpdateScrollbar(floatIndex, scrollbarSize, scrollbarMax);
        // Center of the view in lines: e.g. tolerance 26, floatIndex 10 and 2 columns give (13 +
        // 10) / 2 = 11.5. itemsRoot then moves opposite to the scroll, offset by the zoomed
        // boundary center.
        float centerLine = (toleranceFloatCount / 2 + floatIndex) / columsCount;
        Vector3 localPosition = itemsRoot.localPosition;
        switch (direction)
        {
            case Direction.Horizontal :
                itemsRoot.localPosition = new Vector3(_ItemGapsize * (-centerLine + 0.5f) - _ZoomScale * _BoundaryCenterX, localPosition.y, localPosition.z);
                break;
            case Direction.Vertical:
                itemsRoot.localPosition = new Vector3(localPosition.x, _ItemGapsize * (centerLine - 0.5f) + _ZoomScale * _BoundaryCenterY, localPosition.z);
                break;
        }
        // The visible range starts at the first item of the focused line and covers ToleranceCount
        // items; _RefreshActiveItems applies it.
        int startIndex = _ConvertFloatIndexToIntIndex(floatIndex);
        _activeStart = startIndex;
        _activeLast = startIndex + toleranceCount;
        _refreshActive = true;
        if (onFocusByIndex != null)
        {
            onFocusByIndex((int)floatIndex);
        }
    }

    protected override int _ConvertFloatIndexToIntIndex(float focusedIndex)
    {
        // Rounds down to the start of a line: e.g. 7.6 with 3 columns gives floor(7 / 3) * 3 = 6.
        return Mathf.FloorToInt((float)Mathf.FloorToInt(focusedIndex) / columsCount) * columsCount;
    }

    protected override Vector3 _CalcPos(int idx)
    {
        int line = idx / columsCount;
        int row = idx % columsCount;
        switch (direction)
        {
            case Direction.Horizontal :
                return new Vector3(ItemWidth * line, (-ItemHeight * row) - (ItemHeight * (columsCount - 1) * 0.5f), -1f);
            case Direction.Vertical :
                return new Vector3((ItemWidth * row) - (ItemWidth * (columsCount - 1) * 0.5f), -ItemHeight * line, -1f);
            default :
                Debug.LogError("Not Implement");
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Reactivates every inactive child and each exceptionItem, enables the component, then
    /// refocuses so the layout skipped while disabled is applied.
    /// </summary>
    public virtual void Open()
    {
        for (int i = 0; i < CachedTransform.childCount; i++)
        {
            Transform child = CachedTransform.GetChild(i);
            GameObject childGameObject = child.gameObject;
            if (!childGameObject.activeSelf)
            {
                if (child == itemsRoot)
                {
                    childGameObject.SetActive(true);
                }
                else
                {
                    childGameObject.SetActive(true);
                }
            }
        }
        for (int i = 0; i < exceptionItem.Length; i++)
        {
            exceptionItem[i].gameObject.SetActive(true);
        }
        enabled = true;
        FocusByFloatIndex(FocusedIndex);
    }

    /// <summary>
    /// Deactivates all active children and disables the component; FocusedFloatIndex is kept for
    /// Open.
    /// </summary>
    public virtual void Close()
    {
        for (int i = 0; i < CachedTransform.childCount; i++)
        {
            Transform child = CachedTransform.GetChild(i);
            GameObject childGameObject = child.gameObject;
            if (childGameObject.activeSelf)
            {
                childGameObject.SetActive(false);
            }
        }
        enabled = false;
    }

    protected virtual void _InitializeDataList()
    {

    }

    /// <summary>
    /// Linear search by ItemID; returns null when no item matches.
    /// </summary>
    public UIItemBase FindItemByID(int id)
    {
        return items.Find((item) => { return item.ItemID == id; });
    }

    /// <summary>
    /// Key focus is taken only when requested and the list is open.
    /// </summary>
    public override void Pick(UIItemBase item, SelectedState state, bool changeCursor)
    {
        _NormalPick(item, state);
        if (IsOpened && changeCursor)
        {
            KeyFocus();
        }
    }

    /// <summary>
    /// Disabled items are left picked. onPick receives the item after it is deselected and removed.
    /// </summary>
    public virtual void RemovePicked(int idx)
    {
        UIItemBase pickedItem = PickedItems[idx];
        if (!pickedItem.IsEnabled)
        {
            return;
        }
        pickedItem.SelectedState = SelectedState.Deselected;
        PickedItems.RemoveAt(idx);
        if (onPick != null)
        {
            onPick(pickedItem);
        }
    }

    public override void ResetPickedItems()
    {
        if(!useLastPickEvent)
        {
            // Iterates backwards because removal shifts later indices. The useLastPickEvent branch
            // raises no onPick, since isLast is false.
            for (int i = PickedItems.Count - 1; i >= 0; i--)
            {
                RemovePicked(i);
            }
        }
        else
        {
            for (int i = PickedItems.Count - 1; i >= 0; i--)
            {
                ForceMultiPick(PickedItems[i], SelectedState.Deselected, false);
            }
        }
    }

    public override void PickProcess(UIItemBase item)
    {
        SelectedState state = SelectedState.Deselected;
        // Mouse buttons set the state unless both multi-pick flags are set. Left is checked after
        // right, so it wins when both apply, and no button leaves Deselected.
        if (!useMultiPicker || !useMobileMultiPicker)
        {
            state = (Input.GetMouseButtonUp(1) || Input.GetMouseButton(1)) ? SelectedState.Selected2 : state;
            state = (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0)) ? SelectedState.Selected1 : state;

            // Without dual picking a right click skips the pick modes: it re-picks the last picked
            // item in its own state, or picks the clicked item as Selected1 when none is picked.
            if (!useDualPicker && state == SelectedState.Selected2)
            {
                state = SelectedState.Selected1;
                if (IsPicked)
                {
                    ForcePick(PickedLast, PickedLast.SelectedState);
                }
                else
                {
                    ForcePick(item, state);
                }
                return;
            }
        }
        else if (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))
        {
            // Cycles Deselected, Selected1, Selected2, back to Deselected.
            switch (item.SelectedState)
            {
                case SelectedState.Deselected:
                    state = SelectedState.Selected1;
                    break;
                case SelectedState.Selected1:
                    state = SelectedState.Selected2;
                    break;
                case SelectedState.Selected2:
                    state = SelectedState.Deselected;
                    break;
                default:
                    Debug.LogWarning("Undefined selectState!!");
                    break;
            }
        }

        // Any pick that selects takes key focus; a deselect does not.
        if (state != SelectedState.Deselected)
        {
            KeyFocus();
        }

        if (!useMultiPicker)
        {
            _NormalPick(item, state);
        }
        else
        {
            if (useMobileMultiPicker)
            {
                _ControlPick(item, state);
            }
            else
            {
                bool isCtrlPressed = GUIMainBase.IsPressCtrl;
                bool isShiftPressed = GUIMainBase.IsPressShift;
                if (isShiftPressed)
                {
                    _ShiftPick(item, state);
                }
                else if (isCtrlPressed)
                {
                    _ControlPick(item, state);
                }
                else
                {
                    // The extra clear here is skipped in drag-and-drop mode, so clicking an item
                    // already in the wanted state keeps the other picks.
                    if (!useDragdropOrScroll)
                        ResetPickedItems();
                    _NormalPick(item, state);
                }
            }
        }
    }

    /// <summary>
    /// Picks the range between the anchor (last picked item, or the first item when none) and the
    /// clicked item, by ItemIndex, after clearing. The loop always ends on the clicked item: anchor
    /// 2, click 5 walks 2 to 5; anchor 4, click 1 walks 4 down to 1. With useLastPickEvent only
    /// that final item raises onPick.
    /// </summary>
    protected virtual void _ShiftPick(UIItemBase item, SelectedState state)
    {
        int currentIndex = item.ItemIndex;
        int pickedIndex = IsPicked ? PickedLast.ItemIndex : items[0].ItemIndex;
        int min = pickedIndex > currentIndex ? currentIndex : pickedIndex;
        int max = pickedIndex > currentIndex ? pickedIndex : currentIndex;
        ResetPickedItems();
        if (currentIndex == min)
        {
            for (int i = max; i >= min; i--)
            {
                if (!useLastPickEvent)
                {
                    ForcePick(i, state);
                }
                else
                {
                    if (i == min)
                    {
                        ForceMultiPick(i, state, true);
                    }
                    else
                    {
                        ForceMultiPick(i, state, false);
                    }
                }
            }
        }
        else
        {
            for (int i = min; i <= max; i++)
            {
                if (!useLastPickEvent)
                {
                    ForcePick(i, state);
                }
                else
                {
                    if (i == max)
                    {
                        ForceMultiPick(i, state, true);
                    }
                    else
                    {
                        ForceMultiPick(i, state, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ctrl toggle: an unpicked item is picked, picking again with the same state deselects it, and
    /// a different state switches it.
    /// </summary>
    protected virtual void _ControlPick(UIItemBase item, SelectedState state)
    {
        if (!_pickedItems.Contains(item))
        {
            ForcePick(item, state);
        }
        else if (item.SelectedState == state)
        {
            ForcePick(item, SelectedState.Deselected);
        }
        else
        {
            ForcePick(item, state);
        }
    }

    /// <summary>
    /// Disabled items are ignored. A new state clears all picks before picking this item; the same
    /// state changes nothing but still raises onPick.
    /// </summary>
    protected virtual void _NormalPick(UIItemBase item, SelectedState state)
    {
        if (!item.IsEnabled)
        {
            return;
        }
        if (item.SelectedState != state)
        {
            ResetPickedItems();
            ForcePick(item, state);
        }
        else
        {
            if (onPick != null)
            {
                onPick(item);
            }
        }
    }

    public void ForceMultiPick(int idx, SelectedState selectedState, bool isLast)
    {
        ForceMultiPick(items[idx], selectedState, isLast);
    }
    /// <summary>
    /// Sets the state and keeps _pickedItems in step without duplicates. Other picks are left
    /// alone, and onPick fires only when isLast is true.
    /// </summary>
    public void ForceMultiPick(UIItemBase item, SelectedState state, bool isLast)
    {
        if (!item.IsEnabled)
        {
            return;
        }

        item.SelectedState = state;
        switch (state)
        {
            case SelectedState.Deselected :
                _pickedItems.Remove(item);
                break;
            case SelectedState.Selected1 :
                if (!_pickedItems.Contains(item))
                {
                    _pickedItems.Add(item);
                }
                break;
            case SelectedState.Selected2 :
                if (!_pickedItems.Contains(item))
                {
                    _pickedItems.Add(item);
                }
                break;
        }

        if (onPick != null && isLast)
        {
            onPick(item); 
        }
    }

    public void PickLastItem(SelectedState state, bool isForced)
    {
        // Runs when there are items and either isForced or the list is open. Scrolls so the last
        // item sits about half a window from the start, e.g. ItemID 99 and ToleranceCount 20 give
        // 99 - 10 + 1 = 90, then clamped.
        if ((isForced && ItemCount > 0) || (ItemCount > 0 && IsOpened))
        {
            Pick(ItemCount - 1, state);
            int scrollIndex = items[ItemCount - 1].ItemID - (int)(ToleranceCount * 0.5f) + 1;
            FocusByFloatIndex(scrollIndex);
        }
    }

    public void PickLastItem(SelectedState state)
    {
        PickLastItem(state, false);
    }

    /// <summary>
    /// Finds the paste target: the first open, copy-enabled list whose copiedFormat equals the
    /// clipboard format. An empty format or no match logs an error and yields null.
    /// </summary>
    public static UIItemsRootControl CopiedFocus
    {
        get
        {
            UIItemsRootControl[] lists = FindObjectsOfType(typeof(UIItemsRootControl)) as UIItemsRootControl[];
            string curFormat = ClipboardHelper.GetFormat();
            if (string.IsNullOrEmpty(curFormat))
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotMatchCopyFormat", true);
                return null;
            }
            foreach (UIItemsRootControl list in lists)
            {
                if (!list.useCopyPaste)
                    continue;
                if (!list.IsOpened)
                    continue;
                if (list.copiedFormat == curFormat)
                {
                    return list;
                }
            }
            GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotMatchCopyFormat", true);
            return null;
        }
    }

    /// <summary>
    /// Copy and cut need at least one picked item; paste does not. Each callback fires after its
    /// processing.
    /// </summary>
    public void OnCopy()
    {
        if (!IsPicked)
            return;
        _CopyProcess();
        if (onCopy != null)
        {
            onCopy();
        }
    }
    public void OnCut()
    {
        if (!IsPicked)
            return;
        _CutProcess();
        if (onCut != null)
        {
            onCut();
        }
    }
    public void OnPaste()
    {
        _PasteProcess();
        if (onPaste != null)
        {
            onPaste();
        }
    }

    /// <summary>
    /// Writes copiedFormat, then one line per attribute as type full name, (@), value, with a blank
    /// line after each item. E.g. attributes 5 and "a" give System.Int32(@)5, System.String(@)a and
    /// an empty line. A null writes an empty type and value. Each item needs at least one
    /// attribute, since the last is written separately.
    /// </summary>
    protected virtual void _CopyProcess()
    {
        StringBuilder buffer = new StringBuilder(string.Format("{0}\n", copiedFormat));
        foreach (UIItemBase item in PickedItems)
        {
            object attribValue;
            DataListItem dataListItem = item.GetData();
            for (int i = 0; i < dataListItem.attributes.Count - 1; i++)
            {
                attribValue = dataListItem.attributes[i];
                buffer.AppendFormat("{0}(@){1}\n", attribValue == null ? string.Empty : attribValue.GetType().FullName, attribValue);
            }
            attribValue = dataListItem.attributes[dataListItem.attributes.Count - 1];
            buffer.AppendFormat("{0}(@){1}\n\n", attribValue == null ? string.Empty : attribValue.GetType().FullName, attribValue);
        }
        ClipboardHelper.SetText(buffer.ToString());
    }
    /// <summary>
    /// Cut writes the same text as copy and removes nothing here.
    /// </summary>
    protected virtual void _CutProcess()
    {
        _CopyProcess();
    }
    /// <summary>
    /// The base parses the clipboard but does nothing with the rows; overrides such as UIInsertList
    /// insert them.
    /// </summary>
    protected virtual void _PasteProcess()
    {
        List<DataListItem> dataList = _GetCopiedData();
        if (dataList.Count == 0)
            return;
    }

    /// <summary>
    /// Parses text in _CopyProcess's layout: each non-empty line is one attribute, and a blank line
    /// closes the current item. Lines after the last blank line never become an item.
    /// </summary>
    protected List<DataListItem> _GetCopiedData()
    {
        List<DataListItem> dataList = new List<DataListItem>();
        string copiedText = ClipboardHelper.GetContent();
        List<string> attribBuffer = new List<string>();
        string[] splitedText = copiedText.Split('\n');
        try
        {
            for (int textIndex = 0; textIndex < splitedText.Length; textIndex++)
            {
                string subText = splitedText[textIndex];
                if (string.IsNullOrEmpty(subText))
                {
                    if (attribBuffer.Count > 0)
                    {
                        string[] separator = { "(@)" };
                        DataListItem newData = new DataListItem(attribBuffer.Count);

                        for (int attribIndex = 0; attribIndex < attribBuffer.Count; attribIndex++)
                        {
                            string[] attribInfo = attribBuffer[attribIndex].Split(separator, System.StringSplitOptions.None);
                            try
                            {
                                // Empty values become null; others are converted with
                                // Convert.ChangeType to the type named before (@). Types that
                                // cannot be converted that way fall back to their static
                                // ConvertStringToType(string) method, called by reflection.
                                newData.attributes[attribIndex] = string.IsNullOrEmpty(attribInfo[1]) ? null : System.Convert.ChangeType(attribInfo[1], System.Type.GetType(attribInfo[0]));
                            }
                            catch (System.InvalidCastException)
                            {
                                newData.attributes[attribIndex] = System.Type.GetType(attribInfo[0]).GetMethod("ConvertStringToType").Invoke(null, new object[] { attribInfo[1] });
                            }
                        }
                        dataList.Add(newData);
                        attribBuffer.Clear();
                    }
                }
                else
                {
                    attribBuffer.Add(subText);
                }
            }
        }
        catch (System.Exception exception)
        {
            // Any failure discards every parsed row, so paste is all or nothing. The inner message
            // is logged when present, since reflection calls wrap the underlying error.
            dataList.Clear();
            if (exception.InnerException == null)
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, exception.Message, true);
            }
            else
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, exception.InnerException.Message, true);
            }
        }
        return dataList;
    }
}
