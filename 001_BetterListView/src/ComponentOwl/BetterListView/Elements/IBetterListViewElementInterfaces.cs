namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// An element whose layout state the control tracks (items, groups and column headers).
    /// </summary>
    internal interface IBetterListViewStateElement
    {
        /// <summary>Current layout state of the element.</summary>
        ElementState State { get; }

        /// <summary>Whether the element is placed in the current layout (its display index is valid).</summary>
        bool IsActive { get; }

        /// <summary>Moves the element to the state that the given change asks for.</summary>
        void ChangeState(ElementStateChange change);
    }

    /// <summary>
    /// An element that the layout places on screen.
    /// </summary>
    internal interface IBetterListViewLayoutElementDisplayable
    {
        /// <summary>Bounds computed by the layout, relative to the content origin.</summary>
        BetterListViewElementBounds LayoutBounds { get; set; }

        /// <summary>Index of the element among the elements of its kind placed in the layout.</summary>
        int DisplayIndex { get; set; }
    }

    /// <summary>
    /// An element that keyboard and mouse selection can reach.
    /// </summary>
    internal interface IBetterListViewLayoutElementSelectable
    {
        /// <summary>Index among the selectable elements of the layout, or -1 when not selectable.</summary>
        int SelectionIndex { get; set; }
    }
}
