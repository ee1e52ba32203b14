/*
 * Fills each list with 50 rows of sample data: an index plus the current date and time. It yields
 * a frame whenever the time since the last yield reaches Time.deltaTime, then refreshes the list
 * and logs its instance ID.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIList3Example : MonoBehaviour
{
	public UIList3[] lists;

	private IEnumerator Start()
	{
		float time = Time.realtimeSinceStartup;

		foreach (UIList3 list in lists)
		{
			int i = 0;
			while (i < 50)
			{
				DataListItem data = new DataListItem(4);
				data.attributes[0] = i;
				data.attributes[1] = DateTime.Now.ToShortDateString();
				data.attributes[2] = DateTime.Now.ToShortTimeString();
				
				// AddItem must come first, since Bind rejects indices at or past ItemCount.
				list.AddItem();
				list.Bind(i, data);

				if (Time.realtimeSinceStartup - time >= Time.deltaTime)
				{
					time = Time.realtimeSinceStartup;
					yield return null;
				}
				
				i++;
			}
			list.Refresh();

			UILogger3.Debug("" + list.GetInstanceID());
		}
	}
}
