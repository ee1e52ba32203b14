/*
 * Shows text in an NGUI label clipped by a panel and scrolls it vertically by moving the label's
 * local y between _min and _max. Refresh measures the view and the label to set those bounds, the
 * clip range, the line width and the scrollbar's bar size. Dragging moves the label directly and
 * syncs the scrollbar. Moving the scrollbar moves the label through ScrollCallback. Wheel input is
 * queued by Scroll and played out in OnLateUpdate as decaying momentum applied to the scrollbar
 * value, which then comes back through ScrollCallback.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UITextViewer : UIControlBase
{
	public static UITextViewer FocusedTextViewer { get; protected set; }

	public UILabel label;
	public UIPanel panel;
	public UIScrollBar scrollbar;

	public string Text
	{
		get { return label.text; }
		// Setting the text re-measures the label, so the scroll bounds follow the new length.
		set
		{
			label.text = value;
			Refresh();
		}
	}

	private Vector2 _viewSize;
	private Vector2 _labelSize;

	private float _min;
	private float _max;

	/// <summary>
	/// Raised while this class writes scrollbar values, so the onChange that results is not fed
	/// back into _ScrollValue.
	/// </summary>
	private bool _ignoreCallBacks;
	private bool _isScrolling;

	private float _scrollValue;
	private float _scrollMount;
	public float scrollSpeed = 1f;

	protected override void OnAwake()
	{
		if (Application.isPlaying)
		{
			Refresh();
		}
	}

	protected override void OnStart()
	{
	}

	protected override void OnUpdate()
	{
	}

	protected override void OnLateUpdate()
	{
		if (!enabled)
		{
			return;
		}

		if (!_isScrolling)
		{
			return;
		}

		float deltaTime = RealDeltaTime.GetRealTimeDelta();

		// Each queued wheel delta adds to the momentum. The stop check runs before the decay, so
		// one more step is applied after the momentum falls below 0.0001.
		_scrollMount += _scrollValue;
		_scrollValue = 0;
		if (Mathf.Abs(_scrollMount) < 0.0001f)
		{
			_isScrolling = false;
		}
		_scrollMount = NGUIMath.SpringLerp(_scrollMount, 0f, 5f, deltaTime);

		// Example: momentum 2 with scrollSpeed 1 lowers the scrollbar value by 0.1.
		float delta = -0.05f * _scrollMount * scrollSpeed;

		if (scrollbar != null)
		{
			float newValue = delta + scrollbar.scrollValue;
			scrollbar.scrollValue = newValue;
		}
	}

	private void ScrollCallback(UIScrollBar scrollbar)
	{
		if (_ignoreCallBacks)
		{
			return;
		}

		_ScrollValue(scrollbar.scrollValue);
	}

	protected void _ScrollValue(float scrollValue)
	{
		// Maps 0..1 onto _min.._max; for example, _min 100, _max 300 and a value of 0.5 give y
		// 200.
		float goalPos = scrollValue * (_max - _min) + _min;
		_Scroll(goalPos);
	}

	protected void _Scroll(float goalPos)
	{
		goalPos = goalPos > _max ? _max : (goalPos < _min ? _min : goalPos);
		label.CachedTransform.localPosition = new Vector3(label.CachedTransform.localPosition.x, goalPos, label.CachedTransform.localPosition.z);
	}

	public void Drag(float deltaPos)
	{
		float goalPos = label.CachedTransform.localPosition.y + deltaPos;
		_Scroll(goalPos);

		// The _max > _min check avoids dividing by zero when the text fits in the view.
		if (scrollbar != null && _max > _min)
		{
			_ignoreCallBacks = true;
			scrollbar.scrollValue = (goalPos - _min) / (_max - _min);
			_ignoreCallBacks = false;
		}
	}

	public void StopScrolling()
	{
		_scrollMount = 0f;
		_scrollValue = 0;
		_isScrolling = false;
	}

	public void Scroll(float delta)
	{
		_scrollValue = delta;
		_isScrolling = true;
	}

	public override void Refresh()
	{
		base.Refresh();

		if (scrollbar != null)
		{
			scrollbar.onChange = ScrollCallback;
		}

		_viewSize = background.CachedTransform.localScale;
		// The label height is padded by 5 percent.
		_labelSize = label.relativeSize * (label.CachedTransform.localScale.y * 1.05f);
		panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, _viewSize.x, _viewSize.y);
		label.lineWidth = (int)_viewSize.x;

		// Example: a view 200 high with a label 500 high gives _min 98 and _max 398. A label 150
		// high gives 48, which is raised to 98, so nothing scrolls.
		_min = _viewSize.y * 0.49f;
		_max = _min + _labelSize.y - _viewSize.y;
		_max = _max < _min ? _min : _max;

		if (scrollbar != null)
		{
			_ignoreCallBacks = true;
			// The bar size is the visible fraction, 200 / 500 = 0.4 in the example above, and 1
			// when the label has no height.
			scrollbar.barSize = _labelSize.y > 0 ? _viewSize.y / _labelSize.y : 1;
			_ignoreCallBacks = false;
		}

		// Every refresh returns the label to the top.
		_Scroll(_min);
	}
}

/// <summary>
/// Receives NGUI input messages on the background and forwards them: wheel to Scroll, a press to
/// StopScrolling so a touch halts momentum, and the drag's y to Drag.
/// </summary>
public class UITextViewerBackground : MonoBehaviour
{
	public UITextViewer textViewer;

	private void OnScroll(float delta)
	{
		textViewer.Scroll(delta);
	}

	private void OnPress(bool pressed)
	{
		if (pressed)
		{
			textViewer.StopScrolling();
		}
	}

	private void OnDrag(Vector2 dragMount)
	{
		textViewer.Drag(dragMount.y);
	}
}
