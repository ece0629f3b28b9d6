using System.Collections.Generic;

namespace ComponentOwl.BetterListView.Collections
{
    /// <summary>
    /// A set of distinct elements.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set()
        {
        }

        public Set(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>Tells whether both sets hold the same elements, in any order.</summary>
        public bool EqualsContent(IEnumerable<T> other)
        {
            return other != null && SetEquals(other);
        }
    }
}
