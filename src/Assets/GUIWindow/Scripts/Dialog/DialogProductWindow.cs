/*
 * Lists the products for the current menu context. When one is picked, it shows that product's
 * description image and text, with the image scaled to the background's size minus a small margin.
 * Open preselects the product whose name equals the recovery target's name and falls back to the
 * first row. The page is valid once a row is picked, and double-clicking a row acts like pressing
 * the next button.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogProductWindow : DialogFunctionWindow
{
	public UIList3 productList;
	public UITexture descriptionImage;
	public UISprite descriptionImageBackground;
	public UITextViewer descriptionViewer;

	public override void OnRegisterEvent()
	{
		productList.onPick += (item) =>
		{
			if (productList.IsPicked == false) return;
			ProductData data = productList.PickedFirst.GetData<ProductData>(1);
			descriptionImage.mainTexture = data.descriptionImage;
			descriptionViewer.Text = data.ProductsText;
			GUIMainBase.RescaleSquare(descriptionImage,
				descriptionImageBackground.CachedTransform.localScale.x - 2,
				descriptionImageBackground.CachedTransform.localScale.y - 2);
		};
		productList.onDoublePick += (item) =>
		{
			if (productList.IsPicked == false) return;
			GUIMain.managingWindow.dialogFrameWindow.nextButton1.onClick();
		};
	}

	public override void Open()
	{
		base.Open();

		if (Application.isPlaying == false) return;

		DeviceDescriptionData targetSource = Context.Recovery.Target;
		string firmwarename = targetSource != null ? targetSource.name : null;

		productList.Clear();
		// Stays 0 when no product name matches, which includes the case where there is no recovery
		// target.
		int selectionIndex = 0;
		List<ProductData> list = SingletonBase<ManagerDataBase>.Instance.FindProducts(Context.Menu.Products);
		for (int i = 0; i < list.Count; i++)
		{
			DataListItem item = new DataListItem(2);
			item.attributes[0] = list[i].name;
			item.attributes[1] = list[i];
			productList.AddItem();
			productList.Bind(i, item);
			if (firmwarename == list[i].name)
			{
				selectionIndex = i;
			}
		}
		productList.UpdateItems(selectionIndex, UIItemsRootControl.AutoFocus.PickAndFocused);
	}

	public override bool CheckValid()
	{
		return productList.IsPicked;
	}
}
