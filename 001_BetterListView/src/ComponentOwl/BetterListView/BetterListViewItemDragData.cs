namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Data of an item drag: the dragging control's name and drag source id, and the dragged items.
    /// </summary>
    public class BetterListViewItemDragData
    {
        public BetterListViewItemDragData(string name, string dragSourceID, BetterListViewItemCollection items)
        {
            Name = name;
            DragSourceID = dragSourceID;
            Items = items;
        }

        public string Name { get; }

        /// <summary>Tells a drop target whether the drag came from the same control.</summary>
        public string DragSourceID { get; }

        public BetterListViewItemCollection Items { get; }
    }
}
