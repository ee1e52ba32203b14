using System;
using System.Collections.Generic;
using UnityEngine;
using static ManagerScene;

/// <summary>
/// The Controls scene (the Player's argument "Controls"): one of each UI control of the program that ManagerMain's scene does not
/// drive, made as ManagerScene makes its scene (objects named after the fields that hold them). The project's demo script
/// UIList3Example fills the lists; ControlsMain, the scene's GUIMainBase, gives the controls what they reach through it (key
/// combinations, dialogs, logger). A tab (tabs/listsTab...) opens each window: lists, tree, text, input, dialogs, values, buttons;
/// the log window stays open. The demo buttons open the dialogs and log what the controls report.
/// </summary>
public static partial class ControlsScene
{
	/// <summary>
	/// The order fixes the window indexes used below: windows[0] is "lists", windows[6] is
	/// "buttons".
	/// </summary>
	static readonly string[] _tabs = { "lists", "tree", "text", "input", "dialogs", "values", "buttons" };

	public static GameObject Build()
	{
		GameObject go = Begin("Controls");
		Transform root = go.transform;
		Transform prefabs = root.Find("prefabs");
		Transform cam = Managers(root);
		cam.GetComponent<Camera>().orthographic = true;
		_done.Add(On<Root3D>(root));
		ControlsMain main = On<ControlsMain>(root);
		main.applicationName = "Controls";
		MainWindows(main, root);
		// The prompt's editor is single-line; the multi-line one is in the text window.
		main.promptWindow.textEditor = Add<UITextEditor>(main.promptWindow, "textEditor");
		main.promptWindow.textEditor.multiline = false;
		// (the context menu places itself from its window root)
		WindowRoot menuRoot = Add<WindowRoot>(root, "menuRoot");
		Set(menuRoot, "_panel", On<UIPanel>(menuRoot));
		main.contextMenuWindow = Add<UIContextMenuWindow>(menuRoot, "contextMenuWindow");
		Window log = Opened(Add<Window>(root, "logWindow"));
		main.logger = Add<UILogger3>(log, "logger");
		// The logger keeps the last 6 lines.
		main.logger.maxLineCount = 6;
		UILogger2 logger2 = Add<UILogger2>(log, "logger2");
		logger2.window = log;
		logger2.uiCamera = cam.GetComponent<Camera>();

		// The tab group of the windows
		UITabButtonGroup tabs = On<UITabButtonGroup>(Opened(Add<Window>(root, "tabs")));
		tabs.window = tabs.GetComponent<Window>();
		tabs.defaultTabIndex = 0;
		Window[] windows = new Window[_tabs.Length];
		string[] names = new string[_tabs.Length], texts = new string[_tabs.Length];
		for (int i = 0; i < _tabs.Length; ++i)
		{
			windows[i] = Add<Window>(root, _tabs[i] + "Window");
			names[i] = _tabs[i] + "Tab";
			// "lists" becomes "Lists".
			texts[i] = char.ToUpperInvariant(_tabs[i][0]) + _tabs[i].Substring(1);
		}
		Tabs(tabs, tabs.transform, names, texts, windows);

		Lists(windows[0]);
		Tree(windows[1], prefabs);
		Text(windows[2]);
		Inputs(windows[3]);
		Dialogs(windows[4], main);
		Values(windows[5]);
		ButtonsAndTabs(windows[6]);

		// The parts come after the tab windows and before Finish, so Finish covers them too.
		AddParts(root);
		Finish(go, cam);
		// the inputs print with a font (as the prefabs' labels have one)
		UIFont font = On<UIFont>(New(root, "font"));
		foreach (UIInput input in root.GetComponentsInChildren<UIInput>(true))
			input.label.font = font;
		return go;
	}

	static partial void AddParts(Transform root);

	// A list with Shift/Ctrl and dual picks, copy and sort; a list inserting what is pasted, dragged to reorder, with undo and
	// redo; a slave list of the first. UIList3Example fills the three.
	static void Lists(Window window)
	{
		Type L = typeof(UILabel);
		Type[] columns = { L, L, L };
		UIList3 list = List(window.transform, "list", columns);
		list.useMultiPicker = list.useDualPicker = list.useCopyPaste = list.useKeyFocus = true;
		// Each list's copies carry its own format name.
		list.copiedFormat = "list";
		UIInsertList insertList = (UIInsertList)List(window.transform, "insertList", columns, typeof(UIInsertList));
		insertList.useMultiPicker = insertList.useCopyPaste = insertList.useKeyFocus = insertList.useDragdropOrScroll = true;
		insertList.copiedFormat = "insertList";
		Set(insertList, "_undoButton", Add<UICommonButton>(window, "undoButton"));
		Set(insertList, "_redoButton", Add<UICommonButton>(window, "redoButton"));
		UISlaveList slaveList = (UISlaveList)List(window.transform, "slaveList", columns, typeof(UISlaveList));
		// The slave follows the first list.
		slaveList.master = list;
		slaveList.useKeyFocus = true;
		// The example gets the three lists in this order.
		Add<UIList3Example>(window, "example").lists = new UIList3[] { list, insertList, slaveList };
		foreach (UIList3 l in new[] { list, insertList, slaveList })
		{
			l.background.transform.localScale = new Vector3(400f, 120f, 1f);
			On<UIItemsRootBackground>(l.background).itemsRootControl = l;
		}

		// a header button sorting the first list by its first column, descending then ascending
		UICommonButton sort = Add<UICommonButton>(window, "sortButton");
		bool descending = false;
		// The flag is flipped before use, so the first click sorts descending, the second
		// ascending.
		sort.onClick = () =>
		{
			descending = !descending;
			list.Sort(descending ? SortOrder.DesendingInt : SortOrder.AscendingInt, 0);
			list.UpdateItems();
		};
		_texts["sortButton"] = "Sort";
		_texts["undoButton"] = "Undo";
		_texts["redoButton"] = "Redo";
	}

	// A tree loaded by its button (rows fold by double-click; a pick takes the node's children).
	static void Tree(Window window, Transform prefabs)
	{
		Transform t = New(window.transform, "tree");
		UITree tree = (UITree)On(t, typeof(UITree));
		// The panel on t is used if there is one; otherwise one is added.
		tree.panel = t.GetComponent<UIPanel>() ?? On<UIPanel>(t);
		tree.background = Add<UISprite>(t, "background");
		tree.background.transform.localScale = new Vector3(400f, 300f, 1f);
		tree.useDragdropOrScroll = true;
		UITreeItem row = Add<UITreeItem>(prefabs, "treeItem");
		// The row's collider matches the tree's 400-wide background.
		row.GetComponent<BoxCollider>().size = new Vector3(400f, 30f, 0f);
		row.background = Add<UISprite>(row, "background");
		// One column, matching the single attribute each Row holds.
		Set(row, "_attributes", new CachedComponentBase[] { Add<UILabel>(row, "column0") });
		tree.listItemPrefab = row.gameObject;
		UICommonButton load = Add<UICommonButton>(window, "loadButton");
		_texts["loadButton"] = "Load";
		load.onClick = () =>
		{
			// The tree is cleared before reloading, so a second click does not stack a second
			// copy.
			if (tree.RootNode != null)
				tree.Clear();
			NTree<DataListItem> top = new NTree<DataListItem>(Row("Robot"));
			NTree<DataListItem> arm = top.AddChild(Row("Arm"));
			arm.AddChild(Row("Shoulder"));
			arm.AddChild(Row("Elbow"));
			// Robot holds Arm (Shoulder, Elbow) and Leg (Knee).
			top.AddChild(Row("Leg")).AddChild(Row("Knee"));
			tree.Load(top);
		};
	}

	static DataListItem Row(string name)
	{
		DataListItem data = new DataListItem(1);
		data.attributes[0] = name;
		return data;
	}

	// A multi-line editor and a viewer of a long text (the prompt window has the single-line editor).
	static void Text(Window window)
	{
		UITextEditor editor = Add<UITextEditor>(window, "multiLineEditor");
		editor.maxLength = 200;
		editor.wordWrap = true;
		UITextViewer viewer = Add<UITextViewer>(window, "textViewer");
		viewer.background = Add<UISprite>(viewer, "background");
		viewer.background.transform.localScale = new Vector3(300f, 100f, 1f);
		On<UITextViewerBackground>(viewer.background).textViewer = viewer;
		viewer.label = Add<UILabel>(viewer, "label");
		viewer.label.transform.localScale = new Vector3(20f, 20f, 1f);
		// The text wraps at 300, the width of the viewer's background.
		viewer.label.lineWidth = 300;
		viewer.label.text = "The viewer wraps this long text to its width and scrolls it with the wheel or a drag: "
			+ "DYNAMIXEL servos keep their settings in a control table, EEPROM for what stays after power off, RAM for the rest. "
			+ "R+ Manager reads the table, shows each item and writes what you change.";
	}

	// A text input and a numeric one (Enter submits, Escape cancels; both logged).
	static void Inputs(Window window)
	{
		foreach (UIInput input in new[] { Add<UIInput>(window, "input"), Add<UINumericInput>(window, "numericInput") })
		{
			// The lambdas below report this input's name.
			UIInput i = input;
			i.onSubmit = s => ControlsMain.Show(i.name + " submitted: " + s);
			i.onCancel = s => ControlsMain.Show(i.name + " canceled: " + s);
		}
	}

	// Buttons opening the file window (open, save), a context menu, radio buttons, a value input, a prompt, a toast, a progress.
	static void Dialogs(Window window, ControlsMain main)
	{
		Transform root = main.transform;
		UIFileWindow files = main.fileWindow;
		Button(window, "openFileButton", "Open...", () =>
		{
			// Open filters by ".xml" with its icon; save sets the filter without icons.
			files.SetFileEndsWith(new[] { ".xml" });
			files.SetFileIcons(new[] { "Icon_XML" });
			files.SetSaveOrOpen(false);
			files.SetOkAction(() => ControlsMain.Show("open " + files.CurrentOpenPath));
			files.Open();
		});
		Button(window, "saveFileButton", "Save...", () =>
		{
			files.SetFileEndsWith(new[] { ".xml" });
			files.SetSaveOrOpen(true);
			files.SetOkAction(() => ControlsMain.Show("save " + files.CurrentSavePath));
			files.Open();
		});
		Button(window, "contextMenuButton", "Menu", () =>
		{
			main.contextMenuWindow.SetMenu(new[] {
				new UIContextMenuWindow.Menu("Copy", "Ctrl+C", () => ControlsMain.Show("menu Copy")),
				new UIContextMenuWindow.Menu("Paste", "Ctrl+V", null, true),
				new UIContextMenuWindow.Menu("Delete", "Del", () => ControlsMain.Show("menu Delete")) });
			main.contextMenuWindow.Open();
		});
		UIRadioButtonWindow radio = Buttons(Add<UIRadioButtonWindow>(root, "radioWindow"), true, true);
		radio.radioButtons = new List<UIToggleButton>();
		string[] sizes = { "Small", "Medium", "Large" };
		for (int i = 0; i < sizes.Length; ++i)
		{
			// The for variable is shared by every lambda; without k each would read 3 and index
			// past sizes.
			int k = i;
			UIToggleButton button = Add<UIToggleButton>(radio, "radioButtons" + i);
			button.onCheck = on => { if (on) ControlsMain.Show("radio " + sizes[k]); };
			_texts["radioButtons" + i] = sizes[i];
			radio.radioButtons.Add(button);
		}
		// The dialog is opened before its value is set to the first choice.
		Button(window, "radioButton", "Size", () => { radio.Open(); radio.SetValue(0); });
		UIValueInputWindow value = Add<UIValueInputWindow>(root, "valueInputWindow");
		value.numericInput = Add<UINumericInput>(value, "numericInput");
		value.numericInput.onSubmit = s => ControlsMain.Show("value " + s);
		// Opened, then started at 42.
		Button(window, "valueInputButton", "Value", () => { value.Open(); value.Initialize(42); });
		Button(window, "promptButton", "Name", () =>
		{
			main.promptWindow.onOK = () => ControlsMain.Show("prompt " + main.promptWindow.textEditor.Text);
			main.promptWindow.Open();
			// The text and editor are set after Open.
			main.promptWindow.textViewer.Text = "Type a name";
			main.promptWindow.textEditor.SetText(string.Empty);
		});
		Add<UIToastWindow>(root, "toastWindow");
		Button(window, "toastButton", "Toast", () => UIToastWindow.MakeToast(UnityEngine.Color.green, "Notice", "Saved", 1f));
		Button(window, "progressButton", "Progress", () =>
		{
			main.progressWindow.SetText("Working", "Please wait");
			main.progressWindow.Open();
			// The progress window closes itself after 1 s.
			new CoroutineRunner(main).AddDelay(1f).Add(main.progressWindow.Close).RunCoroutine();
		});
	}

	// The angle slider with its buttons, the round slider, the value controller with its step buttons.
	static void Values(Window window)
	{
		UIAngleSlider angle = Add<UIAngleSlider>(window, "angleSlider");
		Button(window, "centerButton", "Center", angle.SetCenter);
		Button(window, "plus90Button", "+90", angle.SetPositive90);
		Button(window, "minus90Button", "-90", angle.SetNegative90);
		Button(window, "minButton", "Min", angle.SetMin);
		Button(window, "maxButton", "Max", angle.SetMax);
		UIToggleButton bits = Add<UIToggleButton>(window, "bitsButton");
		bits.autoChangeState = true;
		// Checked means SetExpressionType(false).
		bits.onCheck = on => angle.SetExpressionType(!on);
		_texts["bitsButton"] = "Bits";
		UISliderRound round = Add<UISliderRound>(window, "sliderRound");
		// Two decimals: 12.345 shows "12.35".
		round.onValueChange = v => round.numericInput.text = v.ToString("0.00");
		UIValueController controller = Add<UIValueController>(window, "valueController");
		// 0 to 100 in steps of 0.5, 201 values, shown as "50.0" with "mm" at the start.
		controller.CtrlValue = new UIValueController.ControlValue { min = 0, max = 100, stepSize = 0.5, format = "0.0", measure = "mm" };
		controller.CtrlValue.Value = 50;
		// The input's submit goes to the controller's OnSubmit by event receiver and function
		// name.
		UINumericInput typed = Add<UINumericInput>(controller, "_input");
		Set(controller, "_input", typed);
		typed.eventReceiver = controller.gameObject;
		typed.functionName = "OnSubmit";
		UICommonButton up = Button(window, "increaseButton", "+", null), down = Button(window, "decreaseButton", "-", null);
		// Each button's press and release go to the controller's matching pair.
		up.onPressDown = controller.PressIncreaseButton;
		up.onPressUp = controller.ReleaseIncreaseButton;
		down.onPressDown = controller.PressDecreaseButton;
		down.onPressUp = controller.ReleaseDecreaseButton;
	}

	// A fold-up tab group switching a tab window group, a select button, a toggle, local buttons forwarding to a root button, a tooltip.
	static void ButtonsAndTabs(Window window)
	{
		Window foldWindow = Add<Window>(window, "foldUpTabs");
		UIFoldUpTabButtonGroup fold = On<UIFoldUpTabButtonGroup>(foldWindow);
		fold.window = foldWindow;
		UITabWindowGroup pages = On<UITabWindowGroup>(Add<Window>(window, "pages"));
		pages.window = pages.GetComponent<Window>();
		Window[] folds = new Window[2];
		for (int i = 0; i < 2; ++i)
		{
			folds[i] = Add<Window>(window, "fold" + i);
			folds[i].titleText = Add<UILabel>(folds[i], "titleText");
			folds[i].titleText.text = "Folding part " + (i + 1);
			Window page = Add<Window>(pages, "tabWindowList" + i);
			page.titleText = Add<UILabel>(page, "titleText");
			page.titleText.text = "Page " + (i + 1);
			pages.tabWindowList.Add(page);
		}
		Tabs(fold, foldWindow.transform, new[] { "foldTab0", "foldTab1" }, new[] { "Part 1", "Part 2" }, folds);
		// A negative index, no tab, leaves the pages as they are.
		fold.onTab = i => { if (i >= 0) pages.Tab(i); };
		UISelectButton select = Add<UISelectButton>(window, "selectButton");
		select.onSelect = s => ControlsMain.Show("select " + s);
		_texts["selectButton"] = "Select";
		UIToggleButton toggle = Add<UIToggleButton>(window, "toggleButton");
		toggle.autoChangeState = true;
		toggle.onCheck = on => ControlsMain.Show("toggle " + (on ? "on" : "off"));
		_texts["toggleButton"] = "Toggle";
		UICommonButton rootButton = Button(window, "rootButton", "Root", () => ControlsMain.Show("root clicked"));
		rootButton.onPressDown = () => ControlsMain.Show("root pressed");
		UILocalButton press = Add<UILocalButton>(window, "pressLocalButton"), hover = Add<UILocalButton>(window, "hoverLocalButton");
		// Both forward to rootButton: one only presses, the other only hovers.
		press.rootButton = hover.rootButton = rootButton;
		press.eventMask = EventMask.Press;
		hover.eventMask = EventMask.Hover;
		Button(window, "tooltipButton", "Tip", null).tooltipText = "A tooltip";
	}

	/// <summary>
	/// The label text is registered under the button's name in _texts.
	/// </summary>
	static UICommonButton Button(Window window, string name, string text, Action onClick)
	{
		UICommonButton button = Add<UICommonButton>(window, name);
		button.onClick = onClick;
		_texts[name] = text;
		return button;
	}

	static Window Opened(Window window)
	{
		Set(window, "_isOpened", true);
		return window;
	}
}

/// <summary>The Controls scene's GUIMainBase (ManagerMain's part for these controls): no windows of its own, the demo's log.</summary>
public class ControlsMain : GUIMainBase
{
	/// <summary>
	/// No windows of its own to make or load.
	/// </summary>
	protected override void OnAwakeEvent() { }
	protected override void OnLoadUI() { }

	// What a control reported, in both loggers.
	public static void Show(string message)
	{
		// Every report goes to both loggers.
		SingletonBase<UILogger3>.Instance.Log(Color.white, "Demo", message);
		UILogger2.Log(message);
	}
}
