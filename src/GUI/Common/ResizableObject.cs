/*
 * Polls its local scale every frame and calls onResize once for each change, after storing the new
 * scale.
 */
using UnityEngine;

/// <summary> Calls onResize when its scale changes </summary>
public class ResizableObject : CachedComponentBase
{
	public System.Action onResize;

	private Vector3 _prevScale;

	protected void Start()
	{
		// The first scale is taken here, so a scale change made before Start is not reported.
		_prevScale = CachedTransform.localScale;
	}

	protected void Update()
	{
		if (CachedTransform.localScale != _prevScale)
		{
			_prevScale = CachedTransform.localScale;
			if (onResize != null)
				onResize();
		}
	}
}
