/*
 * Fills two text panels, one for the connected device and one for the firmware being installed,
 * from the current dialog step's content string. The string is split into parts, and the part
 * count picks the layout. Four parts give a name and a version for each side, five add an update
 * history to the installing side, and six add a history to both sides. Each history is split on
 * "***", and each piece becomes its own "  - " line. Any other part count leaves both panels as
 * they were.
 */
using UnityEngine;

public class DialogBeforeAfterWindow : DialogFunctionWindow
{
	public UITextViewer messageViewer;
	public UITextViewer messageViewer2;

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		DialogRootWindow.Step step = GUIMain.managingWindow.dialogFrameWindow.Data;
		string content = (string)step.Content;
		string[] contents = Tool.SplitAt(content);
		// Part order: connected name, connected version, installing name, installing version.
		if (contents.Length == 4)
		{
			messageViewer.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("ConnectedDeviceInfo"));
			messageViewer.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}",
				SingletonBase<Localization>.Instance.Get("Name"), contents[0],
				SingletonBase<Localization>.Instance.Get("Version"), contents[1]);
			messageViewer2.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("InstallingFirmwareInfo"));
			messageViewer2.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}",
				SingletonBase<Localization>.Instance.Get("Name"), contents[2],
				SingletonBase<Localization>.Instance.Get("Version"), contents[3]);
		}
		else if (contents.Length == 5)
		{
			messageViewer.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("ConnectedDeviceInfo"));
			messageViewer.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}",
				SingletonBase<Localization>.Instance.Get("Name"), contents[0],
				SingletonBase<Localization>.Instance.Get("Version"), contents[1]);
			messageViewer2.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("InstallingFirmwareInfo"));
			messageViewer2.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}\n\n\n● {4}\n\n",
				SingletonBase<Localization>.Instance.Get("Name"), contents[2],
				SingletonBase<Localization>.Instance.Get("Version"), contents[3],
				SingletonBase<Localization>.Instance.Get("Update History"));
			// The fifth part is the installing firmware's history. For example, "a***b" adds two
			// lines, "  - a" and "  - b".
			string[] historys = contents[4].Split(new string[] { "***" }, System.StringSplitOptions.None);
			for (int i = 0; i < historys.Length; i++)
			{
				messageViewer2.Text += string.Format("  - {0}\n\n", historys[i]);
			}
		}
		else if (contents.Length == 6)
		{
			// Six-part order: connected name, version and history, then installing name, version
			// and history.
			messageViewer.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("ConnectedDeviceInfo"));
			messageViewer.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}\n\n\n● {4}\n\n",
				SingletonBase<Localization>.Instance.Get("Name"), contents[0],
				SingletonBase<Localization>.Instance.Get("Version"), contents[1],
				SingletonBase<Localization>.Instance.Get("Update History"));
			string[] historys = contents[2].Split(new string[] { "***" }, System.StringSplitOptions.None);
			for (int i = 0; i < historys.Length; i++)
			{
				messageViewer.Text += string.Format("  - {0}\n\n", historys[i]);
			}
			messageViewer2.Text = string.Format("[{0}]\n\n", SingletonBase<Localization>.Instance.Get("InstallingFirmwareInfo"));
			messageViewer2.Text += string.Format("● {0}\n\n  - {1}\n\n\n● {2}\n\n  - {3}\n\n\n● {4}\n\n",
				SingletonBase<Localization>.Instance.Get("Name"), contents[3],
				SingletonBase<Localization>.Instance.Get("Version"), contents[4],
				SingletonBase<Localization>.Instance.Get("Update History"));
			string[] historys2 = contents[5].Split(new string[] { "***" }, System.StringSplitOptions.None);
			for (int i = 0; i < historys2.Length; i++)
			{
				messageViewer2.Text += string.Format("  - {0}\n\n", historys2[i]);
			}
		}
	}

	/// <summary>
	/// There is nothing to wait for, so navigation is enabled as soon as the page opens.
	/// </summary>
	public override bool CheckValid()
	{
		return true;
	}
}
