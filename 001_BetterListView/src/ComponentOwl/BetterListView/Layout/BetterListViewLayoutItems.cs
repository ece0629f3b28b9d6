using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Lays out the items of one view. MeasureItem lays out an item's parts at the content
    /// origin; LayoutItems then moves every item to its place (rows, a grid or columns).
    /// </summary>
    internal abstract class BetterListViewLayoutItems : BetterListViewLayoutBase
    {
        /// <summary>
        /// Padding inside a cell.
        /// </summary>
        protected const int CellPadding = 2;

        /// <summary>
        /// Space around an item in the icon views and the list view.
        /// </summary>
        protected const int ItemMargin = 2;

        private int itemWidth;
        private int itemHeight;

        protected BetterListViewLayoutItems(BetterListView listView)
            : base(listView)
        {
            AutoSizeImages = true;
            AutoSizeText = true;
        }

        /// <summary>
        /// Whether items follow one another downwards (one item per row or per line of a column).
        /// </summary>
        public abstract bool DirectionVertical { get; }

        /// <summary>
        /// Whether the content grows downwards and scrolls vertically (rows of items).
        /// </summary>
        public abstract bool OrientationVertical { get; }

        public bool AutoSizeImages { get; private set; }

        public bool AutoSizeText { get; private set; }

        /// <summary>
        /// Image frames of the sub-items, by sub-item index.
        /// </summary>
        public BetterListViewImageSize[] SubItemImageSizes { get; set; }

        /// <summary>
        /// Image frame of the first sub-item.
        /// </summary>
        public BetterListViewImageSize ImageSize
        {
            get
            {
                return GetImageSize(0);
            }
        }

        /// <summary>
        /// Size of an item's text area when the text is empty.
        /// </summary>
        public Size EmptyTextSize { get; set; }

        /// <summary>
        /// Number of lines an item's text may wrap to.
        /// </summary>
        public virtual int MaximumTextLines
        {
            get
            {
                return 1;
            }
        }

        public virtual TextAlignmentHorizontal DefaultTextAlignmentHorizontal
        {
            get
            {
                return TextAlignmentHorizontal.Left;
            }
        }

        public VerticalAlignment DefaultTextAlignmentVertical
        {
            get
            {
                return VerticalAlignment.Center;
            }
        }

        /// <summary>
        /// Border drawn around item images; none.
        /// </summary>
        public ButtonBorderStyle ImageBorderType
        {
            get
            {
                return ButtonBorderStyle.None;
            }
        }

        public int ImageBorderThickness
        {
            get
            {
                return 1;
            }
        }

        public Color ImageBorderColor
        {
            get
            {
                return SystemColors.ControlDark;
            }
        }

        /// <summary>
        /// Whether neighbouring items share their boundary lines; they do not.
        /// </summary>
        public bool SingleBoundary
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed item width, or 0 for items as wide as their content.
        /// </summary>
        public int ItemWidth
        {
            get
            {
                return itemWidth;
            }
            set
            {
                if (itemWidth == value)
                {
                    return;
                }
                itemWidth = Math.Max(value, 0);
                OnPropertyChanged(LayoutPropertyKind.SizeOrAppearance);
            }
        }

        /// <summary>
        /// Fixed item height, or 0 for items as high as their content.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return itemHeight;
            }
            set
            {
                if (itemHeight == value)
                {
                    return;
                }
                itemHeight = Math.Max(value, 0);
                OnPropertyChanged(LayoutPropertyKind.SizeOrAppearance);
            }
        }

        /// <summary>
        /// What a change of the content size requires of the items.
        /// </summary>
        public BetterListViewInvalidationInfo InvalidationInfo
        {
            get
            {
                return new BetterListViewInvalidationInfo(BetterListViewInvalidationLevel.Layout, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw, Rectangle.Empty);
            }
        }

        public BetterListViewImageSize GetImageSize(int subItemIndex)
        {
            if (SubItemImageSizes != null && subItemIndex >= 0 && subItemIndex < SubItemImageSizes.Length)
            {
                return SubItemImageSizes[subItemIndex];
            }
            return new BetterListViewImageSize(Size.Empty, Size.Empty);
        }

        public int GetMaximumTextLines(BetterListViewSubItem subItem)
        {
            return subItem.Index == 0 ? MaximumTextLines : 1;
        }

        /// <summary>
        /// Number of sub-items laid out for the item.
        /// </summary>
        public virtual int GetSubItemCount(BetterListViewItem item, int columnCount)
        {
            return 1;
        }

        /// <summary>
        /// Indentation of one nesting level: the item indent, or the row height when it is -1.
        /// </summary>
        public int MeasureRowHeight(Graphics graphics, int itemIndent)
        {
            if (itemIndent >= 0)
            {
                return itemIndent;
            }
            return Math.Max(BetterListViewTextMeasure.GetTextHeight(graphics, ListView.Font, 1), CheckBoxSize.Height) + 2 * CellPadding;
        }

        public int OffsetItemX(int level, int indent)
        {
            return level * indent;
        }

        /// <summary>
        /// Left edge of the content of an item at the given nesting level.
        /// </summary>
        public int GetChildItemOffset(Graphics graphics, int itemIndent, int level)
        {
            return OffsetItemX(level, MeasureRowHeight(graphics, itemIndent));
        }

        /// <summary>
        /// Collects what the items measured in this pass share; empty without items.
        /// </summary>
        public BetterListViewItemLayoutResult MeasureItems(List<BetterListViewItem> items, Graphics graphics, Size contentSize, ReadOnlyCollection<BetterListViewColumnHeader> columns, bool expandButtons, bool checkBoxes, int itemIndent)
        {
            if (items.Count == 0)
            {
                return BetterListViewItemLayoutResult.Empty;
            }
            return new BetterListViewItemLayoutResult(MeasureRowHeight(graphics, itemIndent));
        }

        /// <summary>
        /// Lays out the parts of one item. The item keeps its place; LayoutItems moves it.
        /// </summary>
        public void MeasureItem(BetterListViewItem item, Graphics graphics, ImageList imageList, ReadOnlyCollection<BetterListViewColumnHeader> columns, bool fullRowSelect, bool reserveExpandButton, bool expanded, bool reserveCheckBox, bool showCheckBox, Size groupPadding, BetterListViewItemLayoutResult result, ReadOnlyCollection<int> subItemOrder, Dictionary<int, int> textHeights = null, int resizedColumnIndex = -1)
        {
            IBetterListViewLayoutElementDisplayable displayable = item;
            BetterListViewItemBounds bounds = displayable.LayoutBounds as BetterListViewItemBounds;
            int subItemCount = GetSubItemCount(item, columns.Count);
            if (bounds == null || bounds.SubItemBounds.Count != subItemCount)
            {
                bounds = new BetterListViewItemBounds(subItemCount);
                displayable.LayoutBounds = bounds;
            }
            Point location = bounds.BoundsSpacing.Location;
            bool placed = !bounds.BoundsSpacing.IsEmpty;
            bounds.Reset();
            MeasureContext context = new MeasureContext(graphics, imageList, columns, fullRowSelect, reserveExpandButton, reserveCheckBox, showCheckBox, groupPadding, result.Indent);
            MeasureItemCore(item, bounds, context);
            if (placed)
            {
                MoveTo(bounds, bounds.BoundsSpacing, location);
            }
        }

        protected abstract void MeasureItemCore(BetterListViewItem item, BetterListViewItemBounds bounds, MeasureContext context);

        /// <summary>
        /// Places the items first..last from the origin within the content size and returns the
        /// extent they take.
        /// </summary>
        public BetterListViewColumnState LayoutItems(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, Point origin = default(Point))
        {
            if (first < 0 || last < first || last >= items.Count)
            {
                return new BetterListViewColumnState(1, 0, 0);
            }
            BetterListViewColumnState state = PlaceItems(items, first, last, contentSize, origin);
            for (int index = first; index <= last; index++)
            {
                ((IBetterListViewStateElement)items[index]).ChangeState(ElementStateChange.Position);
            }
            return state;
        }

        protected abstract BetterListViewColumnState PlaceItems(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, Point origin);

        /// <summary>
        /// Whether the items first..last need more than the given content size.
        /// </summary>
        public void CheckOverflows(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, ref bool widthExceeded, ref bool heightExceeded)
        {
            BetterListViewColumnState state = LayoutItems(items, first, last, contentSize);
            widthExceeded = state.Width > contentSize.Width;
            heightExceeded = state.Height > contentSize.Height;
        }

        /// <summary>
        /// Places the items first..last in the content size and returns their range.
        /// </summary>
        public VisibleRange PlaceItems(ReadOnlyCollection<BetterListViewItem> items, BetterListViewColumnHeaderBounds firstColumnBounds, int first, int last, Size contentSize, Size minimumSize)
        {
            LayoutItems(items, first, last, contentSize);
            return new VisibleRange(first, last);
        }

        /// <summary>
        /// The items shown within the content bounds, with the items shifted by the origin.
        /// </summary>
        public VisibleRange GetVisibleRange(ReadOnlyCollection<BetterListViewItem> items, Rectangle contentBounds, Point origin, int first, int last)
        {
            return GetVisibleRange<BetterListViewItemBounds>(items, contentBounds, origin);
        }

        /// <summary>
        /// The item among first..last that contains the point (content coordinates), or null.
        /// </summary>
        public BetterListViewItem FindItem(ReadOnlyCollection<BetterListViewItem> items, Point point, int first, int last, bool extended)
        {
            for (int index = Math.Max(first, 0); index <= last && index < items.Count; index++)
            {
                if (GetBounds<BetterListViewItemBounds>(items[index]).BoundsOuterExtended.Contains(point))
                {
                    return items[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The item that contains the point, or else the nearest one (content coordinates).
        /// </summary>
        public BetterListViewItem FindNearestItem(ReadOnlyCollection<BetterListViewItem> items, Point point, bool extended)
        {
            BetterListViewItem found = null;
            long bestDistance = long.MaxValue;
            foreach (BetterListViewItem item in items)
            {
                long distance = BetterListViewLayoutGroups.Distance(GetBounds<BetterListViewItemBounds>(item).BoundsOuterExtended, point);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    found = item;
                }
            }
            return found;
        }

        /// <summary>
        /// The item to move to from the item at currentIndex, within first..last; null when the
        /// move leaves that range.
        /// </summary>
        public BetterListViewItem GetAdjacentItem(ReadOnlyCollection<BetterListViewItem> items, int currentIndex, int itemsPerRow, int pageSize, int first, int last, BetterListViewTargetElement target)
        {
            int perRow = Math.Max(itemsPerRow, 1);
            int stepUpDown;
            int stepLeftRight;
            if (DirectionVertical && OrientationVertical)
            {
                stepUpDown = 1;
                stepLeftRight = 0;
            }
            else if (DirectionVertical)
            {
                stepUpDown = 1;
                stepLeftRight = perRow;
            }
            else
            {
                stepUpDown = perRow;
                stepLeftRight = 1;
            }
            int index = GetTargetIndex(currentIndex, stepUpDown, stepLeftRight, pageSize, first, last, target);
            return index >= 0 && index < items.Count ? items[index] : null;
        }

        /// <summary>
        /// Index reached from currentIndex by the move, or -1 when an arrow move leaves
        /// first..last; page moves and Home/End stay within it.
        /// </summary>
        internal static int GetTargetIndex(int currentIndex, int stepUpDown, int stepLeftRight, int pageSize, int first, int last, BetterListViewTargetElement target)
        {
            int index;
            switch (target)
            {
                case BetterListViewTargetElement.Up:
                    index = stepUpDown != 0 ? currentIndex - stepUpDown : -1;
                    break;
                case BetterListViewTargetElement.Down:
                    index = stepUpDown != 0 ? currentIndex + stepUpDown : -1;
                    break;
                case BetterListViewTargetElement.Left:
                    index = stepLeftRight != 0 ? currentIndex - stepLeftRight : -1;
                    break;
                case BetterListViewTargetElement.Right:
                    index = stepLeftRight != 0 ? currentIndex + stepLeftRight : -1;
                    break;
                case BetterListViewTargetElement.PageUp:
                    return Math.Max(first, currentIndex - Math.Max(pageSize, 1));
                case BetterListViewTargetElement.PageDown:
                    return Math.Min(last, currentIndex + Math.Max(pageSize, 1));
                case BetterListViewTargetElement.Home:
                    return first;
                case BetterListViewTargetElement.End:
                    return last;
                default:
                    return -1;
            }
            return index >= first && index <= last ? index : -1;
        }

        /// <summary>
        /// Lays out a cell of side by side parts: [check box] [image] [text].
        /// </summary>
        protected void ArrangeCell(BetterListViewSubItemBounds bounds, BetterListViewSubItem subItem, MeasureContext context, Rectangle cell, Rectangle content, bool reserveCheckBox, bool showCheckBox, int maximumTextLines)
        {
            bounds.BoundsCell = cell;
            bounds.BoundsOuter = cell;
            bounds.BoundsSpacing = cell;
            bounds.BoundsOuterExtended = cell;
            Rectangle inner = Deflate(content, CellPadding, CellPadding);
            bounds.BoundsInner = inner;
            int left = inner.Left;
            if (reserveCheckBox)
            {
                Rectangle checkBox = CenterVertically(left, CheckBoxSize, inner);
                if (showCheckBox)
                {
                    bounds.BoundsCheckBox = checkBox;
                }
                left = checkBox.Right + ElementSpacing;
            }
            Size frameSize = GetImageSize(subItem.Index).MaximumSize;
            if (frameSize.Width > 0 && frameSize.Height > 0)
            {
                Rectangle frame = CenterVertically(left, frameSize, inner);
                PlaceImage(bounds, subItem, context, frame);
                left = frame.Right + ElementSpacing;
            }
            PlaceText(bounds, subItem, context.Graphics, new Rectangle(left, inner.Top, Math.Max(0, inner.Right - left), inner.Height), maximumTextLines, DefaultAlignment(subItem));
        }

        protected void PlaceImage(BetterListViewSubItemBounds bounds, BetterListViewSubItem subItem, MeasureContext context, Rectangle frame)
        {
            bounds.BoundsImageFrame = frame;
            Image image = BetterListViewImageUtil.GetElementImage(subItem, context.ImageList);
            if (image != null)
            {
                bounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(frame, image.Size, subItem.AlignHorizontalImage, subItem.AlignVerticalImage);
            }
        }

        /// <summary>
        /// Places the text in the area: as wide as the text (at most the area), aligned in it and
        /// centered vertically.
        /// </summary>
        protected void PlaceText(BetterListViewSubItemBounds bounds, BetterListViewSubItem subItem, Graphics graphics, Rectangle area, int maximumTextLines, TextAlignmentHorizontal alignment)
        {
            Size natural = BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, 0, 1);
            Size size = maximumTextLines > 1 ? BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, area.Width, maximumTextLines) : natural;
            int lineHeight = BetterListViewTextMeasure.GetTextHeight(graphics, subItem.Font, 1);
            int width = Math.Min(size.Width, area.Width);
            int height = Math.Min(Math.Max(size.Height, lineHeight), Math.Max(area.Height, lineHeight));
            int x;
            switch (alignment)
            {
                case TextAlignmentHorizontal.Center:
                    x = area.Left + (area.Width - width) / 2;
                    break;
                case TextAlignmentHorizontal.Right:
                    x = area.Right - width;
                    break;
                default:
                    x = area.Left;
                    break;
            }
            bounds.BoundsText = new Rectangle(x, area.Top + (area.Height - height) / 2, width, height);
            bounds.IsTextShrunk = maximumTextLines > 1 ? BetterListViewTextMeasure.MeasureTextWrapped(graphics, subItem.Text, subItem.Font, area.Width).Height > size.Height : natural.Width > area.Width;
        }

        protected TextAlignmentHorizontal DefaultAlignment(BetterListViewSubItem subItem)
        {
            return subItem.AlignHorizontal == TextAlignmentHorizontal.Default ? DefaultTextAlignmentHorizontal : subItem.AlignHorizontal;
        }

        /// <summary>
        /// Height of a text line of the sub-item, at least the empty text height.
        /// </summary>
        protected int LineHeight(Graphics graphics, BetterListViewSubItem subItem)
        {
            return Math.Max(BetterListViewTextMeasure.GetTextHeight(graphics, subItem.Font, 1), EmptyTextSize.Height);
        }

        /// <summary>
        /// Selection area of an item: its first sub-item's image and text.
        /// </summary>
        protected static Rectangle LabelBounds(BetterListViewSubItemBounds bounds)
        {
            Rectangle label = bounds.BoundsText;
            if (!bounds.BoundsImageFrame.IsEmpty)
            {
                label = label.Width > 0 ? Rectangle.Union(bounds.BoundsImageFrame, label) : bounds.BoundsImageFrame;
            }
            label.Inflate(1, 1);
            return label;
        }

        /// <summary>
        /// Natural sizes of the items first..last, margins included: the largest gives the cell.
        /// </summary>
        protected static Size GetCellSize(ReadOnlyCollection<BetterListViewItem> items, int first, int last)
        {
            int width = 1;
            int height = 1;
            for (int index = first; index <= last; index++)
            {
                Rectangle outer = GetBounds<BetterListViewItemBounds>(items[index]).BoundsOuter;
                width = Math.Max(width, outer.Width + 2 * ItemMargin);
                height = Math.Max(height, outer.Height + 2 * ItemMargin);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Moves the item into its cell, at the cell's margin (centered horizontally if asked).
        /// </summary>
        protected static void PlaceInCell(BetterListViewItemBounds bounds, Rectangle cell, bool centerHorizontally)
        {
            Rectangle outer = bounds.BoundsOuter;
            int x = centerHorizontally ? cell.Left + (cell.Width - outer.Width) / 2 : cell.Left + ItemMargin;
            MoveTo(bounds, outer, new Point(x, cell.Top + ItemMargin));
            bounds.BoundsSpacing = cell;
        }

        /// <summary>
        /// What one MeasureItem call knows about the measured item's surroundings.
        /// </summary>
        protected sealed class MeasureContext
        {
            public MeasureContext(Graphics graphics, ImageList imageList, ReadOnlyCollection<BetterListViewColumnHeader> columns, bool fullRowSelect, bool reserveExpandButton, bool reserveCheckBox, bool showCheckBox, Size groupPadding, int indent)
            {
                Graphics = graphics;
                ImageList = imageList;
                Columns = columns;
                FullRowSelect = fullRowSelect;
                ReserveExpandButton = reserveExpandButton;
                ReserveCheckBox = reserveCheckBox;
                ShowCheckBox = showCheckBox;
                GroupPadding = groupPadding;
                Indent = indent;
            }

            public Graphics Graphics { get; private set; }

            public ImageList ImageList { get; private set; }

            public ReadOnlyCollection<BetterListViewColumnHeader> Columns { get; private set; }

            public bool FullRowSelect { get; private set; }

            public bool ReserveExpandButton { get; private set; }

            public bool ReserveCheckBox { get; private set; }

            public bool ShowCheckBox { get; private set; }

            public Size GroupPadding { get; private set; }

            public int Indent { get; private set; }
        }
    }

    /// <summary>
    /// Details view: one row per item, one cell per column; nested items are indented.
    /// </summary>
    internal class DetailsLayout : BetterListViewLayoutItems
    {
        public DetailsLayout(BetterListView listView)
            : base(listView)
        {
        }

        public override bool DirectionVertical
        {
            get
            {
                return true;
            }
        }

        public override bool OrientationVertical
        {
            get
            {
                return true;
            }
        }

        public override int GetSubItemCount(BetterListViewItem item, int columnCount)
        {
            return Math.Max(1, Math.Min(columnCount, item.SubItems.Count));
        }

        protected override void MeasureItemCore(BetterListViewItem item, BetterListViewItemBounds bounds, MeasureContext context)
        {
            Graphics graphics = context.Graphics;
            ReadOnlyCollection<BetterListViewColumnHeader> columns = context.Columns;
            int count = bounds.SubItemBounds.Count;

            // The row is as high as the highest text line, image frame or check box of its cells.
            int contentHeight = context.ReserveCheckBox ? CheckBoxSize.Height : 0;
            for (int index = 0; index < count; index++)
            {
                contentHeight = Math.Max(contentHeight, LineHeight(graphics, item.SubItems[index]));
                contentHeight = Math.Max(contentHeight, GetImageSize(index).MaximumSize.Height);
            }
            int rowHeight = contentHeight + 2 * CellPadding;

            int rowRight = columns.Count != 0 ? GetBounds<BetterListViewColumnHeaderBounds>(columns[columns.Count - 1]).BoundsOuter.Right : Math.Max(context.GroupPadding.Width, 0);
            int indentLeft = context.GroupPadding.Width + OffsetItemX(item.NestingLevel, context.Indent);
            int contentLeft = indentLeft;
            if (context.ReserveExpandButton)
            {
                if (item.ChildItems.Count != 0)
                {
                    int buttonSize = Math.Min(Math.Min(context.Indent, rowHeight), 9);
                    bounds.BoundsExpandButton = new Rectangle(contentLeft + (context.Indent - buttonSize) / 2, (rowHeight - buttonSize) / 2, buttonSize, buttonSize);
                }
                contentLeft += context.Indent;
            }

            for (int index = 0; index < count; index++)
            {
                BetterListViewSubItem subItem = item.SubItems[index];
                BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[index];
                Rectangle column = columns.Count > index ? GetBounds<BetterListViewColumnHeaderBounds>(columns[index]).BoundsOuter : new Rectangle(0, 0, rowRight, 0);
                Rectangle cell = new Rectangle(column.Left, 0, column.Width, rowHeight);
                if (index == 0)
                {
                    Rectangle content = new Rectangle(contentLeft, 0, Math.Max(0, cell.Right - contentLeft), rowHeight);
                    ArrangeCell(subItemBounds, subItem, context, content, content, context.ReserveCheckBox, context.ShowCheckBox, 1);
                }
                else
                {
                    bool checkBox = subItem.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide;
                    ArrangeCell(subItemBounds, subItem, context, cell, cell, checkBox, checkBox, 1);
                }
            }

            Rectangle row = new Rectangle(indentLeft, 0, Math.Max(0, rowRight - indentLeft), rowHeight);
            bounds.BoundsSpacing = new Rectangle(0, 0, Math.Max(rowRight, 1), rowHeight);
            bounds.BoundsOuter = row;
            bounds.BoundsOuterExtended = row;
            bounds.BoundsInner = Deflate(row, CellPadding, CellPadding);
            if (context.FullRowSelect)
            {
                bounds.BoundsSelection = new Rectangle(contentLeft, 0, Math.Max(0, rowRight - contentLeft), rowHeight);
            }
            else
            {
                Rectangle label = LabelBounds(bounds.SubItemBounds[0]);
                bounds.BoundsSelection = new Rectangle(label.Left, 0, label.Width, rowHeight);
            }
        }

        protected override BetterListViewColumnState PlaceItems(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, Point origin)
        {
            // Rows keep the horizontal place of their columns; only the vertical place changes.
            int top = origin.Y;
            int right = 0;
            for (int index = first; index <= last; index++)
            {
                BetterListViewItemBounds bounds = GetBounds<BetterListViewItemBounds>(items[index]);
                MoveTo(bounds, bounds.BoundsSpacing, new Point(bounds.BoundsSpacing.Left, top));
                top += bounds.BoundsSpacing.Height;
                right = Math.Max(right, bounds.BoundsSpacing.Right);
            }
            return new BetterListViewColumnState(1, right, top - origin.Y);
        }
    }

    /// <summary>
    /// The Details layout used to size columns to their content.
    /// </summary>
    internal class DetailsColumnsLayout : DetailsLayout
    {
        public DetailsColumnsLayout(BetterListView listView)
            : base(listView)
        {
        }

        /// <summary>
        /// Space around the rows.
        /// </summary>
        public Padding LayoutPadding
        {
            get
            {
                return Padding.Empty;
            }
        }

        /// <summary>
        /// Width a cell needs to show its whole content (without the indentation).
        /// </summary>
        public int ItemCellAutoSize(Graphics graphics, BetterListViewItem item, ImageList imageList, int columnIndex, bool showHiddenItems, bool checkBoxes, int maximumWidth)
        {
            BetterListViewSubItem subItem = item.SubItems[columnIndex];
            int width = 2 * CellPadding;
            bool checkBox = columnIndex == 0 ? checkBoxes && item.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide : subItem.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide;
            if (checkBox)
            {
                width += CheckBoxSize.Width + ElementSpacing;
            }
            Size frameSize = GetImageSize(columnIndex).MaximumSize;
            if (frameSize.Width > 0 && BetterListViewImageUtil.GetElementImage(subItem, imageList) != null)
            {
                width += frameSize.Width + ElementSpacing;
            }
            width += BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, 0, 1).Width;
            return maximumWidth > 0 ? Math.Min(width, maximumWidth) : width;
        }
    }

    /// <summary>
    /// Items of natural size ([check box] [image] [text]) in cells of the largest item's size.
    /// </summary>
    internal abstract class BetterListViewLayoutItemsFlow : BetterListViewLayoutItems
    {
        protected BetterListViewLayoutItemsFlow(BetterListView listView)
            : base(listView)
        {
        }

        protected override void MeasureItemCore(BetterListViewItem item, BetterListViewItemBounds bounds, MeasureContext context)
        {
            BetterListViewSubItem subItem = item.SubItems[0];
            Graphics graphics = context.Graphics;
            Size frameSize = GetImageSize(0).MaximumSize;
            Size textSize = BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, 0, 1);
            int width = 2 * CellPadding + textSize.Width;
            int contentHeight = LineHeight(graphics, subItem);
            if (context.ReserveCheckBox)
            {
                width += CheckBoxSize.Width + ElementSpacing;
                contentHeight = Math.Max(contentHeight, CheckBoxSize.Height);
            }
            if (frameSize.Width > 0 && frameSize.Height > 0)
            {
                width += frameSize.Width + ElementSpacing;
                contentHeight = Math.Max(contentHeight, frameSize.Height);
            }
            width = Math.Max(width, EmptyTextSize.Width);
            Rectangle outer = new Rectangle(ItemMargin, ItemMargin, width, contentHeight + 2 * CellPadding);
            ArrangeCell(bounds.SubItemBounds[0], subItem, context, outer, outer, context.ReserveCheckBox, context.ShowCheckBox, 1);
            SetItemBounds(bounds, outer);
        }

        protected static void SetItemBounds(BetterListViewItemBounds bounds, Rectangle outer)
        {
            bounds.BoundsSpacing = new Rectangle(0, 0, outer.Width + 2 * ItemMargin, outer.Height + 2 * ItemMargin);
            bounds.BoundsOuter = outer;
            bounds.BoundsOuterExtended = outer;
            bounds.BoundsInner = Deflate(outer, CellPadding, CellPadding);
            bounds.BoundsSelection = LabelBounds(bounds.SubItemBounds[0]);
        }
    }

    /// <summary>
    /// Items in rows of cells, left to right, wrapping at the content width.
    /// </summary>
    internal abstract class BetterListViewLayoutItemsGrid : BetterListViewLayoutItemsFlow
    {
        protected BetterListViewLayoutItemsGrid(BetterListView listView)
            : base(listView)
        {
        }

        public override bool DirectionVertical
        {
            get
            {
                return false;
            }
        }

        public override bool OrientationVertical
        {
            get
            {
                return true;
            }
        }

        protected virtual bool CenterInCell
        {
            get
            {
                return false;
            }
        }

        protected override BetterListViewColumnState PlaceItems(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, Point origin)
        {
            Size cell = GetCellSize(items, first, last);
            int perRow = Math.Max(1, contentSize.Width / cell.Width);
            int count = last - first + 1;
            for (int index = first; index <= last; index++)
            {
                int position = index - first;
                Rectangle bounds = new Rectangle(origin.X + (position % perRow) * cell.Width, origin.Y + (position / perRow) * cell.Height, cell.Width, cell.Height);
                PlaceInCell(GetBounds<BetterListViewItemBounds>(items[index]), bounds, CenterInCell);
            }
            int rows = (count + perRow - 1) / perRow;
            return new BetterListViewColumnState(perRow, Math.Min(count, perRow) * cell.Width, rows * cell.Height);
        }
    }

    /// <summary>
    /// SmallIcon view: small image with the text beside it, in rows.
    /// </summary>
    internal class BetterListViewLayoutItemsSmallIcon : BetterListViewLayoutItemsGrid
    {
        public BetterListViewLayoutItemsSmallIcon(BetterListView listView)
            : base(listView)
        {
        }
    }

    /// <summary>
    /// LargeIcon view: the image above its text (up to two lines), centered, in rows.
    /// </summary>
    internal class BetterListViewLayoutItemsLargeIcon : BetterListViewLayoutItemsGrid
    {
        private const int MinimumItemWidth = 76;

        public BetterListViewLayoutItemsLargeIcon(BetterListView listView)
            : base(listView)
        {
        }

        public override int MaximumTextLines
        {
            get
            {
                return 2;
            }
        }

        public override TextAlignmentHorizontal DefaultTextAlignmentHorizontal
        {
            get
            {
                return TextAlignmentHorizontal.Center;
            }
        }

        protected override bool CenterInCell
        {
            get
            {
                return true;
            }
        }

        protected override void MeasureItemCore(BetterListViewItem item, BetterListViewItemBounds bounds, MeasureContext context)
        {
            BetterListViewSubItem subItem = item.SubItems[0];
            BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[0];
            Graphics graphics = context.Graphics;
            Size frameSize = GetImageSize(0).MaximumSize;
            int width = Math.Max(Math.Max(frameSize.Width + 2 * CellPadding, MinimumItemWidth), ItemWidth);
            Rectangle inner = new Rectangle(ItemMargin + CellPadding, ItemMargin + CellPadding, width - 2 * CellPadding, 0);
            int top = inner.Top;
            if (context.ReserveCheckBox && context.ShowCheckBox)
            {
                subItemBounds.BoundsCheckBox = new Rectangle(inner.Left, top, CheckBoxSize.Width, CheckBoxSize.Height);
            }
            if (frameSize.Width > 0 && frameSize.Height > 0)
            {
                Rectangle frame = new Rectangle(inner.Left + (inner.Width - frameSize.Width) / 2, top, frameSize.Width, frameSize.Height);
                PlaceImage(subItemBounds, subItem, context, frame);
                top = frame.Bottom + ElementSpacing;
            }
            else if (context.ReserveCheckBox)
            {
                top += CheckBoxSize.Height + ElementSpacing;
            }
            int textHeight = Math.Max(BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, inner.Width, MaximumTextLines).Height, LineHeight(graphics, subItem));
            PlaceText(subItemBounds, subItem, graphics, new Rectangle(inner.Left, top, inner.Width, textHeight), MaximumTextLines, DefaultAlignment(subItem));
            int height = Math.Max(top + textHeight + CellPadding - ItemMargin, ItemHeight);
            Rectangle outer = new Rectangle(ItemMargin, ItemMargin, width, height);
            subItemBounds.BoundsCell = outer;
            subItemBounds.BoundsOuter = outer;
            subItemBounds.BoundsSpacing = outer;
            subItemBounds.BoundsOuterExtended = outer;
            subItemBounds.BoundsInner = Deflate(outer, CellPadding, CellPadding);
            SetItemBounds(bounds, outer);
        }
    }

    /// <summary>
    /// Tile view: the image beside the item's text and the texts of its sub-items, one per line.
    /// </summary>
    internal class BetterListViewLayoutItemsTile : BetterListViewLayoutItemsGrid
    {
        public BetterListViewLayoutItemsTile(BetterListView listView)
            : base(listView)
        {
        }

        public override int GetSubItemCount(BetterListViewItem item, int columnCount)
        {
            return Math.Max(1, item.SubItems.Count);
        }

        protected override void MeasureItemCore(BetterListViewItem item, BetterListViewItemBounds bounds, MeasureContext context)
        {
            Graphics graphics = context.Graphics;
            int count = bounds.SubItemBounds.Count;
            Size frameSize = GetImageSize(0).MaximumSize;
            bool hasFrame = frameSize.Width > 0 && frameSize.Height > 0;
            int textLeft = ItemMargin + CellPadding + (context.ReserveCheckBox ? CheckBoxSize.Width + ElementSpacing : 0) + (hasFrame ? frameSize.Width + ElementSpacing : 0);
            int textWidth = 0;
            int textHeight = 0;
            for (int index = 0; index < count; index++)
            {
                BetterListViewSubItem subItem = item.SubItems[index];
                textWidth = Math.Max(textWidth, BetterListViewTextMeasure.MeasureText(graphics, subItem.Text, subItem.Font, 0, 1).Width);
                textHeight += LineHeight(graphics, subItem);
            }
            int width = ItemWidth > 0 ? ItemWidth : textLeft - ItemMargin + textWidth + CellPadding;
            int contentHeight = Math.Max(textHeight, Math.Max(hasFrame ? frameSize.Height : 0, context.ReserveCheckBox ? CheckBoxSize.Height : 0));
            int height = ItemHeight > 0 ? ItemHeight : contentHeight + 2 * CellPadding;
            Rectangle outer = new Rectangle(ItemMargin, ItemMargin, width, height);
            Rectangle inner = Deflate(outer, CellPadding, CellPadding);
            BetterListViewSubItemBounds first = bounds.SubItemBounds[0];
            int left = inner.Left;
            if (context.ReserveCheckBox)
            {
                Rectangle checkBox = CenterVertically(left, CheckBoxSize, inner);
                if (context.ShowCheckBox)
                {
                    first.BoundsCheckBox = checkBox;
                }
                left = checkBox.Right + ElementSpacing;
            }
            if (hasFrame)
            {
                PlaceImage(first, item.SubItems[0], context, CenterVertically(left, frameSize, inner));
            }
            int top = inner.Top + Math.Max(0, (inner.Height - textHeight) / 2);
            int available = Math.Max(0, inner.Right - textLeft);
            for (int index = 0; index < count; index++)
            {
                BetterListViewSubItem subItem = item.SubItems[index];
                BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[index];
                int lineHeight = LineHeight(graphics, subItem);
                if (index > 0 && top + lineHeight > inner.Bottom)
                {
                    // Lines below a fixed tile height are not shown.
                    break;
                }
                Rectangle line = new Rectangle(textLeft, top, available, lineHeight);
                subItemBounds.BoundsCell = index == 0 ? outer : line;
                subItemBounds.BoundsOuter = subItemBounds.BoundsCell;
                subItemBounds.BoundsSpacing = subItemBounds.BoundsCell;
                subItemBounds.BoundsOuterExtended = subItemBounds.BoundsCell;
                subItemBounds.BoundsInner = index == 0 ? inner : line;
                PlaceText(subItemBounds, subItem, graphics, line, 1, TextAlignmentHorizontal.Left);
                top += lineHeight;
            }
            SetItemBounds(bounds, outer);
            Rectangle selection = bounds.BoundsSelection;
            for (int index = 1; index < count; index++)
            {
                Rectangle text = bounds.SubItemBounds[index].BoundsText;
                if (text.Width > 0)
                {
                    text.Inflate(1, 1);
                    selection = Rectangle.Union(selection, text);
                }
            }
            bounds.BoundsSelection = selection;
        }
    }

    /// <summary>
    /// List view: small image with the text beside it, in columns, top to bottom, wrapping at the
    /// content height.
    /// </summary>
    internal class BetterListViewLayoutItemsList : BetterListViewLayoutItemsFlow
    {
        public BetterListViewLayoutItemsList(BetterListView listView)
            : base(listView)
        {
        }

        public override bool DirectionVertical
        {
            get
            {
                return true;
            }
        }

        public override bool OrientationVertical
        {
            get
            {
                return false;
            }
        }

        protected override BetterListViewColumnState PlaceItems(ReadOnlyCollection<BetterListViewItem> items, int first, int last, Size contentSize, Point origin)
        {
            Size cell = GetCellSize(items, first, last);
            int perColumn = Math.Max(1, contentSize.Height / cell.Height);
            int count = last - first + 1;
            for (int index = first; index <= last; index++)
            {
                int position = index - first;
                Rectangle bounds = new Rectangle(origin.X + (position / perColumn) * cell.Width, origin.Y + (position % perColumn) * cell.Height, cell.Width, cell.Height);
                PlaceInCell(GetBounds<BetterListViewItemBounds>(items[index]), bounds, false);
            }
            int columns = (count + perColumn - 1) / perColumn;
            return new BetterListViewColumnState(perColumn, columns * cell.Width, Math.Min(count, perColumn) * cell.Height);
        }
    }
}
