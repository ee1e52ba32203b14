/*
 * Four launcher functions (management, recovery, self-check and calibration) share one dialog
 * frame. Each button's click handler fills the frame's DataList with an ordered list of steps,
 * sets the frame's title icon and text, and then opens it. OnRegisterEvent must run before any
 * click, because it is what attaches these handlers and registers the dialog and the control
 * table. OnLoadData passes loading on to both children. RepoisiteFunctionButton moves the buttons
 * that are both active and enabled into the slots given by functionPositions.
 */
using UnityEngine;
using System.Collections.Generic;

public class ManagingWindow : MainWindowBase
{
	public DialogRootWindow dialogFrameWindow;
	public ControlTableWindow controlTableWindow;
	public UICommonButton managementButton;
	public UICommonButton recoveryButton;
	public UICommonButton selfChecklistButton;
	public UICommonButton calibrationButton;
	/// <summary>
	/// These are the slots that RepoisiteFunctionButton fills in order. There must be at least as
	/// many entries as buttons that pass its filter, up to four.
	/// </summary>
	public Vector3[] functionPositions;
	
	public override void OnRegisterEvent ()
	{
		base.OnRegisterEvent ();
		// The children are registered from here, so their handlers are attached only when this
		// window registers its own.
		dialogFrameWindow.parentWindow = this;
		dialogFrameWindow.OnRegisterEvent ();
		controlTableWindow.OnRegisterEvent ();
		
		managementButton.onClick += () =>
		{
			// All four buttons share this dialog, so the list is emptied first. Otherwise steps
			// left from the previously opened function would still be in it.
			dialogFrameWindow.DataList.Clear();
			
			// The order of the Add calls is the order of the steps in DataList. The management
			// flow has eight steps.
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_Start));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_SelectPort));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_SelectBaudrate));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_SearchIsInProgress));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_UpdateIsNotAvailable));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_UpdateIsAvailable));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_UpdateIsInProgress));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.manage_StartTest));

			dialogFrameWindow.titleIcon.SetSprite("Icon200_UpdateTest");
			// The new sprite is fitted into a 36-unit square, so all four functions show icons of
			// the same size.
			GUIMainBase.RescaleSquare(dialogFrameWindow.titleIcon, 36);
			
			// The heading copies the clicked button's label, so the title follows whatever text
			// that button shows.
			dialogFrameWindow.titleText.text = this.managementButton.label.text;
			
			// The frame is opened only after its steps, icon and title are all set.
			dialogFrameWindow.Open();
		};
		
		recoveryButton.onClick += () =>
		{
			dialogFrameWindow.DataList.Clear();
			
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_Start));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_SelectProduct));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_Information));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_SelectPort));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_Information2));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_CheckInformation));
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.recovery_RestorationIsInProgress));

			dialogFrameWindow.titleIcon.SetSprite("Icon200_Recovery");
			GUIMainBase.RescaleSquare(dialogFrameWindow.titleIcon, 36);

			dialogFrameWindow.titleText.text = this.recoveryButton.label.text;
			
			dialogFrameWindow.Open();
		};
		
		this.selfChecklistButton.onClick += () =>
		{
			dialogFrameWindow.DataList.Clear();
			
			// Self-check puts only one start step into the dialog, where management has eight
			// steps and recovery has seven.
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.selfcheck_Start));
			
			dialogFrameWindow.titleIcon.SetSprite("Icon200_SelfCheck");
			GUIMainBase.RescaleSquare(dialogFrameWindow.titleIcon, 36);
			
			dialogFrameWindow.titleText.text = this.selfChecklistButton.label.text;
			
			dialogFrameWindow.Open();
		};
		
		this.calibrationButton.onClick += () =>
		{
			dialogFrameWindow.DataList.Clear();
			
			dialogFrameWindow.DataList.Add(new DialogRootWindow.Step(DialogType.calibration_Start));
			
			dialogFrameWindow.titleIcon.SetSprite("Icon200_Calibration");
			GUIMainBase.RescaleSquare(dialogFrameWindow.titleIcon, 36);
			
			dialogFrameWindow.titleText.text = this.calibrationButton.label.text;
			
			dialogFrameWindow.Open();
		};
	}
	
	public override void OnLoadData ()
	{
		base.OnLoadData ();
		dialogFrameWindow.OnLoadData ();
		controlTableWindow.OnLoadData ();
	}
	
	public override void Open ()
	{
		base.Open ();
		// Every Open puts keyboard focus on the management button.
		managementButton.KeyFocus ();
	}
	
	/// <summary>
	/// Buttons that are both active and enabled are collected in a fixed order: management,
	/// recovery, self-check, calibration. List index i then gets functionPositions[i]. For example,
	/// if recovery is inactive, management goes to slot 0, self-check to slot 1 and calibration to
	/// slot 2.
	/// </summary>
	public void RepoisiteFunctionButton()
	{
		List<UICommonButton> list = new List<UICommonButton>();
		if(managementButton.CachedGameObject.activeSelf && managementButton.IsEnabled)
			list.Add(managementButton);
		if(recoveryButton.CachedGameObject.activeSelf && recoveryButton.IsEnabled)
			list.Add(recoveryButton);
		if(selfChecklistButton.CachedGameObject.activeSelf && selfChecklistButton.IsEnabled)
			list.Add(selfChecklistButton);
		if(calibrationButton.CachedGameObject.activeSelf && calibrationButton.IsEnabled)
			list.Add(calibrationButton);
		
		// to hide button //
		selfChecklistButton.IsEnabled = false;
		calibrationButton.IsEnabled = false;
		
		// The list was filled before the two buttons were disabled. If they passed the filter on
		// this call, they still get slots now, but a later call leaves them out.
		for(int i = 0; i < list.Count; ++i)
		{
			list[i].CachedTransform.localPosition = functionPositions[i];
		}
	}
}
