using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A read-only view of some items of a control (or their indices), read once and cached until reset.
    /// </summary>
    public abstract class BetterListViewItemView<T> : IEnumerable<T>
    {
        internal readonly BetterListView listView;
        private List<T> cache;

        internal BetterListViewItemView(BetterListView listView)
        {
            this.listView = listView;
        }

        /// <summary>
        /// Number of items in the view.
        /// </summary>
        public int Count
        {
            get
            {
                return Values.Count;
            }
        }

        /// <summary>
        /// Item (or index) at the given position.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return Values[index];
            }
        }

        /// <summary>
        /// Enumerates the view in item order.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Drops the cached list, so it is read again from the control.
        /// </summary>
        internal void ResetCache()
        {
            cache = null;
        }

        internal abstract List<T> Read();

        internal static List<BetterListViewItem> SelectedInOrder(BetterListView listView)
        {
            List<BetterListViewItem> items = new List<BetterListViewItem>(listView.SelectedItemKeys);
            items.Sort(BetterListViewItemAddressComparer.Instance);
            return items;
        }

        internal static List<BetterListViewItem> Checked(BetterListView listView)
        {
            List<BetterListViewItem> items = new List<BetterListViewItem>();
            foreach (BetterListViewItem item in listView)
            {
                if (item.CheckState == CheckState.Checked)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        internal static List<int> IndicesOf(List<BetterListViewItem> items)
        {
            return items.ConvertAll(delegate(BetterListViewItem item)
            {
                return item.Index;
            });
        }

        private List<T> Values
        {
            get
            {
                if (cache == null)
                {
                    cache = Read();
                }
                return cache;
            }
        }
    }

    /// <summary>
    /// The selected items of a control, in item order. Adding and clearing change the selection.
    /// </summary>
    public class BetterListViewSelectedItemCollection : BetterListViewItemView<BetterListViewItem>
    {
        internal BetterListViewSelectedItemCollection(BetterListView listView)
            : base(listView)
        {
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

        internal override List<BetterListViewItem> Read()
        {
            return SelectedInOrder(listView);
        }
    }

    /// <summary>
    /// Indices of the selected items of a control, in item order.
    /// </summary>
    public class BetterListViewSelectedIndexCollection : BetterListViewItemView<int>
    {
        internal BetterListViewSelectedIndexCollection(BetterListView listView)
            : base(listView)
        {
        }

        internal override List<int> Read()
        {
            return IndicesOf(SelectedInOrder(listView));
        }
    }

    /// <summary>
    /// The checked items of a control, in the order of its Items.
    /// </summary>
    public class BetterListViewCheckedItemCollection : BetterListViewItemView<BetterListViewItem>
    {
        internal BetterListViewCheckedItemCollection(BetterListView listView)
            : base(listView)
        {
        }

        internal override List<BetterListViewItem> Read()
        {
            return Checked(listView);
        }
    }

    /// <summary>
    /// Indices of the checked items of a control, in the order of its Items.
    /// </summary>
    public class BetterListViewCheckedIndexCollection : BetterListViewItemView<int>
    {
        internal BetterListViewCheckedIndexCollection(BetterListView listView)
            : base(listView)
        {
        }

        internal override List<int> Read()
        {
            return IndicesOf(Checked(listView));
        }
    }
}
