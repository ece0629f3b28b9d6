namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// The sub-items of an item. The first sub-item holds the item's own text and image.
    /// </summary>
    public class BetterListViewSubItemCollection : BetterListViewElementCollection<BetterListViewSubItem>
    {
        private readonly BetterListViewItem ownerItem;

        internal BetterListViewSubItemCollection(BetterListViewItem ownerItem)
            : base(true)
        {
            this.ownerItem = ownerItem;
        }

        /// <summary>
        /// Item that the sub-items belong to.
        /// </summary>
        internal BetterListViewItem OwnerItem
        {
            get
            {
                return ownerItem;
            }
        }

        internal override BetterListViewBase OwnerControl
        {
            get
            {
                return ownerItem.ListView;
            }
            set
            {
                base.OwnerControl = value;
            }
        }
    }
}
