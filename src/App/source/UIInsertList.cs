/*
 * Pastes clipboard rows as new list items, placed at the smallest ItemID among the picked items,
 * or at -1 when nothing is picked. It then makes the inserted items the selection, in Selected1
 * state.
 */
using System.Collections.Generic;

public class UIInsertList : UIList3
{
    protected override void _PasteProcess()
    {
        List<DataListItem> dataList = _GetCopiedData();
        if (dataList.Count == 0)
            return;
        int insertIndex = int.MaxValue;;
        foreach (UIItemBase pickedItem in PickedItems)
        {
            insertIndex = pickedItem.ItemID < insertIndex ? pickedItem.ItemID : insertIndex;
        }
        if (insertIndex == int.MaxValue)
        {
            insertIndex = -1;
        }
        List<UIItemBase> insertedItems = _Insert(insertIndex, dataList);
        ResetPickedItems();
        foreach (UIItemBase insertedItem in insertedItems)
        {
            ForcePick(insertedItem, SelectedState.Selected1);
        }
    }
    private List<UIItemBase> _Insert(int insertIndex, List<DataListItem> dataList)
    {
        List<UIItemBase> insertedItems = new List<UIItemBase>();
        // Rows are taken from last to first, each inserted at the same index and bound at
        // insertIndex + 1. Relayout and one undo entry follow after all rows are in.
        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            DataListItem dataListItem = dataList[i];
            UIItemBase item = InsertEmptyItem(insertIndex, true);
            Bind(insertIndex + 1, dataListItem);
            insertedItems.Add(item);
        }
        UpdateItems(0);
        PushUndoBuffer();
        return insertedItems;
    }
}
