using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Lays out the column headers in one row, left to right, each as wide as its column:
    /// [image] [text] [sort glyph] within the header's padding.
    /// </summary>
    internal class BetterListViewLayoutColumns : BetterListViewLayoutBase
    {
        private const int PaddingHorizontal = 4;
        private const int PaddingVertical = 3;
        private const int BorderHalfWidth = 3;
        private const int SortGlyphWidth = 9;

        public BetterListViewLayoutColumns(BetterListView listView)
            : base(listView)
        {
            AutoSizeImages = true;
            AutoSizeText = true;
            ImageSize = new BetterListViewImageSize(Size.Empty, Size.Empty);
            MaximumTextLines = 1;
        }

        /// <summary>
        /// Whether the image frame follows the largest column header image.
        /// </summary>
        public bool AutoSizeImages { get; private set; }

        /// <summary>
        /// Whether the header height follows the largest column header font.
        /// </summary>
        public bool AutoSizeText { get; private set; }

        public BetterListViewImageSize ImageSize { get; set; }

        /// <summary>
        /// Height of one text line of the headers.
        /// </summary>
        public int MinimumTextHeight { get; set; }

        public int MaximumTextLines { get; private set; }

        /// <summary>
        /// Finds the height of the header row; the result is empty without columns.
        /// </summary>
        public BetterListViewColumnLayoutResult MeasureColumns(ReadOnlyCollection<BetterListViewColumnHeader> columns, Graphics graphics, BetterListViewSortList sortList, ImageList imageList, bool ignoreWidth)
        {
            if (columns.Count == 0)
            {
                return new BetterListViewColumnLayoutResult(0);
            }
            int textHeight = MinimumTextHeight * MaximumTextLines;
            if (textHeight == 0)
            {
                foreach (BetterListViewColumnHeader column in columns)
                {
                    textHeight = Math.Max(textHeight, BetterListViewTextMeasure.GetTextHeight(graphics, column.Font, MaximumTextLines));
                }
            }
            int contentHeight = Math.Max(Math.Max(textHeight, ImageSize.MaximumSize.Height), SortGlyphWidth);
            return new BetterListViewColumnLayoutResult(contentHeight + 2 * PaddingVertical);
        }

        /// <summary>
        /// Lays out one column header right of the previously measured one.
        /// </summary>
        public void MeasureColumn(BetterListViewColumnHeader column, Graphics graphics, ImageList imageList, BetterListViewSortList sortList, BetterListViewColumnLayoutResult result)
        {
            BetterListViewColumnHeaderBounds bounds = GetBounds<BetterListViewColumnHeaderBounds>(column);
            bool sorted = sortList.Contains(column.Index) && column.SortOrder != BetterListViewSortOrder.None;
            int width = Math.Max(column.Width, 0);
            ArrangeColumn(bounds, column, graphics, imageList, new Rectangle(result.NextLeft, 0, width, result.Height), sorted);
            result.NextLeft += width;
        }

        /// <summary>
        /// Places the columns first..last side by side, starting at the right edge of the column
        /// before first.
        /// </summary>
        public void PlaceColumns(ReadOnlyCollection<BetterListViewColumnHeader> columns, int first, int last)
        {
            int left = first > 0 ? GetBounds<BetterListViewColumnHeaderBounds>(columns[first - 1]).BoundsOuter.Right : 0;
            for (int index = first; index <= last; index++)
            {
                BetterListViewColumnHeaderBounds bounds = GetBounds<BetterListViewColumnHeaderBounds>(columns[index]);
                MoveTo(bounds, bounds.BoundsOuter, new Point(left, 0));
                left += bounds.BoundsOuter.Width;
            }
        }

        /// <summary>
        /// Extent of the header row over the columns first..last.
        /// </summary>
        public BetterListViewColumnState GetColumnState(ReadOnlyCollection<BetterListViewColumnHeader> columns, int first, int last, int scrollIndex)
        {
            Rectangle firstBounds = GetBounds<BetterListViewColumnHeaderBounds>(columns[first]).BoundsOuter;
            Rectangle lastBounds = GetBounds<BetterListViewColumnHeaderBounds>(columns[last]).BoundsOuter;
            return new BetterListViewColumnState(last - first + 1, lastBounds.Right - firstBounds.Left, firstBounds.Height);
        }

        /// <summary>
        /// Whether the columns are wider (or the header taller) than the given content size.
        /// </summary>
        public void CheckOverflows(ReadOnlyCollection<BetterListViewColumnHeader> columns, Size size, ref bool widthExceeded, ref bool heightExceeded)
        {
            int width = 0;
            foreach (BetterListViewColumnHeader column in columns)
            {
                width += Math.Max(column.Width, 0);
            }
            widthExceeded = width > size.Width;
            heightExceeded = false;
        }

        /// <summary>
        /// Width the column needs to show its whole header.
        /// </summary>
        public int ColumnHeaderAutoSize(BetterListViewColumnHeader column, Graphics graphics, ImageList imageList, bool sorted)
        {
            int width = 2 * PaddingHorizontal;
            if (ImageSize.MaximumSize.Width > 0 && BetterListViewImageUtil.GetElementImage(column, imageList) != null)
            {
                width += ImageSize.MaximumSize.Width + ElementSpacing;
            }
            width += BetterListViewTextMeasure.MeasureText(graphics, column.Text, column.Font, 0, 1).Width;
            if (sorted)
            {
                width += ElementSpacing + SortGlyphWidth;
            }
            return width;
        }

        /// <summary>
        /// The columns whose headers lie within the header area, with the headers shifted by the
        /// given offset.
        /// </summary>
        public VisibleRange GetVisibleRange(ReadOnlyCollection<BetterListViewColumnHeader> columns, Rectangle headerBounds, Point offset, int first, int last)
        {
            int firstVisible = -1;
            int lastVisible = -1;
            for (int index = 0; index < columns.Count; index++)
            {
                Rectangle bounds = GetBounds<BetterListViewColumnHeaderBounds>(columns[index]).BoundsOuter;
                int left = bounds.Left + offset.X;
                int right = bounds.Right + offset.X;
                if (left < headerBounds.Right && right >= headerBounds.Left)
                {
                    if (firstVisible == -1)
                    {
                        firstVisible = index;
                    }
                    lastVisible = index;
                }
            }
            return firstVisible == -1 || headerBounds.Height <= 0 ? VisibleRange.Empty : new VisibleRange(firstVisible, lastVisible);
        }

        private void ArrangeColumn(BetterListViewColumnHeaderBounds bounds, BetterListViewColumnHeader column, Graphics graphics, ImageList imageList, Rectangle outer, bool sorted)
        {
            bounds.Reset();
            bounds.BoundsSpacing = outer;
            bounds.BoundsOuter = outer;
            bounds.BoundsOuterExtended = outer;
            bounds.BoundsBorder = new Rectangle(outer.Right - BorderHalfWidth, outer.Top, 2 * BorderHalfWidth, outer.Height);
            Rectangle inner = Deflate(outer, PaddingHorizontal, PaddingVertical);
            bounds.BoundsInner = inner;
            int left = inner.Left;
            int right = inner.Right;
            if (sorted && inner.Width >= SortGlyphWidth)
            {
                bounds.BoundsSortGlyph = new Rectangle(right - SortGlyphWidth, inner.Top, SortGlyphWidth, inner.Height);
                right -= SortGlyphWidth + ElementSpacing;
            }
            // Only a header with an image reserves the image frame.
            Size frameSize = ImageSize.MaximumSize;
            Image image = BetterListViewImageUtil.GetElementImage(column, imageList);
            if (image != null && frameSize.Width > 0 && frameSize.Height > 0 && right > left)
            {
                Rectangle frame = CenterVertically(left, new Size(Math.Min(frameSize.Width, right - left), frameSize.Height), inner);
                bounds.BoundsImageFrame = frame;
                bounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(frame, image.Size, column.AlignHorizontalImage, column.AlignVerticalImage);
                left = frame.Right + ElementSpacing;
            }
            Size textSize = BetterListViewTextMeasure.MeasureText(graphics, column.Text, column.Font, 0, 1);
            int available = Math.Max(0, right - left);
            if (textSize.Width > 0 && available > 0)
            {
                bounds.BoundsText = CenterVertically(left, new Size(Math.Min(textSize.Width, available), Math.Min(textSize.Height, inner.Height)), inner);
            }
            bounds.IsTextShrunk = textSize.Width > available;
        }
    }
}
