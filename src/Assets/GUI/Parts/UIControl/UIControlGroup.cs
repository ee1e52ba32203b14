/*
 * Runs in edit mode too. Refresh rebuilds the serialized list of direct children that carry a
 * UIItemsRootControl, and logs an error for any child that carries a Window. Open activates every
 * child and also sends Open to the listed ones, so the list must be refreshed whenever the
 * children change.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIControlGroup : CachedComponentBase
{
	public bool refreshNow = false;
	
	[SerializeField] private List<Transform> _itemsRootTransformList = new List<Transform>();
	
	private void Update()
    {
    }

    public void Open()
    {
        for (int i = 0; i < CachedTransform.childCount; ++i)
        {
            Transform child = CachedTransform.GetChild(i);
            GameObject childObject = child.gameObject;
            // Items roots get an Open message after activation; other children are only activated.
            if (_itemsRootTransformList.Contains(child))
            {
                childObject.SetActive(true);
                child.SendMessage("Open", SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                childObject.SetActive(true);
            }
        }
    }

    public void Refresh()
    {
        refreshNow = false;
        _WatchChildWindow();
    }

    private void _WatchChildWindow()
    {
        // Rebuilt from scratch, so children removed since the last refresh drop out.
        _itemsRootTransformList.Clear();
        for (int i = 0; i < CachedTransform.childCount; ++i)
        {
            Transform child = CachedTransform.GetChild(i);
			if (child.GetComponent<Window>() != null)
			{
				Debug.LogError("해당 컴포넌트 하위에 Window는 존재할 수 없습니다.");
			}
			
        	UIItemsRootControl itemsRoot = child.GetComponent<UIItemsRootControl>();
            if (itemsRoot != null)
            {
                _itemsRootTransformList.Add(itemsRoot.CachedTransform);
            }
        }
    }
}
