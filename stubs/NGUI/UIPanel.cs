// Stand-in for NGUI's UIPanel (derives from CachedComponentBase in the project's copy): holds its clipping
// and clip rectangle, (x, y) its centre and (z, w) its size in the panel's local space.
using UnityEngine;

public class UIPanel : CachedComponentBase
{
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector4 clipRange;

	// The panel that the transform lies under (the nearest one up its parents), or null.
	public static UIPanel Find(Transform trans)
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			UIPanel panel = t.GetComponent<UIPanel>();
			if (panel != null) return panel;
		}
		return null;
	}

	// Whether a world position falls inside the clip rectangle (a size of 0 does not clip that way).
	public bool IsVisible(Vector3 worldPos)
	{
		if (clipping == UIDrawCall.Clipping.None) return true;
		Vector3 p = CachedTransform.InverseTransformPoint(worldPos);
		return (clipRange.z <= 0f || Mathf.Abs(p.x - clipRange.x) <= clipRange.z * 0.5f)
			&& (clipRange.w <= 0f || Mathf.Abs(p.y - clipRange.y) <= clipRange.w * 0.5f);
	}

	// The offset that brings the rectangle (min, max) inside the clip rectangle (or centres it there when larger).
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		return new Vector3(Constrain(min.x, max.x, clipRange.x, clipRange.z), Constrain(min.y, max.y, clipRange.y, clipRange.w), 0f);
	}

	private static float Constrain(float min, float max, float center, float size)
	{
		float half = Mathf.Max(size, max - min) * 0.5f;
		if (min < center - half) return center - half - min;
		if (max > center + half) return center + half - max;
		return 0f;
	}
}
