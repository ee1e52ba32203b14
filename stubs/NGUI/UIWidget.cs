// Stand-in for NGUI's UIWidget (the project's modified copy: widgets derive from CachedComponentBase).
// No renderer: a widget holds its state. Its size is transform.localScale times relativeSize.
using UnityEngine;

public class UIWidget : CachedComponentBase
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;

	private Texture _mainTexture;

	public virtual Texture mainTexture { get { return _mainTexture; } set { _mainTexture = value; } }

	// Size in local units (1 x 1 for a sprite or a texture).
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Where the widget's top-left corner lies, relative to its pivot, in relativeSize units.
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (pivot == Pivot.Top || pivot == Pivot.Center || pivot == Pivot.Bottom) v.x = -0.5f;
			else if (pivot == Pivot.TopRight || pivot == Pivot.Right || pivot == Pivot.BottomRight) v.x = -1f;
			if (pivot == Pivot.Left || pivot == Pivot.Center || pivot == Pivot.Right) v.y = 0.5f;
			else if (pivot == Pivot.BottomLeft || pivot == Pivot.Bottom || pivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public void MarkAsChanged() { }
}
