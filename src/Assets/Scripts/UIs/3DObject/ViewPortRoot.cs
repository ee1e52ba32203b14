/*
 * Collects the UI3DViewPort children under this transform and makes their windows exclude each
 * other: opening one closes every other, and a list of open viewports tracks which one is current.
 * Refresh rebuilds that wiring on Awake, when refreshNow is ticked in the Inspector, or when
 * called directly, and then opens the viewport at mainViewPortIndex.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ViewPortRoot : SingletonBase<ViewPortRoot>
{
    public bool refreshNow = false;

    public int mainViewPortIndex = 0;

    public List<UI3DViewPort> _viewPorts;

    /// <summary>
    /// Holds open viewports in opening order; OpenedViewPort returns the first one, or null when
    /// none is open.
    /// </summary>
    List<UI3DViewPort> _openedViewPort = new List<UI3DViewPort>();
    public UI3DViewPort OpenedViewPort
    {
        get
        {
            if (_openedViewPort.Count > 0)
                return _openedViewPort[0];
            return null;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        Refresh();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (refreshNow)
        {
            refreshNow = false;
            Refresh();
        }
    }

    void LateUpdate()
    {
    }

    public void CloseAllBut(UI3DViewPort viewPort)
    {
        foreach (var v in _viewPorts)
        {
            if (viewPort == v)
            {
                continue;
            }

            if (v.window.IsOpened)
            {
                v.window.Close();
            }
        }
    }

    public void Refresh()
    {
        _viewPorts = new List<UI3DViewPort>();
        for (int i = 0; i < CachedTransform.childCount; i++)
        {
            var vp = CachedTransform.GetChild(i).GetComponent<UI3DViewPort>();
            if (vp != null)
            {
                _viewPorts.Add(vp);
                vp.viewPortRoot = this;
            }
        }

        // Sorting by name makes mainViewPortIndex count in name order, not child order.
        _viewPorts.Sort((vp1, vp2) => {
            return vp1.name.CompareTo(vp2.name);
        });

        for (int i = 0; i < _viewPorts.Count; ++i)
        {
            UI3DViewPort vp = _viewPorts[i];
            // Clearing the delegates first keeps repeated Refresh calls from stacking duplicate
            // handlers.
            vp.window.onOpen = null;
            vp.window.onOpen += delegate ()
            {
                CloseAllBut(vp);
                vp.Reset();

                if (!_openedViewPort.Contains(vp))
                {
                    _openedViewPort.Add(vp);
                }
            };

            vp.window.onClose = null;
            vp.window.onClose += delegate ()
            {
                if (_openedViewPort.Contains(vp))
                {
                    _openedViewPort.Remove(vp);
                }
            };
        }

        OpenMain3D();
    }

    public void OpenMain3D()
    {
        // An index outside the list, including any index when there are no viewports, opens
        // nothing.
        if (mainViewPortIndex < 0 || mainViewPortIndex >= _viewPorts.Count)
            return;
        _viewPorts[mainViewPortIndex].window.Open();
    }
}
