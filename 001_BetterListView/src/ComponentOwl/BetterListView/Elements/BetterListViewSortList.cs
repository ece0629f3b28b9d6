using System;
using System.Collections;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Ordered list of sort keys; the first key sorts first. A column appears at most once.
    /// </summary>
    public class BetterListViewSortList : IEnumerable<BetterListViewSortInfo>, ICloneable
    {
        private readonly List<BetterListViewSortInfo> sortInfos;

        /// <summary>
        /// Creates an empty sort list.
        /// </summary>
        public BetterListViewSortList()
        {
            sortInfos = new List<BetterListViewSortInfo>();
        }

        /// <summary>
        /// Creates a sort list with the given keys; a later key for the same column is dropped.
        /// </summary>
        public BetterListViewSortList(List<BetterListViewSortInfo> sortInfos)
            : this()
        {
            if (sortInfos == null)
            {
                throw new ArgumentNullException("sortInfos");
            }
            foreach (BetterListViewSortInfo sortInfo in sortInfos)
            {
                if (!Contains(sortInfo.ColumnIndex))
                {
                    this.sortInfos.Add(sortInfo);
                }
            }
        }

        /// <summary>
        /// Number of sort keys.
        /// </summary>
        public int Count
        {
            get
            {
                return sortInfos.Count;
            }
        }

        /// <summary>
        /// Sort key at the given position.
        /// </summary>
        public BetterListViewSortInfo this[int index]
        {
            get
            {
                return sortInfos[index];
            }
        }

        /// <summary>
        /// Adds a column as the last sort key, or changes its direction where it already is.
        /// </summary>
        public void Add(int columnIndex, bool orderAscending)
        {
            int position = IndexOf(columnIndex);
            if (position == -1)
            {
                sortInfos.Add(new BetterListViewSortInfo(columnIndex, orderAscending));
            }
            else
            {
                sortInfos[position] = new BetterListViewSortInfo(columnIndex, orderAscending);
            }
        }

        /// <summary>
        /// Makes the column the only sort key.
        /// </summary>
        public void Set(int columnIndex, bool orderAscending)
        {
            sortInfos.Clear();
            sortInfos.Add(new BetterListViewSortInfo(columnIndex, orderAscending));
        }

        /// <summary>
        /// Removes the column's sort key, if any.
        /// </summary>
        public void Remove(int columnIndex)
        {
            int position = IndexOf(columnIndex);
            if (position != -1)
            {
                sortInfos.RemoveAt(position);
            }
        }

        /// <summary>
        /// Removes every sort key.
        /// </summary>
        public void Clear()
        {
            sortInfos.Clear();
        }

        /// <summary>
        /// Whether the column has a sort key.
        /// </summary>
        public bool Contains(int columnIndex)
        {
            return IndexOf(columnIndex) != -1;
        }

        /// <summary>
        /// Sort direction of the column, or None when it has no sort key.
        /// </summary>
        public BetterListViewSortOrder GetSortOrder(int columnIndex)
        {
            int position = IndexOf(columnIndex);
            if (position == -1)
            {
                return BetterListViewSortOrder.None;
            }
            return sortInfos[position].OrderAscending ? BetterListViewSortOrder.Ascending : BetterListViewSortOrder.Descending;
        }

        /// <summary>
        /// Drops the keys of columns that the given columns do not have.
        /// </summary>
        internal void RemoveMissingColumns(BetterListViewColumnHeaderCollection columns)
        {
            sortInfos.RemoveAll(delegate(BetterListViewSortInfo sortInfo)
            {
                return sortInfo.ColumnIndex < 0 || sortInfo.ColumnIndex >= columns.Count;
            });
        }

        /// <summary>
        /// Copies the sort list.
        /// </summary>
        public object Clone()
        {
            return new BetterListViewSortList(sortInfos);
        }

        /// <summary>
        /// Enumerates the sort keys in order.
        /// </summary>
        public IEnumerator<BetterListViewSortInfo> GetEnumerator()
        {
            return sortInfos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(int columnIndex)
        {
            for (int position = 0; position < sortInfos.Count; position++)
            {
                if (sortInfos[position].ColumnIndex == columnIndex)
                {
                    return position;
                }
            }
            return -1;
        }
    }
}
