namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Base of the element collections. An owning collection belongs to a control and reports
    /// its changes to it; a plain collection only lists elements.
    /// </summary>
    public abstract class BetterListViewElementCollectionBase
    {
        private BetterListViewBase ownerControl;

        /// <summary>
        /// Control that this collection belongs to, or null.
        /// </summary>
        internal virtual BetterListViewBase OwnerControl
        {
            get
            {
                return ownerControl;
            }
            set
            {
                ownerControl = value;
            }
        }
    }
}
