using System;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// The selection of the control: the selected groups and items, and the anchor element from
    /// which range selections start.
    /// </summary>
    internal sealed class SelectionSnapshot
    {
        private BetterListViewReadOnlyGroupSet groups;
        private List<BetterListViewItem> items;

        /// <summary>
        /// Selected items with their addresses. Set to null to have it built again from the
        /// selected items on next use, when the addresses may have changed.
        /// </summary>
        internal SelectionItemMap hitTestItemMap;

        public SelectionSnapshot(IEnumerable<BetterListViewGroup> groups, IEnumerable<BetterListViewItem> items, BetterListViewElementBase anchor)
        {
            this.groups = new BetterListViewReadOnlyGroupSet(groups);
            this.items = new List<BetterListViewItem>(items);
            Anchor = anchor;
        }

        /// <summary>
        /// Gets a new selection with nothing selected.
        /// </summary>
        public static SelectionSnapshot Empty
        {
            get
            {
                return new SelectionSnapshot(new BetterListViewGroup[0], new BetterListViewItem[0], null);
            }
        }

        /// <summary>
        /// Gets or sets the element from which range selections start.
        /// </summary>
        public BetterListViewElementBase Anchor { get; set; }

        /// <summary>
        /// Gets the selected groups.
        /// </summary>
        public BetterListViewReadOnlyGroupSet Groups
        {
            get
            {
                return groups;
            }
        }

        /// <summary>
        /// Gets the selected items with their addresses.
        /// </summary>
        public SelectionItemMap HitTestItemMap
        {
            get
            {
                if (hitTestItemMap == null)
                {
                    hitTestItemMap = new SelectionItemMap();
                    foreach (BetterListViewItem item in items)
                    {
                        hitTestItemMap[item] = item.Address;
                    }
                }

                return hitTestItemMap;
            }
        }

        /// <summary>
        /// Gets a value indicating whether nothing is selected.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return items.Count == 0 && groups.Count == 0;
            }
        }

        /// <summary>
        /// Replaces the selected groups and items; the anchor stays.
        /// </summary>
        public void SetSelection(IEnumerable<BetterListViewGroup> groups, IEnumerable<BetterListViewItem> items)
        {
            this.groups = new BetterListViewReadOnlyGroupSet(groups);
            this.items = new List<BetterListViewItem>(items);
            hitTestItemMap = null;
        }
    }

    /// <summary>
    /// Selected items with their addresses.
    /// </summary>
    internal sealed class SelectionItemMap : Dictionary<BetterListViewItem, BetterListViewAddress>
    {
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        public new ICollection<BetterListViewItem> Keys
        {
            get
            {
                return base.Keys;
            }
        }

        /// <summary>
        /// Gets a value indicating whether both maps hold the same items.
        /// </summary>
        public bool EqualsContent(SelectionItemMap other)
        {
            if (other == null || other.Count != Count)
            {
                return false;
            }

            foreach (BetterListViewItem item in Keys)
            {
                if (!other.ContainsKey(item))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
