/*
 * Writes log messages as rows of a UIList3, each with a tag, the time and the text. It keeps at
 * most maxLineCount rows and focuses the newest.
 */
using UnityEngine;

public class UILogger3 : SingletonBase<UILogger3>
{
	public UIList3 list;
	public int maxLineCount = 20;
	
	public static void Debug(object message)
	{
		// Does nothing when no instance exists.
		if (SingletonBase<UILogger3>.Instance != null)
		{
			SingletonBase<UILogger3>.Instance.Log(new Color32 (200, 200, 255, 255), "ASSERT", message.ToString());
		}
	}

	public void Log(Color color, string tag, string message)
	{
		// Newlines become spaces so each message fits one row; an empty message shows "-".
		if (!string.IsNullOrEmpty(message))
		{
			message = message.Replace('\n', ' ');
		}
		else
		{
			message = "-";
		}
		DataListItem data = new DataListItem(3);
		data.attributes[0] = tag;
		data.attributes[1] = System.DateTime.Now.ToLongTimeString();
		data.attributes[2] = message;

		var item = list.AddItem();
		UILabel firstCell = item.GetRowWidget(0) as UILabel;
		firstCell.color = color;
		list.Bind(list.ItemCount - 1, data);

		// Only one row is trimmed per call. With maxLineCount 20, the 21st row removes row 0 and
		// leaves 20.
		if (list.ItemCount > maxLineCount)
		{
			list.Delete(0);
		}
		list.Refresh();

		// Scrolls so the last few rows are in view, then picks the newest.
		list.FocusByFloatIndex(list.ItemCount - 3);
		list.PickLastItem(SelectedState.Selected1);
	}

	protected override void OnAwake()
	{
		base.OnAwake();
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}
}
