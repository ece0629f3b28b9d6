using System;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A list of column headers: the control's Columns or a plain list.
    /// </summary>
    public class BetterListViewColumnHeaderCollection : BetterListViewElementCollection<BetterListViewColumnHeader>
    {
        /// <summary>
        /// Creates a plain, empty list.
        /// </summary>
        public BetterListViewColumnHeaderCollection()
            : base(false)
        {
        }

        /// <summary>
        /// Creates an empty list.
        /// </summary>
        /// <param name="ownsElements">Whether the list owns its columns (true for a control's Columns).</param>
        public BetterListViewColumnHeaderCollection(bool ownsElements)
            : base(ownsElements)
        {
        }

        /// <summary>
        /// Adds several column headers at once; used by the Windows Forms designer.
        /// </summary>
        public void AddRange(object[] columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }
            List<BetterListViewColumnHeader> columnHeaders = new List<BetterListViewColumnHeader>(columns.Length);
            foreach (object column in columns)
            {
                columnHeaders.Add((BetterListViewColumnHeader)column);
            }
            AddRange(columnHeaders);
        }
    }
}
