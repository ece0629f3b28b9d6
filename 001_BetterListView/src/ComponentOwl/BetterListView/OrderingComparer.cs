using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Orders elements by their index in their collection.
    /// </summary>
    internal sealed class OrderingComparer<T> : IComparer<T> where T : BetterListViewElementBase
    {
        public static readonly OrderingComparer<T> Instance = new OrderingComparer<T>();

        private OrderingComparer()
        {
        }

        public int Compare(T x, T y)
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
            return x.Index.CompareTo(y.Index);
        }
    }
}
