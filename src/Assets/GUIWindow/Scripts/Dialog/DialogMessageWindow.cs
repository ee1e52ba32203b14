/*
 * Shows the current step's text and, when Content2 holds a localization key, a blinking notice
 * under it.
 */
using UnityEngine;

public class DialogMessageWindow : DialogFunctionWindow
{
	public UITextViewer messageViewer;
	public GameObject noticeGroup;
	public UILabel noticeLabel;

	bool useNotice;
	float accumulcatedTime;
	public float noticePeriodTime = 1f;

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		DialogRootWindow.Step step = GUIMain.managingWindow.dialogFrameWindow.Data;
		messageViewer.Text = (string)step.Content;
		messageViewer.scrollbar.scrollValue = 0;
		string notice = (string)step.Content2;
		useNotice = !string.IsNullOrEmpty(notice);
		if (useNotice)
		{
			accumulcatedTime = 0;
			noticeLabel.text = SingletonBase<Localization>.Instance.Get(notice);
		}
		else
		{
			noticeGroup.SetActive(false);
		}
	}

	public override bool CheckValid()
	{
		return true;
	}

    /// <summary>
    /// Blink timing: once the timer passes noticePeriodTime, the notice toggles. When it becomes
    /// visible the timer restarts at 0, and when it becomes hidden the timer starts at two thirds
    /// of the period. With a period of 1, the notice stays visible for about 1 s and hidden for
    /// about 0.33 s.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (IsOpened && useNotice)
        {
            accumulcatedTime += Time.deltaTime;
            if (accumulcatedTime > noticePeriodTime)
            {
                noticeGroup.SetActive(!noticeGroup.activeSelf);
                accumulcatedTime = (noticeGroup.activeSelf ? 0 : noticePeriodTime * 0.6666f);
            }
        }
    }
}
