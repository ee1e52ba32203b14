/*
 * Holds named key bindings. When a Unit is run, it sends a message to its target object if one is
 * set, otherwise invokes a forced-global button's click delegate, or else simulates a click on an
 * enabled button that is not under a dim layer.
 */
using UnityEngine;

[System.Serializable]
public class Shortcut : MonoBehaviour
{
	public string shortcutName;
	
	public Unit[] units;

	[System.Serializable]
	public class Unit
	{
		public KeyCode key;
		public KeyOption keyOption;
		public KeyCombine combineOption;
		public string functionName;
		public GameObject target;
		public UIStateButton button;
		public bool forceGlobal;
		
		public void Run()
		{
			if (target != null)
			{
				target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
			}
			else if (forceGlobal && button != null && button.onClick != null)
			{
				button.onClick();
			}
			else if (button != null && button.IsEnabled && Window.IsOverTheDim(button))
			{
				button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
