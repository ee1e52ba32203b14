/*
 * Shared base for kits and products; subclasses supply the function mask, and ContainedFunction
 * checks that every bit of a flag is set in it.
 */
using UnityEngine;

[System.Serializable]
public abstract class ProductBase
{
	public string name;
	public Texture2D descriptionImage;
	public Texture2D connectionImage;

	public abstract FunctionMask FunctionMask { get; }
	public abstract string ProductsText { get; }

	public bool ContainedFunction(FunctionMask flag)
	{
		return (FunctionMask & flag) == flag;
	}
}
