using System.Collections;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView.Collections
{
    /// <summary>
    /// A set of distinct elements that cannot be changed after it is made.
    /// </summary>
    public class ReadOnlySet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> items;

        public ReadOnlySet(IEnumerable<T> collection)
        {
            items = new HashSet<T>(collection);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
