using System;

namespace ComponentOwl.BetterListView
{
    /// <summary>Interaction state of the control.</summary>
    internal enum BetterListViewState
    {
        Normal,
        ColumnBeforeResize,
        ColumnReorder,
        ColumnResize,
        ColumnSelection,
        GroupBeforeExpand,
        GroupBeforeSelection,
        ItemBeforeCheckKeyboard,
        ItemBeforeCheckMouse,
        ItemBeforeDrag,
        ItemBeforeLabelEdit,
        ItemBeforeSelection,
        ItemDrag,
        ItemSelection,
        LabelEdit,
        LabelEditInit
    }

    /// <summary>What an invalidation asks for.</summary>
    [Flags]
    internal enum BetterListViewInvalidationFlags
    {
        Draw = 1,
        Position = 2,
        ScrollOnly = 4
    }

    /// <summary>How much an invalidation redoes; each level includes the ones below it.</summary>
    internal enum BetterListViewInvalidationLevel
    {
        None,
        Scroll,
        Adjust,
        LayoutCache,
        Layout,
        MeasureContent,
        MeasureElements,
        Setup
    }

    /// <summary>Kind of an item drag.</summary>
    internal enum BetterListViewDragMode
    {
        External,
        Internal,
        Reorder
    }

    /// <summary>Element property that changed.</summary>
    internal enum ElementPropertyKind
    {
        Checked,
        CollapsedChanging,
        FontOrColorChanged,
        FontOrColorChanging,
        GroupChanging,
        Id,
        Image,
        ImageSetChanging,
        ItemLayoutChanging,
        SortingChanging,
        SortModeChanging,
        TextChanging,
        ToolTipChanging
    }

    /// <summary>Layout property that changed.</summary>
    internal enum LayoutPropertyKind
    {
        Setup,
        SizeOrAppearance
    }

    /// <summary>Options of a selection change.</summary>
    [Flags]
    internal enum SelectionOptions
    {
        Select = 1,
        Focus = 2,
        Anchor = 4,
        Range = 8,
        Add = 16,
        Remove = 32,
        ClearSearch = 64,
        UpdateAnchor = 128,
        UpdateFocus = 256
    }

    /// <summary>Options of item drawing.</summary>
    [Flags]
    internal enum ItemDrawFlags
    {
        Default = 0,
        FocusRectangle = 1,
        SingleBoundary = 2
    }

    /// <summary>Horizontal text alignment.</summary>
    internal enum TextAlignmentHorizontal
    {
        Default,
        Left,
        Center,
        Right
    }

    /// <summary>Cursor shown over the control.</summary>
    internal enum CursorKind
    {
        Custom,
        Drag,
        Hand,
        Move,
        ResizeColumn,
        Default
    }

    /// <summary>Layout state of an element.</summary>
    internal enum ElementState
    {
        Measured,
        Positioned,
        Layouted,
        Displayed,
        LayoutMeasureOnly,
        MeasurePending,
        ContentMeasured
    }

    /// <summary>State change requested of an element.</summary>
    internal enum ElementStateChange
    {
        Undefined,
        Invalid,
        Invalidated,
        Layout,
        Measure,
        Modified,
        Position,
        Reset,
        Remeasure,
        Activate,
        Deactivate,
        ContentMeasured,
        Display,
        MarkVisible
    }

    /// <summary>Drawing state of an item.</summary>
    internal enum ItemDrawState
    {
        None,
        SelectedDisabled,
        Focused,
        Hot,
        HotFocused,
        Selected,
        SelectedFocused,
        SelectedInactive,
        SelectedHot,
        SelectedHotFocused,
        SelectedHotInactive,
        Normal
    }

    /// <summary>Column header image.</summary>
    internal enum ColumnHeaderImage
    {
        FirstNormal,
        FirstHot,
        FirstPressed,
        FirstSorted,
        MiddleNormal,
        MiddleHot,
        MiddlePressed,
        MiddleSorted,
        LastNormal,
        LastHot,
        LastPressed,
        LastSorted,
        None
    }

    /// <summary>Group background style.</summary>
    internal enum GroupBackgroundStyle
    {
        Focused,
        CollapsedHot,
        CollapsedHotFocused,
        CollapsedSelectedDisabled,
        CollapsedSelectedHotDisabled,
        CollapsedSelected,
        CollapsedSelectedHot,
        ExpandedHot,
        ExpandedHotFocused,
        ExpandedSelectedDisabled,
        ExpandedSelectedHotDisabled,
        ExpandedSelected,
        ExpandedSelectedFocused,
        ExpandedSelectedHot,
        ExpandedSelectedHotFocused,
        Normal
    }

    /// <summary>Group expand button image.</summary>
    internal enum GroupExpandButtonImage
    {
        CollapsedNormal,
        CollapsedHot,
        CollapsedPressed,
        ExpandedNormal,
        ExpandedHot,
        ExpandedPressed,
        CollapsedNormalSelected,
        CollapsedHotSelected,
        CollapsedPressedSelected,
        None
    }
}
