using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// One cell of an item. Sub-item 0 is the item's own cell; sub-item i belongs to column i.
    /// </summary>
    public class BetterListViewSubItem : BetterListViewElementBase
    {
        private string text;
        private TextAlignmentHorizontal alignHorizontal = TextAlignmentHorizontal.Default;
        private ContentAlignment alignHorizontalImage = ContentAlignment.MiddleCenter;
        private ContentAlignment alignVerticalImage = ContentAlignment.MiddleCenter;
        private CheckState checkState = CheckState.Unchecked;
        private Size measuredTextSize = Size.Empty;
        private int measuredTextWidth = -1;
        private int measuredTextLines = -1;

        /// <summary>
        /// Creates a sub-item with empty text.
        /// </summary>
        public BetterListViewSubItem()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a sub-item with the given text.
        /// </summary>
        public BetterListViewSubItem(string text)
        {
            this.text = text ?? string.Empty;
        }

        /// <summary>
        /// Item that the sub-item belongs to, or null.
        /// </summary>
        public BetterListViewItem Item
        {
            get
            {
                BetterListViewSubItemCollection collection = OwnerCollection as BetterListViewSubItemCollection;
                return collection != null ? collection.OwnerItem : null;
            }
        }

        /// <summary>
        /// Text of the sub-item. A change re-sorts the control when the sub-item's column is sorted.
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
                ResetCache();
                NotifyPropertyChanged(ElementPropertyKind.SortingChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Horizontal alignment of the text; Default means the layout's default.
        /// </summary>
        internal TextAlignmentHorizontal AlignHorizontal
        {
            get
            {
                return alignHorizontal;
            }
            set
            {
                if (alignHorizontal == value)
                {
                    return;
                }
                TextAlignmentHorizontal oldValue = alignHorizontal;
                alignHorizontal = value;
                NotifyPropertyChanged(ElementPropertyKind.ImageSetChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Horizontal alignment of the image within its image frame.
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
        /// Vertical alignment of the image within its image frame.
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
        /// Position of the sub-item among the laid-out cells of its item, or -1 when the cell is
        /// not displayed.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                BetterListViewItem item = Item;
                if (item == null || !((IBetterListViewStateElement)item).IsActive)
                {
                    return -1;
                }
                BetterListViewItemBounds bounds = ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds as BetterListViewItemBounds;
                return bounds != null && Index < bounds.SubItemBounds.Count ? Index : -1;
            }
        }

        /// <summary>
        /// Check state of the sub-item's own check box.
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
        /// Check box shown in the sub-item's cell. Sub-items show none; the check box of the first
        /// cell is the item's.
        /// </summary>
        public BetterListViewCheckBoxAppearance EffectiveCheckBoxAppearance
        {
            get
            {
                return BetterListViewCheckBoxAppearance.Hide;
            }
        }

        /// <summary>
        /// Whether the user can change the sub-item's check box: the control must not be read-only.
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
        /// Sets the check state and reports the change to the control, which raises ItemChecked
        /// for the sub-item's item.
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
            BetterListViewItem item = Item;
            if (!quiet && item != null)
            {
                NotifyPropertyChanged(ElementPropertyKind.Checked, oldValue, new BetterListViewItemCheckedEventArgs(item));
            }
        }

        /// <summary>
        /// Whether the point lies on the text itself, which can be narrower and lower than the
        /// text bounds. The text is measured with up to maximumTextLines lines and placed in the
        /// bounds by its horizontal alignment, vertically centred.
        /// </summary>
        internal bool HitTestText(Graphics graphics, int maximumTextLines, Rectangle boundsText, Point point)
        {
            if (!boundsText.Contains(point))
            {
                return false;
            }
            Size textSize = MeasureText(graphics, boundsText.Width, maximumTextLines);
            int width = Math.Min(textSize.Width, boundsText.Width);
            int height = Math.Min(textSize.Height, boundsText.Height);
            int left;
            if (alignHorizontal == TextAlignmentHorizontal.Right)
            {
                left = boundsText.Right - width;
            }
            else if (alignHorizontal == TextAlignmentHorizontal.Center)
            {
                left = boundsText.Left + (boundsText.Width - width) / 2;
            }
            else
            {
                left = boundsText.Left;
            }
            int top = boundsText.Top + (boundsText.Height - height) / 2;
            return new Rectangle(left, top, width, height).Contains(point);
        }

        /// <summary>
        /// Drops the cached font and text measurement.
        /// </summary>
        internal override void ResetCache()
        {
            base.ResetCache();
            measuredTextSize = Size.Empty;
            measuredTextWidth = -1;
            measuredTextLines = -1;
        }

        internal override Font GetDefaultFont()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.FontItems : Control.DefaultFont;
        }

        // A sub-item with no colour of its own takes the item's (sub-item 0's) colour.
        internal override Color GetDefaultForeColor()
        {
            return Index > 0 && Item != null ? Item.ForeColor : base.GetDefaultForeColor();
        }

        public override string ToString()
        {
            return "BetterListViewSubItem: " + text;
        }

        private Size MeasureText(Graphics graphics, int width, int maximumTextLines)
        {
            if (measuredTextWidth == width && measuredTextLines == maximumTextLines)
            {
                return measuredTextSize;
            }
            TextFormatFlags flags = TextFormatFlags.NoPrefix;
            if (maximumTextLines > 1)
            {
                flags |= TextFormatFlags.WordBreak;
            }
            Size size = graphics != null
                ? TextRenderer.MeasureText(graphics, text, Font, new Size(width, int.MaxValue), flags)
                : TextRenderer.MeasureText(text, Font, new Size(width, int.MaxValue), flags);
            if (maximumTextLines > 0)
            {
                int lineHeight = Font.Height;
                size.Height = Math.Min(size.Height, lineHeight * maximumTextLines);
            }
            measuredTextSize = size;
            measuredTextWidth = width;
            measuredTextLines = maximumTextLines;
            return size;
        }
    }
}
