/*
 * Hides or shows every shortcut label in the scene by switching its scale between the scale
 * recorded on first access and a near-zero scale.
 */
using UnityEngine;
using SybeVel;

public class UIShortcutLabel : MonoBehaviour
{
    private Vector3 _cachedSize;
    private UILabel _cachedLabel;

    public UILabel CachedLabel
    {
        get
        {
            if (_cachedLabel == null)
            {
                _cachedLabel = GetComponent<UILabel>();
                // The label field is already set here, so this nested read returns at once. The
                // scale is recorded before any hiding, even when the first access comes from
                // SetActive(false).
                _cachedSize = CachedLabel.CachedTransform.localScale;
            }

            return _cachedLabel;
        }
    }

    /// <summary>
    /// This affects all instances found in the scene, not just one label.
    /// </summary>
    public static void SetActive(bool active)
    {
        var list = Helper.FindObjectsInScene<UIShortcutLabel>();

        if (active)
        {
            for (int i = 0, c = list.Count; i < c; i++)
            {
                list[i].CachedLabel.CachedTransform.localScale = list[i]._cachedSize;
            }
        }
        else
        {
            for (int i = 0, c = list.Count; i < c; i++)
            {
                list[i].CachedLabel.CachedTransform.localScale = UIControlBase.hideSizeVector;
            }
        }
    }
}
