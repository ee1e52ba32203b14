/*
 * Shows timed toast messages through a static instance that Awake stores, so MakeToast only works
 * after one window has woken. MakeToast sets the colour, text and duration, opens the window and
 * lays the background out around the label. Open starts _ToastProcess only when the timer reads
 * zero; otherwise it just resets the count. The coroutine adds frame time until it reaches
 * _periodTime, then zeroes the timer and closes the window.
 */
using System.Collections;
using UnityEngine;

public class UIToastWindow : Window
{
    /// <summary>
    /// Checked in Update: set true to run the layout once on the next frame.
    /// </summary>
    public bool refreshNow;
    public UILabel label;
    public Transform titleTransform;
    public UIWidget[] titleWidget;
    /// <summary>
    /// Bounds for the label's measured size, before margins and borders are added.
    /// </summary>
    public Vector2 minSize = new Vector3(200, 30);
    public Vector2 maxSize = new Vector3(900, 500);
    public float topOffset = 10f;
    public float bottomOffset = 10f;
    public float leftOffset = 10f;
    public float rightOffset = 10f;
    public bool centerAlignment = true;

    protected float _currentTime;
    protected float _periodTime = 2f;

    private static UIToastWindow _instance = null;

    /// <summary>
    /// Takes effect at the next layout.
    /// </summary>
    public static void Option(bool centerAlignment)
    {
        _instance.centerAlignment = centerAlignment;
    }

    public static void MakeToast(Color color, string title, string message, float periodTime = 2f)
    {
        if (_instance == null)
        {
            Debug.LogWarning("_instance is Null");
            return;
        }

        for (int i = 0, size = _instance.titleWidget.Length; i < size; i++)
        {
            _instance.titleWidget[i].color = color;
        }

        _instance.titleText.text = title;
        _instance.label.text = message;
        // In seconds, because the coroutine accumulates Time.deltaTime.
        _instance._periodTime = periodTime;
        _instance.Open();
        _instance._UpdateBackground();
    }

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }

    protected override void Update()
    {
        base.Update();
        
        if (refreshNow)
        {
            refreshNow = false;
            _UpdateBackground();
        }
    }

    public override void Open()
    {
        if(IsOpened)
        {
            Close();
        }

        base.Open();
        // Zero means no toast is timing; otherwise the running coroutine simply restarts its
        // count.
        if (_currentTime == 0f)
        {
            StartCoroutine(_ToastProcess());
        }
        else
        {
            _currentTime = 0f;
        }
    }

    private void _UpdateBackground()
    {
        if (background == null)
            return;

        // Clearing both limits lets relativeSize measure the unwrapped text.
        label.pivot = (centerAlignment) ? UIWidget.Pivot.Bottom : UIWidget.Pivot.Left;
        label.lineWidth = 0;
        label.lineHeight = 0;

        Transform backTransform = background.CachedTransform;
        Transform labelTransform = label.CachedTransform;
        Vector3 labelScale = labelTransform.localScale;
        Vector3 newScale = new Vector3(label.relativeSize.x * labelScale.x, label.relativeSize.y * labelScale.y, 1f);

        // width 조절
        if (newScale.x < minSize.x)
        {
            newScale.x = minSize.x;
            label.lineWidth = 0;
        }
        else if (newScale.x > maxSize.x)
        {
            newScale.x = maxSize.x;
            label.lineWidth = (int)maxSize.x;
            newScale = new Vector3(label.relativeSize.x * labelScale.x, label.relativeSize.y * labelScale.y, 1f);
        }
        else
        {
            label.lineWidth = 0;
        }

        // height 조절
        if (newScale.y < minSize.y)
        {
            newScale.y = minSize.y;
            label.lineHeight = 0;
        }
        else if (newScale.y > maxSize.y)
        {
            newScale.y = maxSize.y;
            label.lineHeight = (int)maxSize.y;
            newScale = new Vector3(label.relativeSize.x * labelScale.x, label.relativeSize.y * labelScale.y, 1f);
        }
        else
        {
            label.lineHeight = 0;
        }

        // title 설정
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(CachedTransform, titleTransform);
        // Puts the title at the label area's top-left corner, raised by half its height plus
        // topOffset. Example: label 300x60, title extent 10, topOffset 10 gives (-150, 50, -1).
        titleTransform.localPosition = new Vector3(newScale.x * -0.5f, newScale.y * 0.5f + b.extents.y + topOffset, -1f);

        // actual scale
        float offsetWidth = rightOffset + leftOffset;
        // Top margin counted twice, plus bottom margin and the full title height.
        float offsetHeight = topOffset * 2 + bottomOffset + b.extents.y * 2;
        // The border terms reduce to border.z - border.x here and border.w - border.y on the next
        // line.
        newScale.x += (background.border.x + background.border.z + (-background.border.x) * 2 + offsetWidth);
        newScale.y += (background.border.y + background.border.w + (-background.border.y) * 2 + offsetHeight);
        newScale.z = 1;
        backTransform.localScale = newScale;

        // actual position
        float xOffset = rightOffset - leftOffset;
        // Shifts the background up to cover the title and to balance the top and bottom margins.
        float yOffset = (topOffset * 2 - bottomOffset) * 0.5f + b.extents.y;
        backTransform.localPosition = new Vector3(xOffset, yOffset, 0);
        // Left-aligned labels start leftOffset inside the background's left edge and keep their y.
        labelTransform.localPosition = (centerAlignment) ?
            new Vector3(0, 0, labelTransform.localPosition.z) :
            new Vector3(-newScale.x * 0.5f + leftOffset, labelTransform.localPosition.y, labelTransform.localPosition.z);
    }

    protected IEnumerator _ToastProcess()
    {
        while (true)
        {
            if (_currentTime < _periodTime)
            {
                _currentTime += Time.deltaTime;
                yield return null;
            }
            else
            {
                _currentTime = 0f;
                Close();
                yield break;
            }
        }
    }
}
