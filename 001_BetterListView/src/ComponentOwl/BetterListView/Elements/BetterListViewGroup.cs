using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A group of items with a header. An item is in a group when its Group property names it;
    /// items without a group, or with a group of another control, are in the control's default
    /// group. Enumerating a group gives its items in the order of the control's Items.
    /// </summary>
    public class BetterListViewGroup : BetterListViewElement, IEnumerable<BetterListViewItem>
    {
        private static Font defaultFont;

        private readonly BetterListView ownerListView;
        private string header;
        private readonly TextAlignmentHorizontal headerAlignmentHorizontal;
        private ContentAlignment headerAlignmentHorizontalImage = ContentAlignment.MiddleCenter;
        private ContentAlignment headerAlignmentVerticalImage = ContentAlignment.MiddleCenter;
        private bool isExpanded = true;
        private bool allowShowExpandButton = true;
        private ReadOnlyCollection<BetterListViewItem> cachedItems;
        private BetterListView cachedItemsOwner;

        /// <summary>Creates a group with the given header text, for Groups.</summary>
        public BetterListViewGroup(string header) : this(null, header, TextAlignmentHorizontal.Left, null) { }

        /// <summary>
        /// Creates a group.
        /// </summary>
        /// <param name="name">Name of the group.</param>
        /// <param name="header">Header text.</param>
        /// <param name="headerAlignmentHorizontal">Horizontal alignment of the header text.</param>
        /// <param name="ownerListView">
        /// Control whose default group this is, or null for a group that goes into Groups.
        /// </param>
        internal BetterListViewGroup(string name, string header, TextAlignmentHorizontal headerAlignmentHorizontal, BetterListView ownerListView)
        {
            Name = name;
            this.header = header ?? string.Empty;
            this.headerAlignmentHorizontal = headerAlignmentHorizontal;
            this.ownerListView = ownerListView;
            FirstLayoutIndex = -1;
            LastLayoutIndex = -1;
            FirstSelectionIndex = -1;
            LastSelectionIndex = -1;
            LayoutInfo = new BetterListViewGroupLayoutInfo();
        }

        /// <summary>
        /// Font of group headers that have none of their own: the control font in bold.
        /// </summary>
        public static Font DefaultFont
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = new Font(Control.DefaultFont, FontStyle.Bold);
                }
                return defaultFont;
            }
        }

        /// <summary>
        /// Colour of group header text when none is set.
        /// </summary>
        public static Color DefaultForeColor
        {
            get
            {
                return SystemColors.HotTrack;
            }
        }

        /// <summary>
        /// Header text.
        /// </summary>
        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                value = value ?? string.Empty;
                if (header == value)
                {
                    return;
                }
                string oldValue = header;
                header = value;
                NotifyPropertyChanged(ElementPropertyKind.TextChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Horizontal alignment of the header text.
        /// </summary>
        internal TextAlignmentHorizontal HeaderAlignmentHorizontal
        {
            get
            {
                return headerAlignmentHorizontal;
            }
        }

        /// <summary>
        /// Horizontal alignment of the header image within its image frame.
        /// </summary>
        public ContentAlignment HeaderAlignmentHorizontalImage
        {
            get
            {
                return headerAlignmentHorizontalImage;
            }
            set
            {
                if (headerAlignmentHorizontalImage == value)
                {
                    return;
                }
                ContentAlignment oldValue = headerAlignmentHorizontalImage;
                headerAlignmentHorizontalImage = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Vertical alignment of the header image within its image frame.
        /// </summary>
        public ContentAlignment HeaderAlignmentVerticalImage
        {
            get
            {
                return headerAlignmentVerticalImage;
            }
            set
            {
                if (headerAlignmentVerticalImage == value)
                {
                    return;
                }
                ContentAlignment oldValue = headerAlignmentVerticalImage;
                headerAlignmentVerticalImage = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the group's items are shown. A change raises GroupCollapse or GroupExpand.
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
                EventArgs eventArgs = value ? (EventArgs)new BetterListViewGroupExpandEventArgs(this) : new BetterListViewGroupCollapseEventArgs(this);
                NotifyPropertyChanged(ElementPropertyKind.CollapsedChanging, !value, eventArgs);
            }
        }

        /// <summary>
        /// Whether the header may show a button to expand and collapse the group.
        /// </summary>
        public bool AllowShowExpandButton
        {
            get
            {
                return allowShowExpandButton;
            }
            set
            {
                if (allowShowExpandButton == value)
                {
                    return;
                }
                bool oldValue = allowShowExpandButton;
                allowShowExpandButton = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Control that holds the group: the control of its collection, or for a default group
        /// the control it was made for.
        /// </summary>
        public override BetterListView ListView
        {
            get
            {
                return ownerListView ?? base.ListView;
            }
        }

        /// <summary>
        /// Address of the group; the default group has index -1.
        /// </summary>
        public BetterListViewAddress Address
        {
            get
            {
                return new BetterListViewAddress(ownerListView != null ? -1 : Index);
            }
        }

        /// <summary>
        /// First layout index of the group's items in the current layout, or -1.
        /// </summary>
        internal int FirstLayoutIndex;

        /// <summary>
        /// Last layout index of the group's items in the current layout, or -1.
        /// </summary>
        internal int LastLayoutIndex;

        /// <summary>
        /// First selection index of the group's items in the current layout, or -1.
        /// </summary>
        internal int FirstSelectionIndex;

        /// <summary>
        /// Last selection index of the group's items in the current layout, or -1.
        /// </summary>
        internal int LastSelectionIndex;

        /// <summary>
        /// Arrangement of the group's items in rows, set by the layout.
        /// </summary>
        internal BetterListViewGroupLayoutInfo LayoutInfo;

        /// <summary>
        /// Size of the group's content from the last flat (ungrouped) layout.
        /// </summary>
        internal BetterListViewColumnState BoundsCache;

        /// <summary>
        /// Items of the given control that are in this group, in the order of its Items.
        /// </summary>
        public ReadOnlyCollection<BetterListViewItem> GetItemsInOrder(BetterListView listView)
        {
            if (listView == null)
            {
                throw new ArgumentNullException("listView");
            }
            if (cachedItems == null || !object.ReferenceEquals(cachedItemsOwner, listView))
            {
                List<BetterListViewItem> items = new List<BetterListViewItem>();
                foreach (BetterListViewItem item in listView.Items)
                {
                    BetterListViewGroup group = item.Group;
                    bool inDefaultGroup = group == null || !object.ReferenceEquals(group.ListView, listView);
                    if (ownerListView != null ? inDefaultGroup : object.ReferenceEquals(group, this))
                    {
                        items.Add(item);
                    }
                }
                cachedItems = items.AsReadOnly();
                cachedItemsOwner = listView;
            }
            return cachedItems;
        }

        /// <summary>
        /// Drops the cached list of the group's items.
        /// </summary>
        internal void ResetItemCache()
        {
            cachedItems = null;
            cachedItemsOwner = null;
        }

        /// <summary>
        /// Enumerates the group's items in its control; a group outside a control has none.
        /// </summary>
        public IEnumerator<BetterListViewItem> GetEnumerator()
        {
            BetterListView listView = ListView;
            IEnumerable<BetterListViewItem> items = listView != null ? (IEnumerable<BetterListViewItem>)GetItemsInOrder(listView) : new BetterListViewItem[0];
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override BetterListViewElementBounds CreateLayoutBounds()
        {
            return new BetterListViewGroupBounds();
        }

        internal override Font GetDefaultFont()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.FontGroups : DefaultFont;
        }

        internal override Color GetDefaultForeColor()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.ForeColorGroups : DefaultForeColor;
        }

        public override string ToString()
        {
            return "BetterListViewGroup: " + header;
        }
    }

    /// <summary>
    /// Arrangement of a group's items in rows, filled in by the layout; <c>ItemsPerRow</c> is the number of
    /// items in one row (at least 1).
    /// </summary>
    internal sealed class BetterListViewGroupLayoutInfo
    {
        internal int ItemsPerRow = 1;
    }
}
