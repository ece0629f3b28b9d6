using System.Collections.Generic;

namespace ComponentOwl.BetterListView.Collections
{
    /// <summary>
    /// A set of distinct elements enumerated in the order of a comparer.
    /// </summary>
    public class SortedSet<T> : System.Collections.Generic.SortedSet<T>
    {
        public SortedSet(IComparer<T> comparer) : base(comparer)
        {
        }
    }
}
