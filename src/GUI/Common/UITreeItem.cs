/*
 * A UITree row bound to one NTree<DataListItem> node, recording its depth and row ID. SetData
 * fills each attribute widget from the node's data by widget type: label text, texture or sprite
 * colour, with a default when the datum is null. Initialize seeds the fold toggle from the node,
 * and a double click flips the toggle.
 */
using System;
using UnityEngine;

public class UITreeItem : UIItemBase {
	
	public virtual int Depth { get; protected set; }
	public NTree<DataListItem> Node { get; protected set; }

	public UIToggleButton foldingButton;

	protected override void OnAwake()
	{
		base.OnAwake();
		onDoubleClick += delegate
		{
			foldingButton.IsChecked = !foldingButton.IsChecked;
		};
	}

	protected virtual void _UpdateUI(int attributeIndex)
	{
		// Attribute indices beyond the widget count are ignored.
		if (_attributes.Length <= attributeIndex)
		{
			return;
		}

		DataListItem d = Node.Data;
		bool isNullData = d.attributes[attributeIndex] == null;

		if (_attributes[attributeIndex] is UILabel)
		{
			((UILabel)_attributes[attributeIndex]).text = isNullData ? defaultText : d.attributes[attributeIndex].ToString();
		}
		else if (_attributes[attributeIndex] is UITexture)
		{
			// The texture is assigned only while the row has a parent transform.
			if (CachedTransform.parent != null)
			{
				((UITexture)_attributes[attributeIndex]).mainTexture = isNullData ? null : (Texture)d.attributes[attributeIndex];
			}
		}
		else if (_attributes[attributeIndex] is UISprite)
		{
			((UISprite)_attributes[attributeIndex]).color = isNullData ? Color.white : (Color)d.attributes[attributeIndex];
		}
	}

	public void Initialize(NTree<DataListItem> node, int depth, int id, Action<bool> onFold)
	{
		SetData(node);
		Depth = depth;
		ItemID = id;

		// onCheck is detached while the button is set to the node's fold flag and attached
		// afterwards, so the initial state does not reach onFold.
		foldingButton.onCheck = null;
		foldingButton.IsChecked = node.IsFolding;
		foldingButton.onCheck = onFold;
	}

	public void SetData(NTree<DataListItem> node)
	{
		Node = node;
		for (int i = 0; i < _attributes.Length; i++)
		{
			_UpdateUI(i);
		}
	}

	public override T GetData<T>(int attributeIndex)
	{
		// Unchecked cast; a mismatched T throws InvalidCastException.
		return (T)Node.Data.attributes[attributeIndex];
	}
}
