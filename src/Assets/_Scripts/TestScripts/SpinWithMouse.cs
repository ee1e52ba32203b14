/*
 * Turns the target, or this object if none is set, about its parent's y-axis as the pointer drags
 * horizontally.
 */
using UnityEngine;

public class SpinWithMouse : CachedComponentBase
{
	public Transform target;
	public float speed = 1f;

	void OnDrag(Vector2 delta)
	{
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		if (target != null)
		{
			// Example: a 20-pixel drag to the right at speed 1 gives -10 degrees.
			target.localRotation = Quaternion.Euler(0f, -0.5f * delta.x * speed, 0f) * target.localRotation;
		}
		else
		{
			CachedTransform.localRotation = Quaternion.Euler(0f, -0.5f * delta.x * speed, 0f) * CachedTransform.localRotation;
		}
	}
}
