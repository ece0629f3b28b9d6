using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A column of the list with its header.
    /// </summary>
    public class BetterListViewColumnHeader : BetterListViewElement
    {
        private string text;
        private int width = 60;
        private int minimumWidth;
        private int maximumWidth = int.MaxValue;
        private BetterListViewColumnHeaderStyle style = BetterListViewColumnHeaderStyle.Clickable;
        private bool preferredSortOrderAscending = true;
        private bool allowResize = true;
        private bool smoothResize = true;
        private string displayMember = string.Empty;
        private string valueMember = string.Empty;
        private ContentAlignment alignHorizontalImage = ContentAlignment.MiddleCenter;
        private ContentAlignment alignVerticalImage = ContentAlignment.MiddleCenter;

        /// <summary>
        /// Creates a column with empty header text.
        /// </summary>
        public BetterListViewColumnHeader()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a column with the given header text.
        /// </summary>
        public BetterListViewColumnHeader(string text)
        {
            this.text = text ?? string.Empty;
        }

        /// <summary>
        /// Header text.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                value = value ?? string.Empty;
                if (text == value)
                {
                    return;
                }
                string oldValue = text;
                text = value;
                NotifyPropertyChanged(ElementPropertyKind.TextChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Width of the column in pixels, kept between MinimumWidth and MaximumWidth.
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                UpdateWidth(value, BetterListViewColumnWidthChangeSource.Programmatically, true);
            }
        }

        /// <summary>
        /// Smallest width the column can have.
        /// </summary>
        public int MinimumWidth
        {
            get
            {
                return minimumWidth;
            }
            set
            {
                if (value < 0 || value > maximumWidth)
                {
                    throw new ArgumentOutOfRangeException("value", value, "MinimumWidth must be between 0 and MaximumWidth.");
                }
                minimumWidth = value;
                if (width < value)
                {
                    UpdateWidth(value, BetterListViewColumnWidthChangeSource.Programmatically, true);
                }
            }
        }

        /// <summary>
        /// Largest width the column can have.
        /// </summary>
        public int MaximumWidth
        {
            get
            {
                return maximumWidth;
            }
            set
            {
                if (value < minimumWidth)
                {
                    throw new ArgumentOutOfRangeException("value", value, "MaximumWidth must not be less than MinimumWidth.");
                }
                maximumWidth = value;
                if (width > value)
                {
                    UpdateWidth(value, BetterListViewColumnWidthChangeSource.Programmatically, true);
                }
            }
        }

        /// <summary>
        /// How the header reacts to clicks: not at all, with a click event only, or by sorting.
        /// </summary>
        public BetterListViewColumnHeaderStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                if (style == value)
                {
                    return;
                }
                BetterListViewColumnHeaderStyle oldValue = style;
                style = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether a first click on the header sorts ascending.
        /// </summary>
        public bool PreferredSortOrderAscending
        {
            get
            {
                return preferredSortOrderAscending;
            }
            set
            {
                preferredSortOrderAscending = value;
            }
        }

        /// <summary>
        /// Whether the user can resize the column with the mouse.
        /// </summary>
        public bool AllowResize
        {
            get
            {
                return allowResize;
            }
            set
            {
                allowResize = value;
            }
        }

        /// <summary>
        /// Whether the items follow the mouse while the column is being resized, rather than only
        /// when the mouse button is released.
        /// </summary>
        public bool SmoothResize
        {
            get
            {
                return smoothResize;
            }
            set
            {
                smoothResize = value;
            }
        }

        /// <summary>
        /// Name of the data source property shown in this column.
        /// </summary>
        public string DisplayMember
        {
            get
            {
                return displayMember;
            }
            set
            {
                displayMember = value ?? string.Empty;
            }
        }

        /// <summary>
        /// DisplayMember in the form the data binding uses.
        /// </summary>
        internal BindingMemberInfo DisplayMemberInfo
        {
            get
            {
                return new BindingMemberInfo(displayMember);
            }
        }

        /// <summary>
        /// Name of the data source property that gives this column's values.
        /// </summary>
        public string ValueMember
        {
            get
            {
                return valueMember;
            }
            set
            {
                valueMember = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Horizontal alignment of the header image within its image frame.
        /// </summary>
        public ContentAlignment AlignHorizontalImage
        {
            get
            {
                return alignHorizontalImage;
            }
            set
            {
                if (alignHorizontalImage == value)
                {
                    return;
                }
                ContentAlignment oldValue = alignHorizontalImage;
                alignHorizontalImage = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Vertical alignment of the header image within its image frame.
        /// </summary>
        public ContentAlignment AlignVerticalImage
        {
            get
            {
                return alignVerticalImage;
            }
            set
            {
                if (alignVerticalImage == value)
                {
                    return;
                }
                ContentAlignment oldValue = alignVerticalImage;
                alignVerticalImage = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sort order of the column in its control's sort list, or None.
        /// </summary>
        public BetterListViewSortOrder SortOrder
        {
            get
            {
                BetterListView listView = ListView;
                return listView != null ? listView.SortList.GetSortOrder(Index) : BetterListViewSortOrder.None;
            }
        }

        /// <summary>
        /// Whether the column header is placed in the current layout.
        /// </summary>
        public bool IsDisplayed
        {
            get
            {
                return ((IBetterListViewStateElement)this).IsActive;
            }
        }

        /// <summary>
        /// Style the header is drawn with: None when the control hides the headers' style,
        /// otherwise the column's own Style.
        /// </summary>
        public BetterListViewColumnHeaderStyle GetStyle(BetterListView listView)
        {
            if (listView == null)
            {
                throw new ArgumentNullException("listView");
            }
            return listView.HeaderStyle == BetterListViewHeaderStyle.None ? BetterListViewColumnHeaderStyle.None : style;
        }

        /// <summary>
        /// Style that clicks on the header act on: the column's own Style when the control's
        /// headers are clickable, otherwise None.
        /// </summary>
        public BetterListViewColumnHeaderStyle GetEffectiveStyle(BetterListView listView)
        {
            if (listView == null)
            {
                throw new ArgumentNullException("listView");
            }
            return listView.HeaderStyle == BetterListViewHeaderStyle.Clickable ? style : BetterListViewColumnHeaderStyle.None;
        }

        /// <summary>
        /// Sets the width, kept between MinimumWidth and MaximumWidth.
        /// </summary>
        /// <param name="newWidth">Requested width.</param>
        /// <param name="source">What caused the change.</param>
        /// <param name="notify">
        /// Whether the control is told, so it lays out again and raises ColumnWidthChanged; callers
        /// that do both themselves pass false.
        /// </param>
        internal void UpdateWidth(int newWidth, BetterListViewColumnWidthChangeSource source, bool notify)
        {
            newWidth = Math.Max(Math.Min(newWidth, maximumWidth), minimumWidth);
            if (width == newWidth)
            {
                return;
            }
            int oldValue = width;
            width = newWidth;
            if (notify)
            {
                NotifyPropertyChanged(ElementPropertyKind.FontOrColorChanging, oldValue, new BetterListViewColumnWidthChangedEventArgs(this, source));
            }
        }

        internal override BetterListViewElementBounds CreateLayoutBounds()
        {
            return new BetterListViewColumnHeaderBounds();
        }

        internal override Font GetDefaultFont()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.FontColumns : Control.DefaultFont;
        }

        internal override Color GetDefaultForeColor()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.ForeColorColumns : Control.DefaultForeColor;
        }

        internal override Point GetContentOffset(BetterListView listView)
        {
            return listView.ContentOffset;
        }

        public override string ToString()
        {
            return "BetterListViewColumnHeader: " + text;
        }
    }
}
