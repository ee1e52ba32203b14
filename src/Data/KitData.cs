/*
 * Serializable kit entry that reports its own function mask and joins its product names into one
 * multi-line text.
 */
using System.Collections.Generic;
using System.Text;

[System.Serializable]
public class KitData : ProductBase
{
	public int order;
	public UnityEngine.Texture2D colorLogo;
	public UnityEngine.Texture2D whiteLogo;
    public FunctionMask functionMask = FunctionMask.All;
	public List<string> products = new List<string>();

	public override FunctionMask FunctionMask
	{
		get { return functionMask; }
	}

	public override string ProductsText
	{
		get
		{
			if (products.Count == 0) return string.Empty;

			var sb = new StringBuilder();
			// Every name but the last gets a newline and a space after it, so ["A","B","C"] gives
			// "A\n B\n C".
			for (int i = 0; i < products.Count - 1; ++i)
				sb.AppendFormat("{0}\n ", products[i]);
			sb.Append(products[products.Count - 1]);

			return sb.ToString();
		}
	}
}
