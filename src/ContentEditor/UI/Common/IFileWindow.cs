using System;

/// <summary> A file dialog: NGUI's UIFileWindow or the native OSXFileWindow (PlatformPluginsManager.GetFileWindow) </summary>
public interface IFileWindow
{
	void Open();
	void SetFileEndsWith(string[] fileEndsWith);
	void SetFileIcons(string[] icons);
	void SetSaveOrOpen(bool saveOrOpen);
	void SetCancelAction(Action onCancel);
	void SetOkAction(Action onOK);
	/// <summary>
	/// CurrentSavePath has no setter; set the save name through this property.
	/// </summary>
	string CurrentSaveName { get; set; }
	string CurrentOpenPath { get; set; }
	string CurrentSavePath { get; }
	bool FileOrDirectory { get; }
}
