/*
 * Wraps the Win32 common open and save file dialogs through P/Invoke. Both public methods build
 * the dialog structure with _MakeFileNameInfo and show the dialog. On confirmation they check that
 * the chosen folder exists, write the name, folder and extension back through the ref arguments,
 * and pass the full path to onOK. onFail runs when that folder is missing, and onCancel runs when
 * the dialog call returns false. The ref arguments change only on success.
 */
using System;
using System.IO;
using UnityEngine;

using System.Runtime.InteropServices;


/// <summary>
/// file dialog 관련 helper
/// </summary>
public static class DialogHelper
{
    #region Native Methods


    //file dialog호출용

    [DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
    public static extern IntPtr GlobalLock(IntPtr hMem);
    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
    public static extern bool GlobalUnlock(IntPtr hMem);

    [DllImport("comdlg32.dll", CharSet = CharSet.Auto)]
    public static extern bool PrintDlg([In, Out] PRINTDLG lppd);

    [System.Runtime.InteropServices.DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] FileNameInfo fileNameInfo);

    [System.Runtime.InteropServices.DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool GetSaveFileName([In, Out] FileNameInfo fileNameInfo);

    #endregion


    /// <summary>
    /// extensions needs at least one entry, because _MakeFileNameInfo reads extensions[0]. Passing
    /// the same initialDirectory variable again starts the next dialog in the last chosen folder.
    /// </summary>
    public static void OpenOpenFileDialog(ref string initialDirectory, ref string fileName, ref string fileExtension, Action<string> onOK, Action<string> onCancel, Action onFail, params string[] extensions)
    {
        FileNameInfo fileDialog = _MakeFileNameInfo(initialDirectory, extensions);

        if (GetOpenFileName(fileDialog))
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileDialog.fileName)))
            {
                if (onFail != null)
                    onFail();

                return;
            }

            Debug.Log("Selected file with full path: " + fileDialog.fileName);
            fileName = Path.GetFileNameWithoutExtension(fileDialog.fileName);
            initialDirectory = Path.GetDirectoryName(fileDialog.fileName);
            // For "C:\data\pose.txt" this gives fileName "pose", initialDirectory "C:\data" and
            // fileExtension "txt".
            fileExtension = Path.GetExtension(fileDialog.fileName).Replace(".", string.Empty);

            if (onOK != null)
                onOK(fileDialog.fileName);
        }
        else if (onCancel != null)
        {
            onCancel(fileDialog.fileName);
        }
    }

    public static void OpenSaveFileDialog(ref string initialDirectory, ref string fileName, ref string fileExtension, Action<string> onOK, Action<string> onCancel, Action onFail, string[] extensions)
    {
        FileNameInfo fileDialog = _MakeFileNameInfo(initialDirectory, extensions);

        // Pre-fills the name box with the current name plus the first extension, or with "noname"
        // plus that extension when the name is empty.
        if (fileName == string.Empty)
        {
            fileDialog.fileName = "noname." + extensions[0];
        }
        else
        {
            fileDialog.fileName = fileName + "." + extensions[0];
        }

        if (GetSaveFileName(fileDialog))
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileDialog.fileName)))
            {
                if (onFail != null)
                    onFail();

                return;
            }

            Debug.Log("Selected file with full path: " + fileDialog.fileName);
            fileName = Path.GetFileNameWithoutExtension(fileDialog.fileName);
            initialDirectory = Path.GetDirectoryName(fileDialog.fileName);
            fileExtension = Path.GetExtension(fileDialog.fileName).Replace(".", string.Empty);

            if (onOK != null)
                onOK(fileDialog.fileName);
        }
        else if (onCancel != null)
        {
            onCancel(fileDialog.fileName);
        }
    }

    private static FileNameInfo _MakeFileNameInfo(string initialDirectory, string[] extensions)
    {
        FileNameInfo fileDialog = new FileNameInfo();
        // Win32 reads structSize to tell which layout it was given, so it must be the marshaled
        // size of the structure.
        fileDialog.structSize = Marshal.SizeOf(fileDialog);

        fileDialog.filter = _MakeFilter(extensions);
        // Preallocates buffers of 1024 and 128 characters for the dialog to write into; maxFile
        // and maxFileTitle pass those capacities.
        fileDialog.fileName = new string(new char[1024]);
        fileDialog.maxFile = fileDialog.fileName.Length;
        fileDialog.fileTitle = new string(new char[128]);
        fileDialog.maxFileTitle = fileDialog.fileTitle.Length;
        if (!string.IsNullOrEmpty(initialDirectory))
        {
            fileDialog.initialDir = initialDirectory;
        }
        fileDialog.defExt = extensions[0];
        fileDialog.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        return fileDialog;
    }
    /// <summary>
    /// For {"png","txt"} the result is "png Files (*.png)\0*.png\0txt Files (*.txt)\0*.txt\0", with
    /// each description and pattern separated by nulls. The final '\0', together with the
    /// terminator added when the string is marshaled, ends the list with the double null the Win32
    /// filter format requires.
    /// </summary>
    private static string _MakeFilter(string[] extensions)
    {
        string filter = string.Empty;
        for (int i = 0; i < extensions.Length; i++)
        {
            if (!string.IsNullOrEmpty(filter))
            {
                filter += '\0';
            }
            filter += string.Format("{0} Files (*.{0})\0*.{0}", extensions[i]);
        }
        filter += '\0';
        return filter;
    }
}
