/*
 * Fills its list with one row per name, putting each name in the Id column, then picks and focuses
 * the row of the current name.
 */
using UnityEngine;

/// <summary> Picks one name from a list (column ControlTableWindow.E.Id); OK calls onOK </summary>
public class SelectionWindow : Window
{
	public UIList3 list;

	public void SetItems(string current, string[] names)
	{
		list.Clear();
		for (int i = 0; i < names.Length; i++)
		{
			DataListItem dli = new DataListItem((int)ControlTableWindow.E.Length);
			dli.attributes[(int)ControlTableWindow.E.Id] = names[i];
			list.AddItem();
			list.Bind(i, dli);
		}
		// IndexOf gives -1 for a name that is not in the list, and Mathf.Max turns that into 0, so
		// a current name of "X" that is absent from names selects row 0.
		list.UpdateItems(Mathf.Max(0, System.Array.IndexOf(names, current)), UIItemsRootControl.AutoFocus.PickAndFocused);
	}

	public void SetPosition(float x, float y)
	{
		CachedTransform.position = new Vector3(x, y, CachedTransform.position.z);
	}
}
