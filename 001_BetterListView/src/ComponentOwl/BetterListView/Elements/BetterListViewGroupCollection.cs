namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A list of groups: the control's Groups or a plain list.
    /// </summary>
    public class BetterListViewGroupCollection : BetterListViewElementCollection<BetterListViewGroup>
    {
        /// <summary>
        /// Creates an empty list.
        /// </summary>
        /// <param name="ownsElements">Whether the list owns its groups (true for a control's Groups).</param>
        public BetterListViewGroupCollection(bool ownsElements)
            : base(ownsElements)
        {
        }
    }
}
