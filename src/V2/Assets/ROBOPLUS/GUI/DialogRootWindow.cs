/*
 * Drives a multi-step wizard that connects to devices over a serial or Bluetooth link, searches
 * the bus, updates firmware and recovers devices through their bootloader. DialogRootWindow holds
 * an ordered list of Step objects and an index into it. Setup shows the current step's title,
 * button labels and child window, and showing a function window immediately starts that step's
 * onProgress coroutine. The Prev and Next buttons run the step's onPrevStep or onNext callbacks as
 * coroutines, and the index moves only when the callback sets its CoroutineBool to true. Each Step
 * is built from a DialogType and carries the callbacks that do the device work, sharing their
 * results through the static Context.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Lives as one scene component reached through Instance. Every Step built here captures that
/// instance and reaches its child windows, buttons and flags directly, so steps and window depend
/// on each other in both directions.
/// </summary>
public class DialogRootWindow : SubWindowBase {
	#region PUBLIC MEMBERS
	/// <summary>
	/// Child windows a Step can name as its Ui. Both Open overloads close all of these except
	/// controlTableWindow, and they receive OnRegisterEvent and OnLoadData from this window.
	/// controlTableWindow is handled separately by _SetWindow.
	/// </summary>
	public DialogMessageWindow messageWindow;
	public DialogProgressWindow progressWindow;
	public DialogImageWindow imageWindow;
	public DialogProductWindow productWindow;
	public DialogPortWindow portWindow;
	public DialogBaudrateWindow baudrateWindow;
	public DialogBeforeAfterWindow beforeAfterWindow;
	public ControlTableWindow controlTableWindow;

	public UISprite titleIcon;
	public UILabel portLabel;
	public UILabel infoLabel;
	/// <summary>
	/// Navigation buttons. Their IsEnabled state also acts as a lock: PrevStep, NextStep1 and
	/// NextStep2 return early while SetActiveNavigationButton(false) is in effect during a
	/// callback.
	/// </summary>
	public UICommonButton prevButton;
	public UICommonButton nextButton1;
	public UICommonButton nextButton2;
	#endregion PUBLIC MEMBERS


	#region DATA MANAGE
	/// <summary>
	/// Position in dataList of the step being shown. A step delta can push it past the end of the
	/// list; CurrentValid then turns false and Setup closes the dialog.
	/// </summary>
	private int dialogIndex = 0;
	/// <summary>
	/// Step sequence. Callers fill it through DataList before Open, and UpdateDevices replaces its
	/// contents mid-flow with a recovery sequence.
	/// </summary>
	private List<Step> dataList = new List<Step>();
	
	public Step Data {
		// Returns null instead of throwing when the index has run past the end, so CloseProcess
		// can test for a wizard that has finished.
		get { return dataList.Count > dialogIndex ? dataList[dialogIndex] : null; }
	}
	public List<Step> DataList {
		get { return dataList; }
	}
	public int CurrentStepIndex {
		get { return dialogIndex; }
	}
	public bool CurrentValid {
		get { return dataList.Count > dialogIndex; }
	}
	#endregion DATA MANAGE






	#region GUI DATA HANDLE
	private static DialogRootWindow _instance = null;
	
	/// <summary>
	/// Resolves lazily. It first searches the scene, then falls back to a new GameObject carrying
	/// the component and logs a warning. An error is logged if even that yields no component.
	/// </summary>
	public static DialogRootWindow Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(DialogRootWindow)) as DialogRootWindow;
				if (_instance == null) {
					Debug.LogWarning("No instance of " + typeof(DialogRootWindow).ToString() + ", a temporary one is created.");
					_instance = new GameObject("Temp Instance of " + typeof(DialogRootWindow).ToString(), typeof(DialogRootWindow)).GetComponent<DialogRootWindow>();
					if (_instance == null) {
						Debug.LogError("Problem during the creation of " + typeof(DialogRootWindow).ToString());
					}
				}
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Child window of the shown step when that window is a DialogFunctionWindow. Step callbacks
	/// run as coroutines on it, and Setup closes it before the next step is shown.
	/// </summary>
	private DialogFunctionWindow currentFunctionWindow = null;
	/// <summary>
	/// _SetWindow calls this each time a function window is shown, so a step's onProgress starts
	/// automatically. The outer coroutine is hosted by GUIMain.
	/// </summary>
	public void Progress() {
		GUIMain.StartCoroutine(ProgressProcess());
	}
	
	private IEnumerator ProgressProcess() {
		CoroutineBool succeed = new CoroutineBool();
		
		// Buttons stay disabled while the callback runs, so clicks during a long operation hit the
		// IsEnabled guards and are ignored.
		SetActiveNavigationButton(false);
		// With no onProgress callback, or when the window is not active, the step counts as
		// succeeded at once and nothing further happens.
		if (Data.onProgress != null && currentFunctionWindow.IsActive) {
			yield return currentFunctionWindow.StartCoroutine(Data.onProgress(succeed));
		} else {
			succeed.data = true;
		}
		SetActiveNavigationButton(true);
		
		// A failed progress step goes back one step, unless prevForceDisable keeps Prev disabled,
		// in which case PrevStep returns at once. Clearing enableDisconnectMessage first makes the
		// next Disconnect that finds the link open skip its notice and reset the flag.
		if (!succeed.data) {
			enableDisconnectMessage = false;
			PrevStep();
		}
	}
	
	/// <summary>
	/// When set, keeps Prev disabled through every SetActiveNavigationButton call. Open() resets
	/// all three force flags to false; Open(int) does not.
	/// </summary>
	public bool prevForceDisable {
		get; set;
	}
	public void PrevStep() {
		if (!prevButton.IsEnabled) return;
		
		GUIMain.StartCoroutine(PrevStepProcess());
	}
	
	/// <summary>
	/// Runs the step's onPrevStep (Disconnect on the port steps) and returns to Data.prevIndex only
	/// when it reports success.
	/// </summary>
	private IEnumerator PrevStepProcess() {
		CoroutineBool succeed = new CoroutineBool();
		
		SetActiveNavigationButton(false);
		if (Data.onPrevStep != null && currentFunctionWindow.IsActive) {
			yield return currentFunctionWindow.StartCoroutine(Data.onPrevStep(succeed));
		} else {
			succeed.data = true;
			yield return null;
		}
		SetActiveNavigationButton(true);
		
		if (succeed.data) {
			SetupPrev();
		}
	}
	
	public bool next1ForceDisable {
		get; set;
	}
	public void NextStep1() {
		if (!nextButton1.IsEnabled) return;
		
		GUIMain.StartCoroutine(NextStep1Process());
	}
	
	/// <summary>
	/// Advances by Data.nextStepDelta once onNextStep1 succeeds. The delta is read only after the
	/// callback, so a value set earlier by onProgress, as SearchDevices does, takes effect.
	/// </summary>
	private IEnumerator NextStep1Process() {
		CoroutineBool succeed = new CoroutineBool();
		
		SetActiveNavigationButton(false);
		if (Data.onNextStep1 != null && currentFunctionWindow.IsActive) {
			yield return currentFunctionWindow.StartCoroutine(Data.onNextStep1(succeed));
		} else {
			succeed.data = true;
			yield return null;
		}
		SetActiveNavigationButton(true);
		
		if (succeed.data) {
			SetupNext(Data.nextStepDelta);
		}
	}
	
	/// <summary>
	/// Set by the manage_UpdateIsAvailable content getter when any device is below its minimum
	/// version, which keeps the 'Update Later' button off.
	/// </summary>
	public bool next2ForceDisable {
		get; set;
	}
	public void NextStep2() {
		if (!nextButton2.IsEnabled) return;
		
		GUIMain.StartCoroutine(NextStep2Process());
	}
	
	/// <summary>
	/// Same flow as NextStep1Process but uses nextStepDelta2. A delta of 0, as on the search step's
	/// Retry button, rebuilds the same step and so reruns its onProgress.
	/// </summary>
	private IEnumerator NextStep2Process() {
		CoroutineBool succeed = new CoroutineBool();
		
		SetActiveNavigationButton(false);
		if (Data.onNextStep2 != null && currentFunctionWindow.IsActive) {
			yield return currentFunctionWindow.StartCoroutine(Data.onNextStep2(succeed));
		} else {
			succeed.data = true;
			yield return null;
		}
		SetActiveNavigationButton(true);
		
		if (succeed.data) {
			SetupNext(Data.nextStepDelta2);
		}
	}
	
	/// <summary>
	/// The force flags win over enable: with next2ForceDisable true, passing true still leaves the
	/// second Next button disabled.
	/// </summary>
	public void SetActiveNavigationButton(bool enable) {
		prevButton.IsEnabled = enable && !prevForceDisable;
		nextButton1.IsEnabled = enable && !next1ForceDisable;
		nextButton2.IsEnabled = enable && !next2ForceDisable;
	}
	#endregion GUI DATA HANDLE






	#region PUBLIC METHOD
	/// <summary>
	/// Button clicks go through the public guarded methods, so a click while a button is disabled
	/// does nothing.
	/// </summary>
	public override void OnRegisterEvent() {
		prevButton.onClick = PrevStep;
		nextButton1.onClick = NextStep1;
		nextButton2.onClick = NextStep2;
		
		messageWindow.OnRegisterEvent();
		progressWindow.OnRegisterEvent();
		imageWindow.OnRegisterEvent();
		productWindow.OnRegisterEvent();
		portWindow.OnRegisterEvent();
		baudrateWindow.OnRegisterEvent();
		beforeAfterWindow.OnRegisterEvent();
	}
	
	public override void OnLoadData() {
		#region LOAD DEFAULT
		messageWindow.OnLoadData();
		progressWindow.OnLoadData();
		imageWindow.OnLoadData();
		productWindow.OnLoadData();
		portWindow.OnLoadData();
		baudrateWindow.OnLoadData();
		beforeAfterWindow.OnLoadData();
		#endregion LOAD DEFAULT
	}
	
	/// <summary>
	/// Moves keyboard focus back to the inherited cancelButton when there is one.
	/// </summary>
	private void RestoreCancelFocus() {
		if (cancelButton != null) {
			FocusedCancelButton = cancelButton;
			cancelButton.KeyLastFocus();
		}
	}
	/// <summary>
	/// Asks for confirmation instead of cancelling directly. OK runs the base cancel; dismissing
	/// the prompt returns focus to the cancel button.
	/// </summary>
	protected override void Cancel () {
		UIConfirmWindow confirmWindow = GUIMain.confirmWindow;
		confirmWindow.titleText.text = Localization.Instance.Get("Confirm");
		confirmWindow.textViewer.Text = Localization.Instance.Get("Are you sure?");
		confirmWindow.Open();
		confirmWindow.onOK = base.Cancel;
		confirmWindow.onCancel = () => {
			if (cancelButton != null) {
				FocusedCancelButton = cancelButton;
				cancelButton.KeyLastFocus();
			}
		};
	}
	
	/// <summary>
	/// Starts a fresh run at step 0. It clears the Bluetooth plugin's big-data flag, the three
	/// force flags and the recovery target, then closes every child window before Setup shows the
	/// first step.
	/// </summary>
	public override void Open() {
		base.Open();
		
		PlatformPluginsManager.bluetooth.isDownloadingBigData = false;
		
		prevForceDisable = false;
		next1ForceDisable = false;
		next2ForceDisable = false;
		
		// Cleared so a recovery page cannot read a target chosen in an earlier run.
		// SelectRecoveryTarget or UpdateDevices sets it again.
		Context.Recovery.Target = null;
		
		messageWindow.Close();
		progressWindow.Close();
		imageWindow.Close();
		productWindow.Close();
		portWindow.Close();
		baudrateWindow.Close();
		beforeAfterWindow.Close();
		
		// The control table may still be open from a manage_StartTest hand-over, so it is closed
		// only when open.
		if (controlTableWindow.IsOpened) {
			controlTableWindow.Close();
		}
		
		// Setup must come after the closes, because it opens the step's window and may start its
		// onProgress at once.
		dialogIndex = 0;
		Setup();
		// Keyboard focus moves to the first Next button only when nothing is focused or the
		// focused item fails IsOverTheDim.
		if (ItemsRootFocuser.keyFocused.Current == null || !IsOverTheDim(ItemsRootFocuser.keyFocused.Current)) {
			ItemsRootFocuser.keyFocused.Current = nextButton1;
		}
	}
	
	/// <summary>
	/// Jumps to a given step without base.Open, leaving the force flags, the recovery target and
	/// the Bluetooth flag untouched. UpdateDevices uses it after swapping in the recovery steps.
	/// </summary>
	public void Open(int dialogIndex) {
		messageWindow.Close();
		progressWindow.Close();
		imageWindow.Close();
		productWindow.Close();
		portWindow.Close();
		baudrateWindow.Close();
		beforeAfterWindow.Close();
		
		if (controlTableWindow.IsOpened) {
			controlTableWindow.Close();
		}
		
		this.dialogIndex = dialogIndex;
		Setup();
		if (ItemsRootFocuser.keyFocused.Current == null || !IsOverTheDim(ItemsRootFocuser.keyFocused.Current)) {
			ItemsRootFocuser.keyFocused.Current = nextButton1;
		}
	}
	
	/// <summary>
	/// Closing runs as a coroutine so the step's onCancelDialog, which is Disconnect for every Step
	/// built here, can finish before base.Close.
	/// </summary>
	public override void Close() {
		GUIMain.StartCoroutine(CloseProcess());
	}
	
	private IEnumerator CloseProcess() {
		CoroutineBool succeed = new CoroutineBool();
		
		SetActiveNavigationButton(false);
		// Data is checked for null because Setup calls Close after the index has run off the list;
		// in that case the callback is skipped.
		if (currentFunctionWindow != null && Data != null && Data.onCancelDialog != null) {
			yield return currentFunctionWindow.StartCoroutine(Data.onCancelDialog(succeed));
		} else {
			succeed.data = true;
		}
		SetActiveNavigationButton(true);
		
		// base.Close runs whatever the callback reported.
		base.Close();
	}
	#endregion PUBLIC METHOD






	#region PRIVATE METHOD
	/// <summary>
	/// Example: from index 3 with step 2, dialogIndex becomes 5, and if a step exists there its
	/// prevIndex becomes 3, so Prev returns to 3 rather than 4. A step of 0 leaves prevIndex alone,
	/// so Retry does not make a step its own predecessor.
	/// </summary>
	private void SetupNext(int step) {
		int lastIndex = dialogIndex;
		dialogIndex += step;
		Setup();
		if (CurrentValid && lastIndex != dialogIndex) {
			Data.prevIndex = lastIndex;
		}
	}
	
	/// <summary>
	/// Uses the recorded prevIndex. That field defaults to 0 for a step never reached through
	/// SetupNext, such as one shown directly by Open(int).
	/// </summary>
	private void SetupPrev() {
		dialogIndex = Data.prevIndex;
		Setup();
	}
	
	/// <summary>
	/// Always closes the previous function window first, so a step's callbacks never run on the
	/// window of the step before it.
	/// </summary>
	private void Setup() {
		if (currentFunctionWindow != null) {
			currentFunctionWindow.Close();
			currentFunctionWindow = null;
		}
		if (CurrentValid) {
			_SetLabel(infoLabel, Data.title);
			_SetButton(prevButton, Data.prev);
			_SetButton(nextButton1, Data.next1);
			_SetButton(nextButton2, Data.next2);
			
			_SetWindow(Data.Ui);
		} else {
			_SetLabel(infoLabel, null);
			_SetButton(prevButton, null);
			_SetButton(nextButton1, null);
			_SetButton(nextButton2, null);
			
			_SetWindow(null);
			// Only in play mode does an out-of-range index close the dialog.
			if (Application.isPlaying) {
				Close();
			}
		}
		// Step 0 has no predecessor, so Prev is hidden there even when the step supplies a label.
		if (dialogIndex == 0) prevButton.SetActive(false);
	}
	
	/// <summary>
	/// A DialogFunctionWindow is opened and its onProgress started. Any other window, such as
	/// controlTableWindow for manage_StartTest, is opened on its own and this dialog closes. A null
	/// window shows nothing.
	/// </summary>
	private void _SetWindow(Window dialog) {
		if (dialog is DialogFunctionWindow) {
			currentFunctionWindow = (DialogFunctionWindow)dialog;
			currentFunctionWindow.Open();
			
			Progress();
		} else if (dialog != null) {
			controlTableWindow.Open();
			Close();
		}
	}
	
	/// <summary>
	/// Null or empty text hides the element; the same rule applies in _SetButton.
	/// </summary>
	private void _SetLabel(UILabel label, string text) {
		label.SetActive(!string.IsNullOrEmpty(text));
		label.text = text;
	}
	
	private void _SetButton(UICommonButton button, string text) {
		button.SetActive(!string.IsNullOrEmpty(text));
		button.label.text = text;
	}
	
	/// <summary>
	/// One-shot switch read by Disconnect. When false, the next Disconnect that finds the link open
	/// stays silent and sets it back to true.
	/// </summary>
	public bool enableDisconnectMessage = true;
	/// <summary>
	/// Empty names are ignored, so a failed port selection never overwrites the stored
	/// 'recentDevice' value.
	/// </summary>
	public void SavePortName(string portName) {
		if (!string.IsNullOrEmpty(portName)) {
			Configuration.SetValue("recentDevice", portName);
		}
	}
	/// <summary>
	/// Keeps the dialog's port label and the control table's port label showing the same name.
	/// </summary>
	public void SetPortName(string portName) {
		portLabel.text = portName;
		controlTableWindow.portLabel.text = portName;
	}
	
	/// <summary>
	/// One page of the wizard. The DialogType passed to the constructor fixes its child window,
	/// button labels, content and callbacks. Each callback is a coroutine taking a CoroutineBool
	/// that must end true for navigation to go ahead.
	/// </summary>
	public class Step {
		// Local Variables
		private DialogRootWindow dialogWindow = null;
		
		
		// Public Propertys
		public DialogType dialogType;
		public Window Ui {
			get; private set;
		}
		public string title = null;
		public string prev = null;
		public string next1 = null;
		public string next2 = null;
		public int prevIndex = 0;
		public AsyncAction onPrevStep = null;
		public AsyncAction onNextStep1 = null;
		public AsyncAction onNextStep2 = null;
		public AsyncAction onProgress = null;
		public AsyncAction onCancelDialog = null;
		/// <summary>
		/// Offsets added to the list index by Next and by the second Next button. Several cases
		/// compute them as differences of DialogType values. Such a delta reaches the named step
		/// only when the list holds steps at the same relative positions as those enum values.
		/// </summary>
		public int nextStepDelta = 1;
		public int nextStepDelta2 = 1;
		/// <summary>
		/// Optional suffixes, evaluated again on every read of Content or Content2.
		/// </summary>
		public System.Func<string> onGetContent = null;
		public System.Func<string> onGetContent2 = null;
		
		private object content = null, content2 = null;
		public object Content {
			set {
				content = value;
			}
			get {
				// The stored object is joined to the suffix as a string, and a null stored value
				// contributes nothing. So Content = string.Empty plus a getter yields just the
				// getter's text. Without a getter the stored object comes back unchanged, e.g. the
				// connection image in Content2.
				return onGetContent != null ? content + onGetContent() : content;
			}
		}
		public object Content2 {
			set {
				content2 = value;
			}
			get {
				return onGetContent2 != null ? content2 + onGetContent2() : content2;
			}
		}
		
		public ManagerMain Main {
			// Hard cast: GUIMainBase.Instance must be a ManagerMain, or any step coroutine that
			// touches Main throws.
			get { return (ManagerMain)GUIMainBase.Instance; }
		}
		public BluetoothBase Bluetooth {
			get { return PlatformPluginsManager.bluetooth; }
		}
		
		
		// Constructors
		public Step(DialogType dialogType, int nextStepDelta = 1) {
			// Binds the step to the window found through Instance before SetupDialogData runs,
			// because SetupDialogData reads that window's child windows.
			dialogWindow = DialogRootWindow.Instance;
			
			this.dialogType = dialogType;
			SetupDialogData();
		}
		
		/// <summary>
		/// The title is the localized text for the type name, formatted with the current product
		/// name. Every type gets Disconnect as onCancelDialog, so closing the dialog drops the
		/// link.
		/// </summary>
		private void SetupDialogData() {
			title = string.Format(Localization.Instance.Get(dialogType.ToString()), Context.Menu.Product.name);
			onCancelDialog = Disconnect;
			switch (dialogType) {
			case DialogType.manage_Start:
				Ui = dialogWindow.imageWindow;
				next1 = Localization.Instance.Get("Next");
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				Content2 = Context.Menu.Product.connectionImage;
				break;
			case DialogType.manage_SelectPort:
				Ui = dialogWindow.portWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				onPrevStep = Disconnect;
				onNextStep1 = Connect;
				break;
			case DialogType.manage_SelectBaudrate:
				Ui = dialogWindow.baudrateWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				onPrevStep = Disconnect;
				onNextStep1 = SetupBaudrate;
				break;
			case DialogType.manage_SearchIsInProgress:
				Ui = dialogWindow.progressWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				next2 = Localization.Instance.Get("Retry");
				// Evaluates to 0, so Retry re-shows this step and reruns SearchDevices.
				// nextStepDelta is not set here; SearchDevices computes it at the end of the
				// search.
				nextStepDelta2 = (int)DialogType.manage_SearchIsInProgress - (int)dialogType;
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				onProgress = SearchDevices;
				break;
			case DialogType.manage_UpdateIsNotAvailable:
				Ui = dialogWindow.messageWindow;
				next1 = Localization.Instance.Get("Next");
				// Skips straight ahead to manage_Complete, measured from this type's enum value.
				nextStepDelta = (int)DialogType.manage_Complete - (int)dialogType;
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				break;
			case DialogType.manage_UpdateIsAvailable:
				Ui = dialogWindow.messageWindow;
				next1 = Localization.Instance.Get("Update Now");
				next2 = Localization.Instance.Get("Update Later");
				// 'Update Now' goes to manage_UpdateIsInProgress and 'Update Later' to
				// manage_Complete, both measured from this type's enum value.
				nextStepDelta = (int)DialogType.manage_UpdateIsInProgress - (int)dialogType;
				nextStepDelta2 = (int)DialogType.manage_Complete - (int)dialogType;
				Content = string.Empty;
				// Rebuilds the text on every read from Context.Update.Targets. Each device below
				// its latest release gets a line, and those also below releaseNotes.minimumVersion
				// are repeated in a second block. Example: firmware 30, latest 35, minimum 32
				// lists the device twice and disables 'Update Later'; firmware 33 lists it once.
				onGetContent = () => {
					List<FindedModel> searchedList = Context.Update.Targets;
					List<FindedModel> needCriticalUpdate = new List<FindedModel>();
					string ins = string.Format("{0}\n\n", Localization.Instance.Get(dialogType.ToString() + "_Content"));
					string cri = string.Empty;
					for (int ix = 0; ix < searchedList.Count; ix++) {
						DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(searchedList[ix].modelNumber);
						DeviceDescriptionData.ReleaseNotes.Release release = (description != null) ? description.releaseNotes.GetLatest() : null;
						// Devices with no description or release, or already at or above the
						// latest version, are left out of both blocks.
						if (release == null || searchedList[ix].firmwareVersion >= release.version) {
							continue;
						}
						// {2:000} pads the ID to three digits, so ID 7 prints as 007.
						string append = string.Format("    ▶ {0},   {1}[{2:000}],   {3} : {4},   {5} : {6}\n\n",
							description.name, Localization.Instance.Get("ID"), searchedList[ix].id,
							Localization.Instance.Get("Current Version"), searchedList[ix].firmwareVersion,
							Localization.Instance.Get("Latest Version"), release.version);
						ins += append;
						if (description.releaseNotes.minimumVersion > searchedList[ix].firmwareVersion) {
							needCriticalUpdate.Add(searchedList[ix]);
							cri += append;
						}
					}
					if (needCriticalUpdate.Count > 0) {
						ins += string.Format("\n{0}\n\n", Localization.Instance.Get("manage_MinimumVersion"));
						ins += cri;
						ins += string.Format("\n{0}\n", Localization.Instance.Get(dialogType.ToString() + "_Content2"));
						// Side effect of reading Content: once set, the flag stays on until Open()
						// resets it.
						dialogWindow.next2ForceDisable = true;
					} else {
						ins += string.Format("\n{0}\n", Localization.Instance.Get(dialogType.ToString() + "_Content2"));
					}
					return ins;
				};
				break;
			case DialogType.manage_UpdateIsInProgress:
				Ui = dialogWindow.progressWindow;
				next1 = Localization.Instance.Get("Next");
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				onProgress = UpdateDevices;
				break;
			case DialogType.manage_StartTest:
				// controlTableWindow is not a function window, so _SetWindow opens it and closes
				// this dialog.
				Ui = dialogWindow.controlTableWindow;
				break;
			case DialogType.recovery_Start:
				Ui = dialogWindow.messageWindow;
				next1 = Localization.Instance.Get("Next");
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				break;
			case DialogType.recovery_SelectProduct:
				Ui = dialogWindow.productWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				onNextStep1 = SelectRecoveryTarget;
				break;
			case DialogType.recovery_Information:
				Ui = dialogWindow.messageWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				Content = string.Empty;
				// Reads the first caution of Context.Recovery.Target at display time, so the
				// target must be set before this page is shown.
				onGetContent = () => {
					return Context.Recovery.Target.restoration.cautions[0].ToString();
				};
				Content2 = string.Empty;
				onGetContent2 = () => {
					return Context.Recovery.Target.restoration.cautions[0].notice;
				};
				break;
			case DialogType.recovery_SelectPort:
				Ui = dialogWindow.portWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				onPrevStep = Disconnect;
				onNextStep1 = Connect;
				break;
			case DialogType.recovery_Information2:
				Ui = dialogWindow.messageWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				Content = string.Empty;
				// Same as recovery_Information but with the second caution, so the target must
				// have at least two.
				onGetContent = () => {
					return Context.Recovery.Target.restoration.cautions[1].ToString();
				};
				Content2 = string.Empty;
				onGetContent2 = () => {
					return Context.Recovery.Target.restoration.cautions[1].notice;
				};
				onPrevStep = Disconnect;
				// SearchBootloader starts as soon as this page is shown; a failure sends the
				// wizard back through PrevStep.
				onProgress = SearchBootloader;
				break;
			case DialogType.recovery_CheckInformation:
				Ui = dialogWindow.beforeAfterWindow;
				prev = Localization.Instance.Get("Prev");
				next1 = Localization.Instance.Get("Next");
				Content = string.Empty;
				// Joins bootloader name (with ' (Boot loader)' appended), bootloader version,
				// target name and latest release version with '@'. The version part is -1 when the
				// target has no release.
				onGetContent = () => {
					DeviceDescriptionData.ReleaseNotes.Release release = Context.Recovery.Target.releaseNotes.GetLatest();
					return string.Format("{0}@{1}@{2}@{3}", Context.Recovery.Bootloader + " (Boot loader)", Context.Recovery.BootloaderVersion,
						Context.Recovery.Target.name, (release != null) ? release.version : -1);
				};
				// MatchBootloader runs on display, and a mismatch closes the dialog.
				onProgress = MatchBootloader;
				break;
			case DialogType.recovery_RestorationIsInProgress:
				Ui = dialogWindow.progressWindow;
				next1 = Localization.Instance.Get("Finish");
				Content = Localization.Instance.Get(dialogType.ToString() + "_Content");
				onProgress = RestoreDevice;
				break;
			case DialogType.selfcheck_Start:
				Ui = dialogWindow.messageWindow;
				next1 = Localization.Instance.Get("Finish");
				Content = Localization.Instance.Get("msg_ComingSoon");
				break;
			case DialogType.calibration_Start:
				Ui = dialogWindow.messageWindow;
				next1 = Localization.Instance.Get("Finish");
				Content = Localization.Instance.Get("msg_ComingSoon");
				break;
			}
		}
		
		// Async Methods
		private IEnumerator Connect(CoroutineBool succeed) {
			// Takes the port selected in portWindow; an empty selection marks failure up front.
			// RequestConnectBluetooth then reports through the same succeed. On success the name
			// is shown and saved as the recent device, and the progress window closes either way.
			PlatformPluginsManager.Selected = dialogWindow.portWindow.GetSelectedPortName();
			succeed.data = !string.IsNullOrEmpty(PlatformPluginsManager.Selected);
			UIProgressWindow progress = Main.progressWindow;
			progress.titleText.text = Localization.Instance.Get("msg_wait");
			progress.contentLabel.text = string.Empty;
			progress.Open();
			yield return Main.StartCoroutine(PlatformPluginsManager.Instance.RequestConnectBluetooth(PlatformPluginsManager.Selected, succeed));
			if (succeed.data) {
				dialogWindow.SetPortName(PlatformPluginsManager.Selected);
				dialogWindow.SavePortName(PlatformPluginsManager.Selected);
			}
			PlatformPluginsManager.Instance.ConnectedMessage(succeed.data);
			progress.Close();
		}
		
		/// <summary>
		/// Accepts a null succeed so UpdateDevices and RestoreDevice can call it directly. Only an
		/// open link is disconnected and announced, but the port label is reset to '-' in every
		/// case.
		/// </summary>
		private IEnumerator Disconnect(CoroutineBool succeed) {
			if (Bluetooth.IsOpen()) {
				yield return Main.StartCoroutine(Bluetooth.DoDisconnect());
				Debug.Log("DISCONNECT");
				if (dialogWindow.enableDisconnectMessage) {
					GUIMainBase.Log(GUIMainBase.LogType.Notice, string.Format("{0}\n\n[{1}]", Localization.Instance.Get("msg_DeviceDisconnected"), PlatformPluginsManager.Selected), true);
				} else {
					dialogWindow.enableDisconnectMessage = true;
				}
			}
			if (succeed != null) {
				succeed.data = true;
			}
			dialogWindow.SetPortName("-");
		}
		
		/// <summary>
		/// Error exit for step callbacks. It logs the message, waits one second, logs msg_TryAgain,
		/// then closes this step's window and the whole dialog, leaving the caller's succeed
		/// untouched.
		/// </summary>
		private IEnumerator CloseException(string message) {
			GUIMainBase.Log(GUIMainBase.LogType.Error, message, true);
			yield return new WaitForSeconds(1f);
			GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_TryAgain", true);
			Ui.Close();
			dialogWindow.Close();
			yield return null;
		}
		
		/// <summary>
		/// At least one baudrate must be ticked. The list is stored in Context.Test and saved, and
		/// SearchDevices later scans exactly these rates for servos.
		/// </summary>
		private IEnumerator SetupBaudrate(CoroutineBool succeed) {
			List<BaudrateV2Type> baudrates = dialogWindow.baudrateWindow.GetBaudrate();
			Debug.LogWarning("Setup Baudrates : " + baudrates.Count);
			succeed.data = (baudrates.Count > 0);
			if (succeed.data) {
				Context.Test.BaudrateList = baudrates;
				Context.Test.SaveBaudrateList();
			} else {
				GUIMainBase.Log(GUIMainBase.LogType.Error, Localization.Instance.Get("You must select baudrate for searching."), true);
			}
			yield break;
		}
		
		/// <summary>
		/// Scans for the products in Context.Menu.Products. Controllers are scanned over the
		/// controller baudrate mask, and servos over the rates picked earlier with both new and old
		/// broadcast pings. Found devices fill Context.Test.All and then Context.Update.Targets,
		/// and nextStepDelta is set to jump to the update-available or not-available page.
		/// </summary>
		private IEnumerator SearchDevices(CoroutineBool succeed) {
			BaudrateV2Type[] ctrlBaudrateMask = Baudrate.GetControllerMask();
			BaudrateV2Type[] dxlBaudrateMask =  Context.Test.BaudrateList.ToArray();
			
			int retryCount = 1;
			bool tryController = false;
			bool tryDxlProtocol = false;
			
			List<string> deviceNames = Context.Menu.Products;
			List<int> modelNumbers = new List<int>();
			// Collects the accepted model numbers and decides which scans to run. Products of type
			// Unknown, Controller1 or Dynamixel1 only produce a warning.
			foreach (string deviceName in deviceNames) {
				DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(deviceName);
				if (description == null) {
					Debug.LogWarning("Could not find product : " + deviceName);
					continue;
				}
				modelNumbers.Add(description.modelNumber);
				switch (description.type) {
				case DeviceType.Controller2:
					tryController = true;
					break;
				case DeviceType.Dynamixel2:
					tryDxlProtocol = true;
					break;
				case DeviceType.Unknown:
				case DeviceType.Controller1:
				case DeviceType.Dynamixel1:
					Debug.LogWarning("미지원 : " + description.name + " : " + description.type);
					break;
				}
			}
			
			// Example: 3 controller rates and 4 servo rates give 3·1 + 4·1·2 = 11 units, so each
			// ping round adds 1/11 to the bar. If neither scan runs, processCount stays 0 and the
			// float division gives infinity, but no loop adds it and the bar is set to 1 at the
			// end.
			int processCount = 0;
			if (tryController) processCount +=  ctrlBaudrateMask.Length * retryCount;
			if (tryDxlProtocol) processCount += dxlBaudrateMask.Length * retryCount * 2;
			float progressStep = 1f / processCount;
			
			// Results of earlier searches are dropped, so Retry starts from an empty table.
			Context.Test.All.Clear();
			
			if (tryController) {
				CoroutineCommResult commResult = new CoroutineCommResult();
				// Two byte writes to ID 200 at Baudrate.IR come before the controller scan; their
				// results are not checked.
				Bluetooth.SetBaudrate(Baudrate.IR);
				yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 36, 255, false));
				yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 36, 255, false));
				for (int ix = 0; ix < ctrlBaudrateMask.Length; ix++) {
					// commResult is reset for each rate so an earlier success does not carry over.
					commResult.data = COMM_RESULT.UNKNOWN;
					PingInfo controllerPing = new PingInfo();
					Bluetooth.SetBaudrate(Baudrate.Get(ctrlBaudrateMask[ix]));
					Bluetooth.DiscardInBuffer();
					yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, 200, controllerPing, false));
					yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, 200, controllerPing, false));
					
					DialogProgressWindow.progressValue += progressStep;
					
					// id stays -1 when nothing answered. A device whose model was not selected is
					// still recorded, but with modelNumber -1. Controllers are filed under
					// BPS57600 whatever rate found them.
					if (controllerPing.id != -1) {
						if (!modelNumbers.Contains(controllerPing.modelNumber)) {
							Debug.LogWarning("선택된 제품에 포함되지 않는 장치가 검색됨!");
							controllerPing.modelNumber = -1;
						}
						string logMessage = Context.Test.TryAddDictonary(BaudrateV2Type.BPS57600, controllerPing);
						if (!string.IsNullOrEmpty(logMessage)) {
							dialogWindow.progressWindow.messageViewer.Text += logMessage;
							dialogWindow.progressWindow.messageViewer.Drag(1000);
						}
					}
				}
			}
			
			if (tryDxlProtocol) {
				// For each baudrate, every pass sends a new-protocol and an old-protocol broadcast
				// ping, merges both answer lists and adds one progress unit for each ping.
				for (int ix = 0; ix < dxlBaudrateMask.Length; ix++) {
					List<PingInfo> searchedDxl = new List<PingInfo>();
					BaudrateV2Type baudrateType = dxlBaudrateMask[ix];
					Bluetooth.SetBaudrate(Baudrate.Get(dxlBaudrateMask[ix]));
					
					for (int jx = 0; jx < retryCount; jx++) {
						CoroutineCommResult commResult2 = new CoroutineCommResult();
						CoroutinePingList pingList2 = new CoroutinePingList();
						Bluetooth.DiscardInBuffer();
						yield return Main.StartCoroutine(Bluetooth.BroadcastPingAsync(commResult2, pingList2));
						for (int kx = 0; kx < pingList2.data.Count; kx++) {
							searchedDxl.Add(pingList2.data[kx]);
						}
						
						DialogProgressWindow.progressValue += progressStep;
						
						CoroutineCommResult commResult1 = new CoroutineCommResult();
						CoroutinePingList pingList1 = new CoroutinePingList();
						Bluetooth.DiscardInBuffer();
						yield return Main.StartCoroutine(Bluetooth.BroadcastPingAsyncOld(commResult1, pingList1));
						for (int kx = 0; kx < pingList1.data.Count; kx++) {
							searchedDxl.Add(pingList1.data[kx]);
						}
						
						DialogProgressWindow.progressValue += progressStep;
					}
					
					// Sorting by ID makes TryAddDictonary receive and log the devices in ascending
					// order; entries with ID -1 are skipped.
					searchedDxl.Sort(delegate(PingInfo p1, PingInfo p2) {
						return p1.id.CompareTo(p2.id);
					});
					for (int kx = 0; kx < searchedDxl.Count; kx++) {
						if (searchedDxl[kx].id == -1) continue;
						if (!modelNumbers.Contains(searchedDxl[kx].modelNumber)) {
							Debug.LogWarning("선택된 제품에 포함되지 않는 장치가 검색됨!");
							searchedDxl[kx].modelNumber = -1;
						}
						string logMessage = Context.Test.TryAddDictonary(baudrateType, searchedDxl[kx]);
						if (!string.IsNullOrEmpty(logMessage)) {
							dialogWindow.progressWindow.messageViewer.Text += logMessage;
							dialogWindow.progressWindow.messageViewer.Drag(1000);
						}
					}
				}
			}
			
			Context.Test.SortAllByID();
			
			DialogProgressWindow.progressValue = 1f;
			string searchResult = string.Format("\n\n{0}", Localization.Instance.Get("Search complete."));
			
			dialogWindow.progressWindow.messageViewer.Text += searchResult;
			dialogWindow.progressWindow.messageViewer.Drag(1000);
			
			// The search fails only when nothing at all was found; ProgressProcess then steps
			// back.
			if (Context.Test.All.Count == 0) {
				succeed.data = false;
				GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotFoundDevice", true);
			} else {
				succeed.data = true;
			}
			
			// Every found device becomes an update target. A device whose description has a newer
			// latest release than its firmware routes the flow to the update-available page. A
			// missing description or release compares as -1.
			bool updatable = false;
			Context.Update.Targets.Clear();
			foreach (KeyValuePair<BaudrateV2Type, Dictionary<int, List<FindedModel>>> baudrateKeyValue in Context.Test.All) {
				foreach (KeyValuePair<int, List<FindedModel>> modelKeyValue in baudrateKeyValue.Value) {
					foreach (FindedModel idKeyValue in modelKeyValue.Value) {
						DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(idKeyValue.modelNumber);
						DeviceDescriptionData.ReleaseNotes.Release latest = (description != null) ? description.releaseNotes.GetLatest() : null;
						int latestVersion = latest != null ? latest.version : -1;
						if (latestVersion > idKeyValue.firmwareVersion) {
							updatable = true;
						}
						Context.Update.Targets.Add(idKeyValue);
					}
				}
			}
			// Both deltas are measured from this step's own type, and NextStep1 adds the chosen
			// one later.
			nextStepDelta = updatable ? (int)DialogType.manage_UpdateIsAvailable - (int)dialogType : (int)DialogType.manage_UpdateIsNotAvailable - (int)dialogType;
		}
		
		/// <summary>
		/// Flashes every target in Context.Update.Targets and removes each one from that shared
		/// list as it finishes. The step succeeds only when the list ends empty, so a target
		/// without a description, which is never processed, makes it fail.
		/// </summary>
		private IEnumerator UpdateDevices(CoroutineBool succeed) {
			foreach (FindedModel find in Context.Update.Targets) {
				DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(find.modelNumber);
				if (description == null) continue;
				// A single target that CanNotUpdate switches the whole flow to recovery: the step
				// list is replaced with five recovery steps for that device, the link is closed
				// without a notice, and Open(0) shows the first page. No device is flashed in this
				// case.
				if (description.CanNotUpdate) {
					Context.Recovery.Target = description;
					int next = 0;
					dialogWindow.DataList.Clear();
					dialogWindow.DataList.Add(new Step(DialogType.recovery_Information, 1));
					// Replaces the caution notice on the first recovery page with a fixed
					// localized text.
					dialogWindow.DataList[dialogWindow.DataList.Count - 1].onGetContent2 = () => {
						return Localization.Instance.Get("If the CM-150 does not support automatic updates.******Please follow the instructions to proceed with the recovery controller.");
					};
					dialogWindow.DataList.Add(new Step(DialogType.recovery_SelectPort, 1));
					dialogWindow.DataList.Add(new Step(DialogType.recovery_Information2, 1));
					dialogWindow.DataList.Add(new Step(DialogType.recovery_CheckInformation, 1));
					dialogWindow.DataList.Add(new Step(DialogType.recovery_RestorationIsInProgress, 1));
					Debug.Log("CM-150 복구");
					dialogWindow.enableDisconnectMessage = false;
					yield return Main.StartCoroutine(Disconnect(null));
					succeed.data = true;
					dialogWindow.Open(next);
					yield break;
				}
			}
			
			List<FindedModel> targetsOrigin = Context.Update.Targets;
			List<FindedModel> targets = new List<FindedModel>();
			List<FindedModel> targetV1Backup = new List<FindedModel>();
			List<DeviceDescriptionData> descriptions = new List<DeviceDescriptionData>();
	        FindedModel controllerModel = null;
			CoroutineCommResult commResult = new CoroutineCommResult();
			Context.Update.UsedController = false;
			// Builds targets and descriptions as parallel lists with controllers moved to the
			// front, so [servo A, controller C, servo B] becomes [C, A, B]. With several
			// controllers the last one found goes first and becomes controllerModel.
			// UsedController is true whenever any controller is present.
			for (int ix = 0; ix < targetsOrigin.Count; ix++) {
				FindedModel target = targetsOrigin[ix];
				DeviceDescriptionData description = ManagerDataBase.Instance.FindDescription(target.modelNumber);
				if (description == null) continue;
				if (description.IsController) {
					Context.Update.UsedController = true;
					controllerModel = target;
					descriptions.Insert(0, description);
					targets.Insert(0, target);
				} else {
					descriptions.Add(description);
					targets.Add(target);
				}
			}
			
			// Writes one zero byte to ramLockAddress on each non-controller device, at its own
			// rate and with its own protocol. A failed write is only logged.
			for (int ix = 0; ix < targets.Count; ix++) {
				FindedModel target = targets[ix];
				DeviceDescriptionData description = descriptions[ix];
				if (description.IsController) continue;
				Bluetooth.SetBaudrate(Baudrate.Get(target.baudrate));
				switch (target.protocol) {
				case ProtocolType.ProtocolV1:
					yield return Main.StartCoroutine(Bluetooth.WriteDxlAsyncOld(commResult, target.id, description.ramLockAddress, 1, true, new byte[1]));
					break;
				case ProtocolType.ProtocolV2:
					yield return Main.StartCoroutine(Bluetooth.WriteDxlAsync(commResult, target.id, description.ramLockAddress, 1, true, new byte[1]));
					break;
				default:
					Debug.LogWarning("@@@@@");
					break;
				}
				if (commResult.data != COMM_RESULT.RX_SUCCESS) {
					Debug.Log("TorqueOff : " + target.id + ":" + target.baudrate + ":" + commResult.data);
				}
			}
			
			yield return new WaitForSeconds(1f);
			
			// Devices not on ProtocolV2 that have a protocolVersionAddress get the value 2 written
			// with the old protocol, with up to three tries. They are remembered in targetV1Backup
			// so the last loop can write their protocol back.
			for (int ix = 0; ix < targets.Count; ix++) {
				FindedModel target = targets[ix];
				int address = descriptions[ix].protocolVersionAddress;
				if (target.protocol == ProtocolType.ProtocolV2 || address < 0) continue;
				
				targetV1Backup.Add(target);
				
				Bluetooth.SetBaudrate(Baudrate.Get(target.baudrate));
				int tryCount = 0;
				do {
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsyncOld(commResult, target.id, address, 2, false));
					tryCount ++;
					Debug.LogWarning("- Protocol변경 : " + commResult.data + ": ID: " + target.id + ", Addr: " + address + ", Value: " + target.protocol + "=> " + ProtocolType.ProtocolV2);
				} while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3);
				
				yield return new WaitForSeconds(0.25f);
			}
			
			// Moves non-controller devices to BPS57600 before flashing, with up to three tries
			// each. Without a controller, devices already at BPS57600 are skipped; with one, every
			// device is written.
			for (int ix = 0; ix < targets.Count; ix++) {
				FindedModel target = targets[ix];
				DeviceDescriptionData description = descriptions[ix];
				int address = description.baudrateAddress;
				if (description.IsController) continue;
				if (!Context.Update.UsedController && target.baudrate == BaudrateV2Type.BPS57600) continue;
				Bluetooth.SetBaudrate(Baudrate.Get(target.baudrate));
				int tryCount = 0;
				do {
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, target.id, address, (byte)BaudrateV2Type.BPS57600, false));
					tryCount ++;
					Debug.LogWarning("- Baudrate변경 : " + commResult.data + ": ID: " + target.id + ", Addr: " + address + ", Value: " + target.baudrate + "=> " + BaudrateV2Type.BPS57600);
				} while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3);
				yield return new WaitForSeconds(0.25f);
			}
			
			// The link switches to Baudrate.BOOTLOADER for flashing. With a controller present, ID
			// 200 gets a 1 at address 12, as in SearchBootloader.
			Bluetooth.SetBaudrate(Baudrate.BOOTLOADER);
			if (Context.Update.UsedController) {
				yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 12, 1, true));
			}
			yield return new WaitForSeconds(0.2f);
			
			int succeedCount = 0;
			// Handles one device per pass and counts it in succeedCount, which _UpdateDevice uses
			// to place its share of the progress bar. A device already at its latest version, or
			// with no release, counts as done without flashing.
			for (int ix = 0; ix < targets.Count; ix++) {
				FindedModel target = targets[ix];
				DeviceDescriptionData description = descriptions[ix];
				DeviceDescriptionData.ReleaseNotes.Release latest = description.releaseNotes.GetLatest();
				
				// 펌업이 필요한 장치가 아니면 목록에서 제거하고 건너 뜀
				if (latest == null || target.firmwareVersion >= latest.version) {
					targetsOrigin.Remove(target);
					succeedCount++;
					continue;
				}
				
				Debug.LogWarning(string.Format("* * * * * * * * * * UpdateDevice [{0:000}] [{1}] {2} * * * * * * * * * *", target.id, target.baudrate, description.name));
				dialogWindow.progressWindow.messageViewer.Text +=
					string.Format("\n\n    ▶ {0}  {1}[{2}] {3}", description.name, Localization.Instance.Get("ID"), target.id, Localization.Instance.Get("Update in Progress..."));
				dialogWindow.progressWindow.messageViewer.Drag(1000);
				CoroutineBool stepSucceed = new CoroutineBool();
				// Pings the controller and saves its dynamixel channel byte when the description
				// has an address for it. It then writes 4 to address 21 and either reopens the
				// port with ReopenMagicString and waits 0.5 s (micro USB, model other than 380) or
				// just waits 1.5 s.
				if (description.IsController) {
					CoroutineString rxData = new CoroutineString();
					PingInfo ping = new PingInfo();
					CoroutineByteArray dynamixelChannel = null;
					Bluetooth.DiscardInBuffer();
					yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, target.id, ping, true));
					if (description.dynamixelChannelAddress > -1) {
						dynamixelChannel = new CoroutineByteArray(1);
						yield return Main.StartCoroutine(Bluetooth.ReadDxlAsync(commResult, target.id, description.dynamixelChannelAddress, 1, dynamixelChannel));
						Debug.LogWarning("dynamixelChannel : " + dynamixelChannel.data[0]);
					}
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, target.id, 21, 4, true));
					if (Bluetooth.isMicroUSB && description.modelNumber != 380) {
						yield return Main.StartCoroutine(Bluetooth.ReopenMagicString());
						yield return new WaitForSeconds(0.5f);
					} else {
						yield return new WaitForSeconds(1.5f);
					}
					Bluetooth.DiscardInBuffer();
					Bluetooth.WriteLineSafe(string.Empty, false);
					Bluetooth.WriteLineSafe(string.Empty, false);
					yield return new WaitForSeconds(0.5f);
					// Two blank lines must bring back a '-' reply. Without one the whole flashing
					// loop stops, leaving this device and all later ones in the list.
					yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "-" }));
					if (rxData.data != null) {
						yield return Main.StartCoroutine(_UpdateDevice(stepSucceed, targets.Count, succeedCount, description));
						if (stepSucceed.data) {
							if (Bluetooth.isMicroUSB) {
								yield return Main.StartCoroutine(Bluetooth.ReopenMagicString());
							}
							yield return new WaitForSeconds(2);
							commResult.data = COMM_RESULT.UNKNOWN;
							// Up to 20 pings 0.2 s apart must reach the reflashed controller, or
							// the loop stops. On success it is factory reset, its saved channel
							// byte is written back with a reboot when above 0, and the address 12
							// write is repeated.
							int pingTryCount = 0;
							do {
								yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, target.id, ping, true));
								yield return new WaitForSeconds(0.2f);
								pingTryCount++;
							} while (commResult.data != COMM_RESULT.RX_SUCCESS && pingTryCount < 20);
							if (commResult.data == COMM_RESULT.RX_SUCCESS) {
								yield return Main.StartCoroutine(Bluetooth.FactoryResetAsync(commResult, target.id, 2));
								if (Bluetooth.isMicroUSB) {
									yield return Main.StartCoroutine(Bluetooth.ReopenMagicString());
								}
								yield return new WaitForSeconds(0.7f);
								if (dynamixelChannel != null && dynamixelChannel.data[0] > 0) { 
									yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, description.dynamixelChannelAddress, dynamixelChannel.data[0], true));
									yield return Main.StartCoroutine(Bluetooth.RebootAsync(commResult, 200));
									yield return new WaitForSeconds(0.5f);
								}
								Bluetooth.SetBaudrate(Baudrate.BOOTLOADER);
								if (Context.Update.UsedController) {
									yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 12, 1, true));
									if (commResult.data != COMM_RESULT.RX_SUCCESS) {
										Debug.Log(commResult.data + ":" + target.id + ":" + BaudrateV2Type.BPS57600);
									}
								}
								targetsOrigin.Remove(target);
								succeedCount++;
								yield return new WaitForSeconds(0.5f);
							} else {
								break;
							}
						}
					} else {
						break;
					}
				} else {
					// Makes up to 10 attempts to catch the bootloader: send a carriage return,
					// reboot the device, then for up to 30 rounds send bursts of '#' until bytes
					// come back. A reply ending in '-' or '*' within 1 s, followed by the rest of
					// that line, marks it found. A failed write ends the attempt early.
					bool foundBootloader = false;
					int bootloaderTry = 0;
					int targetID = target.id;
					while (!foundBootloader && bootloaderTry < 10) {
						Bluetooth.DiscardInBuffer();
						Bluetooth.WriteSafe("\r", false);
						yield return null;
						yield return Main.StartCoroutine(Bluetooth.RebootAsync(commResult, targetID));
						for (int jx = 0; jx < 30; jx++) {
							for (int kx = 0; kx < 5; kx++) {
								Bluetooth.WriteSafe("#", false);
								System.Threading.Thread.Sleep(1);
							}
							if (Bluetooth.WriteSafe("#", false)) {
								if (Bluetooth.BufferCount > 0) {
									if (Bluetooth.WriteSafe("#", true)) {
										yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
										CoroutineString rxData = new CoroutineString();
										Bluetooth.SetReadTimeout(1000);
										yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "-", "*" }));
										Bluetooth.SetReadTimeout(0);
										if (rxData.data != null) {
											rxData.data = null;
											Bluetooth.SetReadTimeout(1000);
											yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "\n", "\r" }));
											Bluetooth.SetReadTimeout(0);
											foundBootloader = true;
											break;
										}
									} else {
										break;
									}
								}
								yield return null;
							} else {
								break;
							}
						}
						bootloaderTry ++;
					}
					
					// A failed flash is retried once after a notice; if the retry also fails, the
					// loop stops. A device whose bootloader never answered is reported as failed,
					// and the loop moves on.
					if (foundBootloader) {
						yield return Main.StartCoroutine(_UpdateDevice(stepSucceed, targets.Count, succeedCount, description));
						if (!stepSucceed.data) {
							yield return new WaitForSeconds(1f);
							GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_RetryInstall", true);
							yield return Main.StartCoroutine(_UpdateDevice(stepSucceed, targets.Count, succeedCount, description));
						}
						if (stepSucceed.data) {
							commResult.data = COMM_RESULT.UNKNOWN;
							// Pings up to 20 times 0.2 s apart and factory resets the device on
							// the first answer. The device is removed from the pending list
							// whether or not a ping got through.
							for (int jx = 0; jx < 20; jx++) {
								PingInfo ping = new PingInfo();
								yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, targetID, ping, false));
								if (commResult.data != COMM_RESULT.RX_SUCCESS) {
									Debug.LogWarning("펌업이 완료된 후 Ping : " + targetID + ":" + commResult.data);
								}
								yield return new WaitForSeconds(0.2f);
								if (commResult.data == COMM_RESULT.RX_SUCCESS) {
									yield return Main.StartCoroutine(Bluetooth.FactoryResetAsync(commResult, targetID, 2));
									yield return new WaitForSeconds(0.5f);
									break;
								}
							}
							targetsOrigin.Remove(target);
							succeedCount++;
						} else {
						    break;
						}
					}
				}
				// Reports per device. stepSucceed is false when flashing failed or never started.
				dialogWindow.progressWindow.messageViewer.Text +=
					string.Format("\n    ▶ {0}  {1}[{2}] {3}", description.name, Localization.Instance.Get("ID"), target.id, Localization.Instance.Get(stepSucceed.data ? "Update is Complete." : "Update Failed."));
			    dialogWindow.progressWindow.messageViewer.Drag(1000);
				yield return null;
			}
			
			// Restores non-controller baudrates after flashing, writing at Baudrate.BOOTLOADER.
			// With a controller every device goes to BPS1000000; without one, each gets its
			// scanned rate back. Devices found at BPS57600 without a controller were never changed
			// and are skipped again.
			for (int ix = 0; ix < targets.Count; ix++) {
				FindedModel target = targets[ix];
				DeviceDescriptionData description = descriptions[ix];
				int address = description.baudrateAddress;
				if (description.IsController) continue;
				if (!Context.Update.UsedController && target.baudrate == BaudrateV2Type.BPS57600) continue;
				BaudrateV2Type baudrate = Context.Update.UsedController ? BaudrateV2Type.BPS1000000 : target.baudrate;
				Bluetooth.SetBaudrate(Baudrate.BOOTLOADER);
				int tryCount = 0;
				do {
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, target.id, address, (byte)baudrate, false));
					tryCount ++;
					Debug.LogWarning("- Baudrate변경 : " + commResult.data + ": ID: " + target.id + ", Addr: " + address + ", Value: " + BaudrateV2Type.BPS57600 + "=> " + baudrate);
				} while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3);
				
				yield return new WaitForSeconds(0.25f);
			}
			
			// controllerModel is set whenever UsedController is, so its scanned rate reaches ID
			// 200. Up to 10 tries write BPS1000000 to address 12.
			if (Context.Update.UsedController) {
				Debug.LogWarning("제어기의 DXL Baudrate를 1M 로 변경");
				Bluetooth.SetBaudrate(Baudrate.Get(controllerModel.baudrate));
				int changeTryCount = 0;
				do {
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 12, (byte)BaudrateV2Type.BPS1000000, true));
					changeTryCount ++;
				} while (commResult.data != COMM_RESULT.RX_SUCCESS && changeTryCount < 10);
			}
			
			// Writes each remembered device's original protocol value back with a new-protocol
			// write. Its address is found through the device's index in targets.
			for (int ix = 0; ix < targetV1Backup.Count; ix++) {
				FindedModel target = targetV1Backup[ix];
				int address = descriptions[targets.IndexOf(target)].protocolVersionAddress;
				Bluetooth.SetBaudrate(Baudrate.Get(target.baudrate));
				int tryCount = 0;
				do {
					yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, target.id, address, (byte)target.protocol, false));
					tryCount ++;
					Debug.LogWarning("- Protocol변경 : " + commResult.data + ": ID: " + target.id + ", Addr: " + address + ", Value: " + ProtocolType.ProtocolV2 + "=> " + target.protocol);
				} while (commResult.data != COMM_RESULT.RX_SUCCESS && tryCount < 3);
			}
			
			// Success means every target was either already current or flashed and removed.
			succeed.data = targetsOrigin.Count == 0;
			if (succeed.data) {
				GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_SucceedInstall", true);
			} else {
				GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
			}
			DialogProgressWindow.progressValue = 1;
		}
		
		/// <summary>
		/// Streams one firmware image to a device already in its bootloader. total and done place
		/// this device's share on the bar: with 3 devices, 1 done and half the image sent, it reads
		/// 0.5/3 + 1/3 = 0.5. succeed ends true only when the final go or exit command is written.
		/// </summary>
		private IEnumerator _UpdateDevice(CoroutineBool succeed, int total, int done, DeviceDescriptionData target) {
			CoroutineBool processSucceed = new CoroutineBool();
			int progressValue = 0;
			// Model 350 uses a chunk-and-acknowledge loop on a background thread. Every other
			// model gets a load command, a 'Ready..' check and a plain stream.
			if (target.modelNumber == 350) {
				// isDownloadingBigData stays raised for the whole transfer and is lowered once the
				// thread ends; Open() also clears it.
				Bluetooth.isDownloadingBigData = true;
				byte[] firmwareBinary = target.LoadFirmware();
				// Each chunk carries up to 128 image bytes plus the byte sum that AppendBytesum
				// adds.
				int maxBufSize = 128;
				bool threadIsDone = false;
				System.Threading.ThreadStart threadStart = () => {
					List<byte> rxBuffer = new List<byte>();
					try {
						Bluetooth.WriteReturn();
						Bluetooth.WriteSafe(target.GetLoadCommand(), true);
						System.Threading.Thread.Sleep(10);
						// After each chunk the thread polls SerialPortCTRL.port byte by byte. 'O:'
						// advances by the chunk size and, if more remains, sends 'X' before the
						// next chunk. 'X:' fails, as do more than 200 polls without either.
						while (!threadIsDone && progressValue < firmwareBinary.Length) {
							DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length / total + done / (float)total;
							int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
							byte[] writeBytes = new byte[count];
							for (int ix = 0; ix < count; ix++) {
								writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
							}
							ManagerDataBase.AppendBytesum(ref writeBytes);
							if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
								succeed.data = false;
								threadIsDone = true;
								Debug.Log("실패 1");
								break;
							}
							System.Threading.Thread.Sleep(40);
							int wait = 0;
							while (!threadIsDone) {
								try {
									int byteRead = SerialPortCTRL.port.ReadByte();
									if (byteRead > -1) {
										rxBuffer.Add((byte)byteRead);
									}
								} catch (System.TimeoutException) {}
								string s = BluetoothBase.GetString(rxBuffer.ToArray());
								if (s.Contains("O:")) {
									progressValue += count;
									if (progressValue < firmwareBinary.Length) {
										System.Threading.Thread.Sleep(10);
										if (!Bluetooth.WriteSafe("X", false)) {
											succeed.data = false;
											threadIsDone = true;
											Debug.Log("실패 2");
										}
										System.Threading.Thread.Sleep(30);
									}
									rxBuffer.Clear();
									break;
								} else if (s.Contains("X:")) {
									succeed.data = false;
									threadIsDone = true;
									Debug.Log("실패 3");
									rxBuffer.Clear();
									break;
								} else if (progressValue >= firmwareBinary.Length) {
									threadIsDone = true;
									Debug.Log("성공 1");
								}
								if (wait > 200) {
									succeed.data = false;
									threadIsDone = true;
									break;
								}
								wait ++;
								System.Threading.Thread.Sleep(1);
							}
						}
					} catch (System.Exception) {
					}
					// However the loop ended, including a swallowed exception, success is
					// recomputed from how far progressValue got. Only then is threadIsDone set,
					// which releases the waiting coroutine.
					System.Threading.Thread.Sleep(100);
					succeed.data = (progressValue >= firmwareBinary.Length);
					threadIsDone = true;
				};
				System.Threading.Thread thread = new System.Threading.Thread(threadStart);
				thread.IsBackground = true;
				thread.Start();
				// The coroutine checks the flag once per frame. progressValue and succeed are
				// captured by the lambda and written from the thread.
				while (!threadIsDone) {
					yield return null;
				}
				thread.Abort();
				Bluetooth.isDownloadingBigData = false;
				if (!succeed.data) {
					GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
					yield break;
				}
				// The go command, framed by two returns, is sent only after the whole image was
				// acknowledged.
				Bluetooth.WriteReturn();
				processSucceed.data = Bluetooth.WriteLineSafe(target.GetGoCommand(), true);
				Bluetooth.WriteReturn();
				yield return new WaitForSeconds(0.5f);
				succeed.data = processSucceed.data;
				if (!succeed.data) {
					GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
				}
			} else {
				// The image already carries its byte sum as the last byte, which the log prints.
				byte[] firmwareBinary = target.LoadFirmwareWithBytesum();
				Debug.LogWarning("Start Data Stream : " + target.name + " Length : " + firmwareBinary.Length +", ByteSum : " + firmwareBinary[firmwareBinary.Length - 1]);
				// _LoadCommand reports only whether its writes went out; _CheckReady then waits up
				// to 5 s for 'Ready..'. A failed write closes the whole dialog through
				// CloseException.
				yield return Main.StartCoroutine(_LoadCommand(target, processSucceed));
				if (processSucceed.data) {
					yield return Main.StartCoroutine(_CheckReady(processSucceed));
					if (processSucceed.data) {
						Bluetooth.isDownloadingBigData = true;
						// Chunk size depends on the link: 256 bytes back to back on micro USB;
						// otherwise 32 over Bluetooth serial or when UsedController is set, else
						// 64, with 8 ms between chunks. Example: a 10,000-byte image at 64 takes
						// 157 writes, the last one 16 bytes.
						if (Bluetooth.isMicroUSB) {
							int maxBufSize = 256;
							bool threadIsDone = false;
							System.Threading.ThreadStart threadStart = () => {
								while (progressValue < firmwareBinary.Length) {
									DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length / total + done / (float)total;
									int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
									byte[] writeBytes = new byte[count];
									for (int ix = 0; ix < count; ix++) {
										writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
									}
									if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
										succeed.data = false;
										break;
									}
									progressValue += count;
								}
								threadIsDone = true;
							};
							System.Threading.Thread thread = new System.Threading.Thread(threadStart);
							thread.IsBackground = true;
							thread.Start();
							while (!threadIsDone) {
								yield return null;
							}
							thread.Abort();
						} else {
							int maxBufSize = Bluetooth.isBluetoothSerial ? 32 : Context.Update.UsedController ? 32 : 64;
							bool threadIsDone = false;
							System.Threading.ThreadStart threadStart = () => {
								while (progressValue < firmwareBinary.Length) {
									DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length / total + done / (float)total;
									int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
									byte[] writeBytes = new byte[count];
									
									for (int ix = 0; ix < count; ix++) {
										writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
									}
									
									if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
										succeed.data = false;
										break;
									}
									progressValue += count;
									
									System.Threading.Thread.Sleep(8);
								}
								threadIsDone = true;
							};
							System.Threading.Thread thread = new System.Threading.Thread(threadStart);
							thread.IsBackground = true;
							thread.Start();
							while (!threadIsDone) {
								yield return null;
							}
							thread.Abort();
						}
						Bluetooth.isDownloadingBigData = false;
						yield return new WaitForSeconds(0.25f);
						// A short write leaves progressValue below the length and skips the
						// success check, so succeed is never set true.
						if (progressValue >= firmwareBinary.Length) {
							// _CheckSuccess needs rxCount 0, the position of 'Success' in its
							// list. 'Fail', 'Error' or a 5 s timeout all count as failure.
							yield return Main.StartCoroutine(_CheckSuccess(processSucceed));
							if (processSucceed.data) {
								yield return new WaitForSeconds(0.25f);
								// Devices marked CanNotDirectTest get the exit command, and the
								// dialog closes after a notice without a disconnect message. Other
								// devices get the go command.
								if (target.CanNotDirectTest) {
									succeed.data = Bluetooth.WriteLineSafe(target.GetExitCommand(), true);
									GUIMainBase.Log(GUIMainBase.LogType.NoticeLong, 
										string.Format("{0}\n\n{1}", Localization.Instance.Get("msg_SucceedInstall"), Localization.Instance.Get("To proceed with the test, click the [Update & Test] menu after turning on the controller back.")),
										false
									);
									yield return new WaitForSeconds(2f);
									dialogWindow.enableDisconnectMessage = false;
									dialogWindow.Close();
								} else {
									yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
									succeed.data = Bluetooth.WriteLineSafe(target.GetGoCommand(), true);
									yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
									yield return new WaitForSeconds(1f);
								}
							}
						}
					}
					if (!succeed.data) {
						GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
					}
				} else {
					yield return Main.StartCoroutine(CloseException("msg_NotFoundBluetooth"));
				}
			}
		}
		
		/// <summary>
		/// Resolves the first picked product by name. succeed is set only when a matching
		/// description exists, so Next goes nowhere otherwise.
		/// </summary>
		private IEnumerator SelectRecoveryTarget(CoroutineBool succeed) {
			ProductData pickedData = ((DialogProductWindow)Ui).productList.PickedFirst.GetData<ProductData>(1);
			Context.Recovery.Target = ManagerDataBase.Instance.FindDescription(pickedData.name);
			if (Context.Recovery.Target != null) {
				succeed.data = true;
			}
			yield break;
		}
		
		/// <summary>
		/// Runs when the second caution page is shown. Without an open link the dialog closes
		/// through CloseException. Otherwise it switches to Baudrate.BOOTLOADER and identifies the
		/// bootloader differently for controllers and servos, filling Context.Recovery.Bootloader
		/// and BootloaderVersion for the check page.
		/// </summary>
		private IEnumerator SearchBootloader(CoroutineBool succeed) {
			DeviceDescriptionData target = Context.Recovery.Target;
			if (Bluetooth.IsOpen()) {
				Bluetooth.SetBaudrate(Baudrate.BOOTLOADER);
				Bluetooth.DiscardInBuffer();
				if (target.IsController) {
					if (Bluetooth.WriteLineSafe("v", true)) {
						yield return new WaitForSeconds(1f);
						CoroutineString rxData = new CoroutineString();
						Bluetooth.SetReadTimeout(300);
						yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "SYSTEM O.K. " }));
						Bluetooth.SetReadTimeout(0);
						if (rxData.data != null) {
							rxData.data = null;
							yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "\n-" }));
							if (rxData.data != null) {
								try {
									// Example: a reply '(NAME Boot loader V1.0)' splits into
									// '(NAME' and '1.0)', giving Bootloader 'NAME' and version
									// '1.0'. A reply without the marker throws on split[1]; the
									// exception is caught and execution falls through to the
									// failure path.
									string[] split = rxData.data.Split(new string[] { " Boot loader V" }, System.StringSplitOptions.RemoveEmptyEntries);
									Context.Recovery.Bootloader = split[0].Replace("(", string.Empty);
									Context.Recovery.BootloaderVersion= split[1].Replace(")", string.Empty);
									succeed.data = true;
									GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_FoundBootloader", true);
									yield break;
								} catch (System.Exception) {
								}
							}
						}
					}
				} else if (target.IsDynamixel) {
					Debug.LogWarning("제어기 DXL Baudrate 57600");
					CoroutineCommResult commResult = new CoroutineCommResult();
					PingInfo controllerPing = new PingInfo();
					// ID 200 is pinged twice. Only when it answers as 200 is address 12 written
					// and UsedController set, which later shrinks RestoreDevice's chunk size to 32
					// bytes.
					yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, 200, controllerPing, true));
					yield return Main.StartCoroutine(Bluetooth.PingDxlAsync(commResult, 200, controllerPing, true));
					if (controllerPing.id == 200) {
						yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 12, 1, true));
						Context.Recovery.UsedController = true;
					} else {
						Context.Recovery.UsedController = false;
					}
					Debug.LogWarning(" Context.Recovery.UseController : " + Context.Recovery.UsedController);
					// Unlike the 10-attempt loop in UpdateDevices, this repeats until the
					// bootloader answers or a write fails, and sends no reboot. A write failure
					// ends the coroutine without the not-found log.
					while (true) {
						yield return null;
						Bluetooth.WriteSafe("\r", false);
						for (int ix = 0; ix < 30; ix++) {
							for (int jx = 0; jx < 5; jx++) {
								Bluetooth.WriteSafe("#", false);
								System.Threading.Thread.Sleep(1);
							}
							if (Bluetooth.WriteSafe("#", false)) {
								if (Bluetooth.BufferCount > 0) {
									if (Bluetooth.WriteSafe("#", true)) {
										yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
										CoroutineString rxData = new CoroutineString();
										Bluetooth.SetReadTimeout(1000);
										yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "-", "*" }));
										Bluetooth.SetReadTimeout(0);
										if (rxData.data != null) {
											rxData.data = null;
											Bluetooth.SetReadTimeout(1000);
											yield return Main.StartCoroutine(Bluetooth.ReadToAsync(rxData, null, true, new string[] { "\n", "\r" }));
											Bluetooth.SetReadTimeout(0);
											// Servo bootloaders are identified by the fixed
											// Dynamixel values kept in Context.Recovery, not by
											// parsing the reply.
											Context.Recovery.Bootloader = Context.Recovery.DynamixelBootloader;
											Context.Recovery.BootloaderVersion = Context.Recovery.DynamixelBootloaderVersion;
											succeed.data = true;
											GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_FoundBootloader", true);
											yield return new WaitForSeconds(0.5f);
											yield break;
										}
									} else {
										yield break;
									}
								}
								yield return null;
							} else {
								yield break;
							}
						}
					}
				}
				// Reached when the controller handshake fails or the target is neither a
				// controller nor a servo. It clears both fields and reports not found without
				// setting succeed.
				Context.Recovery.Bootloader = null;
				Context.Recovery.BootloaderVersion = null;
				GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_NotFoundBootloader", true);
				yield break;
			}
			yield return Main.StartCoroutine(CloseException("msg_NotFoundBluetooth"));
		}
		
		/// <summary>
		/// Compares the target's expected bootloaderName with the name found. A mismatch, including
		/// a cleared name, closes the dialog.
		/// </summary>
		private IEnumerator MatchBootloader(CoroutineBool succeed) {
			succeed.data = Context.Recovery.Target.bootloaderName == Context.Recovery.Bootloader;
			if (!succeed.data) {
				yield return Main.StartCoroutine(CloseException("msg_NotMatchBootloader"));
			}
		}
		
		/// <summary>
		/// Flashes Context.Recovery.Target with the same two transfer schemes as _UpdateDevice, but
		/// the bar covers this one device, and a reset command follows the image. Afterwards a
		/// servo recovery writes BPS1000000 to address 12 on ID 200. A successful run either closes
		/// the dialog or disconnects silently.
		/// </summary>
		private IEnumerator RestoreDevice(CoroutineBool succeed) {
			CoroutineBool processSucceed = new CoroutineBool();
			int progressValue = 0;
			DeviceDescriptionData target = Context.Recovery.Target;
			if (target.modelNumber == 350) {
				Bluetooth.isDownloadingBigData = true;
				byte[] firmwareBinary = target.LoadFirmware();
				int maxBufSize = 128;
				bool threadIsDone = false;
				System.Threading.ThreadStart threadStart = () => {
					List<byte> rxBuffer = new List<byte>();
					try {
						Bluetooth.WriteReturn();
						Bluetooth.WriteSafe(target.GetLoadCommand(), true);
						System.Threading.Thread.Sleep(10);
						while (!threadIsDone && progressValue < firmwareBinary.Length) {
							DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length;
							int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
							byte[] writeBytes = new byte[count];
							for (int ix = 0; ix < count; ix++) {
								writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
							}
							ManagerDataBase.AppendBytesum(ref writeBytes);
							if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
								succeed.data = false;
								threadIsDone = true;
								Debug.Log("실패 1");
								break;
							}
							System.Threading.Thread.Sleep(40);
							int wait = 0;
							while (!threadIsDone) {
								try {
									int byteRead = SerialPortCTRL.port.ReadByte();
									if (byteRead > -1) {
										rxBuffer.Add((byte)byteRead);
									}
								} catch (System.TimeoutException) {}
								string s = BluetoothBase.GetString(rxBuffer.ToArray());
								if (s.Contains("O:")) {
									progressValue += count;
									if (progressValue < firmwareBinary.Length) {
										System.Threading.Thread.Sleep(10);
										if (!Bluetooth.WriteSafe("X", false)) {
											succeed.data = false;
											threadIsDone = true;
											Debug.Log("실패 2");
										}
										System.Threading.Thread.Sleep(30);
									}
									rxBuffer.Clear();
									break;
								} else if (s.Contains("X:")) {
									succeed.data = false;
									threadIsDone = true;
									Debug.Log("실패 3");
									rxBuffer.Clear();
									break;
								} else if (progressValue >= firmwareBinary.Length) {
									threadIsDone = true;
									Debug.Log("성공 1");
								}
								if (wait > 200) {
									succeed.data = false;
									threadIsDone = true;
									break;
								}
								wait ++;
								System.Threading.Thread.Sleep(1);
							}
						}
					} catch (System.Exception) {
					}
					System.Threading.Thread.Sleep(100);
					succeed.data = (progressValue >= firmwareBinary.Length);
					threadIsDone = true;
				};
				System.Threading.Thread thread = new System.Threading.Thread(threadStart);
				thread.IsBackground = true;
				thread.Start();
				while (!threadIsDone) {
					yield return null;
				}
				thread.Abort();
				Bluetooth.isDownloadingBigData = false;
				Debug.Log("threadIsDone : " + threadIsDone + ":" +succeed.data);
				if (!succeed.data) {
					GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
					yield break;
				}
				Bluetooth.WriteReturn();
				// Model 350 gets the reset command straight after the acknowledged image.
				// _CheckReset2 then accepts several fragments of 'Reset', so a reply missing its
				// first or last character still matches.
				processSucceed.data = Bluetooth.WriteLineSafe(target.GetResetCommand(), true);
				Bluetooth.WriteReturn();
				yield return Main.StartCoroutine(_CheckReset2(processSucceed));
				yield return new WaitForSeconds(0.5f);
				DialogProgressWindow.progressValue = 1;
				succeed.data = processSucceed.data;
				if (succeed.data) {
					GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_SucceedInstall", true);
				} else {
					GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
				}
			} else {
				byte[] firmwareBinary = target.LoadFirmwareWithBytesum();
				Debug.LogWarning("Start Data Stream : " + target.name + " Length : " + firmwareBinary.Length +", ByteSum : " + firmwareBinary[firmwareBinary.Length - 1]);
				yield return Main.StartCoroutine(_LoadCommand(target, processSucceed));
				if (processSucceed.data) {
					yield return Main.StartCoroutine(_CheckReady(processSucceed));
					if (processSucceed.data) {
						Bluetooth.isDownloadingBigData = true;
						if (Bluetooth.isMicroUSB) {
							int maxBufSize = 256;
							bool threadIsDone = false;
							System.Threading.ThreadStart threadStart = () => {
								while (progressValue < firmwareBinary.Length) {
									DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length;
									int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
									byte[] writeBytes = new byte[count];
									for (int ix = 0; ix < count; ix++) {
										writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
									}
									if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
										succeed.data = false;
										break;
									}
									progressValue += count;
								}
								threadIsDone = true;
							};
							System.Threading.Thread thread = new System.Threading.Thread(threadStart);
							thread.IsBackground = true;
							thread.Start();
							while (!threadIsDone) {
								yield return null;
							}
							thread.Abort();
						} else {
							int maxBufSize = Bluetooth.isBluetoothSerial ? 32 : Context.Recovery.UsedController ? 32 : 64;
							bool threadIsDone = false;
							System.Threading.ThreadStart threadStart = () => {
								while (progressValue < firmwareBinary.Length) {
									DialogProgressWindow.progressValue = (float)progressValue / firmwareBinary.Length;
									int count = (firmwareBinary.Length - progressValue) >= maxBufSize ? maxBufSize : firmwareBinary.Length - progressValue;
									byte[] writeBytes = new byte[count];
									
									for (int ix = 0; ix < count; ix++) {
										writeBytes[ix] = (byte)(firmwareBinary[progressValue + ix] & 0x00FF);
									}
									
									if (!Bluetooth.WriteSafe(writeBytes, writeBytes.Length, false)) {
										succeed.data = false;
										break;
									}
									progressValue += count;
									System.Threading.Thread.Sleep(8);
								}
								threadIsDone = true;
							};
							System.Threading.Thread thread = new System.Threading.Thread(threadStart);
							thread.IsBackground = true;
							thread.Start();
							while (!threadIsDone) {
								yield return null;
							}
							thread.Abort();
						}
						Bluetooth.isDownloadingBigData = false;
						yield return new WaitForSeconds(0.25f);
						if (progressValue >= firmwareBinary.Length) {
							yield return Main.StartCoroutine(_CheckSuccess(processSucceed));
							if (processSucceed.data) {
								// After 'Success' the reset command must be answered within 3 s by
								// one of _CheckReset's strings. Only then is the exit command
								// sent, and its write result becomes succeed.
								yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
								if (Bluetooth.WriteLineSafe(target.GetResetCommand(), false)) {
									yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
									yield return Main.StartCoroutine(_CheckReset(processSucceed));
									if (processSucceed.data) {
										yield return new WaitForSeconds(0.2f);
										yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
										yield return new WaitForSeconds(1f);
										succeed.data = Bluetooth.WriteLineSafe(target.GetExitCommand(), true);
										yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
										yield return new WaitForSeconds(1f);
									}
								}
							} else {
								// When the success check fails, up to 4096 characters waiting on
								// the link are read into the log.
								CoroutineString str = new CoroutineString();
								yield return Main.StartCoroutine(Bluetooth.ReadExistingStringAsync(str, 4096));
								Debug.LogWarning("Stream Fail : " + str.data);
							}
						}
					}
					if (succeed.data) {
						GUIMainBase.Log(GUIMainBase.LogType.Notice, "msg_SucceedInstall", true);
					} else {
						GUIMainBase.Log(GUIMainBase.LogType.Error, "msg_FailedInstall", true);
					}
				} else {
					yield return Main.StartCoroutine(CloseException("msg_NotFoundBluetooth"));
				}
			}
			// Runs whether or not flashing worked and whether or not ID 200 answered during
			// SearchBootloader.
			if (target.IsDynamixel) {
				Debug.LogWarning("제어기 DXL Baudrate 원상복구");
				yield return new WaitForSeconds(0.5f);
				CoroutineCommResult commResult = new CoroutineCommResult();
				yield return Main.StartCoroutine(Bluetooth.WriteByteAsync(commResult, 200, 12, (byte)BaudrateV2Type.BPS1000000, true));
			}
			if (processSucceed.data) {
				// A first step of recovery_Information matches the list UpdateDevices builds; that
				// path ends by closing the dialog after a notice.
				if (target.CanNotUpdate && dialogWindow.DataList[0].dialogType == DialogType.recovery_Information) {
					GUIMainBase.Log(GUIMainBase.LogType.NoticeLong, 
						string.Format("{0}\n\n{1}", Localization.Instance.Get("msg_SucceedInstall"), Localization.Instance.Get("To proceed with the test, click the [Update & Test] menu after turning on the controller back.")),
						false
					);
					yield return new WaitForSeconds(2f);
					dialogWindow.enableDisconnectMessage = false;
					dialogWindow.Close();
				} else {
					DialogProgressWindow.progressValue = 1;
					dialogWindow.enableDisconnectMessage = false;
					yield return Main.StartCoroutine(Disconnect(null));
					if (target.IsDynamixel) {
						GUIMainBase.Log(GUIMainBase.LogType.NoticeLong, Localization.Instance.Get("Please turn the Dynamixel off and on."), true);
					}
				}
			}
		}
		
		/// <summary>
		/// succeed reflects only the last write: the carriage return's result is overwritten by the
		/// load command's. Servos also get a trailing return.
		/// </summary>
		private IEnumerator _LoadCommand(DeviceDescriptionData target, CoroutineBool succeed) {
			succeed.data = false;
			yield return null;
			Bluetooth.DiscardInBuffer();
			succeed.data = Bluetooth.WriteSafe("\r", false);
			yield return null;
			succeed.data = Bluetooth.WriteSafe(target.GetLoadCommand(), true);
			// only dynamixel
			if (target.IsDynamixel) {
				yield return Main.StartCoroutine(Bluetooth.WriteReturnAsync());
			}
		}
		
		/// <summary>
		/// rxCount starts at -1, so a timeout leaves it negative; 0 means 'Ready..' arrived within
		/// 5 s. The read timeout is set back to 0 afterwards.
		/// </summary>
		private IEnumerator _CheckReady(CoroutineBool succeed) {
			Bluetooth.SetReadTimeout(5000);
			CoroutineInt rxCount = new CoroutineInt() { data = -1 };
			yield return Main.StartCoroutine(Bluetooth.ReadToAsync(null, rxCount, true, new string[] { "Ready.." }));
			Bluetooth.SetReadTimeout(0);
			succeed.data = (rxCount.data == 0);
		}
		
		private IEnumerator _CheckSuccess(CoroutineBool succeed) {
			Bluetooth.SetReadTimeout(5000);
			CoroutineInt rxCount = new CoroutineInt() { data = -1 };
			yield return Main.StartCoroutine(Bluetooth.ReadToAsync(null, rxCount, true, new string[] { "Success", "Fail", "Error" }));
			Bluetooth.SetReadTimeout(0);
			succeed.data = (rxCount.data == 0);
		}
		
		/// <summary>
		/// Any of the four strings within 3 s counts, because every non-negative rxCount passes.
		/// </summary>
		private IEnumerator _CheckReset(CoroutineBool succeed) {
			Bluetooth.SetReadTimeout(3000);
			CoroutineInt rxCount = new CoroutineInt() { data = -1 };
			yield return Main.StartCoroutine(Bluetooth.ReadToAsync(null, rxCount, true, new string[] { "EEPROM Control table reset.", "Reset Operation...", "Reset control_table", "OK" }));
			Bluetooth.SetReadTimeout(0);
			succeed.data = (rxCount.data >= 0);
		}
		
		private IEnumerator _CheckReset2(CoroutineBool succeed) {
			Bluetooth.SetReadTimeout(3000);
			CoroutineInt rxCount = new CoroutineInt() { data = -1 };
			yield return Main.StartCoroutine(Bluetooth.ReadToAsync(null, rxCount, true, new string[] { "Reset", "Rese", "eset", "ese" }));
			Bluetooth.SetReadTimeout(0);
			succeed.data = (rxCount.data >= 0);
		}
		
		/// <summary>
		/// Signature shared by every step callback. It is a coroutine that reports success through
		/// the passed CoroutineBool instead of a return value, so it can span many frames.
		/// </summary>
		public delegate IEnumerator AsyncAction(CoroutineBool succeed);
	}
	#endregion PRIVATE METHOD
}
