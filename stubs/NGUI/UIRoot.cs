// Stand-in for NGUI's UIRoot (derives from CachedComponentBase in the project's copy): the roots of the UI
// and the virtual screen height the UI is laid out for.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : CachedComponentBase
{
	public static List<UIRoot> list = new List<UIRoot>();

	public bool automatic = true;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// The screen height clamped to [minimumHeight, maximumHeight], or manualHeight when not automatic.
	public int activeHeight
	{
		get
		{
			if (!automatic) return manualHeight;
			return Mathf.Min(Mathf.Max(Screen.height, minimumHeight), maximumHeight);
		}
	}

	// Sends the message to every active object under every root.
	public static void Broadcast(string funcName)
	{
		foreach (UIRoot root in list.ToArray())
			if (root != null) root.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		list.Add(this);
	}

	protected override void OnDisable()
	{
		list.Remove(this);
		base.OnDisable();
	}
}
