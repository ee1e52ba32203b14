/*
 * Moves the object each frame to the mouse position one unit in front of the camera, defaulting to
 * the main camera.
 */
using UnityEngine;

public class MouseFollower : CachedComponentBase
{
	public Camera targetCamera;

	void Start()
	{
		if (targetCamera == null)
		{
			targetCamera = Camera.main;
		}
	}

	void Update()
	{
		CachedTransform.position = targetCamera.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 1f);
	}
}
