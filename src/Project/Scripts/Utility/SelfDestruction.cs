/*
 * Logs, waits until the frame ends, then destroys its own GameObject, also in edit mode.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class SelfDestruction : CachedComponentBase
{
	IEnumerator Start()
	{
		Debug.Log("D");
		yield return new WaitForEndOfFrame();
		DestroyImmediate(CachedGameObject);
	}
}
