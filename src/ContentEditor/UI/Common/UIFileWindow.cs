/*
 * Runs a file dialog for opening or saving files filtered by extension, with a drive list and a
 * directory listing. Picking a drive or a list row passes that row's stored path to _LoadFileList.
 * For a directory, it lists a parent entry, visible subdirectories, then matching files. For a
 * matching file, it puts the name without its extension into the text editor. Visited directories
 * go into a Navigation history that the prev/next buttons walk without recording again.
 * _ignorePickEvent is raised around programmatic drive picks so they do not start another load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// 파일을 읽기, 저장하기 위한 윈도우
public class UIFileWindow : Window, IFileWindow
{
	/// <summary>
	/// Pseudo-path of the first list row; _LoadFileList turns it into the parent of
	/// CurrentDirectory.
	/// </summary>
	public const string ParentDir = "..";

	/// <summary>
	/// Column indices of each list row's attributes; Count sizes the attribute array.
	/// </summary>
	public enum FileItem
	{
		Icon = 0,
		Name = 1,
		Path = 2,
		Count = 3,
	}

	/// <summary>
	/// A file's fileType is File plus its extension index, so the second extension gets 3, which
	/// _GetIcon maps back to _fileIcons[1].
	/// </summary>
	public enum FileType
	{
		Drive = 0,
		Directory,
		File,
	}

	public bool SaveOrOpen { get; private set; }
	public string CurrentOpenPath { get; set; }
	/// <summary>
	/// Uses only the first extension: text "scene" in directory D with the default list gives
	/// D/scene.tsk.
	/// </summary>
	public string CurrentSavePath { get { return Path.Combine(CurrentDirectory, textEditor.Text + _fileEndsWith[0]); } }
	public string CurrentDirectory { get; set; }
	/// <summary>
	/// Read by the next Open to decide whether that reload joins the history; Open then resets it
	/// to false.
	/// </summary>
	public bool DoCachedDirectory { get; set; }

	[System.Serializable]
	public class FileDescription
	{
		public string path;
		public string name;
		public int fileType;

		public FileDescription(string path, int fileType)
		{
			this.path = path;
			this.name = Path.GetFileName(path);
			// GetFileName yields an empty string for a root such as "C:\", so the whole path
			// becomes the name.
			if (this.name == string.Empty)
				this.name = path;
			this.fileType = fileType;
		}

		public FileDescription(string path, string name, int fileType)
		{
			this.path = path;
			this.name = name;
			this.fileType = fileType;
		}
	}

	public UIList3 driveList;
	public UIList3 fileList;
	public UILabel pathLabel;
	public UITextEditor textEditor;
	public UICommonButton prev;
	public UICommonButton next;

	private FileDescription[] _drives;
	/// <summary>
	/// Set while drive rows are picked from code, so onPick does not reload the listing.
	/// </summary>
	private bool _ignorePickEvent;
	/// <summary>
	/// True only when the last load resolved to a matching file rather than a directory.
	/// </summary>
	private bool _fileOrDirectory;
	/// <summary>
	/// Parallel to _fileIcons by index; file names are lowercased before the EndsWith test, so only
	/// lowercase entries can match.
	/// </summary>
	private string[] _fileEndsWith = new string[] { ".tsk" };
	private string[] _fileIcons = new string[] { "Icon_TSK" };


	public string driveIcon = "Icon_HDD";
	public string directoryIcon = "Icon_Folder";

	/// <summary>
	/// Browser-style history; _current indexes the entry shown, or is -1 while empty.
	/// </summary>
	public class Navigation<T>
	{
		protected List<T> _list = new List<T>();
		protected int _current = -1;

		public Navigation()
		{
		}

		public void Clear()
		{
			_list.Clear();
			_current = -1;
		}

		/// <summary>
		/// Adding the current entry again does nothing; otherwise entries after _current are
		/// dropped first. Example: A,B,C positioned at B, then Add(D) gives A,B,D positioned at D.
		/// </summary>
		public void Add(T data)
		{
			if (_list.Count == 0)
			{
				_list.Add(data);
				_current = 0;
			}
			else if (!data.Equals(_list[_current]))
			{
				_current++;
				_list.RemoveRange(_current, _list.Count - _current);
				_list.Insert(_current, data);
			}
		}

		public bool CheckNext()
		{
			return (_current < _list.Count - 1);
		}

		public bool CheckPrev()
		{
			return (_current > 0);
		}

		/// <summary>
		/// Valid only while CheckNext is true; _LoadFileList sets the next button's enabled state
		/// from it, and CheckPrev does the same for MovePrev.
		/// </summary>
		public T MoveNext()
		{
			_current++;
			return _list[_current];
		}

		public T MovePrev()
		{
			_current--;
			return _list[_current];
		}
	}

	private Navigation<string> _navigation = new Navigation<string>();
	private FileDescription[] _files = new FileDescription[0];

	public UIFileWindow()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		if (Application.isPlaying)
			InitializeMultiFileDialog();
	}

	/// <summary>
	/// The start path is read from PlayerPrefs and falls back to the default directory when it
	/// names neither a file nor a directory. Outside the editor, that directory is created first.
	/// </summary>
	public void InitializeMultiFileDialog()
	{
		if (!Application.isEditor)
		{
			if (!Directory.Exists(SybeVelPath.DefaultDirectory))
				Directory.CreateDirectory(SybeVelPath.DefaultDirectory);
		}
		string startPath = PlayerPrefs.GetString("dialogPathKey");

		if(!File.Exists(startPath) && !Directory.Exists(startPath))
			startPath = SybeVelPath.DefaultDirectory;
		Debug.Log($"[Initialize @] File Window StartPath : {startPath}");

		_RegisterEvent();
		_LoadDriveList(startPath);
		_LoadFileList(startPath);
	}

	/// <summary>
	/// Reloads CurrentDirectory on every open; the reload joins history only when DoCachedDirectory
	/// was set.
	/// </summary>
	public override void Open()
	{
		if (Application.isPlaying)
		{
			_LoadFileList(CurrentDirectory, DoCachedDirectory);
			DoCachedDirectory = false;
		}
		base.Open();
	}

	public override void Close()
	{
		base.Close();
	}

	protected void _RegisterEvent()
	{
		// Both lists load the picked row's Path column: a directory navigates, a matching file
		// fills the name box.
		driveList.onPick = item =>
		{
			if (_ignorePickEvent) return;
			if (driveList.PickedItems.Count == 0)
				return;
			var first = driveList.PickedLast;
			_LoadFileList(first.GetData<string>((int)FileItem.Path));
		};

		fileList.onPick = item =>
		{
			if (_ignorePickEvent) return;
			if (fileList.PickedItems.Count == 0)
				return;
			var first = fileList.PickedLast;
			_LoadFileList(first.GetData<string>((int)FileItem.Path));
		};

		// History moves pass cached false, so the position MovePrev or MoveNext chose is kept.
		prev.onClick = () =>
		{
			var dir = _navigation.MovePrev();
			_LoadFileList(dir, false);
		};
		next.onClick = () =>
		{
			var dir = _navigation.MoveNext();
			_LoadFileList(dir, false);
		};
	}

	/// <summary>
	/// Selects the last drive whose root prefixes path, or index 0 when none does; names and Drives
	/// are read as parallel arrays.
	/// </summary>
	protected void _LoadDriveList(string path)
	{
		string[] names = SybeVelPath.DriveNames;
		string[] driveArray = SybeVelPath.Drives;

		FileDescription[] infos = new FileDescription[driveArray.Length];
		int pickedIdx = 0;
		for (int i = 0; i < driveArray.Length; i++)
		{
			if (path.StartsWith(driveArray[i]))
				pickedIdx = i;
			infos[i] = new FileDescription(driveArray[i], names[i], (int)FileType.Drive);
		}
		_drives = infos;
		_RedrawDriveUI();

		_ignorePickEvent = true;
		driveList.Pick(pickedIdx, SelectedState.Selected1);
		_ignorePickEvent = false;
	}

	/// <summary>
	/// Resolves CurrentDirectory: an existing directory becomes it, and a missing path uses its
	/// parent. A bare rooted path that is not a directory resets to SybeVelPath.AppRoot with an
	/// empty listing.
	/// </summary>
	protected void _LoadFileList(string path, bool cached = true)
	{
		// Restored if listing throws.
		string defaultDir = CurrentDirectory;

		// 부모 디렉토리로 갈 경우
		if (path.Equals(ParentDir))
		{
			path = Directory.GetParent(CurrentDirectory).FullName;
		}

		// 경로가 존재하지 않으면 이전 디렉토리
		if (!Directory.Exists(path))
		{
			if (Path.IsPathRooted(path) && Path.GetDirectoryName(path) == null)
			{
				Debug.LogWarning("!! : " + path);
				_files = new FileDescription[0];
				path = SybeVelPath.AppRoot;
				CurrentDirectory = path;
			}
			else
				CurrentDirectory = Directory.GetParent(path).FullName;
		}
		else
			CurrentDirectory = path;

		// Keeps the requested path, so a file path reaches the file branch below.
		CurrentOpenPath = path;

		// 파일을 읽음
		List<FileDescription> files = new List<FileDescription>();
		if (Directory.Exists(path))
		{
			// toolsuite.exe, mono등이 설치된 실행 폴더 등 접근 권한이 없는 폴더 접근 시 익셉션 발생하므로 빈 폴더가 보임.
			try
			{
				// Roots have no parent, so they get no ".." row.
				if (Directory.GetParent(path) != null)
				{
					files.Add(new FileDescription(ParentDir, (int)FileType.Directory));
				}

				string[] directories = Directory.GetDirectories(path);
				string[] filesNames = Directory.GetFiles(path);

				Array.Sort(directories);
				Array.Sort(filesNames);

				for (int i = 0, size = directories.Length; i < size; i++)
				{
					var dir = directories[i];
					var info = File.GetAttributes(dir);
					if ((info & FileAttributes.Hidden) == FileAttributes.Hidden || (info & FileAttributes.System) == FileAttributes.System || (info & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
					{
						continue;
					}
					files.Add(new FileDescription(dir, (int)FileType.Directory));
				}
				for (int i = 0, size = filesNames.Length; i < size; i++)
				{
					var file = filesNames[i];

					int extension;
					if (_CheckFileExtension(file, out extension))
					{
						// With the default list, a .tsk file gets 2 + 0 = 2.
						files.Add(new FileDescription(file, (int)FileType.File + extension));
					}
				}
				// _files is replaced only after the whole listing succeeds; after an exception,
				// the old _files is redrawn below.
				_files = files.ToArray();

				_UpdateCurrentDirectoryUI(CurrentDirectory);
				if (cached)
				{
					_navigation.Add(CurrentDirectory);
				}
				// Button states follow the history after any recording, keeping MovePrev and
				// MoveNext in range.
				next.IsEnabled = _navigation.CheckNext();
				prev.IsEnabled = _navigation.CheckPrev();
			}
			catch (Exception e)
			{
				GUIMainBase.Log(GUIMainBase.LogType.Error, SingletonBase<Localization>.Instance.Get("You do not have permission to access.") + "\n" + CurrentOpenPath, true);
				Debug.Log($"{e}:{CurrentOpenPath}");
				// Returns both paths to the directory shown before this call.
				CurrentOpenPath = defaultDir;
				CurrentDirectory = defaultDir;
			}

			textEditor.SetText(string.Empty);
			_RedrawFileUI();    // file is not selectable

			_fileOrDirectory = false;
		}
		else
		{
			int extension;
			// CurrentDirectory already points at the file's parent; for example, D/scene.tsk puts
			// "scene" in the name box.
			if (_CheckFileExtension(CurrentOpenPath, out extension))
			{
				string name = Path.GetFileName(CurrentOpenPath);
				int extLength = _fileEndsWith[extension].Length;
				name = name.Substring(0, name.Length - extLength);

				textEditor.SetText(SybeVelPath.ReEncode(name));
				_fileOrDirectory = true;
			}
		}
	}

	/// <summary>
	/// Unlike _LoadDriveList, it stops at the first drive whose path prefixes path.
	/// </summary>
	protected void _UpdateCurrentDirectoryUI(string path)
	{
		string[] columns = driveList.GetColumns<string>((int)FileItem.Path);
		for (int i = 0; i < columns.Length; i++)
		{
			if (path.StartsWith(columns[i]))
			{
				_ignorePickEvent = true;
				driveList.Pick(i, SelectedState.Selected1);
				_ignorePickEvent = false;
				break;
			}
		}

		pathLabel.text = SybeVelPath.ReEncode(SybeVelPath.ReplaceBackslash(path));
	}

	protected void _RedrawDriveUI()
	{
		driveList.Clear();

		for (int i = 0; i < _drives.Length; i++)
		{
			DataListItem item = new DataListItem((int)FileItem.Count);
			item.attributes[(int)FileItem.Icon] = _GetIcon(_drives[i].fileType);
			item.attributes[(int)FileItem.Name] = _drives[i].name;
			item.attributes[(int)FileItem.Path] = _drives[i].path;

			driveList.AddItem();
			driveList.Bind(i, item);
		}

		driveList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	protected void _RedrawFileUI()
	{
		fileList.Clear();

		for (int i = 0; i < _files.Length; i++)
		{
			DataListItem item = new DataListItem((int)FileItem.Count);
			item.attributes[(int)FileItem.Icon] = _GetIcon(_files[i].fileType);
			item.attributes[(int)FileItem.Name] = SybeVelPath.ReEncode(_files[i].name);
			item.attributes[(int)FileItem.Path] = _files[i].path;

			fileList.AddItem();
			fileList.Bind(i, item);
		}

		fileList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	protected string _GetIcon(int fileType)
	{
		switch (fileType)
		{
			case (int)FileType.Drive:
				return driveIcon;
			case (int)FileType.Directory:
				return directoryIcon;
			default:
				// Example: fileType 3 reads _fileIcons[1].
				return _fileIcons[fileType - (int)FileType.File];
		}
	}

	/// <summary>
	/// Returns the first matching index, or -1 and false when nothing matches.
	/// </summary>
	protected bool _CheckFileExtension(string file, out int extension)
	{
		extension = -1;
		string lowercaseFile = file.ToLower();

		for (int i = 0;i < _fileEndsWith.Length; i++)
		{
			if (lowercaseFile.EndsWith(_fileEndsWith[i]))
			{
				extension = i;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// _GetIcon indexes icons by extension index, so pair this with SetFileIcons of at least the
	/// same length.
	/// </summary>
	public void SetFileEndsWith(string[] fileEndsWith)
	{
		_fileEndsWith = fileEndsWith;
	}

	public void SetFileIcons(string[] fileIcons)
	{
		_fileIcons = fileIcons;
	}

	/// <summary>
	/// In open mode the name box is disabled, so a name only arrives by picking a file.
	/// </summary>
	public void SetSaveOrOpen(bool saveOrOpen)
	{
		SaveOrOpen = saveOrOpen;
		if (SaveOrOpen)
		{
			titleText.text = SingletonBase<Localization>.Instance.Get("Save As");
			textEditor.IsEnable = true;
		}
		else
		{
			titleText.text = SingletonBase<Localization>.Instance.Get("Open");
			textEditor.IsEnable = false;
		}
	}

	public void SetCancelAction(System.Action action)
	{
		onCancel = action;
	}

	public void SetOkAction(System.Action action)
	{
		onOK = action;
	}

	public string CurrentSaveName
	{
		get
		{
			return textEditor.Text;
		}
		set
		{
			textEditor.SetText(value, 18);
		}
	}

	public bool FileOrDirectory
	{
		get
		{
			return _fileOrDirectory;
		}
	}
}
