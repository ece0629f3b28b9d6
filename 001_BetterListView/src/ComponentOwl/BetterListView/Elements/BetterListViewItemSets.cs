using System.Collections.Generic;
using System.Text;
using ComponentOwl.BetterListView.Collections;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A changeable set of items.
    /// </summary>
    public class BetterListViewItemSet : Set<BetterListViewItem>
    {
        /// <summary>
        /// Creates an empty set.
        /// </summary>
        public BetterListViewItemSet()
        {
        }

        /// <summary>
        /// Creates a set holding the given items.
        /// </summary>
        public BetterListViewItemSet(IEnumerable<BetterListViewItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Adds the given items.
        /// </summary>
        public void AddRange(IEnumerable<BetterListViewItem> items)
        {
            UnionWith(items);
        }

        /// <summary>
        /// Removes the given items.
        /// </summary>
        public void RemoveRange(IEnumerable<BetterListViewItem> items)
        {
            ExceptWith(items);
        }
    }

    /// <summary>
    /// A fixed set of items that keeps the order it was given.
    /// </summary>
    public class BetterListViewReadOnlyItemSet : ReadOnlySet<BetterListViewItem>
    {
        /// <summary>
        /// Creates an empty set.
        /// </summary>
        public BetterListViewReadOnlyItemSet()
            : base(new BetterListViewItem[0])
        {
        }

        /// <summary>
        /// Creates a set holding the given items.
        /// </summary>
        public BetterListViewReadOnlyItemSet(IEnumerable<BetterListViewItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// Whether this set holds exactly the given items.
        /// </summary>
        public bool EqualsContent(IEnumerable<BetterListViewItem> other)
        {
            if (other == null)
            {
                return false;
            }
            HashSet<BetterListViewItem> otherItems = new HashSet<BetterListViewItem>(other);
            if (otherItems.Count != Count)
            {
                return false;
            }
            foreach (BetterListViewItem item in otherItems)
            {
                if (!Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives the number of items, and with verbose each item on its own line.
        /// </summary>
        public string ToString(bool verbose)
        {
            return ElementSetText.Format(this, Count, verbose);
        }
    }

    /// <summary>
    /// A fixed set of groups that keeps the order it was given.
    /// </summary>
    public class BetterListViewReadOnlyGroupSet : ReadOnlySet<BetterListViewGroup>
    {
        /// <summary>
        /// Creates a set holding the given groups.
        /// </summary>
        public BetterListViewReadOnlyGroupSet(IEnumerable<BetterListViewGroup> groups)
            : base(groups)
        {
        }

        /// <summary>
        /// Gives the number of groups, and with verbose each group on its own line.
        /// </summary>
        public string ToString(bool verbose)
        {
            return ElementSetText.Format(this, Count, verbose);
        }
    }

    /// <summary>
    /// Text of element sets for the debug dump.
    /// </summary>
    internal static class ElementSetText
    {
        internal static string Format<T>(IEnumerable<T> elements, int count, bool verbose)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Count = {0}", count);
            if (verbose)
            {
                foreach (T element in elements)
                {
                    builder.AppendLine();
                    builder.Append("  ");
                    builder.Append(element);
                }
            }
            return builder.ToString();
        }
    }
}
