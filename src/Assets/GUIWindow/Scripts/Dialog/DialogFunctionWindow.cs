/*
 * Base for dialog pages. When an active page opens, a coroutine polls CheckValid once per frame
 * and turns on the dialog frame's navigation button as soon as it returns true.
 */
using UnityEngine;
using System.Collections;

public abstract class DialogFunctionWindow : SubWindowBase
{
	public bool IsActive { get { return CachedGameObject.activeInHierarchy && CachedGameObject.activeSelf; } }

	public abstract bool CheckValid();

	public override void OnRegisterEvent()
	{
	}

	public override void OnLoadData()
	{
	}

	public override void Open()
	{
		base.Open();
		if (CachedGameObject.activeInHierarchy && CachedGameObject.activeSelf)
		{
			StartCoroutine(CheckValidProcess());
		}
	}

	public virtual IEnumerator CheckValidProcess()
	{
		while (!CheckValid())
		{
			yield return null;
		}
		GUIMain.managingWindow.dialogFrameWindow.SetActiveNavigationButton(true);
	}
}
