/*
 * Home screen that offers products and kits in three tabbed list windows. OpenProduct stores the
 * choice in the menu context and configuration, shows only the managing-window buttons whose flags
 * the product's mask contains, and switches the main tab to index 1. Opening the window reselects
 * the stored product in the first list that holds it. The firmware buttons list the release-note
 * summary of every model behind the product picked in whichever list window is open.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class HomeWindow : MainWindowBase
{
	public UILabel selectedProductLabel;

	public UICommonButton firmwareInfoButton1;
	public UICommonButton firmwareInfoButton2;
	public UICommonButton firmwareInfoButton3;

	public UITabButton2 educationKitButton;
	public UITabButton2 dynamixelPlatformButton;
	public UITabButton2 allProductButton;

	public EducationKitWindow eductionKitWindow;
	public DynamixelPlatformWindow dynamixelPlatformWindow;
	public AllProductWindow allProductWindow;

	protected override void Awake()
	{
		base.Awake();

		// All three buttons share one handler, which works out the source list from whichever
		// window is open.
		firmwareInfoButton1.onClick = OpenFirmwareInformation;
		firmwareInfoButton2.onClick = OpenFirmwareInformation;
		firmwareInfoButton3.onClick = OpenFirmwareInformation;
	}

	public override void Open()
	{
		base.Open();
		// The selection is restored only when a product was chosen before.
		if (Context.Menu.Product != null)
		{
			SelectRecentlyProduct(Context.Menu.Product.name);
		}
	}

	public void OpenProduct(ProductBase product)
	{
		Context.Menu.Product = product;

		Debug.Log("OpenProduct : " + product.name);

		// The name is saved under the "recentProduct" key.
		Configuration.SetValue("recentProduct", product.name);

		//아이템을 선택했을때
		var managingWindow = GUIMain.managingWindow;
		// Each button is visible only when all bits of its flag are in the product's mask.
		// RepoisiteFunctionButton is called after all four visibilities are set.
		managingWindow.managementButton.CachedGameObject.SetActive(product.ContainedFunction(FunctionMask.ManagementAndTest));
		managingWindow.recoveryButton.CachedGameObject.SetActive(product.ContainedFunction(FunctionMask.Recovery));
		managingWindow.selfChecklistButton.CachedGameObject.SetActive(product.ContainedFunction(FunctionMask.SelfChecklist));
		managingWindow.calibrationButton.CachedGameObject.SetActive(product.ContainedFunction(FunctionMask.DynamixelCalibration));
		managingWindow.RepoisiteFunctionButton();
		selectedProductLabel.text = SingletonBase<Localization>.Instance.Get(product.name);

		// Tab 1 is enabled before it is selected, so the switch can take place.
		GUIMain.mainTab.tabList[1].IsEnabled = true;
		GUIMain.mainTab.Tab(1);

		// Products matching these prefixes or exact names get a caution dialog. Its OK and cancel
		// callbacks are cleared, so closing it does nothing further.
		if (product.name.StartsWith("XL") || product.name.StartsWith("XM") || product.name.StartsWith("XH") ||  product.name.StartsWith("OpenCM9.04") || product.name == "NORSALIO MINI" || product.name == "DYNAMIXEL Series (2.0)" || product.name == "All")
		{
			var uw = GUIMain.messageWindow;
			uw.onCancel = null;
			uw.onOK = null;
			uw.titleText.text = SingletonBase<Localization>.Instance.Get("Caution when Connecting XL/XM/XH series to OpenCM9.04");
			uw.textViewer.Text = string.Format(
					"{0}\n\n- {1}\n\n- {2}\n\n- {3}\n\n\n  ({4})\n", 
					SingletonBase<Localization>.Instance.Get("Dynamixel Channel must be set depending on the Dynamixel connected to OpenCM9.04."),
					SingletonBase<Localization>.Instance.Get("Using XL-320 : Set Dynamixel Channel to 0 (Default)"), 
					SingletonBase<Localization>.Instance.Get("Using XM/XH : Set Dynamixel Channel to 1 (EXP Board)"),
					SingletonBase<Localization>.Instance.Get("After setting, the power of OpenCM9.04 must be turned off and then turned on again."),
					SingletonBase<Localization>.Instance.Get("Requires OpenCM9.04 V14 or higher"));
			uw.Open();
		}
	}

	public void OpenFirmwareInformation()
	{
		ProductWindow currentWindow;
		ProductBase productBase;
		if (eductionKitWindow.IsOpened)
		{
			currentWindow = eductionKitWindow;
			// The kit lists keep the product in data slot 2, while the all-products list keeps it
			// in slot 1.
			productBase = currentWindow.productList.PickedFirst.GetData<ProductBase>(2);
		}
		else if (dynamixelPlatformWindow.IsOpened)
		{
			currentWindow = dynamixelPlatformWindow;
			productBase = currentWindow.productList.PickedFirst.GetData<ProductBase>(2);
		}
		else
		{
			// When neither kit window is open, the all-products list is used.
			currentWindow = allProductWindow;
			productBase = currentWindow.productList.PickedFirst.GetData<ProductBase>(1);
		}

		var sb = new StringBuilder();
		List<string> models = Context.Menu.GetProducts(productBase);

		for (int mi = 0; mi < models.Count; ++mi)
		{
			// Each model name is looked up in the loaded descriptions, and its release-notes
			// summary becomes one line.
			var description = SingletonBase<ManagerDataBase>.Instance.FindDescription(models[mi]);
			string relName = description.releaseNotes.SummeryReleaseNotes();
			sb.AppendLine(relName);
		}

		var uw = GUIMain.messageWindow;
		uw.titleText.text = SingletonBase<Localization>.Instance.Get("Firmware Information");
		uw.textViewer.Text = sb.ToString();
		uw.Open();
		// The scroll is reset after Open so the text starts at the top.
		uw.textViewer.scrollbar.scrollValue = 0;
	}

	public void SelectRecentlyProduct(string recentlyProduct)
	{
		// Searches the education kits, then the platform kits, then all products. The first match
		// selects its tab, picks that row and returns, so later lists are not searched. An empty
		// or unmatched name changes nothing.
		if (!string.IsNullOrEmpty(recentlyProduct))
		{
			ProductWindow window = eductionKitWindow;
			for (int i = 0; i < window.productList.ItemCount; ++i)
			{
				if (window.productList.items[i].GetData<ProductBase>(2).name == recentlyProduct)
				{
					educationKitButton.tabGroup.Tab(educationKitButton);
					window.productList.Pick(i, SelectedState.Selected1);
					return;
				}
			}
			window = dynamixelPlatformWindow;
			for (int i = 0; i < window.productList.ItemCount; ++i)
			{
				if (window.productList.items[i].GetData<ProductBase>(2).name == recentlyProduct)
				{
					dynamixelPlatformButton.tabGroup.Tab(dynamixelPlatformButton);
					window.productList.Pick(i, SelectedState.Selected1);
					return;
				}

			}
			window = allProductWindow;
			for (int i = 0; i < window.productList.ItemCount; ++i)
			{
				if (window.productList.items[i].GetData<ProductBase>(1).name == recentlyProduct)
				{
					allProductButton.tabGroup.Tab(allProductButton);
					window.productList.Pick(i, SelectedState.Selected1);
					return;
				}

			}
		}
	}
}
