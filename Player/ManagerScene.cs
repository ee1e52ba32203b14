using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// ManagerMain's main scene, made in code as Unity makes it when it loads the scene: the objects that the
/// scripts reach, each named after the field that holds it (arrays: field0, field1...), every serialized
/// field set (empty arrays, lists and strings as Unity's deserializer leaves them), then the root activated,
/// so that Awake runs with everything set. A closed window has its children inactive, as saved.
/// </summary>
public static class ManagerScene
{
	const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// Fields left empty: set by the code at run time, optional, or set here by hand.
	static readonly HashSet<string> _leftEmpty = new HashSet<string> { "UIControlBase.window", "UIControlBase.prev", "UIControlBase.next",
		"SubWindowBase.parentWindow", "SubWindowBase.tutorialWindow", "MainWindowBase.tutorialWindow", "UIStateButton.colorController", "Window.dim",
		"Window.okButton", "Window.cancelButton", "UITabButton2.targetWindow", "UITabButton2.tabGroup", "UIItemBase.itemsRootControl",
		"ScreenResolution.blockWindow", "UITextEditor.resizableGroup" };
	static readonly Dictionary<string, int> _counts = new Dictionary<string, int> { { "baudrateButtons", 9 }, { "toggleButtonList", 8 } };
	internal static readonly Dictionary<string, string> _texts = new Dictionary<string, string> {
		{ "okButton", "OK" }, { "cancelButton", "Cancel" }, { "firmwareInfoButton1", "Firmware Information" }, { "firmwareInfoButton2", "Firmware Information" },
		{ "firmwareInfoButton3", "Firmware Information" }, { "managementButton", "Update & Test" }, { "recoveryButton", "Firmware Recovery" },
		{ "selfChecklistButton", "Self Checklist" }, { "calibrationButton", "Calibration" }, { "educationKitButton", "Education Kit" },
		{ "dynamixelPlatformButton", "DYNAMIXEL Platform" }, { "allProductButton", "All" }, { "settingButton", "Setting" }, { "aboutButton", "About" },
		{ "hotkeys", "Hotkeys" }, { "homepageButton", "Homepage" }, { "supportButton", "Support" }, { "searchButton", "Search" },
		{ "torqueOnOffButton", "Torque On" }, { "factoryResetButton", "Factory Reset" }, { "rebootButton", "Reboot" }, { "refresh", "Refresh" },
		{ "autoSearch", "Auto Search" }, { "basicOption", "Basic" }, { "advancedOption", "Advanced" }, { "customOption", "Custom" }, { "saveButton", "Save" },
		{ "resetButton", "Reset" }, { "degreeZeroButton", "0°" }, { "degreePlus90Button", "+90°" }, { "degreeMinus90Button", "-90°" }, { "cwButton", "CW" }, { "ccwButton", "CCW" } };

	static List<Component> _made;
	internal static HashSet<Component> _done;
	static Transform _prefabs;

	public static GameObject Build()
	{
		GameObject go = Begin("ManagerMain");
		Transform root = go.transform;

		// The managers wake first (as the project's script execution order has it), ManagerMain last.
		Transform cam = Managers(root);
		Products(On<ManagerDataBase>(root));
		PlatformPluginsManager plugins = On<PlatformPluginsManager>(root);
		On<UpdateCheck>(root);
		_done.Add(On<Root3D>(root));
		Shortcut shortcut = On<Shortcut>(root);
		shortcut.shortcutName = "mainTab";
		ManagerMain main = On<ManagerMain>(root);
		main.applicationName = "R+ Manager 2.0 Light";
		MainWindows(main, root);
		main.contextMenuWindow = Add<UIContextMenuWindow>(root, "contextMenuWindow");
		// messages: a toast (no logger: ManagerMain's long notices, which a logger drops, must show)
		Add<UIToastWindow>(root, "toastWindow");

		// ManagerMain's windows: the top frame, the main tab (Home, Manager, Terminal) and its windows
		main.topWindow = Add<TopFrameWindow>(root, "topWindow");
		Set(main.topWindow, "_isOpened", true);
		main.homeWindow = Add<HomeWindow>(root, "homeWindow");
		Set(main.homeWindow, "_isOpened", true);
		main.managingWindow = Add<ManagingWindow>(root, "managingWindow");
		main.terminalWindow = Add<TerminalWindow>(root, "terminalWindow");
		main.mainTab = Add<UITabButtonGroup>(main.topWindow, "mainTab"); // the tabs are in the top frame
		main.mainTab.defaultTabIndex = 0;
		Tabs(main.mainTab, main.mainTab.transform, new[] { "tabList0", "tabList1", "tabList2" }, new[] { "Home", "Manager", "Terminal" },
			main.homeWindow, main.managingWindow, main.terminalWindow);
		main.mainTab.tabList[1].IsEnabled = false;
		List<Shortcut.Unit> units = new List<Shortcut.Unit>();
		for (int i = 0; i < 3; ++i)
		{
			UILabel key = Add<UILabel>(main.mainTab.tabList[i], "shortcut");
			key.text = "F" + (i + 1);
			On<UIShortcutLabel>(key);
			units.Add(new Shortcut.Unit { key = KeyCode.F1 + i, keyOption = KeyOption.Down, combineOption = KeyCombine.None, button = main.mainTab.tabList[i] });
		}
		units.Add(new Shortcut.Unit { key = KeyCode.Q, keyOption = KeyOption.Down, combineOption = KeyCombine.Ctrl, target = go, functionName = "OnClickQuit" });
		shortcut.units = units.ToArray();

		// Home: the product tabs (education kits, DYNAMIXEL platform, all) and the setting and about tabs
		HomeWindow home = main.homeWindow;
		home.eductionKitWindow = Buttons(Add<EducationKitWindow>(home, "eductionKitWindow"), true, false);
		home.dynamixelPlatformWindow = Buttons(Add<DynamixelPlatformWindow>(home, "dynamixelPlatformWindow"), true, false);
		home.allProductWindow = Buttons(Add<AllProductWindow>(home, "allProductWindow"), true, false);
		SettingWindow setting = Buttons(Add<SettingWindow>(home, "settingWindow"), false, true);
		setting.hotkeys = Add<UIToggleButton>(setting, "hotkeys");
		setting.hotkeys.autoChangeState = true;
		AboutWindow about = Buttons(Add<AboutWindow>(home, "aboutWindow"), false, true);
		UITabButtonGroup group = On<UITabButtonGroup>(Add<Window>(home, "tabGroup"));
		group.defaultTabIndex = 0;
		Tabs(group, home.transform, new[] { "educationKitButton", "dynamixelPlatformButton", "allProductButton", "settingButton", "aboutButton" }, null,
			home.eductionKitWindow, home.dynamixelPlatformWindow, home.allProductWindow, setting, about);
		home.educationKitButton = group.tabList[0];
		home.dynamixelPlatformButton = group.tabList[1];
		home.allProductButton = group.tabList[2];

		// Manager: the function buttons, the dialog of the functions' steps and the control table
		ManagingWindow managing = main.managingWindow;
		// (under a group: the window's Open must not show again the buttons that the product's functions hide)
		Transform functions = New(managing.transform, "functionButtons");
		managing.managementButton = Add<UICommonButton>(functions, "managementButton");
		managing.recoveryButton = Add<UICommonButton>(functions, "recoveryButton");
		managing.selfChecklistButton = Add<UICommonButton>(functions, "selfChecklistButton");
		managing.calibrationButton = Add<UICommonButton>(functions, "calibrationButton");
		managing.functionPositions = new[] { new Vector3(-300, 0, 0), new Vector3(-100, 0, 0), new Vector3(100, 0, 0), new Vector3(300, 0, 0) };
		managing.dialogFrameWindow = Buttons(Add<DialogRootWindow>(managing, "dialogFrameWindow"), false, true);
		managing.controlTableWindow = managing.dialogFrameWindow.controlTableWindow = Buttons(Add<ControlTableWindow>(managing, "controlTableWindow"), false, true);
		plugins.portWindow = managing.dialogFrameWindow.portWindow = Add<DialogPortWindow>(managing.dialogFrameWindow, "portWindow");
		DialogMessageWindow message = managing.dialogFrameWindow.messageWindow = Add<DialogMessageWindow>(managing.dialogFrameWindow, "messageWindow");
		message.noticeGroup = New(message.transform, "noticeGroup").gameObject;
		message.noticeLabel = Add<UILabel>(message.noticeGroup.transform, "noticeLabel"); // the notice blinks with its group
		ControlTableWindow table = managing.controlTableWindow;
		table.colorEEPROM = new Color(1f, 0.6f, 0.2f, 1f);
		table.colorRAM = new Color(0.2f, 0.6f, 1f, 1f);
		table.colorReadOnly = new Color(0.5f, 0.5f, 0.5f, 1f);
		table.colorReadWrite = Color.white;
		table.controlBackground = Add<UISprite>(table, "controlBackground");
		On<BoxCollider>(table.controlBackground);
		table.selectionWindow = Buttons(Add<SelectionWindow>(table, "selectionWindow"), true, true);
		table.controlTabGroup = Add<UITabWindowGroup>(table, "controlTabGroup");
		string[] uiTypes = Enum.GetNames(typeof(UiType));
		for (int i = 0; i < uiTypes.Length; ++i)
		{
			// UiType "StateOperation" is the OperationStateWindow tab
			string kind = uiTypes[i].EndsWith("Operation") ? "Operation" : "View";
			Type type = typeof(ControlWindow).Assembly.GetType(kind + uiTypes[i].Substring(0, uiTypes[i].Length - kind.Length) + "Window");
			table.controlTabGroup.tabWindowList.Add((Window)Add(table.controlTabGroup.transform, "tabWindowList" + i, type));
		}

		// the keys (Inspector data): lists and the windows' OK buttons take the key focus, Tab going from OK to Cancel and back
		// (not Cancel: a dialog opening with its Cancel focused would not focus its Next)
		Finish(go, cam, c =>
		{
			Window w = c as Window;
			if (c is UIItemsRootControl)
				((UIControlBase)c).useKeyFocus = true;
			if (w != null && w.okButton != null)
				w.okButton.useKeyFocus = true;
			if (w != null && w.okButton != null && w.cancelButton != null)
			{
				w.okButton.next = w.okButton.prev = w.cancelButton;
				w.cancelButton.next = w.cancelButton.prev = w.okButton;
			}
			// a value field sends its controller what is typed; the control table's show whole numbers and step by one
			if (c is UIValueController)
			{
				UIInput typed = c.transform.Find("_input").GetComponent<UIInput>();
				typed.eventReceiver = c.gameObject;
				typed.functionName = "OnSubmit";
			}
			if (c is UIToggleButton && c.transform.parent.GetComponent<OperationWindow>() != null)
				((UIToggleButton)c).autoChangeState = true; // a flag's bits, a speed's CW/CCW: a click turns them on or off
			if (c is UIValueController && c.transform.parent.GetComponent<ControlWindow>() != null)
			{
				((UIValueController)c).CtrlValue.format = "0";
				((UIValueController)c).CtrlValue.stepSize = 1;
			}
		});
		// the inputs print with a font (as the prefabs' labels have one)
		UIFont font = On<UIFont>(New(root, "font"));
		foreach (UIInput input in root.GetComponentsInChildren<UIInput>(true))
			input.label.font = font;
		return go;
	}

	// A scene's root, inactive, with its (inactive) holder of list row prefabs.
	internal static GameObject Begin(string name)
	{
		_made = new List<Component>();
		_done = new HashSet<Component>();
		GameObject go = new GameObject(name);
		go.SetActive(false);
		_prefabs = New(go.transform, "prefabs");
		_prefabs.gameObject.SetActive(false);
		return go;
	}

	// Everything the scripts reach from here, then the references that the editor sets; then the root activated.
	// The UI's root, camera and the managers every scene's UI reaches; returns the camera.
	internal static Transform Managers(Transform root)
	{
		UIRoot uiRoot = On<UIRoot>(root);
		uiRoot.automatic = false;
		uiRoot.manualHeight = 768;
		On<AudioSource>(root);
		On<UIAudioManager>(root);
		On<RealDeltaTime>(root);
		On<Localization>(root);
		On<ViewPortRoot>(root).mainViewPortIndex = -1;
		ScreenResolution screen = On<ScreenResolution>(root);
		screen.fpsView = false;
		screen.rootUI = uiRoot;
		Transform cam = New(root, "camera");
		On<Camera>(cam);
		screen.cameraUI = On<UICamera>(cam);
		return cam;
	}

	// GUIMainBase's pool and windows (dim, progress, confirm, message, prompt, file).
	internal static void MainWindows(GUIMainBase main, Transform root)
	{
		main.poolRoot = New(root, "poolRoot");
		main.dimWindow = Add<Window>(root, "dimWindow");
		main.progressWindow = Add<UIProgressWindow>(root, "progressWindow");
		main.confirmWindow = Buttons(Add<UIConfirmWindow>(root, "confirmWindow"), true, true);
		main.messageWindow = Buttons(Add<UIConfirmWindow>(root, "messageWindow"), true, false);
		main.promptWindow = Buttons(Add<UIPromptWindow>(root, "promptWindow"), true, true);
		main.fileWindow = Buttons(Add<UIFileWindow>(root, "fileWindow"), true, true);
	}

	internal static void Finish(GameObject go, Transform cam, Action<Component> inspector = null)
	{
		for (int i = 0; i < _made.Count; ++i)
			Fill(_made[i]);
		foreach (Component c in _made)
		{
			UIControlBase control = c as UIControlBase;
			if (control != null && control.window == null)
				control.window = Window.FindWindow(control.transform);
			if (c is UITextEditor)
				((UITextEditor)c).uiCamera = cam.GetComponent<Camera>();
			Window window = c as Window;
			if (window != null && !window.IsOpened)
				for (int k = 0; k < window.transform.childCount; ++k)
					window.transform.GetChild(k).gameObject.SetActive(false);
			if (inspector != null)
				inspector(c);
		}

		go.SetActive(true);
	}

	// The product lists of the Inspector: names as the device descriptions (src/ExternalXml) name them.
	static void Products(ManagerDataBase data)
	{
		FunctionMask update = FunctionMask.ManagementAndTest | FunctionMask.Recovery;
		data.educationKitData.Add(Kit("NORSALIO MINI", update, "OpenCM9.04", "XL-320"));
		data.dynamixelPlatformData.Add(Kit("DYNAMIXEL Series (2.0)", update, "XL-320", "XL430-W250", "XM430-W350"));
		data.dynamixelPlatformData.Add(Kit("DYNAMIXEL Series (1.0)", FunctionMask.ManagementAndTest, "AX-12A"));
		string[] names = { "All", "OpenCM9.04", "XL-320", "XL430-W250", "XM430-W350", "AX-12A" };
		for (int i = 0; i < names.Length; ++i)
		{
			ProductData p = new ProductData { order = i, name = names[i], functionMask = i == 0 ? FunctionMask.ManagementAndTest : update };
			p.descriptionImage = Image(names[i]);
			p.connectionImage = Image(names[i] + " connection");
			data.allProductData.Add(p);
		}
	}

	static KitData Kit(string name, FunctionMask mask, params string[] products)
	{
		KitData kit = new KitData { name = name, functionMask = mask, products = new List<string>(products) };
		kit.colorLogo = Image(name + " logo");
		kit.whiteLogo = Image(name + " white logo");
		kit.descriptionImage = Image(name);
		kit.connectionImage = Image(name + " connection");
		return kit;
	}

	// A placeholder picture.
	static Texture2D Image(string name)
	{
		Texture2D image = new Texture2D(4, 3, TextureFormat.ARGB32, false);
		image.name = name;
		return image;
	}

	// The columns (widget types) of a list's rows: those that its code fills.
	static Type[] Columns(Component owner, string list)
	{
		Type L = typeof(UILabel);
		if (owner is EducationKitWindow || owner is DynamixelPlatformWindow) return new[] { typeof(UITexture), typeof(UITexture) };
		if (owner is ControlTableWindow || owner is SelectionWindow)
		{
			Type[] cols = new Type[(int)ControlTableWindow.E.Size];
			cols[(int)ControlTableWindow.E.Id] = L;
			if (list != "baudrateList" && list != "list") cols[(int)ControlTableWindow.E.Name] = L;
			if (list == "controlItemList")
			{
				cols[(int)ControlTableWindow.E.Value] = L;
				cols[(int)ControlTableWindow.E.Memory] = cols[(int)ControlTableWindow.E.RW] = typeof(UISprite);
				cols[(int)ControlTableWindow.E.Ui] = typeof(UICommonButton);
			}
			return cols;
		}
		if (owner is UILogger3) return new[] { L, L, L };
		if (owner is UIFileWindow) return new[] { typeof(UISprite), L };
		if (owner is DialogPortWindow || owner is UIContextMenuWindow) return new[] { L, L };
		return new[] { L };
	}

	// A list: its panel, background, rows root, boundaries and the row prefab with its columns.
	internal static UIList3 List(Transform parent, string name, Type[] columns, Type type = null)
	{
		Transform t = New(parent, name);
		UIList3 list = (UIList3)On(t, type ?? typeof(UIList3));
		_done.Add(list);
		list.panel = t.GetComponent<UIPanel>() ?? On<UIPanel>(t);
		list.background = Add<UISprite>(t, "background");
		list.background.transform.localScale = new Vector3(400f, 300f, 1f);
		list.itemsRoot = New(t, "itemsRoot");
		list.boundary1 = New(t, "boundary1");
		list.boundary2 = New(t, "boundary2");
		UIListItem3 row = Add<UIListItem3>(_prefabs, name + "Item");
		_done.Add(row);
		row.GetComponent<BoxCollider>().size = new Vector3(400f, 30f, 0f);
		row.background = Add<UISprite>(row, "background");
		row.background.transform.localScale = new Vector3(400f, 30f, 1f);
		CachedComponentBase[] cells = new CachedComponentBase[columns.Length];
		for (int i = 0; i < columns.Length; ++i)
			if (columns[i] != null)
				cells[i] = (CachedComponentBase)Add(row.transform, "column" + i, columns[i]);
		Set(row, "_attributes", cells);
		list.listItemPrefab = row.gameObject;
		return list;
	}

	// The window's OK and Cancel buttons.
	internal static T Buttons<T>(T window, bool ok, bool cancel) where T : Window
	{
		if (ok) window.okButton = Add<UICommonButton>(window, "okButton");
		if (cancel) window.cancelButton = Add<UICommonButton>(window, "cancelButton");
		return window;
	}

	// Tab buttons (under parent) of a tab group, each opening its window.
	internal static void Tabs(UITabButtonGroup group, Transform parent, string[] names, string[] texts, params Window[] windows)
	{
		for (int i = 0; i < names.Length; ++i)
		{
			UITabButton2 tab = Add<UITabButton2>(parent, names[i]);
			tab.tabGroup = group;
			tab.targetWindow = windows[i];
			if (texts != null)
				_texts[names[i]] = texts[i];
			group.tabList.Add(tab);
		}
	}

	// Gives each empty reference of the component the object it implies: a child named after the field.
	static void Fill(Component c)
	{
		if (_done.Contains(c))
			return;
		foreach (FieldInfo f in Serialized(c.GetType()))
		{
			object value = f.GetValue(c);
			IList many = value as IList;
			int count;
			if (many != null || value != null || _leftEmpty.Contains(f.DeclaringType.Name + "." + f.Name))
			{
				if (many != null && many.Count == 0 && _counts.TryGetValue(f.Name, out count))
				{
					Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
					IList made = f.FieldType.IsArray ? Array.CreateInstance(element, count) : many;
					for (int i = 0; i < count; ++i)
					{
						Component item = Add(c.transform, f.Name + i, element);
						if (made.IsFixedSize) made[i] = item;
						else made.Add(item);
					}
					f.SetValue(c, made);
				}
				continue;
			}
			Type type = f.FieldType;
			if (type == typeof(GameObject))
				f.SetValue(c, New(c.transform, f.Name).gameObject);
			else if (type == typeof(Transform))
				f.SetValue(c, New(c.transform, f.Name));
			else if (type == typeof(UIList3))
				f.SetValue(c, List(c.transform, f.Name, Columns(c, f.Name)));
			else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(ManagerMain).Assembly && !type.IsAbstract
				&& type != typeof(UIFont) && type != typeof(UICamera) && type != typeof(UIRoot) && !IsSingleton(type))
				f.SetValue(c, Add(c.transform, f.Name, type));
		}
		UIStateButton button = c as UIStateButton;
		string text;
		if (button != null && button.label != null && _texts.TryGetValue(c.name, out text))
			button.label.text = text;
		if (button != null && c.name.StartsWith("baudrateButtons"))
			button.label.text = Enum.GetName(typeof(BaudrateV2Type), int.Parse(c.name.Substring("baudrateButtons".Length)));
		if (c is UIToggleButton && c.transform.parent.GetComponent<DialogBaudrateWindow>() != null)
			((UIToggleButton)c).autoChangeState = true; // the baud rate step's options and rates: a click turns them on or off
	}

	static bool IsSingleton(Type type)
	{
		for (; type != null; type = type.BaseType)
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(SingletonBase<>))
				return true;
		return false;
	}

	// The fields that Unity serializes: public or [SerializeField], not static, readonly, [NonSerialized] or delegates.
	static IEnumerable<FieldInfo> Serialized(Type type)
	{
		for (; type != null && type.Assembly != typeof(Component).Assembly; type = type.BaseType)
			foreach (FieldInfo f in type.GetFields(Declared))
				if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
					&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
					yield return f;
	}

	// What Unity's deserializer leaves in fields the scene does not set: empty strings, arrays and lists, new serializable objects.
	static void Defaults(Component c)
	{
		foreach (FieldInfo f in Serialized(c.GetType()))
		{
			if (f.GetValue(c) != null)
				continue;
			Type type = f.FieldType;
			if (type == typeof(string))
				f.SetValue(c, string.Empty);
			else if (type.IsArray)
				f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0));
			else if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !type.IsAbstract
				&& (type.IsDefined(typeof(SerializableAttribute), false) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
				&& type.GetConstructor(Type.EmptyTypes) != null)
				f.SetValue(c, Activator.CreateInstance(type));
		}
	}

	internal static void Set(object target, string field, object value)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo f = type.GetField(field, Declared);
			if (f != null)
			{
				f.SetValue(target, value);
				return;
			}
		}
	}

	internal static Transform New(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.transform;
	}

	internal static T Add<T>(Component parent, string name) where T : Component
	{
		return (T)Add(parent.transform, name, typeof(T));
	}

	// A child object named name with a component of the type (and a collider for what takes the pointer).
	internal static Component Add(Transform parent, string name, Type type)
	{
		if (typeof(UIList3).IsAssignableFrom(type))
			return List(parent, name, new[] { typeof(UILabel) }, type);
		Transform t = New(parent, name);
		if (type == typeof(Transform))
			return t;
		if (typeof(UIButtonBase).IsAssignableFrom(type))
			On<BoxCollider>(t).size = new Vector3(100f, 30f, 0f);
		return On(t, type);
	}

	internal static T On<T>(Component where) where T : Component
	{
		return (T)On(where.transform, typeof(T));
	}

	static readonly MethodInfo _addComponent = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

	internal static Component On(Transform where, Type type)
	{
		Component c = (Component)_addComponent.MakeGenericMethod(type).Invoke(where.gameObject, null);
		Defaults(c);
		_made.Add(c);
		return c;
	}
}
