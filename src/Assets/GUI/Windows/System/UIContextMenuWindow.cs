/*
 * Context menu window built from an array of Menu entries. SetMenu sizes the background, clip area
 * and boundaries to the entry count and reshapes the list's item prefab. It then binds every entry
 * with its localized name, its shortcut on computers and its action, adding divider lines under
 * marked entries. Open places the window beside the last touch on computers, flipping sides near
 * the screen edges, and reads the background size that SetMenu sets. A click off the list cancels
 * the menu, and picking an enabled item closes the window before running its action.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;

public class UIContextMenuWindow : Window
{
    public UIList3 menuList;
    public UISprite linePrefab;
    public Transform lineRoot;
    public UISprite backgroundOut;

    public float buttonHeight = 30f;

    public float heightOffset = 6f;
    public float widthOffset = 6f;
    public float textPositionOffset = 2f;
    public float textSize = 14f;
    public float textSize2 = 12f;

    public float divisionLineSize = 3f;

    public float BackWidth
    {
        get { return background.CachedTransform.localScale.x; }
    }

    public float BackHeight
    {
        get { return background.CachedTransform.localScale.y; }
    }

    protected override void Awake()
    {
        base.Awake();
        menuList.useMultiPicker = false;
        menuList.toleranceCountOffset = -1f;
        // Picks of deselected items are ignored; otherwise the window closes first, then the
        // action stored in data slot 2 runs.
        menuList.onPick = (item) =>
        {
            if (item.SelectedState != SelectedState.Deselected)
            {
                Close();
                Action action = item.GetData<Action>(2);
                if (action != null)
                {
                    action();
                }
            }
        };
    }

    protected void LateUpdate()
    {
        if (IsOpened == false)
        {
            return;
        }

        // A press of either mouse button over nothing, or over something that is not an item of
        // this menu list, cancels the menu.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            GameObject go = UICamera.hoveredObject;
            if (go != null)
            {
                UIItemBase item = go.GetComponent<UIItemBase>();
                if (item == null || item.itemsRootControl != menuList)
                {
                    Cancel();
                }
            }
            else
            {
                Cancel();
            }
        }
    }

    public void SetMenu(Menu[] menus)
    {
		// Row count is entries divided by columns, rounded up; 7 entries in 2 columns at
		// buttonHeight 30 give 4 rows and height 120.
		float factor = 1f / menuList.columsCount;
        float backWidth = BackWidth - widthOffset;
        float backHeight = buttonHeight * Mathf.CeilToInt(menus.Length * factor);

		// Horizontal lists split the button height by the column count and others split the width;
		// for example, backWidth 194 with 2 columns in a vertical list gives items of 97x30.
		Vector3 itemBackScale = menuList.direction == UIItemsRootBase.Direction.Horizontal ? new Vector3(backWidth, buttonHeight * factor, 1f) : new Vector3(backWidth * factor, buttonHeight, 1f);
		background.CachedTransform.localScale = new Vector3(BackWidth, backHeight + heightOffset, 1f);
        if (backgroundOut != null)
        {
            backgroundOut.CachedTransform.localScale = new Vector3(background.CachedTransform.localScale.x + 10f, background.CachedTransform.localScale.y + 10f, 1f);
        }

        menuList.background.CachedTransform.localScale = new Vector3(backWidth, backHeight, 1f);
        // The clip range matches the list background, so every row fits inside it.
        menuList.panel.clipRange = new Vector4(0f, 0f, backWidth, backHeight);

        Transform boundary1 = menuList.boundary1;
        boundary1.localPosition = new Vector3(boundary1.localPosition.x, backHeight*0.5f, boundary1.localPosition.z);
        Transform boundary2 = menuList.boundary2;
        boundary2.localPosition = new Vector3(boundary1.localPosition.x, backHeight*-0.5f, boundary2.localPosition.z);

		// The prefab itself is edited, so items created afterwards get the new size; the name text
		// sits textPositionOffset in from the left edge and the shortcut the same distance in from
		// the right.
		UIItemBase item = menuList.listItemPrefab.GetComponent<UIItemBase>();
		item.BoxCollider.size = itemBackScale;
		item.background.CachedTransform.localScale = itemBackScale;
		CachedComponentBase nameText = item.GetRowWidget(0);
		nameText.CachedTransform.localPosition
						= new Vector3(itemBackScale.x*-0.5f + textPositionOffset, nameText.CachedTransform.localPosition.y, nameText.CachedTransform.localPosition.z);
        nameText.CachedTransform.localScale = new Vector3(textSize, textSize, 1f);
        CachedComponentBase shortcutText = item.GetRowWidget(1);
        shortcutText.CachedTransform.localPosition
						= new Vector3(itemBackScale.x*0.5f - textPositionOffset, shortcutText.CachedTransform.localPosition.y, shortcutText.CachedTransform.localPosition.z);
        shortcutText.CachedTransform.localScale = new Vector3(textSize2, textSize2, 1f);

        // Destroy takes effect at the end of the frame, so childCount stays fixed and this loop
        // reaches every old divider.
        for (int i = 0; i < lineRoot.childCount; ++i)
        {
            Destroy(lineRoot.GetChild(i).gameObject);    
        }

        menuList.Clear();
        menuList.ResetLayoutParameters();
        menuList.Refresh();

        for (int i = 0; i < menus.Length; ++i)
        {
            // Slot 0 holds the localized label, slot 1 the shortcut text (a single space off
            // computers), and slot 2 the action read back in onPick.
            DataListItem data = new DataListItem(3);
            data.attributes[0] = SingletonBase<Localization>.Instance.Get(menus[i].name);
            data.attributes[1] = PlatformPluginsManager.IsComputer ? menus[i].shortcut : " ";
            data.attributes[2] = menus[i].onClickAction;
            menuList.AddItem();
            menuList.Bind(i, data);
            // Entries without an action are shown disabled.
            menuList.items[i].IsEnabled = menus[i].onClickAction != null;

            if (PlatformPluginsManager.IsComputer && menus[i].underLine)
            {
                GameObject lineObject = NGUITools.AddChild(lineRoot, linePrefab.CachedGameObject);
                UISprite line = lineObject.GetComponent<UISprite>();
				line.CachedTransform.localScale = new Vector3(itemBackScale.x, divisionLineSize, 1f);
                // The divider sits half a button height below the item's centre, on its lower
                // edge.
                line.CachedTransform.localPosition = menuList.items[i].CachedTransform.localPosition + (Vector3.down*buttonHeight*0.5f);
            }
        }

        menuList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
    }

    public override void Open()
    {
        base.Open();

        if (PlatformPluginsManager.IsComputer)
        {
            float minHeight = UIRoot.list[0].minimumHeight;
            float height = Screen.height;
            float width = Screen.width;
            Vector3 position = UICamera.lastTouchPosition;

            // When the screen is shorter than the root's minimum height, the touch position and
            // width are scaled up to that height; for example, height 600 with a minimum of 768
            // multiplies them by 1.28.
            if (height < minHeight)
            {
                position = (position*minHeight/height);
                width = minHeight*width/height;
                height = minHeight;
            }

            Vector3 rootPosition = Root.CachedTransform.localPosition;

            Vector3 realPosition = new Vector3(position.x - rootPosition.x,
                position.y - rootPosition.y - height, CachedTransform.localPosition.z);

            // Opens to the right of and below the pointer, flipping left or up when it would pass
            // the right or bottom edge; for example, at width 1024 with BackWidth 200, a click at
            // x 900 centres the window 100 to the left.
            float widthAdaptOffset = (position.x + BackWidth) > width ? -BackWidth*0.5f : BackWidth*0.5f;
            float heightAdaptOffset = (position.y - BackHeight) < 0f ? -BackHeight*0.5f : BackHeight*0.5f;
            CachedTransform.localPosition = new Vector3(realPosition.x + widthAdaptOffset, realPosition.y - heightAdaptOffset, realPosition.z);
        }
    }

    /// <summary>
    /// One entry: a localization key for the label, shortcut text, an action (null shows it
    /// disabled) and whether a divider follows it on computers.
    /// </summary>
    public class Menu
    {
        public string name;
        public string shortcut;
        public Action onClickAction;
        public bool underLine;

        public Menu(string name, string shortcut, Action onClickAction, bool underLine = false)
        {
            this.name = name;
            this.shortcut = shortcut;
            this.onClickAction = onClickAction;
            this.underLine = underLine;
        }
    }
}
