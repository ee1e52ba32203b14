/*
 * Shows a message and a progress bar. Each frame the bar takes the static progressValue, which
 * other code writes, and once it reaches 1 navigation is enabled.
 */
using UnityEngine;
using System.Collections;

public class DialogProgressWindow : DialogFunctionWindow
{
	public static float progressValue = 0.0f;
	public UITextViewer messageViewer;
	public UIProgressBar progressBar;

	public override void Open()
	{
		// Both are reset before base.Open starts the polling coroutine, so a bar left full from an
		// earlier run doesn't pass CheckValid at once.
		progressValue = 0f;
		progressBar.Value = 0f;
		base.Open();

		if (Application.isPlaying == false) return;

		DialogRootWindow.Step step = GUIMain.managingWindow.dialogFrameWindow.Data;
		messageViewer.Text = (string)step.Content;
		messageViewer.scrollbar.scrollValue = 0;
	}

	public override bool CheckValid()
	{
		return progressBar.Value >= 1f;
	}

	public override IEnumerator CheckValidProcess()
	{
		while (!CheckValid())
		{
			progressBar.Value = progressValue;
			yield return null;
		}
		GUIMain.managingWindow.dialogFrameWindow.SetActiveNavigationButton(true);
	}
}
