using UnityEngine;

public class AboutWindow : SubWindowBase
{
	public UICommonButton homepageButton;
	public UICommonButton supportButton;

	public override void OnRegisterEvent ()
	{
		homepageButton.onClick += () =>
		{
			Application.OpenURL("http://www.vendor.example");
		};

		// 제품마다 Support 경로가 달라서 아래와 같이 조치, 전체 제품 지원하는 URL이 생기면 수정할 수 있음.
		supportButton.onClick += () =>
		{
			string langCode = SingletonBase<Localization>.Instance.currentLanguageCode;
			string url;

			// Only "ko" gets a product-specific page, chosen by mobile or desktop. Every other
			// language gets the general support page.
			if (langCode == "ko")
			{
				if (PlatformPluginsManager.IsMobile)
					url = string.Format("http://support.vendor.example/{0}/software/roboplus_mobile.htm", "ko");
				else
					url = string.Format("http://support.vendor.example/{0}/software/roboplus2.htm", "ko");
			}
			else
			{
				url = string.Format("http://support.vendor.example");
			}
			
			Application.OpenURL(url);
		};
		// Closing returns home to the all-products tab.
		onCancel += () =>					// 옵션, 도움말 창에 있는 x 버튼 클릭 시
		{
			GUIMain.homeWindow.allProductButton.tabGroup.Tab(GUIMain.homeWindow.allProductButton);
		};
	}
	
	public override void OnLoadData ()
	{
	}
}
