/*
 * Base class for sub-windows. It caches the ManagerMain instance on first use and ties the
 * tutorial overlay to Open and Close. Derived classes must implement OnRegisterEvent and
 * OnLoadData.
 */
using UnityEngine;

public abstract class SubWindowBase : Window, ITutorialOperator
{
	private ManagerMain _guiMain;
	
	[HideInInspector]
	public MainWindowBase parentWindow;
	public TutorialWindow tutorialWindow;
	
	private bool _tutorialHide = false;
	
	protected SubWindowBase ()
	{

	}
	
	public ManagerMain GUIMain
	{
		get
		{
			// If the singleton is not a ManagerMain, the as cast gives null and the lookup repeats
			// on the next access.
			if (_guiMain == null)
			{
				_guiMain = SingletonBase<GUIMainBase>.Instance as ManagerMain;
			}
			return _guiMain;
		}
	}
	
	public bool TutorialHide
	{
		get
		{
			return _tutorialHide;
		}
		set
		{
			_tutorialHide = value;
			// Setting the flag to true hides the tutorial at once. Setting it to false shows
			// nothing until OpenTutorial runs again.
			if (value == true && tutorialWindow != null)
			{
				tutorialWindow.Hide ();
			}
		}
	}

	#region Window

	public override void Open ()
	{
		base.Open ();
		this.OpenTutorial ();
	}
	
	public override void Close ()
	{
		base.Close ();
		this.CloseTutorial ();
	}

	#endregion
	
	#region Question

	public abstract void OnRegisterEvent ();
	
	public abstract void OnLoadData ();

	#endregion

	#region Tutorial

	public virtual bool TutorialCondition ()
	{
		return true;
	}

	/// <summary>
	/// Nothing happens while this window is closed or has no tutorial, and the hide flag only hides
	/// it. A target moves the tutorial to the target's x and y while keeping its own z. The
	/// tutorial is shown only when TutorialCondition passes and no dim is active. Hide then Show
	/// restarts it even if it is already visible.
	/// </summary>
	public void OpenTutorial (Transform target = null)
	{
		if (!this.IsOpened)
			return;
		if (tutorialWindow == null)
			return;
		if (this.TutorialHide == true)
		{
			tutorialWindow.Hide ();
			return;
		}
			
		if (target != null)
		{
			Vector3 pos = target.position;
			tutorialWindow.CachedTransform.position = new Vector3 (pos.x, 
				pos.y, tutorialWindow.CachedTransform.position.z);
		}

		if (this.TutorialCondition ())
		{
			if (!Window.IsActiveDim ())
			{
				this.tutorialWindow.Hide ();
				this.tutorialWindow.Show ();
			}
		}
		else
		{
			tutorialWindow.Hide ();
		}
	}
	
	public void CloseTutorial ()
	{
		if (tutorialWindow == null)
		{
			return;
		}
		tutorialWindow.Hide ();
	}

	#endregion
}
