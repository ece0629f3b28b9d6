using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// An item (row) of the list. Its first sub-item holds the item's own text, image, font and
    /// colours; the other sub-items fill the further columns. An item can hold child items.
    /// </summary>
    public class BetterListViewItem : BetterListViewElement
    {
        private readonly BetterListViewSubItemCollection subItems;
        private BetterListViewItemCollection childItems;
        private BetterListViewGroup group;
        private bool isExpanded = true;
        private CheckState checkState = CheckState.Unchecked;
        private object value;
        private BetterListViewSearchHighlight searchHighlight = BetterListViewSearchHighlight.Empty;
        private BetterListViewDragDropDisplay customDropDisplayInternal = BetterListViewDragDropDisplay.Default;
        private BetterListViewDragDropDisplay customDropDisplayExternal = BetterListViewDragDropDisplay.Default;

        /// <summary>
        /// Creates an item with empty text.
        /// </summary>
        public BetterListViewItem()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates an item with the given text.
        /// </summary>
        public BetterListViewItem(string text)
        {
            subItems = new BetterListViewSubItemCollection(this);
            subItems.Add(new BetterListViewSubItem(text));
        }

        /// <summary>
        /// Creates an item whose sub-items carry the given texts; the first text is the item's own.
        /// </summary>
        public BetterListViewItem(string[] texts)
        {
            if (texts == null)
            {
                throw new ArgumentNullException("texts");
            }
            subItems = new BetterListViewSubItemCollection(this);
            if (texts.Length == 0)
            {
                subItems.Add(new BetterListViewSubItem());
            }
            foreach (string text in texts)
            {
                subItems.Add(new BetterListViewSubItem(text));
            }
        }

        /// <summary>
        /// Sub-items of the item; the first one is the item's own cell.
        /// </summary>
        public BetterListViewSubItemCollection SubItems
        {
            get
            {
                return subItems;
            }
        }

        /// <summary>
        /// Text of the item (the text of its first sub-item).
        /// </summary>
        public string Text
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].Text : string.Empty;
            }
            set
            {
                FirstSubItem.Text = value;
            }
        }

        public override Image Image
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].Image : null;
            }
            set
            {
                FirstSubItem.Image = value;
            }
        }

        public override int ImageIndex
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].ImageIndex : -1;
            }
            set
            {
                FirstSubItem.ImageIndex = value;
            }
        }

        public override string ImageKey
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].ImageKey : string.Empty;
            }
            set
            {
                FirstSubItem.ImageKey = value;
            }
        }

        public override Font Font
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].Font : GetDefaultFont();
            }
            set
            {
                FirstSubItem.Font = value;
            }
        }

        public override Color ForeColor
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].ForeColor : GetDefaultForeColor();
            }
            set
            {
                FirstSubItem.ForeColor = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].BackColor : Color.Empty;
            }
            set
            {
                FirstSubItem.BackColor = value;
            }
        }

        /// <summary>
        /// Horizontal alignment of the item's image within its image frame.
        /// </summary>
        public ContentAlignment AlignHorizontalImage
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].AlignHorizontalImage : ContentAlignment.MiddleCenter;
            }
            set
            {
                FirstSubItem.AlignHorizontalImage = value;
            }
        }

        /// <summary>
        /// Vertical alignment of the item's image within its image frame.
        /// </summary>
        public ContentAlignment AlignVerticalImage
        {
            get
            {
                return subItems.Count != 0 ? subItems[0].AlignVerticalImage : ContentAlignment.MiddleCenter;
            }
            set
            {
                FirstSubItem.AlignVerticalImage = value;
            }
        }

        /// <summary>
        /// Child items nested under this item.
        /// </summary>
        public BetterListViewItemCollection ChildItems
        {
            get
            {
                if (childItems == null)
                {
                    childItems = new BetterListViewItemCollection(this);
                }
                return childItems;
            }
        }

        /// <summary>
        /// Item that holds this item among its child items, or null for a top-level item.
        /// </summary>
        public BetterListViewItem Parent
        {
            get
            {
                BetterListViewItemCollection collection = OwnerCollection as BetterListViewItemCollection;
                return collection != null ? collection.OwnerGroup : null;
            }
        }

        /// <summary>
        /// Depth of the item: 0 for a top-level item, 1 for its child items, and so on.
        /// </summary>
        public int NestingLevel
        {
            get
            {
                int level = 0;
                for (BetterListViewItem parent = Parent; parent != null; parent = parent.Parent)
                {
                    level++;
                }
                return level;
            }
        }

        /// <summary>
        /// Position of the item: its index under its parent item, or for a top-level item its
        /// index in the control's Items under the address of its group.
        /// </summary>
        public BetterListViewAddress Address
        {
            get
            {
                BetterListViewItem parent = Parent;
                if (parent != null)
                {
                    return new BetterListViewAddress(Index, parent.Address);
                }
                return new BetterListViewAddress(Index, group != null ? group.Address : null);
            }
        }

        /// <summary>
        /// Group the item is shown in; null means the default group.
        /// </summary>
        public BetterListViewGroup Group
        {
            get
            {
                return group;
            }
            set
            {
                if (object.ReferenceEquals(group, value))
                {
                    return;
                }
                BetterListViewGroup oldValue = group;
                group = value;
                if (oldValue != null)
                {
                    oldValue.ResetItemCache();
                }
                if (value != null)
                {
                    value.ResetItemCache();
                }
                NotifyPropertyChanged(ElementPropertyKind.GroupChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the child items are shown.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded == value)
                {
                    return;
                }
                isExpanded = value;
                NotifyPropertyChanged(ElementPropertyKind.CollapsedChanging, !value, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the item has child items to expand or collapse.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return childItems != null && childItems.Count != 0;
            }
        }

        /// <summary>
        /// Whether the item can be selected: it must belong to a control.
        /// </summary>
        public bool IsSelectable
        {
            get
            {
                return ListView != null;
            }
        }

        /// <summary>
        /// Item that stands for this one in the selection: the item itself when it is selectable,
        /// otherwise its nearest selectable parent, or null.
        /// </summary>
        public BetterListViewItem SelectableItem
        {
            get
            {
                for (BetterListViewItem item = this; item != null; item = item.Parent)
                {
                    if (item.IsSelectable)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Whether the item is selected in its control. Setting it adds the item to the
        /// selection or removes it; an item outside a control cannot be selected.
        /// </summary>
        public bool Selected
        {
            get
            {
                BetterListView listView = ListView;
                return listView != null && listView.SelectedItemKeys.Contains(this);
            }
            set
            {
                BetterListView listView = ListView;
                if (listView == null)
                {
                    throw new InvalidOperationException("The item does not belong to a list view.");
                }
                if (Selected == value)
                {
                    return;
                }
                List<BetterListViewItem> selection = new List<BetterListViewItem>(listView.SelectedItemKeys);
                if (value)
                {
                    selection.Add(this);
                }
                else
                {
                    selection.Remove(this);
                }
                listView.SelectedItemKeys = selection;
            }
        }

        /// <summary>
        /// Whether keyboard focus can move to the item's further sub-items.
        /// </summary>
        public bool HasFocusableSubItems
        {
            get
            {
                return subItems.Count > 1;
            }
        }

        /// <summary>
        /// Whether the item takes part in the layout. Every item does; there is no per-item hiding.
        /// </summary>
        internal bool IsInLayout
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Whether the child items of this item can be selected along with it. They always can.
        /// </summary>
        internal bool ChildItemsSelectable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Check state of the item.
        /// </summary>
        public CheckState CheckState
        {
            get
            {
                return checkState;
            }
            set
            {
                UpdateCheckState(value, BetterListViewCheckStateChangeMode.UserCode, false);
            }
        }

        /// <summary>
        /// Starts editing the item's label in the control that holds it.
        /// </summary>
        public void BeginEdit()
        {
            if (ListView != null) ListView.BeginEdit(SubItems[0]);
        }

        /// <summary>
        /// Whether the item is checked.
        /// </summary>
        public bool Checked
        {
            get
            {
                return checkState == CheckState.Checked;
            }
            set
            {
                CheckState = value ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Check box shown for the item: a check box when the control shows check boxes, otherwise none.
        /// </summary>
        public BetterListViewCheckBoxAppearance EffectiveCheckBoxAppearance
        {
            get
            {
                BetterListView listView = ListView;
                return listView != null && listView.CheckBoxes != BetterListViewCheckBoxes.Hide ? BetterListViewCheckBoxAppearance.CheckBox : BetterListViewCheckBoxAppearance.Hide;
            }
        }

        /// <summary>
        /// Whether the user can change the item's check box: the control must not be read-only.
        /// </summary>
        public bool IsCheckBoxEnabled
        {
            get
            {
                BetterListView listView = ListView;
                return listView != null && !listView.ReadOnly;
            }
        }

        /// <summary>
        /// Value of the item, used by SelectedValue and SelectedValues.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// Highlighted part of the item's text found by a search.
        /// </summary>
        public BetterListViewSearchHighlight SearchHighlight
        {
            get
            {
                return searchHighlight;
            }
            set
            {
                BetterListViewSearchHighlight oldValue = searchHighlight;
                searchHighlight = value;
                NotifyPropertyChanged(ElementPropertyKind.FontOrColorChanged, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Drop display used for this item while items of the same control are dragged over it;
        /// Default means the control's setting.
        /// </summary>
        public BetterListViewDragDropDisplay CustomDropDisplayInternal
        {
            get
            {
                return customDropDisplayInternal;
            }
            set
            {
                customDropDisplayInternal = value;
            }
        }

        /// <summary>
        /// Drop display used for this item while data from elsewhere is dragged over it; Default
        /// means the control's setting.
        /// </summary>
        public BetterListViewDragDropDisplay CustomDropDisplayExternal
        {
            get
            {
                return customDropDisplayExternal;
            }
            set
            {
                customDropDisplayExternal = value;
            }
        }

        /// <summary>
        /// Sets the check state and reports the change to the control, which raises ItemChecked.
        /// </summary>
        /// <param name="newState">New check state.</param>
        /// <param name="changeMode">What caused the change.</param>
        /// <param name="quiet">When true, the control is not told about the change.</param>
        internal void UpdateCheckState(CheckState newState, BetterListViewCheckStateChangeMode changeMode, bool quiet)
        {
            if (checkState == newState)
            {
                return;
            }
            CheckState oldValue = checkState;
            checkState = newState;
            if (!quiet)
            {
                NotifyPropertyChanged(ElementPropertyKind.Checked, oldValue, new BetterListViewItemCheckedEventArgs(this));
            }
        }

        /// <summary>
        /// Gives the items that must change together with this one. Items have no linked copies,
        /// so the list stays as given.
        /// </summary>
        internal void UpdateLinkedVirtualItems(bool includeSelf, ref List<BetterListViewItem> items)
        {
        }

        internal override void ResetCache()
        {
            base.ResetCache();
            foreach (BetterListViewSubItem subItem in subItems)
            {
                subItem.ResetCache();
            }
        }

        internal override BetterListViewElementBounds CreateLayoutBounds()
        {
            return new BetterListViewItemBounds(0);
        }

        internal override Font GetDefaultFont()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.FontItems : Control.DefaultFont;
        }

        public override string ToString()
        {
            return "BetterListViewItem: " + Text;
        }

        private BetterListViewSubItem FirstSubItem
        {
            get
            {
                if (subItems.Count == 0)
                {
                    subItems.Add(new BetterListViewSubItem());
                }
                return subItems[0];
            }
        }
    }
}
