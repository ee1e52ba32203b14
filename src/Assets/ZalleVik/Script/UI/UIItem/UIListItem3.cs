/*
 * Shows one row of a list. Each entry of _attributes is a widget bound to the same index of the
 * row's DataListItem, and every SetData call pushes the stored values into the matching widgets
 * through _UpdateUI.
 */
using UnityEngine;

public class UIListItem3 : UIItemBase
{
	protected override void OnAwake()
	{
		base.OnAwake();
		// The data gets one slot per widget, so attribute i always pairs with _attributes[i].
		this._InitData(new DataListItem(this._attributes.Length));
	}

	
	protected virtual void _UpdateUI(int attributeIndex)
	{
		// Indices past the widget array are ignored.
		if (this._attributes.Length <= attributeIndex)
		{
			return;
		}
		if (this._attributes[attributeIndex] is UILabel)
		{
			// A null value shows defaultText on a label.
			var attribute = _data.attributes[attributeIndex];
			((UILabel)this._attributes[attributeIndex]).text = attribute == null ? this.defaultText : _data.attributes[attributeIndex].ToString();
		}
		else if (this._attributes[attributeIndex] is UITexture)
		{
			// Textures are not applied while the row has no parent.
			if (this.CachedTransform.parent == null)
			{
				return;
			}
			
			((UITexture)this._attributes[attributeIndex]).mainTexture = _data.attributes[attributeIndex] == null ? null : (Texture)_data.attributes[attributeIndex];

		}
		else if (this._attributes[attributeIndex] is UISprite)
		{
			UISprite sprite = ((UISprite)this._attributes[attributeIndex]);
			// For sprites the value picks the mode. Null resets the color to white, a non-string
			// is cast to Color, and a string names the sprite, with an empty name hiding it.
			if (_data.attributes[attributeIndex] == null)
			{
				sprite.color = Color.white;
			}
			else if (!(_data.attributes[attributeIndex] is string))
			{
				sprite.color = (Color)_data.attributes[attributeIndex];
			}
			else
			{
				string spriteName = (string)_data.attributes[attributeIndex];

				bool activeFlag = string.IsNullOrEmpty(spriteName);


				sprite.enabled = !activeFlag;
				if (!activeFlag)
				{
					sprite.SetSprite(spriteName);
					GUIMainBase.RescaleSquare(sprite, sprite.CachedTransform.localScale.y);
				}
			}
		}
		else if (_attributes[attributeIndex] is UICommonButton)
		{
			// For buttons the value must be a bool; it becomes the button's active state.
			bool disable = (bool)_data.attributes[attributeIndex];
			((UICommonButton)_attributes[attributeIndex]).SetActive(disable);
			return;
		}
	}
	
	public override void SetData(DataListItem data)
	{
		base.SetData(data);

		// Refreshes every widget after storing the whole row.
		for (int i = 0; i < this._attributes.Length; i++)
		{
			this._UpdateUI(i);
		}
	}

	public override void SetData(int attributeIndex, object attributeData)
	{
		base.SetData(attributeIndex, attributeData);

		this._UpdateUI(attributeIndex);
	}
}
