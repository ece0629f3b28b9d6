using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// The selected items of a control, in item order. Adding and clearing change the selection.
    /// </summary>
    public class BetterListViewSelectedItemCollection : IEnumerable<BetterListViewItem>
    {
        private readonly BetterListView listView;
        private List<BetterListViewItem> cache;

        internal BetterListViewSelectedItemCollection(BetterListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Number of selected items.
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Selected item at the given position.
        /// </summary>
        public BetterListViewItem this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        /// <summary>
        /// Adds the item to the selection.
        /// </summary>
        public void Add(BetterListViewItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!object.ReferenceEquals(item.ListView, listView))
            {
                throw new ArgumentException("The item does not belong to this list view.", "item");
            }
            if (item.Selected)
            {
                return;
            }
            List<BetterListViewItem> selection = new List<BetterListViewItem>(listView.SelectedItemKeys);
            selection.Add(item);
            listView.SelectedItemKeys = selection;
        }

        /// <summary>
        /// Deselects every item.
        /// </summary>
        public void Clear()
        {
            if (listView.SelectedItemKeys.Count == 0)
            {
                return;
            }
            listView.SelectedItemKeys = new BetterListViewItem[0];
        }

        /// <summary>
        /// Enumerates the selected items in item order.
        /// </summary>
        public IEnumerator<BetterListViewItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cached list, so it is read again from the control's selection.
        /// </summary>
        internal void ResetCache()
        {
            cache = null;
        }

        private List<BetterListViewItem> Items
        {
            get
            {
                if (cache == null)
                {
                    cache = new List<BetterListViewItem>(listView.SelectedItemKeys);
                    cache.Sort(BetterListViewItemComparer2.Instance);
                }
                return cache;
            }
        }
    }

    /// <summary>
    /// Indices of the selected items of a control, in item order.
    /// </summary>
    public class BetterListViewSelectedIndexCollection : IEnumerable<int>
    {
        private readonly BetterListView listView;
        private List<int> cache;

        internal BetterListViewSelectedIndexCollection(BetterListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Number of selected items.
        /// </summary>
        public int Count
        {
            get
            {
                return Indices.Count;
            }
        }

        /// <summary>
        /// Index of the selected item at the given position.
        /// </summary>
        public int this[int index]
        {
            get
            {
                return Indices[index];
            }
        }

        /// <summary>
        /// Enumerates the indices in item order.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            return Indices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cached list, so it is read again from the control's selection.
        /// </summary>
        internal void ResetCache()
        {
            cache = null;
        }

        private List<int> Indices
        {
            get
            {
                if (cache == null)
                {
                    List<BetterListViewItem> items = new List<BetterListViewItem>(listView.SelectedItemKeys);
                    items.Sort(BetterListViewItemComparer2.Instance);
                    cache = items.ConvertAll(delegate(BetterListViewItem item)
                    {
                        return item.Index;
                    });
                }
                return cache;
            }
        }
    }

    /// <summary>
    /// The checked items of a control, in the order of its Items.
    /// </summary>
    public class BetterListViewCheckedItemCollection : IEnumerable<BetterListViewItem>
    {
        private readonly BetterListView listView;
        private List<BetterListViewItem> cache;

        internal BetterListViewCheckedItemCollection(BetterListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Number of checked items.
        /// </summary>
        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        /// <summary>
        /// Checked item at the given position.
        /// </summary>
        public BetterListViewItem this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        /// <summary>
        /// Enumerates the checked items.
        /// </summary>
        public IEnumerator<BetterListViewItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cached list, so it is read again from the items.
        /// </summary>
        internal void ResetCache()
        {
            cache = null;
        }

        private List<BetterListViewItem> Items
        {
            get
            {
                if (cache == null)
                {
                    cache = new List<BetterListViewItem>();
                    foreach (BetterListViewItem item in listView)
                    {
                        if (item.CheckState == CheckState.Checked)
                        {
                            cache.Add(item);
                        }
                    }
                }
                return cache;
            }
        }
    }

    /// <summary>
    /// Indices of the checked items of a control, in the order of its Items.
    /// </summary>
    public class BetterListViewCheckedIndexCollection : IEnumerable<int>
    {
        private readonly BetterListView listView;
        private List<int> cache;

        internal BetterListViewCheckedIndexCollection(BetterListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Number of checked items.
        /// </summary>
        public int Count
        {
            get
            {
                return Indices.Count;
            }
        }

        /// <summary>
        /// Index of the checked item at the given position.
        /// </summary>
        public int this[int index]
        {
            get
            {
                return Indices[index];
            }
        }

        /// <summary>
        /// Enumerates the indices.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            return Indices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cached list, so it is read again from the items.
        /// </summary>
        internal void ResetCache()
        {
            cache = null;
        }

        private List<int> Indices
        {
            get
            {
                if (cache == null)
                {
                    cache = new List<int>();
                    foreach (BetterListViewItem item in listView)
                    {
                        if (item.CheckState == CheckState.Checked)
                        {
                            cache.Add(item.Index);
                        }
                    }
                }
                return cache;
            }
        }
    }
}
