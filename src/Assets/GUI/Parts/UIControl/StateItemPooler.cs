/*
 * Pool of state buttons that resets each released button to deselected before it is queued.
 */
using UnityEngine;

public class StateItemPooler : ItemPooler<UIStateButton>
{
	protected override void OnAwake ()
	{
		base.OnAwake ();
		onReleaseObject += (UIStateButton item) =>
		{
			item.SelectedState = SelectedState.Deselected;
		};
	}
}
