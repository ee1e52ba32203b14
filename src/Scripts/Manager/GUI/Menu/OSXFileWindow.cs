/*
 * Implements the file-window interface by calling the static panel functions on
 * PlatformPluginsManager once per Open. Callers first set the extensions, the save-or-open mode
 * and the two actions. Open then builds a space-separated filter and shows the matching panel,
 * seeded with the path stored under "dialogPathKey". It keeps the returned path in CurrentSavePath
 * or CurrentOpenPath, then runs the cancel action when that path is null or empty and the OK
 * action otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class OSXFileWindow : IFileWindow
{
    Action _onCancel;
    Action _onOK;
    string[] _fileEndsWith;
    bool _saveOrOpen;

    public void Open()
    {
        string filter = string.Empty;
        // SetFileEndsWith must be called before Open, and each entry needs at least one character.
        // For { ".txt", ".csv" } the filter becomes "txt csv " with a trailing space.
        for(int i = 0; i < _fileEndsWith.Length; i ++)
        {
            // remove the leading '.'
            filter += (_fileEndsWith[i].Remove(0, 1) + " ");
        }

        if(_saveOrOpen)
        {
            CurrentSavePath = PlatformPluginsManager.openSaveFilePanel(UnityEngine.PlayerPrefs.GetString("dialogPathKey"), filter);
            // The name is taken before the emptiness check, so a cancel also replaces it;
            // "/a/data.csv" gives "data".
            CurrentSaveName = Path.GetFileNameWithoutExtension(CurrentSavePath);
            if(String.IsNullOrEmpty(CurrentSavePath))
            {
                if(_onCancel != null)
                {
                    _onCancel();
                }
            }
            else
            {
                if(_onOK != null)
                {
                    _onOK();
                }
            }
        }
        else
        {
            CurrentOpenPath = PlatformPluginsManager.openOpenFilePanel(UnityEngine.PlayerPrefs.GetString("dialogPathKey"), filter);

            if(String.IsNullOrEmpty(CurrentOpenPath))
            {
                if(_onCancel != null)
                {
                    _onCancel();
                }
            }
            else
            {
                if(_onOK != null)
                {
                    _onOK();
                }
            }
        }
    }
    public void SetFileEndsWith(string[] fileEndsWith)
    {
        _fileEndsWith = fileEndsWith;
    }
    public void SetFileIcons(string[] icons)
    {
    }
    public void SetSaveOrOpen(bool SaveOrOpen)
    {
        _saveOrOpen = SaveOrOpen;
    }
    public void SetCancelAction(Action onCancel)
    {
        _onCancel = onCancel;
    }
    public void SetOkAction(Action onOK)
    {
        _onOK = onOK;
    }

    public string CurrentSaveName { get; set; }
    public string CurrentOpenPath { get; set; }
    public string CurrentSavePath { get; set; }

    public bool FileOrDirectory { get { return true; } }
}
