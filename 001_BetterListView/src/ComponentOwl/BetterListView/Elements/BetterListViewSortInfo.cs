namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// One sort key: a column index and a direction.
    /// </summary>
    public struct BetterListViewSortInfo
    {
        private readonly int columnIndex;
        private readonly bool orderAscending;

        /// <summary>
        /// Creates a sort key.
        /// </summary>
        public BetterListViewSortInfo(int columnIndex, bool orderAscending)
        {
            this.columnIndex = columnIndex;
            this.orderAscending = orderAscending;
        }

        /// <summary>
        /// Index of the sorted column.
        /// </summary>
        public int ColumnIndex
        {
            get
            {
                return columnIndex;
            }
        }

        /// <summary>
        /// Whether the column is sorted ascending.
        /// </summary>
        public bool OrderAscending
        {
            get
            {
                return orderAscending;
            }
        }
    }
}
