// Stand-in for NGUI's UIScrollBar: holds its value and bar size (both 0..1) and reports changes through onChange.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public delegate void OnScrollBarChange(UIScrollBar sb);

	public OnScrollBarChange onChange;

	private float _scroll;
	private float _size = 1f;

	public float scrollValue
	{
		get { return _scroll; }
		set { Set(ref _scroll, value); }
	}

	public float barSize
	{
		get { return _size; }
		set { Set(ref _size, value); }
	}

	private void Set(ref float field, float value)
	{
		float v = Mathf.Clamp(value, 0f, 1f);
		if (field == v) return;
		field = v;
		if (onChange != null) onChange(this);
	}
}
