/*
 * Base for top-level windows that collects its child sub-windows and forwards calls to them.
 * OnFindSubWindow fills the subWindows array and sets this window as each child's parent, so it
 * must run before OnRegisterEvent and OnLoadData use that array. Opening recenters the window and
 * may show an attached tutorial window, unless TutorialHide is set or a dim is active; closing
 * hides the tutorial.
 */
using System;
using UnityEngine;

//--------------------------------------------------------------------------
// MainWindowBase
//--------------------------------------------------------------------------
public abstract class MainWindowBase : Window, ITutorialOperator
{
	private ManagerMain _guiMain;

	public ManagerMain GUIMain
	{
		get
		{
			// The cast result is cached; if the singleton is not a ManagerMain the field stays
			// null and the lookup runs again on the next access.
			if (_guiMain == null)
				_guiMain = SingletonBase<GUIMainBase>.Instance as ManagerMain;
			return _guiMain;
		}
	}

	protected SubWindowBase[] subWindows;

	#region Tutorial

	public TutorialWindow tutorialWindow;

	private bool _tutorialHide = false;
	public bool TutorialHide
	{
		get
		{
			return _tutorialHide;
		}
		set
		{
			_tutorialHide = value;
			// Setting true hides the tutorial at once; setting false does not show it again until
			// the next OpenTutorial.
			if (value && tutorialWindow != null) tutorialWindow.Hide();
		}
	}

	public virtual bool TutorialCondition()
	{
		return true;
	}

	public void OpenTutorial(Transform target = null)
	{
		if (!IsOpened) return;
		if (tutorialWindow == null) return;

		if (TutorialHide)
		{
			tutorialWindow.Hide();
			return;
		}

		// The tutorial is shown only when no dim is active; otherwise it is left as it is.
		if (IsActiveDim() == false)
		{
			tutorialWindow.Show();
		}
	}

	public void CloseTutorial()
	{
		if (tutorialWindow == null) return;
		tutorialWindow.Hide();
	}

	#endregion

	public virtual void OnFindSubWindow()
	{
		// The search includes inactive children only as far as GetComponentsInChildren's default
		// allows, and the array is replaced on each call.
		subWindows = CachedTransform.GetComponentsInChildren<SubWindowBase>();
		for (int i = 0; i < subWindows.Length; ++i)
		{
			subWindows[i].parentWindow = this;
		}
	}

	public virtual void OnRegisterEvent()
	{
		for (int i = 0; i < subWindows.Length; ++i)
		{
			subWindows[i].OnRegisterEvent();
		}
	}

	public virtual void OnLoadData()
	{
		for (int i = 0; i < subWindows.Length; ++i)
		{
			subWindows[i].OnLoadData();
		}
	}

	public override void Open()
	{
		base.Open();
		// Force position for animated position
		CachedTransform.localPosition = new Vector3(0, 0, CachedTransform.localPosition.z);
		OpenTutorial();
	}

	public override void Close()
	{
		base.Close();
		CloseTutorial();
	}
}
