// Stand-in for NGUI's UITooltip: nothing is drawn; the tooltip keeps the last text it was asked to show.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
	public static string text { get; private set; }

	public static void ShowText(GameObject target, string tooltipText, Vector3 position)
	{
		text = tooltipText;
	}
}
