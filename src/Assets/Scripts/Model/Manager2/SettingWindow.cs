/*
 * A settings window whose hotkeys toggle shows or hides the shortcut labels and stores its state
 * under "hotkeys". Cancel returns to the all-products tab.
 */
using UnityEngine;

public class SettingWindow : SubWindowBase
{
	public UIToggleButton hotkeys;
	
	public override void OnRegisterEvent ()
	{
		if (hotkeys != null)
		{
			// The assignment replaces any earlier handlers, and the saving handler is then added
			// beside it.
			hotkeys.onCheck = (isChecked) => UIShortcutLabel.SetActive(isChecked);
			hotkeys.onCheck += (isChecked) =>
			{
				Configuration.SetValue("hotkeys", isChecked.ToString());
			};
			hotkeys.IsChecked = Configuration.GetBool("hotkeys");
		}

		onCancel += () =>					// 옵션, 도움말 창에 있는 x 버튼 클릭 시
		{
			GUIMain.homeWindow.allProductButton.tabGroup.Tab(GUIMain.homeWindow.allProductButton);
		};
	}
	
	public override void OnLoadData ()
	{
	
	}
}
