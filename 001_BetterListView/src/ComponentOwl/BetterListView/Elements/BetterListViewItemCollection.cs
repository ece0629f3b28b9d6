using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A list of items: the control's Items, an item's child items, or a plain list of items.
    /// </summary>
    public class BetterListViewItemCollection : BetterListViewElementCollection<BetterListViewItem>
    {
        private readonly BetterListViewItem ownerItem;

        /// <summary>
        /// Creates a plain, empty item list.
        /// </summary>
        public BetterListViewItemCollection()
            : base(false)
        {
        }

        /// <summary>
        /// Creates an empty item list.
        /// </summary>
        /// <param name="ownsElements">Whether the list owns its items (true for a control's Items).</param>
        public BetterListViewItemCollection(bool ownsElements)
            : base(ownsElements)
        {
        }

        /// <summary>
        /// Creates a plain item list holding the given items.
        /// </summary>
        public BetterListViewItemCollection(IEnumerable<BetterListViewItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Creates the owning list of an item's child items.
        /// </summary>
        internal BetterListViewItemCollection(BetterListViewItem ownerItem)
            : base(true)
        {
            this.ownerItem = ownerItem;
        }

        /// <summary>
        /// Item whose child items this list holds; null for a control's Items and for plain lists.
        /// </summary>
        internal BetterListViewItem OwnerGroup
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
                return ownerItem != null ? ownerItem.ListView : base.OwnerControl;
            }
            set
            {
                base.OwnerControl = value;
            }
        }

        internal override void CheckNewElement(BetterListViewItem element)
        {
            base.CheckNewElement(element);
            // An item cannot become a child of itself or of one of its own child items.
            for (BetterListViewItem parent = ownerItem; parent != null; parent = parent.Parent)
            {
                if (object.ReferenceEquals(parent, element))
                {
                    throw new System.ArgumentException("An item cannot be nested inside itself.", "element");
                }
            }
        }
    }
}
