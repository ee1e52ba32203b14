/// <summary> The tutorial overlay of a window (ITutorialOperator): shown while its window is open </summary>
public class TutorialWindow : CachedComponentBase
{
	public void Show()
	{
		SetActive(true);
	}

	public void Hide()
	{
		SetActive(false);
	}
}
