/*
 * Pools UIItemBase items and resets each one on release: it is deselected and enabled, and every
 * label among its row widgets is sent ResetChangableKey, so reused items start without earlier
 * state.
 */
using UnityEngine;

public class ItemBasePooler : ItemPooler<UIItemBase>
{
    private const string resetChangableKeyMethod = "ResetChangableKey";

    protected override void OnAwake()
    {
        base.OnAwake();

        onReleaseObject += (item) =>
        {
            item.SelectedState = SelectedState.Deselected;
            item.IsEnabled = true;

            for (int i = 0; i < item.AttributeCount; ++i)
            {
                UILabel label = item.GetRowWidget(i) as UILabel;
                if (label != null)
                {
                    label.SendMessage(resetChangableKeyMethod, SendMessageOptions.DontRequireReceiver);
                }
            }
        };
    }
}
