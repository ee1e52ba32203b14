/*
 * While the right mouse button is held, rotates the object by the mouse movement since the last
 * frame.
 */
using UnityEngine;

public class RotateCamera : CachedComponentBase
{
	public float rotateRatio = 0.1f;
	Vector2 _prevMouse;

	void Update()
	{
		if (Input.GetMouseButtonDown(1))
		{
			_prevMouse = Input.mousePosition;
		}

		if (Input.GetMouseButton(1))
		{
			Vector2 mouse = Input.mousePosition;
			Vector2 delta = mouse - _prevMouse;
			// Vertical motion pitches about x and horizontal motion yaws about y: 10 pixels to the
			// right at 0.1 gives 1 degree.
			CachedTransform.Rotate(new Vector2(-delta.y, delta.x) * rotateRatio);
			_prevMouse = Input.mousePosition;
		}
	}
}
