/*
 * Orders a panel's windows by depth. Register moves a window to the end of the list. Refresh gives
 * each window a z of its index times zStep, then sorts the list by name. OnSelect, called from
 * Window.Select, re-registers and refreshes. With three windows and zStep -10, z becomes 0, -10
 * and -20, and the selected window gets -20.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel)), ExecuteInEditMode]
public class WindowRoot : CachedComponentBase
{
	[SerializeField]
	protected UIPanel _panel;

	protected List<Window> _windowList = new List<Window>();
	protected Window _selectedWindow;

	public bool refreshNow;
	public bool fullScreenClipMode = true;

	[SerializeField]
	public Vector3 cachePosition;
	public float zStep = -10f;

	public UIPanel Panel
	{
		get
		{
			if (_panel == null)
				_panel = GetComponent<UIPanel>();

			return _panel;
		}
	}

	public Window SelectedWindow
	{
		get
		{
			return _selectedWindow;
		}
	}

	protected void Awake()
	{
	}

	protected void Start()
	{
		if(Application.isPlaying)
		{
		}

		Refresh();
	}

	protected void Update()
	{
	}

	void _FullScreenClipMode()
	{
		// Clip range centred at the origin and as large as the scene.
		Panel.clipRange = new Vector4(0, 0, ScreenResolution.SceneSize.x, ScreenResolution.SceneSize.y);
	}

	public void Refresh()
	{
		for (int i = 0; i < _windowList.Count; i++)
		{
			Transform t = _windowList[i].CachedTransform;
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, i * zStep);
		}

		// Sorting happens after z is set, so the next Refresh starts from name order plus the last
		// registered window.
		_windowList.Sort((Window w1, Window w2) =>
		{
			return w1.name.CompareTo(w2.name);
		});

		// Edit mode only: applies the full-screen clip range and records the root's position.
		if (!Application.isPlaying)
		{
			if (fullScreenClipMode)
				_FullScreenClipMode();

			if (cachePosition != CachedTransform.localPosition)
			{
				cachePosition = CachedTransform.localPosition;
			}
		}
	}

	public void Register(Window window)
	{
		if (_windowList.Contains(window))
			_windowList.Remove(window);
		_windowList.Add(window);
	}

	public void OnSelect(Window window)
	{
		Register(window);
		Refresh();

		_selectedWindow = window;
	}

	void _SetCenterPosition(float x, float y)
	{
		// Keeps the current z, so depth set elsewhere is preserved.
		CachedTransform.localPosition = new Vector3(x, y, CachedTransform.localPosition.z);
	}
}
