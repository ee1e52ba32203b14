/*
 * Base dialog window. Open activates inactive children and opens some kinds among them. It pushes
 * the OK and cancel buttons onto shared static stacks, makes its dim current, selects itself
 * through the parent WindowRoot, and opens linked windows and cameras. Close sends Close to active
 * children and hides them, fires onClose only if open, and closes linked windows and cameras. OK
 * and Cancel close before their callbacks run, so a callback can reopen the window. The static dim
 * stack lets controls test whether they sit above the topmost active dim.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class Window : CachedComponentBase
{
	public bool fullScreen;
	public UISprite dim;
	public UISprite background;
	public UILabel titleText;
	public UICommonButton okButton;
	public UICommonButton cancelButton;
	public bool cancelListFocuser = false;
	public Window[] openWithWindows;
	public Window[] closeWithWindows;
	public Camera[] openWithCameras;
	public Camera[] closeWithCameras;

	public System.Action onOK;
	public System.Action onCancel;
	public System.Action onOpen;
	public System.Action onClose;

	/// <summary>
	/// Entries whose objects are inactive are dropped lazily by TrimDimWindow.
	/// </summary>
	public static DontOverlapStack<UISprite> dimStack = new DontOverlapStack<UISprite>();

	static Stack<UICommonButton> _okButtonStack = new Stack<UICommonButton>();
	static Stack<UICommonButton> _cancelButtonStack = new Stack<UICommonButton>();
	WindowRoot _root;

	public bool IsOpened { get { return _isOpened; } }
	public bool IsFocused { get { return (_FocusedWindow == this); } }

	[SerializeField]
	protected bool _isOpened;

	[SerializeField]
	[HideInInspector]
	bool _prevIsOpened;

	protected static Window _FocusedWindow
	{
		get;
		set;
	}

	#region static

	public static bool IsActiveDim()
	{
		TrimDimWindow();
		return dimStack.Current != null;
	}

	public static bool IsOverTheDim(UIControlBase control)
	{
		TrimDimWindow();
		// A control passes when no dim is active or its world z is below the dim's.
		return dimStack.Current == null || !dimStack.Current.CachedGameObject.activeInHierarchy || (dimStack.Current.CachedGameObject.activeInHierarchy && control.CachedTransform.position.z < dimStack.Current.CachedTransform.position.z);
	}

	public static void TrimDimWindow()
	{
		while (dimStack.Current != null && !dimStack.Current.CachedGameObject.activeInHierarchy)
		{
			dimStack.RemoveCurrent();
		}
	}

	/// <summary>
	/// Reading pops, so each read returns and removes the newest button.
	/// </summary>
	public static UICommonButton FocusedOkButton
	{
		get
		{
			if (_okButtonStack.Count > 0)
				return _okButtonStack.Pop();
			return null;
		}
		protected set
		{
			// A repeated button is moved to the top. Enumerating a stack yields top first and the
			// constructor pushes in order, hence Reverse. Example: top-first C,B,A, set B, filter
			// to C,A, reverse to A,C, rebuild with C on top, push: B,C,A.
			if (_okButtonStack.Contains(value))
				_okButtonStack = new Stack<UICommonButton>(_okButtonStack.Where(b => b != value).Reverse());
			_okButtonStack.Push(value);
		}
	}

	public static UICommonButton FocusedCancelButton
	{
		get
		{
			if (_cancelButtonStack.Count > 0)
				return _cancelButtonStack.Pop();
			return null;
		}
		protected set
		{
			if (_cancelButtonStack.Contains(value))
				_cancelButtonStack = new Stack<UICommonButton>(_cancelButtonStack.Where(b => b != value).Reverse());
			_cancelButtonStack.Push(value);
		}
	}

	#endregion

	/// <summary>
	/// Only the direct parent is searched; a found root is cached, and null comes back with a
	/// warning when there is no parent.
	/// </summary>
	public WindowRoot Root
	{
		get
		{
			if (_root == null)
			{
				if (CachedTransform.parent == null)
				{
					Debug.LogWarning(" Parent is null");
					return null;
				}

				_root = CachedTransform.parent.GetComponent<WindowRoot>();
			}
			return _root;
		}
	}

	protected virtual void Awake()
	{
		if (okButton != null)
			okButton.onClick += OK;
		if (cancelButton != null)
			cancelButton.onClick += Cancel;

		if (Root != null)
			Root.Register(this);
	}

	protected virtual void Start()
	{
	}

	protected virtual void Update()
	{
	}

	/// <summary>
	/// Through OnSelect, this window moves to the end of the root's list and gets the deepest z.
	/// </summary>
	public void Select()
	{
		if (Root != null)
			Root.OnSelect(this);

		_FocusedWindow = this;
	}

	protected virtual void OK()
	{
		Close();
		if (onOK != null)
			onOK();
	}

	protected virtual void Cancel()
	{
		Close();
		if (onCancel != null)
			onCancel();
	}

	public virtual void Open()
	{
		_isOpened = true;

		// Only children that were inactive are touched. A child Window is opened only if it also
		// has a UITabButtonGroup; other child windows are only activated.
		for (int i = 0; i < CachedTransform.childCount; ++i)
		{
			Transform child = CachedTransform.GetChild(i);
			GameObject childObj = child.gameObject;
			if (childObj.activeSelf) continue;

			childObj.SetActive(true);

			Window w = child.GetComponent<Window>();
			if (w != null)
			{
				UITabButtonGroup tabGroup = child.GetComponent<UITabButtonGroup>();
				if (tabGroup != null)
				{
					w.Open();
					tabGroup.Refresh();
				}
				continue;
			}

			UIItemsRootControl item = child.GetComponent<UIItemsRootControl>();
			if (item != null)
			{
				item.Open();
				continue;
			}

			UITree tree = child.GetComponent<UITree>();
			if (tree != null)
			{
				tree.Open();
				continue;
			}

			UIControlGroup grp = child.GetComponent<UIControlGroup>();
			if (grp != null)
			{
				grp.Open();
				continue;
			}
		}

		if (okButton != null)
		{
			FocusedOkButton = okButton;
			okButton.KeyLastFocus();
		}
		if (cancelButton != null)
		{
			FocusedCancelButton = cancelButton;
			cancelButton.KeyLastFocus();
		}

		if (onOpen != null)
			onOpen();

		// Dim becomes current after onOpen, so IsActiveDim reports it only from here.
		if (dim != null)
			dimStack.Current = dim;

		Select();

		for (int i = 0, size = openWithWindows.Length; i < size; ++i)
		{
			openWithWindows[i].Open();
		}

		for (int i = 0, size = openWithCameras.Length; i < size; ++i)
		{
			openWithCameras[i].enabled = true;
		}

		// Stops ItemsRootFocuser while open; Close clears the flag.
		if (cancelListFocuser)
			ItemsRootFocuser.focuserStop = true;
	}

	public virtual void Close()
	{
		for (int i = 0; i < CachedTransform.childCount; ++i)
		{
			Transform child = CachedTransform.GetChild(i);
			GameObject childObj = child.gameObject;
			if (!childObj.activeSelf) continue;

			if (child.GetComponent<UIItemsRootControl>() == null)
			{
				// Any component on the child with a Close method is told before the child is
				// hidden; none is required.
				child.SendMessage("Close", SendMessageOptions.DontRequireReceiver);
				childObj.SetActive(false);
			}
			else
			{
				child.SendMessage("Close", SendMessageOptions.DontRequireReceiver);
				childObj.SetActive(false);
			}
		}

		// Guarded so a repeated Close does not fire onClose again, though linked windows and
		// cameras are still closed.
		if (IsOpened && onClose != null)
			onClose();

		for (int i = 0, size = closeWithWindows.Length; i < size; ++i)
		{
			closeWithWindows[i].Close();
		}

		for (int i = 0, size = closeWithCameras.Length; i < size; ++i)
		{
			closeWithCameras[i].enabled = false;
		}

		if (cancelListFocuser)
			ItemsRootFocuser.focuserStop = false;

		// Cleared last, so onClose still sees the window as open.
		_isOpened = false;
	}

	public virtual void Toggle()
	{
		if (IsOpened)
			Close();
		else
			Open();
	}

	/// <summary>
	/// Walks up the parents and returns null when none carries a Window.
	/// </summary>
	public static Window FindWindow(Transform target)
	{
		var window = target.GetComponent<Window>();
		if (window == null && target.parent != null)
		{
			window = FindWindow(target.parent);
		}
		return window;
	}

	/// <summary>
	/// Runs only in the editor, scaling a full-screen background to the scene size.
	/// </summary>
	public void Refresh()
	{
		if (!Application.isEditor)
			return;

		if (fullScreen && background != null)
		{
			background.CachedTransform.localScale = new Vector3(ScreenResolution.SceneSize.x, ScreenResolution.SceneSize.y, 1f);
		}
	}
}
