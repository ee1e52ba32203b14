/*
 * This is the manager app's main GUI. Its startup is split across hooks: finding sub-windows,
 * registering handlers and the file dialog thread, loading window data, and an asynchronous pass.
 * The async pass restores the recent product, shows a loading message for a first-launch-dependent
 * time, checks for updates on non-mobile platforms, and then lists the supported products. On quit
 * it also starts a Bluetooth disconnect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ManagerMain : GUIMainBase
{
	public static bool IsTutorialMode = true;
	
	/* Window */
	public UITabButtonGroup mainTab;
	public HomeWindow homeWindow;
	public ManagingWindow managingWindow;
	public TerminalWindow terminalWindow;
	public TopFrameWindow topWindow;

	protected override void OnAwakeData ()
	{
		base.OnAwakeData ();
		this.homeWindow.OnFindSubWindow ();
		this.managingWindow.OnFindSubWindow ();
		this.terminalWindow.OnFindSubWindow ();
	}

	protected override void OnAwakeEvent ()
	{
		this.homeWindow.OnRegisterEvent ();
		this.managingWindow.OnRegisterEvent ();
		this.terminalWindow.OnRegisterEvent ();
		// topWindow takes part in registration and loading, but not in the OnFindSubWindow calls
		// in OnAwakeData.
		this.topWindow.OnRegisterEvent ();
		
		// The file dialogs use the "Open" and "Save" keys and are limited to the "tsk" extension.
		this._InitializeDialogThread(
			new WinformThread.KeyExtensionPair()
			{ openKey = "Open", saveKey = "Save", extensions = new string[]{ "tsk" } }
		);
	}

	protected override void OnLoadUI ()
	{	
		this.homeWindow.OnLoadData ();
		this.managingWindow.OnLoadData ();
		this.terminalWindow.OnLoadData ();
		this.topWindow.OnLoadData ();
	}

	protected override System.Collections.IEnumerator OnLoadUIAsync ()
	{
		//Get Launcher Setting
		string recentlyProduct = Configuration.GetValue ("recentProduct");
		Debug.LogWarning("recentProduct : " + recentlyProduct);
		this.homeWindow.SelectRecentlyProduct (recentlyProduct);

		//Loading.............when not first
		progressWindow.SetText("Loading UI...", string.Empty);
		progressWindow.Open ();

		string launched = Configuration.GetValue ("NotFirst");
		// The wait is 1 second when "NotFirst" holds the string "True" and 2.5 seconds otherwise.
		// The flag is then written, so only the first launch gets the longer wait.
		yield return new WaitForSeconds (launched == bool.TrueString ? 1f : 2.5f);
		//update check
		//////////////////////////////////////////////////////////////////////////////
		// mobile(iso, android) is NOT support manual update, sampen ota function. //
		//////////////////////////////////////////////////////////////////////////////
		Configuration.SetValue ("NotFirst", bool.TrueString);

		// Automatic update checks run only on non-mobile platforms.
		if(!PlatformPluginsManager.IsMobile)
			AutoCheckForUpdates ();
		

		//etc
		progressWindow.Close ();

		// Each supported product is appended after two line breaks as an indented dash entry,
		// below the localized heading.
		messageWindow.titleText.text = SingletonBase<Localization>.Instance.Get ("R+ Manager 2.0 Light");
		messageWindow.textViewer.Text = SingletonBase<Localization>.Instance.Get ("msg_SupportProductTitle");
		List<string> supported = SingletonBase<ManagerDataBase>.Instance.GetSupportProducts ();
		for(int i = 0; i < supported.Count; ++i)
		{
			messageWindow.textViewer.Text += string.Format("\n\n   - {0}", supported[i]);
		}
		messageWindow.Open ();
	}

	protected override void OnQuitUI ()
	{
		base.OnQuitUI ();
        
        // The Bluetooth disconnect runs as a coroutine started after the base quit handling.
        this.StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
	}
	
	protected override void OnClickQuit ()
	{
		base.OnClickQuit ();
	}
}
