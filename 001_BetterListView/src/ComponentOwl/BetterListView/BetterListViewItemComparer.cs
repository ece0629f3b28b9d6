using System;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Compares items by the texts of the sort list's columns, each in its own order.
    /// </summary>
    public class BetterListViewItemComparer : IComparer<BetterListViewItem>
    {
        private BetterListViewSortList sortList = new BetterListViewSortList();

        /// <summary>Sets the columns and orders that <see cref="Compare" /> uses.</summary>
        public virtual void SetSortList(BetterListViewSortList sortList, BetterListViewColumnHeaderCollection columns, bool partOfSort)
        {
            this.sortList = sortList;
        }

        /// <summary>
        /// The first sorted column whose texts differ decides; a missing sub-item counts as an
        /// empty text.
        /// </summary>
        public virtual int Compare(BetterListViewItem x, BetterListViewItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            foreach (BetterListViewSortInfo sortInfo in sortList)
            {
                int result = string.Compare(GetText(x, sortInfo.ColumnIndex), GetText(y, sortInfo.ColumnIndex), StringComparison.CurrentCulture);
                if (result != 0)
                {
                    return sortInfo.OrderAscending ? result : -result;
                }
            }
            return 0;
        }

        private static string GetText(BetterListViewItem item, int columnIndex)
        {
            return columnIndex < item.SubItems.Count ? item.SubItems[columnIndex].Text ?? string.Empty : string.Empty;
        }
    }

    /// <summary>
    /// Orders items by their address: the position in the tree of groups and items.
    /// </summary>
    internal sealed class BetterListViewItemAddressComparer : IComparer<BetterListViewItem>
    {
        public static readonly BetterListViewItemAddressComparer Instance = new BetterListViewItemAddressComparer();

        private BetterListViewItemAddressComparer()
        {
        }

        public int Compare(BetterListViewItem x, BetterListViewItem y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            List<int> pathX = GetPath(x.Address);
            List<int> pathY = GetPath(y.Address);
            for (int level = 0; level < pathX.Count && level < pathY.Count; level++)
            {
                int result = pathX[level].CompareTo(pathY[level]);
                if (result != 0)
                {
                    return result;
                }
            }
            return pathX.Count.CompareTo(pathY.Count);
        }

        /// <summary>The indices from the root address down to the given one.</summary>
        private static List<int> GetPath(BetterListViewAddress address)
        {
            List<int> path = new List<int>();
            for (BetterListViewAddress current = address; current != null; current = current.ParentAddress)
            {
                path.Insert(0, current.Index);
            }
            return path;
        }
    }
}
