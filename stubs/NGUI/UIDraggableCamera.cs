// Stand-in for NGUI's UIDraggableCamera: a camera moved up and down by scrolling.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	public void Scroll(float delta)
	{
		// Moves at once by delta, unlike NGUI's, which scrolls with momentum.
		if (enabled && NGUITools.GetActive(gameObject)) transform.localPosition -= new Vector3(0f, delta, 0f);
	}
}
