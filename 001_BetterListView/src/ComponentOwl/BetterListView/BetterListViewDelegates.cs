namespace ComponentOwl.BetterListView
{
    /// <summary>Handles the event that carries <see cref="BetterListViewAfterItemSortEventArgs" />.</summary>
    public delegate void BetterListViewAfterItemSortEventHandler(object sender, BetterListViewAfterItemSortEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewAfterLabelEditEmbeddedControlEventArgs" />.</summary>
    public delegate void BetterListViewAfterLabelEditEmbeddedControlEventHandler(object sender, BetterListViewAfterLabelEditEmbeddedControlEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewBeforeDragEventArgs" />.</summary>
    public delegate void BetterListViewBeforeDragEventHandler(object sender, BetterListViewBeforeDragEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewBeforeItemSortEventArgs" />.</summary>
    public delegate void BetterListViewBeforeItemSortEventHandler(object sender, BetterListViewBeforeItemSortEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewCheckedItemsChangedEventArgs" />.</summary>
    public delegate void BetterListViewCheckedItemsChangedEventHandler(object sender, BetterListViewCheckedItemsChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnClickedEventArgs" />.</summary>
    public delegate void BetterListViewColumnClickedEventHandler(object sender, BetterListViewColumnClickedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnClickEventArgs" />.</summary>
    public delegate void BetterListViewColumnClickEventHandler(object sender, BetterListViewColumnClickEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnReorderedEventArgs" />.</summary>
    public delegate void BetterListViewColumnReorderedEventHandler(object sender, BetterListViewColumnReorderedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnReorderEventArgs" />.</summary>
    public delegate void BetterListViewColumnReorderEventHandler(object sender, BetterListViewColumnReorderEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnWidthChangedEventArgs" />.</summary>
    public delegate void BetterListViewColumnWidthChangedEventHandler(object sender, BetterListViewColumnWidthChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewColumnWidthChangingEventArgs" />.</summary>
    public delegate void BetterListViewColumnWidthChangingEventHandler(object sender, BetterListViewColumnWidthChangingEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDragDropEffectSettingEventArgs" />.</summary>
    public delegate void BetterListViewDragDropEffectSettingEventHandler(object sender, BetterListViewDragDropEffectSettingEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDragDropExceptionEventArgs" />.</summary>
    public delegate void BetterListViewDragDropExceptionEventHandler(object sender, BetterListViewDragDropExceptionEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawBackgroundEventArgs" />.</summary>
    public delegate void BetterListViewDrawBackgroundEventHandler(object sender, BetterListViewDrawBackgroundEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawColumnHeaderBackgroundEventArgs" />.</summary>
    public delegate void BetterListViewDrawColumnHeaderBackgroundEventHandler(object sender, BetterListViewDrawColumnHeaderBackgroundEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawColumnHeaderEventArgs" />.</summary>
    public delegate void BetterListViewDrawColumnHeaderEventHandler(object sender, BetterListViewDrawColumnHeaderEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawDragSelectionEventArgs" />.</summary>
    public delegate void BetterListViewDrawDragSelectionEventHandler(object sender, BetterListViewDrawDragSelectionEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawGroupBackgroundEventArgs" />.</summary>
    public delegate void BetterListViewDrawGroupBackgroundEventHandler(object sender, BetterListViewDrawGroupBackgroundEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawGroupEventArgs" />.</summary>
    public delegate void BetterListViewDrawGroupEventHandler(object sender, BetterListViewDrawGroupEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawInsertionMarkEventArgs" />.</summary>
    public delegate void BetterListViewDrawInsertionMarkEventHandler(object sender, BetterListViewDrawInsertionMarkEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawItemBackgroundEventArgs" />.</summary>
    public delegate void BetterListViewDrawItemBackgroundEventHandler(object sender, BetterListViewDrawItemBackgroundEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewDrawItemEventArgs" />.</summary>
    public delegate void BetterListViewDrawItemEventHandler(object sender, BetterListViewDrawItemEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewFocusedItemChangedEventArgs" />.</summary>
    public delegate void BetterListViewFocusedItemChangedEventHandler(object sender, BetterListViewFocusedItemChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewGroupCollapseEventArgs" />.</summary>
    public delegate void BetterListViewGroupCollapseEventHandler(object sender, BetterListViewGroupCollapseEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewGroupExpandEventArgs" />.</summary>
    public delegate void BetterListViewGroupExpandEventHandler(object sender, BetterListViewGroupExpandEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewHitTestChangedEventArgs" />.</summary>
    public delegate void BetterListViewHitTestChangedEventHandler(object sender, BetterListViewHitTestChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemActivateEventArgs" />.</summary>
    public delegate void BetterListViewItemActivateEventHandler(object sender, BetterListViewItemActivateEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemCheckedEventArgs" />.</summary>
    public delegate void BetterListViewItemCheckedEventHandler(object sender, BetterListViewItemCheckedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemCheckEventArgs" />.</summary>
    public delegate void BetterListViewItemCheckEventHandler(object sender, BetterListViewItemCheckEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemDragEventArgs" />.</summary>
    public delegate void BetterListViewItemDragEventHandler(object sender, BetterListViewItemDragEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemDropEventArgs" />.</summary>
    public delegate void BetterListViewItemDropEventHandler(object sender, BetterListViewItemDropEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemMouseHoverEventArgs" />.</summary>
    public delegate void BetterListViewItemMouseHoverEventHandler(object sender, BetterListViewItemMouseHoverEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemSearchEventArgs" />.</summary>
    public delegate void BetterListViewItemSearchEventHandler(object sender, BetterListViewItemSearchEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewItemSelectionChangedEventArgs" />.</summary>
    public delegate void BetterListViewItemSelectionChangedEventHandler(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewLabelEditCancelEventArgs" />.</summary>
    public delegate void BetterListViewLabelEditCancelEventHandler(object sender, BetterListViewLabelEditCancelEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewLabelEditEventArgs" />.</summary>
    public delegate void BetterListViewLabelEditEventHandler(object sender, BetterListViewLabelEditEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewSelectedItemsChangedEventArgs" />.</summary>
    public delegate void BetterListViewSelectedItemsChangedEventHandler(object sender, BetterListViewSelectedItemsChangedEventArgs eventArgs);

    /// <summary>Handles the event that carries <see cref="BetterListViewViewChangedEventArgs" />.</summary>
    public delegate void BetterListViewViewChangedEventHandler(object sender, BetterListViewViewChangedEventArgs eventArgs);

    /// <summary>Handles RequestEmbeddedControl; returns the control that edits the sub-item, or null.</summary>
    public delegate IBetterListViewEmbeddedControl BetterListViewRequestEmbeddedControlEventHandler(object sender, BetterListViewRequestEmbeddedControlEventArgs eventArgs);

    /// <summary>Re-posts a collection change to the UI thread.</summary>
    internal delegate void CollectionChangeCallback(BetterListViewElementCollectionBase collection, BetterListViewElementCollectionChangeInfo changeInfo);

    /// <summary>Re-posts an element property change to the UI thread.</summary>
    internal delegate void ElementPropertyChangeCallback(BetterListViewElementCollectionBase collection, ElementPropertyKind elementPropertyType, BetterListViewElementBase element, object oldValue, System.EventArgs eventArgs);
}
