// Stand-in for NGUI's NGUIMath: the two helpers the scripts use.
using UnityEngine;

public static class NGUIMath
{
	// Bounds, in root's local space, of the widgets under child (each widget spans relativeSize from its
	// pivot offset, scaled by its transform).
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
		Bounds b = new Bounds();
		if (widgets.Length == 0) return b;
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (UIWidget w in widgets)
		{
			Vector2 size = w.relativeSize;
			Vector2 offset = w.pivotOffset;
			for (int corner = 0; corner < 4; ++corner)
			{
				Vector3 v = new Vector3((offset.x + corner % 2) * size.x, (offset.y - corner / 2) * size.y, 0f);
				v = root.InverseTransformPoint(w.CachedTransform.TransformPoint(v));
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
		}
		b.SetMinMax(min, max);
		return b;
	}

	// Moves from towards to like a spring of the given strength over deltaTime (at most 1 s), a step a millisecond.
	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		int ms = Mathf.RoundToInt(Mathf.Min(deltaTime, 1f) * 1000f);
		return from + (to - from) * (1f - (float)System.Math.Pow(1f - Mathf.Clamp(0.001f * strength, 0f, 1f), ms));
	}
}
