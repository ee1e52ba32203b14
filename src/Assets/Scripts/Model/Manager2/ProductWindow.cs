/*
 * Three list windows share one pattern built on ProductWindow's fields. OnLoadData fills
 * productList with one DataListItem per data entry. Picking a row shows that entry's description
 * image and text, and a double pick or OK passes the entry to the parent HomeWindow's OpenProduct.
 * AllProductWindow stores its ProductData in attribute 1, while the kit windows keep two logos in
 * attributes 0 and 1 and the KitData in attribute 2. The GetData index in every handler must match
 * where OnLoadData stored the entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllProductWindow : ProductWindow
{
	/// <summary>
	/// The list is re-read from the ManagerDataBase singleton on every access, including each loop
	/// test in OnLoadData.
	/// </summary>
	public List<ProductData> Data
	{
		get { return SingletonBase<ManagerDataBase>.Instance.allProductData; }
	}
	
	public override void OnRegisterEvent ()
	{
		productList.onPick += ((item) => {
			// Each handler returns early when the event fires with nothing picked.
			if (!this.productList.IsPicked) return;
			ProductData info = this.productList.PickedFirst.GetData<ProductData > (1);
			this.descriptionImage.mainTexture = info.descriptionImage;
			this.descriptionViewer.Text = info.ProductsText;
			// The scroll is reset so new text starts at the top. The image is then fitted to the
			// background's scale minus 2 on each axis; for example, a 200 by 150 background gives
			// 198 by 148.
			this.descriptionViewer.scrollbar.scrollValue = 0;
			
			//decription Image Size	
			GUIMainBase.RescaleSquare(this.descriptionImage, this.descriptionImageBackground.CachedTransform.localScale.x - 2, this.descriptionImageBackground.CachedTransform.localScale.y - 2);
		});
		
		this.productList.onDoublePick += ((item) => {
			if (!this.productList.IsPicked)
				return;
			// Opening requires parentWindow to be a HomeWindow, since the cast is made with as.
			ProductData product = this.productList.PickedFirst.GetData<ProductData>(1);
			(this.parentWindow as HomeWindow).OpenProduct (product);
		});
		
		this.onOK += () =>
		{
			if (!this.productList.IsPicked)
				return;
			ProductData product = this.productList.PickedFirst.GetData<ProductData>(1);
			(this.parentWindow as HomeWindow).OpenProduct (product);
		};
	}
	
	/// <summary>
	/// AddItem appends a row and Bind(i, item) fills row i, so row index equals data index.
	/// UpdateItems refreshes the display once, after all rows are bound. Slot 2 of each three-slot
	/// item is left unset here.
	/// </summary>
	public override void OnLoadData ()
	{
		productList.Clear();
		
		for(int i = 0; i < Data.Count; ++i)
		{
			DataListItem item = new DataListItem(3);
			item.attributes[0] = Data[i].name;
			item.attributes[1] = Data[i];
			
			productList.AddItem();
			productList.Bind(i, item);
		}
		
		productList.UpdateItems();
	}
}

/// <summary>
/// This works like AllProductWindow but lists KitData from dynamixelPlatformData, with the color
/// logo in slot 0, the white logo in slot 1 and the kit itself in slot 2.
/// </summary>
public class DynamixelPlatformWindow : ProductWindow
{
	public List<KitData> Data
	{
		get { return SingletonBase<ManagerDataBase>.Instance.dynamixelPlatformData; }
	}
	
	public override void OnRegisterEvent ()
	{
		productList.onPick += ((item) => {
			if (!this.productList.IsPicked) return;
			// Index 2 matches the slot where OnLoadData stores the KitData.
			KitData info = this.productList.PickedFirst.GetData<KitData > (2);
			this.descriptionImage.mainTexture = info.descriptionImage;
			this.descriptionViewer.Text = info.ProductsText;
			this.descriptionViewer.scrollbar.scrollValue = 0;
			
			//decription Image Size	
			GUIMainBase.RescaleSquare(this.descriptionImage, this.descriptionImageBackground.CachedTransform.localScale.x - 2, this.descriptionImageBackground.CachedTransform.localScale.y - 2);
		});
		
		this.productList.onDoublePick += ((item) => {
			if (!this.productList.IsPicked)
				return;
			KitData kit = this.productList.PickedFirst.GetData<KitData>(2);
			(this.parentWindow as HomeWindow).OpenProduct (kit);
		});
		
		this.onOK += () =>
		{
			if (!this.productList.IsPicked)
				return;
			KitData kit = this.productList.PickedFirst.GetData<KitData>(2);
			(this.parentWindow as HomeWindow).OpenProduct (kit);
		};
	}
	
	public override void OnLoadData ()
	{
		productList.Clear();

		for(int i = 0; i < Data.Count; ++i)
		{
			DataListItem item = new DataListItem(3);
			item.attributes[0] = Data[i].colorLogo;
			item.attributes[1] = Data[i].whiteLogo;
			item.attributes[2] = Data[i];
			
			productList.AddItem();
			productList.Bind(i, item);
		}
		
		productList.UpdateItems();
	}
}

/// <summary>
/// This is identical to DynamixelPlatformWindow except that its rows come from educationKitData.
/// </summary>
public class EducationKitWindow : ProductWindow
{
	public List<KitData> Data
	{
		get { return SingletonBase<ManagerDataBase>.Instance.educationKitData; }
	}
	
	public override void OnRegisterEvent ()
	{
		productList.onPick += ((item) => {
			if (!this.productList.IsPicked) return;
			KitData info = this.productList.PickedFirst.GetData<KitData > (2);
			this.descriptionImage.mainTexture = info.descriptionImage;
			this.descriptionViewer.Text = info.ProductsText;
			this.descriptionViewer.scrollbar.scrollValue = 0;
        
			//decription Image Size	
			GUIMainBase.RescaleSquare(this.descriptionImage, this.descriptionImageBackground.CachedTransform.localScale.x - 2, this.descriptionImageBackground.CachedTransform.localScale.y - 2);
		});
		
		this.productList.onDoublePick += ((item) => {
			if (!this.productList.IsPicked)
				return;
			KitData kit = this.productList.PickedFirst.GetData<KitData>(2);
			(this.parentWindow as HomeWindow).OpenProduct (kit);
		});
		
		this.onOK += () =>
		{
			if (!this.productList.IsPicked)
				return;
			KitData kit = this.productList.PickedFirst.GetData<KitData>(2);
			(this.parentWindow as HomeWindow).OpenProduct (kit);
		};
	}
	
	public override void OnLoadData ()
	{
		productList.Clear();

		for(int i = 0; i < Data.Count; ++i)
		{
			DataListItem item = new DataListItem(3);
			item.attributes[0] = Data[i].colorLogo;
			item.attributes[1] = Data[i].whiteLogo;
			item.attributes[2] = Data[i];
			
			productList.AddItem();
			productList.Bind(i, item);
		}
		
		productList.UpdateItems();
	}
}

/// <summary>
/// These are the list, description image, image background and text viewer that every product
/// window's handlers read and write.
/// </summary>
public abstract class ProductWindow : SubWindowBase
{
	public UIList3 productList;
	public UITexture descriptionImage;
	public UISprite descriptionImageBackground;
	public UITextViewer descriptionViewer;
}
