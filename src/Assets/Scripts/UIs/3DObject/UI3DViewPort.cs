/*
 * Keeps a set of 3D cameras drawing inside the screen area covered by a background widget while
 * the control's window is open. Each LateUpdate compares the background's world scale and position
 * with the last values seen and calls Reset on a change. Reset, which ViewPortRoot also calls when
 * the window opens, projects the background's corners through the UI camera, writes the resulting
 * normalized rect to every camera and asks the billboard root to refresh.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UI3DViewPort : UIControlBase
{
    public Camera[] cameras;
    public ViewPortRoot viewPortRoot;

    Vector3 _prevScale;
    Vector3 _prevPosition;
    float _prevFullSize;

    protected override void OnAwake()
    {
    }

    protected override void OnStart()
    {
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnLateUpdate()
    {
        if (!window.IsOpened)
        {
            return;
        }

        if (cameras != null && background != null)
        {
            if (background.CachedTransform.lossyScale != _prevScale)
            {
                _prevScale = background.CachedTransform.lossyScale;
                Reset();
            }
            if (background.CachedTransform.position != _prevPosition)
            {
                _prevPosition = background.CachedTransform.position;
                Reset();
            }
        }
    }

    public void Reset()
    {
        if (!window.IsOpened)
        {
            return;
        }

        if (Application.isPlaying)
        {
            background.color = new Color(background.color.r, background.color.g, background.color.b, 0);
        }

        var position = background.CachedTransform.position;
        // Half the world scale gives the half-extents, so p1 is the top-left corner and p2 the
        // bottom-right corner in world space.
        var size = background.CachedTransform.lossyScale * 0.5f;

        var p1 = new Vector3(position.x - size.x, position.y + size.y, position.z);
        var p2 = new Vector3(position.x + size.x, position.y - size.y, position.z);

        var camera = SingletonBase<ScreenResolution>.Instance.cameraUI.camera;
        var ps0 = camera.WorldToScreenPoint(p1);
        var ps1 = camera.WorldToScreenPoint(p2);

        // Screen y grows upward, so ps1.y is the bottom edge; e.g. on a 1000x500 screen with ps0
        // (400,300) and ps1 (600,200) the rect is (0.4, 0.4, 0.2, 0.2) and fullsize is 0.2.
        var rect = new Rect(ps0.x / Screen.width, ps1.y / Screen.height, (ps1.x - ps0.x) / Screen.width, (ps0.y - ps1.y) / Screen.height);
        float fullsize = rect.height;

        foreach (var c in cameras)
        {
            if (rect != c.rect)
            {
                c.rect = rect;
            }

            if (c.orthographicSize != fullsize)
            {
                c.orthographicSize = fullsize;
            }
        }

        SingletonBase<Root3D>.Instance.bilboardWindowRoot.BroadcastMessage("Refresh");
    }
}
