using System;

namespace ComponentOwl.BetterListView
{
    /// <summary>Direction of automatic scrolling while dragging.</summary>
    public enum BetterListViewAutoScrollMode
    {
        Horizontal,
        Inside,
        Outside
    }

    /// <summary>Appearance of an element's check box.</summary>
    public enum BetterListViewCheckBoxAppearance
    {
        Hide,
        CheckBox
    }

    /// <summary>Display of the check boxes.</summary>
    public enum BetterListViewCheckBoxes
    {
        Hide,
        TwoState
    }

    /// <summary>What changed a check state.</summary>
    public enum BetterListViewCheckStateChangeMode
    {
        UserCode,
        Mouse,
        Keyboard
    }

    /// <summary>How a column is resized automatically.</summary>
    public enum BetterListViewColumnHeaderAutoResizeStyle
    {
        None,
        HeaderSize,
        ColumnContent
    }

    /// <summary>When column headers are shown.</summary>
    public enum BetterListViewColumnHeaderDisplayMode
    {
        Hide,
        ShowDetails,
        ShowAll
    }

    /// <summary>Behaviour of a column header.</summary>
    public enum BetterListViewColumnHeaderStyle
    {
        None,
        Clickable,
        Unsortable,
        Sortable
    }

    /// <summary>How columns can be reordered.</summary>
    public enum BetterListViewColumnReorderMode
    {
        None,
        Disabled,
        Enabled,
        Custom
    }

    /// <summary>Options of column reordering.</summary>
    [Flags]
    public enum BetterListViewColumnReorderOptions
    {
        None = 0,
        VisibleIndices = 1,
        ReorderItems = 2,
        // Dragging a header in Enabled mode passes this; it moves the items' sub-items too.
        MoveActualContents = ReorderItems | 4
    }

    /// <summary>Where a context menu is shown.</summary>
    public enum BetterListViewContextMenuPlacement
    {
        Top
    }

    /// <summary>How a drop target is displayed.</summary>
    public enum BetterListViewDragDropDisplay
    {
        None,
        Default,
        Highlight,
        InsertionMark
    }

    /// <summary>Grid lines drawn among items.</summary>
    public enum BetterListViewGridLines
    {
        None,
        Vertical
    }

    /// <summary>What a group header does on mouse and keyboard.</summary>
    [Flags]
    public enum BetterListViewGroupHeaderBehavior
    {
        MouseFocus = 1,
        MouseHighlight = 2,
        MouseSelect = 4,
        KeyboardFocus = 8,
        KeyboardSelectAndFocus = 16,
        All = MouseFocus | MouseHighlight | MouseSelect | KeyboardFocus | KeyboardSelectAndFocus
    }

    /// <summary>Appearance and behaviour of the column headers.</summary>
    public enum BetterListViewHeaderStyle
    {
        None,
        Nonclickable,
        Clickable
    }

    /// <summary>How selection looks when the control has no focus.</summary>
    public enum BetterListViewHideSelectionMode
    {
        Hide,
        KeepSelection,
        RecolorToInactiveColor
    }

    /// <summary>Which elements are hot-tracked.</summary>
    [Flags]
    public enum BetterListViewHotTracking
    {
        ColumnHeaderHot = 1,
        ItemHot = 2,
        GroupHot = 4,
        AllHot = ColumnHeaderHot | ItemHot | GroupHot
    }

    /// <summary>How items can be reordered.</summary>
    public enum BetterListViewItemReorderMode
    {
        Disabled,
        Enabled
    }

    /// <summary>Options of item reordering.</summary>
    [Flags]
    public enum BetterListViewItemReorderOptions
    {
        None = 0
    }

    /// <summary>How label editing starts.</summary>
    [Flags]
    public enum BetterListViewLabelEditActivation
    {
        Default = 0,
        SingleClick = 1,
        Immediate = 2,
        ClickThrough = 4,
        Keyboard = 8
    }

    /// <summary>How labels are edited.</summary>
    public enum BetterListViewLabelEditMode
    {
        None,
        Text,
        CustomControl
    }

    /// <summary>When a scroll bar is shown.</summary>
    public enum BetterListViewScrollBarDisplayMode
    {
        Hide,
        ShowIfNeeded,
        ShowAlways
    }

    /// <summary>How items are searched by typed text.</summary>
    public enum BetterListViewSearchMode
    {
        None,
        Prefix,
        StartsWith,
        PrefixOrSubstring
    }

    /// <summary>Options of item search.</summary>
    [Flags]
    public enum BetterListViewSearchOptions
    {
        CaseSensitive = 1,
        IgnoreCase = 2,
        FilterResults = 4,
        FirstWordOnly = 8,
        WordSearch = 16,
        PrefixPreference = 32,
        SelectableItemsOnly = 64,
        UpdateSearchHighlight = 128,
        PlaySound = 256
    }

    /// <summary>Highlighting of sorted columns' rows.</summary>
    public enum BetterListViewSortedColumnsRowsHighlight
    {
        Hide,
        ShowMultiColumnOnly,
        ShowAlways
    }

    /// <summary>How sub-items take focus.</summary>
    public enum BetterListViewSubItemFocusBehavior
    {
        None,
        Auto,
        All
    }

    /// <summary>What is selected when a selected item goes away.</summary>
    public enum BetterListViewUnselectionBehavior
    {
        SelectParent
    }

    /// <summary>View of the control.</summary>
    public enum BetterListViewView
    {
        Details,
        LargeIcon,
        List,
        SmallIcon,
        Tile
    }

    /// <summary>Sort order of a column.</summary>
    public enum BetterListViewSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>Options of sorting.</summary>
    [Flags]
    public enum BetterListViewSortOptions
    {
        None = 0,
        Add = 1,
        AddColumn = 2,
        RemoveColumn = 4,
        ColumnClicked = 8,
        Reverse = 16
    }

    /// <summary>Parts of the control under a point.</summary>
    [Flags]
    public enum BetterListViewHitTestLocations
    {
        None = 0,
        Custom = None,
        ColumnArea = 1,
        ContentArea = 2,
        ColumnHeader = 4,
        ColumnHeaderBorder = 8,
        ColumnHeaderImage = 16,
        ColumnHeaderSortGlyph = 32,
        ColumnHeaderText = 64,
        Group = 128,
        GroupExpandButton = 256,
        GroupImage = 512,
        GroupText = 1024,
        Item = 2048,
        ItemImage = 4096,
        ItemSelection = 8192,
        ItemText = 16384,
        SubItem = 32768,
        SubItemCheckBox = 65536,
        SubItemImage = 131072,
        SubItemText = 262144
    }

    /// <summary>Part of an element under a point.</summary>
    [Flags]
    public enum BetterListViewHitPart
    {
        Undefined = 0,
        // GetDropPart tests Bottom for a drop after an item in a vertical layout.
        Bottom = 1,
        Right = 2,
        Other = 4,
        HCenter = 8,
        VCenter = 16
    }

    /// <summary>Where a drop goes relative to its target.</summary>
    public enum BetterListViewDropPart
    {
        Before,
        After,
        On,
        Inside
    }

    /// <summary>Portion of an item's bounds.</summary>
    public enum BetterListViewItemBoundsPortion
    {
        Entire,
        ItemOnly,
        Selection,
        Label,
        Icon,
        CheckBox,
        ExpandButton
    }

    /// <summary>What changed the selection.</summary>
    public enum BetterListViewSelectionChangeMode
    {
        Undefined,
        UserCode,
        Keyboard,
        MouseButton,
        MouseDragSelection,
        MouseDragSelectionEnd,
        DragDrop,
        Collapse,
        DataBinding,
        PropertyChanged
    }

    /// <summary>Target of keyboard navigation.</summary>
    public enum BetterListViewTargetElement
    {
        Up,
        Down,
        Left,
        Right,
        PageUp,
        PageDown,
        Home,
        End
    }

    /// <summary>What activated an item.</summary>
    public enum BetterListViewItemActivationSource
    {
        Accessibility,
        Keyboard,
        Mouse
    }

    /// <summary>What started an item search.</summary>
    public enum BetterListViewItemSearchSource
    {
        Keyboard,
        User
    }

    /// <summary>What changed a column width.</summary>
    public enum BetterListViewColumnWidthChangeSource
    {
        Programmatically,
        ResizeMouse,
        RuntimeAcquired
    }

    /// <summary>Kind of change of an element collection.</summary>
    public enum BetterListViewElementCollectionChangeType
    {
        Add,
        Remove,
        Set,
        Sort
    }

    /// <summary>Part of an element a tooltip belongs to.</summary>
    public enum BetterListViewToolTipLocation
    {
        Client,
        Border,
        CheckBox,
        ExpandButton,
        Image,
        SortGlyph,
        Text
    }

    /// <summary>Calls postponed until the control is ready.</summary>
    public enum BetterListViewPostponedCallType
    {
        AutoResizeColumns,
        EnsureVisible
    }

    /// <summary>When a redraw happens.</summary>
    public enum BetterListViewRedrawOptions
    {
        Early,
        Middle,
        Late
    }

    /// <summary>Visual state of a column header.</summary>
    public enum BetterListViewColumnHeaderState
    {
        Normal,
        Hot,
        Pressed,
        Sorted
    }

    /// <summary>Visual state of a group.</summary>
    [Flags]
    public enum BetterListViewGroupState
    {
        None = 0,
        Normal = 1,
        Hot = 2,
        Focused = 4
    }

    /// <summary>Visual state of an item.</summary>
    [Flags]
    public enum BetterListViewItemState
    {
        None = 0,
        Normal = 1,
        Hot = 2,
        Selected = 4,
        Focused = 8,
        DropHighlight = 16
    }

    /// <summary>Visual state of a group expand button.</summary>
    public enum BetterListViewGroupExpandButtonState
    {
        CollapsedNormal,
        CollapsedHot,
        CollapsedPressed,
        ExpandedNormal,
        ExpandedHot,
        ExpandedPressed
    }

    /// <summary>Visual state of an item expand button.</summary>
    public enum BetterListViewItemExpandButtonState
    {
        Collapsed
    }

    /// <summary>View used by the layouts.</summary>
    public enum BetterListViewViewInternal
    {
        Details,
        DetailsColumns,
        LargeIcon,
        List,
        SmallIcon,
        Tile
    }
}
