// Stand-in for NGUI's UISlider: holds its value (0..1) and reports changes through onValueChange.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	public OnValueChange onValueChange;
	public bool ignoreCallback;
	public Vector2 fullSize = Vector2.zero;

	private float _value = 1f;

	public float sliderValue
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp(value, 0f, 1f);
			if (_value == v) return;
			_value = v;
			if (!ignoreCallback && onValueChange != null) onValueChange(v);
		}
	}
}
