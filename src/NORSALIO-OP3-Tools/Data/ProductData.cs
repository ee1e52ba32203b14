/*
 * Serializable single-product entry whose products text is its own name, except for the entry
 * named "All", which lists the other products.
 */
using System.Collections.Generic;
using System.Text;

[System.Serializable]
public class ProductData : ProductBase
{
	public int order;
    public FunctionMask functionMask = FunctionMask.All;

	public override FunctionMask FunctionMask
	{
		get { return functionMask; }
	}

	public override string ProductsText
	{
		get
		{
			if (name != "All") return name;

			// Names come from the shared ManagerDataBase.allProductData in that list's order,
			// skipping any entry named "All", and are joined in the same way as kit text.
			var products = new List<string>();
			foreach (ProductData pd in SingletonBase<ManagerDataBase>.Instance.allProductData)
			{
				if (pd.name == "All") continue;
				products.Add(pd.name);
			}

			var sb = new StringBuilder();
			for (int i = 0; i < products.Count - 1; ++i)
				sb.AppendFormat("{0}\n ", products[i]);
			sb.Append(products[products.Count - 1]);

			return sb.ToString();
		}
	}
}
