using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>Data of the AfterItemSort event.</summary>
    public class BetterListViewAfterItemSortEventArgs : EventArgs
    {
        public BetterListViewAfterItemSortEventArgs(bool columnClicked, BetterListViewSortList sortList)
        {
            ColumnClicked = columnClicked;
            SortList = sortList;
        }

        public bool ColumnClicked { get; }

        public BetterListViewSortList SortList { get; }
    }

    /// <summary>Data of the AfterLabelEditEmbeddedControl event; Cancel holds whether the edit was cancelled.</summary>
    public class BetterListViewAfterLabelEditEmbeddedControlEventArgs : CancelEventArgs
    {
        public BetterListViewAfterLabelEditEmbeddedControlEventArgs(bool cancelEdit, string label, BetterListViewSubItem subItem, IBetterListViewEmbeddedControl embeddedControl) : base(cancelEdit)
        {
            Label = label;
            SubItem = subItem;
            EmbeddedControl = embeddedControl;
        }

        public string Label { get; }

        public BetterListViewSubItem SubItem { get; }

        public IBetterListViewEmbeddedControl EmbeddedControl { get; }
    }

    /// <summary>Data of the BeforeDrag event; a handler can cancel the drag or change its data and effects.</summary>
    public class BetterListViewBeforeDragEventArgs : CancelEventArgs
    {
        public BetterListViewBeforeDragEventArgs(DataObject data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect)
        {
            Data = data;
            KeyState = keyState;
            X = x;
            Y = y;
            AllowedEffect = allowedEffect;
            Effect = effect;
        }

        public DataObject Data { get; set; }

        public int KeyState { get; }

        public int X { get; }

        public int Y { get; }

        public DragDropEffects AllowedEffect { get; set; }

        public DragDropEffects Effect { get; set; }
    }

    /// <summary>Data of the BeforeItemSort event.</summary>
    public class BetterListViewBeforeItemSortEventArgs : CancelEventArgs
    {
        public BetterListViewBeforeItemSortEventArgs(BetterListViewSortList sortList, bool columnClicked)
        {
            SortList = sortList;
            ColumnClicked = columnClicked;
        }

        public BetterListViewSortList SortList { get; }

        public bool ColumnClicked { get; }
    }

    /// <summary>Data of the CheckedItemsChanged event.</summary>
    public class BetterListViewCheckedItemsChangedEventArgs : EventArgs
    {
        public BetterListViewCheckedItemsChangedEventArgs(BetterListViewItem item, BetterListViewSubItem subItem, BetterListViewItemCollection items, ReadOnlyCollection<CheckState> newCheckStates, CheckState checkState, BetterListViewCheckStateChangeMode changeMode)
        {
            Item = item;
            SubItem = subItem;
            Items = items;
            NewCheckStates = newCheckStates;
            CheckState = checkState;
            ChangeMode = changeMode;
        }

        public BetterListViewItem Item { get; }

        public BetterListViewSubItem SubItem { get; }

        public BetterListViewItemCollection Items { get; }

        public ReadOnlyCollection<CheckState> NewCheckStates { get; }

        public CheckState CheckState { get; }

        public BetterListViewCheckStateChangeMode ChangeMode { get; }
    }

    /// <summary>Data of the ItemCheck event; a handler can cancel the check change.</summary>
    public class BetterListViewItemCheckEventArgs : CancelEventArgs
    {
        public BetterListViewItemCheckEventArgs(BetterListViewItem item, BetterListViewSubItem subItem, BetterListViewItemCollection items, ReadOnlyCollection<CheckState> newCheckStates, CheckState checkState, BetterListViewCheckStateChangeMode changeMode)
        {
            Item = item;
            SubItem = subItem;
            Items = items;
            NewCheckStates = newCheckStates;
            CheckState = checkState;
            ChangeMode = changeMode;
        }

        public BetterListViewItem Item { get; }

        public BetterListViewSubItem SubItem { get; }

        public BetterListViewItemCollection Items { get; }

        public ReadOnlyCollection<CheckState> NewCheckStates { get; }

        public CheckState CheckState { get; }

        public BetterListViewCheckStateChangeMode ChangeMode { get; }
    }

    /// <summary>Data of the ColumnClicked event.</summary>
    public class BetterListViewColumnClickedEventArgs : EventArgs
    {
        public BetterListViewColumnClickedEventArgs(BetterListViewColumnHeader columnHeader)
        {
            ColumnHeader = columnHeader;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }
    }

    /// <summary>Data of the ColumnClick event; a handler can cancel the click.</summary>
    public class BetterListViewColumnClickEventArgs : CancelEventArgs
    {
        public BetterListViewColumnClickEventArgs(BetterListViewColumnHeader columnHeader)
        {
            ColumnHeader = columnHeader;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }
    }

    /// <summary>Data of the ColumnReordered event.</summary>
    public class BetterListViewColumnReorderedEventArgs : EventArgs
    {
        public BetterListViewColumnReorderedEventArgs(BetterListViewColumnHeader columnHeader, int oldIndex, int newIndex)
        {
            ColumnHeader = columnHeader;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public int OldIndex { get; }

        public int NewIndex { get; }
    }

    /// <summary>Data of the ColumnReorder event; a handler can cancel the move.</summary>
    public class BetterListViewColumnReorderEventArgs : CancelEventArgs
    {
        public BetterListViewColumnReorderEventArgs(BetterListViewColumnHeader columnHeader, int oldIndex, int newIndex)
        {
            ColumnHeader = columnHeader;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public int OldIndex { get; }

        public int NewIndex { get; }
    }

    /// <summary>Data of the ColumnWidthChanged event.</summary>
    public class BetterListViewColumnWidthChangedEventArgs : EventArgs
    {
        public BetterListViewColumnWidthChangedEventArgs(BetterListViewColumnHeader columnHeader, BetterListViewColumnWidthChangeSource source)
        {
            ColumnHeader = columnHeader;
            Source = source;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public BetterListViewColumnWidthChangeSource Source { get; }
    }

    /// <summary>Data of the ColumnWidthChanging event; a handler can cancel the change.</summary>
    public class BetterListViewColumnWidthChangingEventArgs : CancelEventArgs
    {
        public BetterListViewColumnWidthChangingEventArgs(BetterListViewColumnHeader columnHeader, BetterListViewColumnWidthChangeSource source, int newWidth)
        {
            ColumnHeader = columnHeader;
            Source = source;
            NewWidth = newWidth;
        }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public BetterListViewColumnWidthChangeSource Source { get; }

        public int NewWidth { get; }
    }

    /// <summary>Data of the DragDropEffectSetting event; a handler sets Effect.</summary>
    public class BetterListViewDragDropEffectSettingEventArgs : DragEventArgs
    {
        public BetterListViewDragDropEffectSettingEventArgs(IDataObject data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect, bool isItemReorder, bool updateInsertionMark) : base(data, keyState, x, y, allowedEffect, effect)
        {
            IsItemReorder = isItemReorder;
            UpdateInsertionMark = updateInsertionMark;
        }

        public bool IsItemReorder { get; }

        public bool UpdateInsertionMark { get; set; }
    }

    /// <summary>Data of the DragDropException event.</summary>
    public class BetterListViewDragDropExceptionEventArgs : EventArgs
    {
        public BetterListViewDragDropExceptionEventArgs(Exception exception)
        {
            Exception = exception;
            ShowExceptionDialog = true;
        }

        public Exception Exception { get; }

        public bool ShowExceptionDialog { get; set; }
    }

    /// <summary>Data of the DrawBackground event.</summary>
    public class BetterListViewDrawBackgroundEventArgs : EventArgs
    {
        public BetterListViewDrawBackgroundEventArgs(Graphics graphics, Rectangle bounds, BetterListViewColumnHeaderBounds sortedColumnBounds)
        {
            Graphics = graphics;
            Bounds = bounds;
            SortedColumnBounds = sortedColumnBounds;
            DrawSortedColumn = sortedColumnBounds != null;
        }

        public Graphics Graphics { get; }

        public Rectangle Bounds { get; }

        public BetterListViewColumnHeaderBounds SortedColumnBounds { get; }

        public bool DrawSortedColumn { get; set; }
    }

    /// <summary>Data of the DrawColumnHeaderBackground event.</summary>
    public class BetterListViewDrawColumnHeaderBackgroundEventArgs : EventArgs
    {
        public BetterListViewDrawColumnHeaderBackgroundEventArgs(Graphics graphics, BetterListViewColumnHeader columnHeader, BetterListViewColumnHeaderBounds columnHeaderBounds, BetterListViewColumnHeaderStateInfo columnHeaderStateInfo)
        {
            Graphics = graphics;
            ColumnHeader = columnHeader;
            ColumnHeaderBounds = columnHeaderBounds;
            ColumnHeaderStateInfo = columnHeaderStateInfo;
        }

        public Graphics Graphics { get; }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public BetterListViewColumnHeaderBounds ColumnHeaderBounds { get; }

        public BetterListViewColumnHeaderStateInfo ColumnHeaderStateInfo { get; }
    }

    /// <summary>Data of the DrawColumnHeader event.</summary>
    public class BetterListViewDrawColumnHeaderEventArgs : EventArgs
    {
        public BetterListViewDrawColumnHeaderEventArgs(Graphics graphics, BetterListViewColumnHeader columnHeader, BetterListViewColumnHeaderBounds columnHeaderBounds, BetterListViewColumnHeaderStateInfo columnHeaderStateInfo)
        {
            Graphics = graphics;
            ColumnHeader = columnHeader;
            ColumnHeaderBounds = columnHeaderBounds;
            ColumnHeaderStateInfo = columnHeaderStateInfo;
        }

        public Graphics Graphics { get; }

        public BetterListViewColumnHeader ColumnHeader { get; }

        public BetterListViewColumnHeaderBounds ColumnHeaderBounds { get; }

        public BetterListViewColumnHeaderStateInfo ColumnHeaderStateInfo { get; }
    }

    /// <summary>Data of the DrawDragSelection event.</summary>
    public class BetterListViewDrawDragSelectionEventArgs : EventArgs
    {
        public BetterListViewDrawDragSelectionEventArgs(Graphics graphics, Rectangle selectionRectangle)
        {
            Graphics = graphics;
            SelectionRectangle = selectionRectangle;
        }

        public Graphics Graphics { get; }

        public Rectangle SelectionRectangle { get; }
    }

    /// <summary>Data of the DrawGroupBackground event.</summary>
    public class BetterListViewDrawGroupBackgroundEventArgs : EventArgs
    {
        public BetterListViewDrawGroupBackgroundEventArgs(Graphics graphics, BetterListViewGroup group, BetterListViewGroupBounds groupBounds)
        {
            Graphics = graphics;
            Group = group;
            GroupBounds = groupBounds;
        }

        public Graphics Graphics { get; }

        public BetterListViewGroup Group { get; }

        public BetterListViewGroupBounds GroupBounds { get; }
    }

    /// <summary>Data of the DrawGroup event.</summary>
    public class BetterListViewDrawGroupEventArgs : EventArgs
    {
        public BetterListViewDrawGroupEventArgs(Graphics graphics, BetterListViewGroup group, BetterListViewGroupBounds groupBounds, BetterListViewGroupStateInfo groupStateInfo)
        {
            Graphics = graphics;
            Group = group;
            GroupBounds = groupBounds;
            GroupStateInfo = groupStateInfo;
        }

        public Graphics Graphics { get; }

        public BetterListViewGroup Group { get; }

        public BetterListViewGroupBounds GroupBounds { get; }

        public BetterListViewGroupStateInfo GroupStateInfo { get; }
    }

    /// <summary>Data of the DrawInsertionMark event.</summary>
    public class BetterListViewDrawInsertionMarkEventArgs : EventArgs
    {
        public BetterListViewDrawInsertionMarkEventArgs(Graphics graphics, BetterListViewInsertionLocation insertionLocation, Point location, int length, bool isHorizontal, Color color, bool isEnabled)
        {
            Graphics = graphics;
            InsertionLocation = insertionLocation;
            Location = location;
            Length = length;
            IsHorizontal = isHorizontal;
            Color = color;
            IsEnabled = isEnabled;
        }

        public Graphics Graphics { get; }

        public BetterListViewInsertionLocation InsertionLocation { get; }

        public Point Location { get; }

        public int Length { get; }

        public bool IsHorizontal { get; }

        public Color Color { get; }

        public bool IsEnabled { get; }
    }

    /// <summary>Data of the DrawItemBackground event.</summary>
    public class BetterListViewDrawItemBackgroundEventArgs : EventArgs
    {
        public BetterListViewDrawItemBackgroundEventArgs(Graphics graphics, BetterListViewItem item, BetterListViewItemBounds itemBounds)
        {
            Graphics = graphics;
            Item = item;
            ItemBounds = itemBounds;
        }

        public Graphics Graphics { get; }

        public BetterListViewItem Item { get; }

        public BetterListViewItemBounds ItemBounds { get; }
    }

    /// <summary>Data of the DrawItem event.</summary>
    public class BetterListViewDrawItemEventArgs : EventArgs
    {
        public BetterListViewDrawItemEventArgs(Graphics graphics, bool drawEnabled, bool drawFocused, BetterListViewItem item, BetterListViewItemBounds itemBounds, BetterListViewItemStateInfo itemStateInfo)
        {
            Graphics = graphics;
            DrawEnabled = drawEnabled;
            DrawFocused = drawFocused;
            Item = item;
            ItemBounds = itemBounds;
            ItemStateInfo = itemStateInfo;
            DrawSelection = true;
        }

        public Graphics Graphics { get; }

        public bool DrawEnabled { get; }

        public bool DrawFocused { get; }

        public BetterListViewItem Item { get; }

        public BetterListViewItemBounds ItemBounds { get; }

        public BetterListViewItemStateInfo ItemStateInfo { get; }

        public bool DrawSelection { get; set; }
    }

    /// <summary>Data of the FocusedItemChanged event: the previously and the newly focused element.</summary>
    public class BetterListViewFocusedItemChangedEventArgs : EventArgs
    {
        public BetterListViewFocusedItemChangedEventArgs(BetterListViewGroup oldGroup, BetterListViewItem oldItem, int oldColumnIndex, BetterListViewGroup newGroup, BetterListViewItem newItem, int newColumnIndex)
        {
            OldGroup = oldGroup;
            OldItem = oldItem;
            OldColumnIndex = oldColumnIndex;
            NewGroup = newGroup;
            NewItem = newItem;
            NewColumnIndex = newColumnIndex;
        }

        public BetterListViewGroup OldGroup { get; }

        public BetterListViewItem OldItem { get; }

        public int OldColumnIndex { get; }

        public BetterListViewGroup NewGroup { get; }

        public BetterListViewItem NewItem { get; }

        public int NewColumnIndex { get; }
    }

    /// <summary>Data of the GroupCollapse event.</summary>
    public class BetterListViewGroupCollapseEventArgs : EventArgs
    {
        public BetterListViewGroupCollapseEventArgs(BetterListViewGroup group)
        {
            Group = group;
        }

        public BetterListViewGroup Group { get; }
    }

    /// <summary>Data of the GroupExpand event.</summary>
    public class BetterListViewGroupExpandEventArgs : EventArgs
    {
        public BetterListViewGroupExpandEventArgs(BetterListViewGroup group)
        {
            Group = group;
        }

        public BetterListViewGroup Group { get; }
    }

    /// <summary>Data of the HitTestChanged event.</summary>
    public class BetterListViewHitTestChangedEventArgs : EventArgs
    {
        public BetterListViewHitTestChangedEventArgs(BetterListViewHitTestInfo hitTestInfoOld, BetterListViewHitTestInfo hitTestInfoNew)
        {
            HitTestInfoOld = hitTestInfoOld;
            HitTestInfoNew = hitTestInfoNew;
        }

        public BetterListViewHitTestInfo HitTestInfoOld { get; }

        public BetterListViewHitTestInfo HitTestInfoNew { get; }
    }

    /// <summary>Data of the ItemActivate event.</summary>
    public class BetterListViewItemActivateEventArgs : EventArgs
    {
        public BetterListViewItemActivateEventArgs(BetterListViewItem item, BetterListViewItemActivationSource activationSource)
        {
            Item = item;
            ActivationSource = activationSource;
        }

        public BetterListViewItem Item { get; }

        public BetterListViewItemActivationSource ActivationSource { get; }
    }

    /// <summary>Data of the ItemChecked event.</summary>
    public class BetterListViewItemCheckedEventArgs : EventArgs
    {
        public BetterListViewItemCheckedEventArgs(BetterListViewItem item)
        {
            Item = item;
        }

        public BetterListViewItem Item { get; }
    }

    /// <summary>Data of the ItemDrag event.</summary>
    public class BetterListViewItemDragEventArgs : EventArgs
    {
        public BetterListViewItemDragEventArgs(BetterListViewItemDragData itemDragData, Point location)
        {
            ItemDragData = itemDragData;
            Location = location;
        }

        public BetterListViewItemDragData ItemDragData { get; }

        public Point Location { get; }
    }

    /// <summary>Data of the ItemDrop event.</summary>
    public class BetterListViewItemDropEventArgs : DragEventArgs
    {
        public BetterListViewItemDropEventArgs(IDataObject data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect, BetterListViewItem item, BetterListViewDropPart dropPart) : base(data, keyState, x, y, allowedEffect, effect)
        {
            Item = item;
            DropPart = dropPart;
        }

        public BetterListViewItem Item { get; }

        public BetterListViewDropPart DropPart { get; }
    }

    /// <summary>Data of the ItemMouseHover event.</summary>
    public class BetterListViewItemMouseHoverEventArgs : EventArgs
    {
        public BetterListViewItemMouseHoverEventArgs(BetterListViewItem item)
        {
            Item = item;
        }

        public BetterListViewItem Item { get; }
    }

    /// <summary>Data of the ItemSearch event.</summary>
    public class BetterListViewItemSearchEventArgs : EventArgs
    {
        public BetterListViewItemSearchEventArgs(BetterListViewItemCollection items, string queryString, bool selectionChanged, BetterListViewItemSearchSource searchSource)
        {
            Items = items;
            QueryString = queryString;
            SelectionChanged = selectionChanged;
            SearchSource = searchSource;
        }

        public BetterListViewItemCollection Items { get; }

        public string QueryString { get; }

        public bool SelectionChanged { get; }

        public BetterListViewItemSearchSource SearchSource { get; }
    }

    /// <summary>Data of the ItemSelectionChanged event.</summary>
    public class BetterListViewItemSelectionChangedEventArgs : EventArgs
    {
        public BetterListViewItemSelectionChangedEventArgs(bool isSelected, BetterListViewItem item, BetterListViewAddress address, int itemIndex)
        {
            IsSelected = isSelected;
            Item = item;
            Address = address;
            ItemIndex = itemIndex;
        }

        public bool IsSelected { get; }

        public BetterListViewItem Item { get; }

        public BetterListViewAddress Address { get; }

        public int ItemIndex { get; }
    }

    /// <summary>Data of the AfterLabelEdit event.</summary>
    public class BetterListViewLabelEditEventArgs : EventArgs
    {
        public BetterListViewLabelEditEventArgs(string label, BetterListViewSubItem subItem)
        {
            Label = label;
            SubItem = subItem;
        }

        public string Label { get; set; }

        public BetterListViewSubItem SubItem { get; }
    }

    /// <summary>Data of the RequestEmbeddedControl event.</summary>
    public class BetterListViewRequestEmbeddedControlEventArgs : EventArgs
    {
        public BetterListViewRequestEmbeddedControlEventArgs(BetterListViewSubItem subItem, BetterListViewEmbeddedControlPlacement controlPlacement)
        {
            SubItem = subItem;
            ControlPlacement = controlPlacement;
        }

        public BetterListViewSubItem SubItem { get; }

        public BetterListViewEmbeddedControlPlacement ControlPlacement { get; set; }
    }

    /// <summary>Data of the scroll properties changed notifications.</summary>
    public class BetterListViewScrollPropertiesChangedEventArgs : EventArgs
    {
        public BetterListViewScrollPropertiesChangedEventArgs(ScrollProperties scrollProperties)
        {
            ScrollProperties = scrollProperties;
        }

        public ScrollProperties ScrollProperties { get; }
    }

    /// <summary>Data of the SelectedItemsChanged event.</summary>
    public class BetterListViewSelectedItemsChangedEventArgs : EventArgs
    {
        public BetterListViewSelectedItemsChangedEventArgs(BetterListViewSelectionChangeMode changeMode, BetterListViewItemCollection selectedItems, BetterListViewItemCollection previousSelectedItems)
        {
            ChangeMode = changeMode;
            SelectedItems = selectedItems;
            PreviousSelectedItems = previousSelectedItems;
        }

        public BetterListViewSelectionChangeMode ChangeMode { get; }

        public BetterListViewItemCollection SelectedItems { get; }

        public BetterListViewItemCollection PreviousSelectedItems { get; }
    }

    /// <summary>Data of the ViewChanged event.</summary>
    public class BetterListViewViewChangedEventArgs : EventArgs
    {
        public BetterListViewViewChangedEventArgs(BetterListViewView viewOld, BetterListViewView viewNew)
        {
            ViewOld = viewOld;
            ViewNew = viewNew;
        }

        public BetterListViewView ViewOld { get; }

        public BetterListViewView ViewNew { get; }
    }

    /// <summary>Data of the BeforeLabelEdit and AfterLabelEditCancel events; a handler can cancel the edit or change the label.</summary>
    public class BetterListViewLabelEditCancelEventArgs : BetterListViewLabelEditEventArgs
    {
        public BetterListViewLabelEditCancelEventArgs(bool cancelEdit, string label, BetterListViewSubItem subItem) : base(label, subItem)
        {
            CancelEdit = cancelEdit;
        }

        public bool CancelEdit { get; set; }
    }
}
