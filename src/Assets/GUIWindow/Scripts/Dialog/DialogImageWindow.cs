/*
 * Shows the current dialog step's text (Content) scrolled to the top, and its picture (Content2,
 * which must be a Texture2D) scaled to the background sprite's size. CheckValid returns true, so
 * the page is valid at once.
 */
using UnityEngine;

public class DialogImageWindow : DialogFunctionWindow
{
	public UITextViewer messageViewer;
	public UITexture descriptionImage;
	public UISprite descriptionImageBackground;

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		DialogRootWindow.Step step = GUIMain.managingWindow.dialogFrameWindow.Data;
		messageViewer.Text = (string)step.Content;
		messageViewer.scrollbar.scrollValue = 0;
		descriptionImage.mainTexture = (Texture2D)step.Content2;
		GUIMainBase.RescaleSquare(descriptionImage,
			descriptionImageBackground.CachedTransform.localScale.x,
			descriptionImageBackground.CachedTransform.localScale.y);
	}

	public override bool CheckValid()
	{
		return true;
	}
}
