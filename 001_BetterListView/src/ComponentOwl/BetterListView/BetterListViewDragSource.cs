namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// State of an item drag over the control: its kind, the dragged items and the element under
    /// the pointer. The default value is the empty state.
    /// </summary>
    internal struct BetterListViewDragSource
    {
        public BetterListViewDragSource(BetterListViewDragMode direction, BetterListViewItemCollection items)
            : this(direction, items, null)
        {
        }

        public BetterListViewDragSource(BetterListViewDragMode direction, BetterListViewItemCollection items, BetterListViewElementBase dragOverElement)
        {
            Direction = direction;
            Items = items;
            DragOverElement = dragOverElement;
        }

        public BetterListViewDragMode Direction { get; }

        public BetterListViewItemCollection Items { get; }

        public BetterListViewElementBase DragOverElement { get; }

        /// <summary>True when no drag is held.</summary>
        public bool IsEmpty
        {
            get { return Items == null; }
        }
    }
}
