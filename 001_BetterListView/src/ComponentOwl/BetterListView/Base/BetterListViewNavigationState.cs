using System;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// The focused element: an item with the index of its focused column, or a group.
    /// </summary>
    internal struct BetterListViewNavigationState
    {
        /// <summary>No element is focused.</summary>
        public static readonly BetterListViewNavigationState Empty = new BetterListViewNavigationState(null, -1);

        private readonly BetterListViewElementBase element;
        private readonly int columnIndex;

        /// <summary>
        /// Focuses an item and one of its columns.
        /// </summary>
        public BetterListViewNavigationState(BetterListViewItem item, int columnIndex)
            : this((BetterListViewElementBase)item, columnIndex)
        {
        }

        /// <summary>
        /// Focuses a group; a group has no column, so the column index is -1.
        /// </summary>
        public BetterListViewNavigationState(BetterListViewGroup group)
            : this(group, -1)
        {
        }

        private BetterListViewNavigationState(BetterListViewElementBase element, int columnIndex)
        {
            this.element = element;
            this.columnIndex = columnIndex;
        }

        /// <summary>Gets the focused item or group.</summary>
        public BetterListViewElementBase Element
        {
            get
            {
                return element;
            }
        }

        /// <summary>Gets the index of the focused column of an item; -1 for a group.</summary>
        public int ColumnIndex
        {
            get
            {
                return columnIndex;
            }
        }

        /// <summary>Gets a value indicating whether no element is focused.</summary>
        public bool IsEmpty
        {
            get
            {
                return element == null;
            }
        }

        public static bool operator ==(BetterListViewNavigationState left, BetterListViewNavigationState right)
        {
            return ReferenceEquals(left.element, right.element) && left.columnIndex == right.columnIndex;
        }

        public static bool operator !=(BetterListViewNavigationState left, BetterListViewNavigationState right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewNavigationState && this == (BetterListViewNavigationState)obj;
        }

        public override int GetHashCode()
        {
            return (element != null ? element.GetHashCode() : 0) ^ columnIndex;
        }
    }
}
