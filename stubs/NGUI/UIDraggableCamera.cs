// Stand-in for NGUI's UIDraggableCamera: a camera moved by scrolling.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
	public Vector2 scale = new Vector2(0f, 1f);

	public void Scroll(float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject)) transform.localPosition -= (Vector3)(scale * delta);
	}
}
