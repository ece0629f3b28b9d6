using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Accessible object of the list view; its children are the items of <see cref="BetterListView.Items" />.
    /// </summary>
    internal class BetterListViewAccessibility : Control.ControlAccessibleObject
    {
        private readonly BetterListView listView;

        public BetterListViewAccessibility(BetterListView owner) : base(owner)
        {
            listView = owner;
        }

        /// <summary>The accessible child index of an item.</summary>
        public static int GetChildIndex(BetterListViewItem item)
        {
            return item.Index;
        }

        public override AccessibleRole Role
        {
            get { return AccessibleRole.List; }
        }

        public override int GetChildCount()
        {
            return listView.Items.Count;
        }

        public override AccessibleObject GetChild(int index)
        {
            if (index < 0 || index >= listView.Items.Count)
            {
                return null;
            }
            return new ItemAccessibleObject(this, listView.Items[index]);
        }

        public override AccessibleObject GetFocused()
        {
            BetterListViewItem item = listView.FocusedItem;
            return item != null && listView.Focused ? new ItemAccessibleObject(this, item) : null;
        }

        public override AccessibleObject GetSelected()
        {
            return listView.SelectedItems.Count != 0 ? new ItemAccessibleObject(this, listView.SelectedItems[0]) : null;
        }

        /// <summary>Accessible object of one item.</summary>
        private sealed class ItemAccessibleObject : AccessibleObject
        {
            private readonly BetterListViewAccessibility owner;
            private readonly BetterListViewItem item;

            public ItemAccessibleObject(BetterListViewAccessibility owner, BetterListViewItem item)
            {
                this.owner = owner;
                this.item = item;
            }

            public override string Name
            {
                get { return item.Text; }
                set { item.Text = value; }
            }

            public override AccessibleRole Role
            {
                get { return AccessibleRole.ListItem; }
            }

            public override AccessibleObject Parent
            {
                get { return owner; }
            }

            public override AccessibleStates State
            {
                get
                {
                    AccessibleStates state = AccessibleStates.Focusable | AccessibleStates.Selectable;
                    if (item.Selected)
                    {
                        state |= AccessibleStates.Selected;
                    }
                    if (ReferenceEquals(owner.listView.FocusedItem, item) && owner.listView.Focused)
                    {
                        state |= AccessibleStates.Focused;
                    }
                    if (item.Checked)
                    {
                        state |= AccessibleStates.Checked;
                    }
                    return state;
                }
            }

            public override Rectangle Bounds
            {
                get { return owner.listView.RectangleToScreen(owner.listView.GetItemRect(item.Index)); }
            }

            public override void DoDefaultAction()
            {
                owner.listView.DoDefaultAction(item);
            }

            public override void Select(AccessibleSelection flags)
            {
                if ((flags & AccessibleSelection.TakeFocus) == AccessibleSelection.TakeFocus)
                {
                    owner.listView.Focus();
                    owner.listView.FocusedItem = item;
                }
                if ((flags & AccessibleSelection.TakeSelection) == AccessibleSelection.TakeSelection)
                {
                    owner.listView.SelectedItems.Clear();
                    owner.listView.SelectedItems.Add(item);
                }
                else if ((flags & AccessibleSelection.AddSelection) == AccessibleSelection.AddSelection)
                {
                    owner.listView.SelectedItems.Add(item);
                }
            }
        }
    }
}
