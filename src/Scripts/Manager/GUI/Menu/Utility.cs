using System;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Managed layouts for the Win32 print-dialog, device-name and open/save-file structures, declared
/// as classes so the marshaler hands them to native calls by reference. Field order and field types
/// have to follow the native definitions exactly, because the fields are laid out sequentially.
/// </summary>
[ComVisible(false)]
[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
public class PRINTDLG
{
    /// <summary>
    /// Win32 expects this to hold the marshaled size of the structure, for example Marshal.SizeOf
    /// of the instance, before the dialog is called.
    /// </summary>
    public Int32 lStructSize;
    public IntPtr hwndOwner;
    public IntPtr hDevMode;
    public IntPtr hDevNames;
    public IntPtr hDC = IntPtr.Zero;
    public Int32 Flags;
    public Int16 FromPage;
    public Int16 ToPage;
    public Int16 MinPage;
    public Int16 MaxPage;
    public Int16 Copies;
    public IntPtr hInstance = IntPtr.Zero;
    public IntPtr lCustData = IntPtr.Zero;
    public IntPtr lpfnPrintHook;
    public IntPtr lpfnSetupHook = IntPtr.Zero;
    public IntPtr lpPrintTemplateName = IntPtr.Zero;
    public IntPtr lpSetupTemplateName = IntPtr.Zero;
    public IntPtr hPrintTemplate = IntPtr.Zero;
    public IntPtr hSetupTemplate = IntPtr.Zero;
}

[StructLayout(LayoutKind.Sequential)]
public class DEVNAMES
{
    /// <summary>
    /// Each offset counts characters from the start of the block to the driver, device and output
    /// name strings.
    /// </summary>
    public short wDriverOffset;
    public short wDeviceOffset;
    public short wOutputOffset;
    public short wDefault;
}

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class FileNameInfo
    {
        public int structSize;
        public IntPtr dlgOwner = IntPtr.Zero;
        public IntPtr instance = IntPtr.Zero;
        public string filter;
        public string customFilter;
        public int maxCustFilter;
        public int filterIndex;
        public string fileName;
        /// <summary>
        /// Capacity of the fileName buffer in characters; the dialog writes the chosen path into
        /// that buffer.
        /// </summary>
        public int maxFile;
        public string fileTitle;
        public int maxFileTitle;
        public string initialDir;
        public string title;
        public int flags;
        public short fileOffset;
        public short fileExtension;
        public string defExt;
        public IntPtr custData = IntPtr.Zero;
        public IntPtr hook = IntPtr.Zero;
        public string templateName;
        public IntPtr reservedPtr = IntPtr.Zero;
        public int reservedInt;
        public int flagsEx;
    }
