/*
 * When this object wakes, calls StartPooling on each listed items-root control; a null array is
 * skipped.
 */
using UnityEngine;

public class PoolStarter : MonoBehaviour
{
	public UIItemsRootControl[] poolingControllers;

	private void Awake()
	{
		if (poolingControllers == null)
		{
			return;
		}

		for (int i = 0; i < poolingControllers.Length; ++i)
		{
			poolingControllers[i].StartPooling();
		}
	}
}
