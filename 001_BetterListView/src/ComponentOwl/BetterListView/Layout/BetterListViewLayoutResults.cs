using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Extent of a laid out run of elements: how many elements stand in one row (one column in
    /// horizontal layouts) and the size they take.
    /// </summary>
    internal struct BetterListViewColumnState
    {
        public static readonly BetterListViewColumnState Empty = new BetterListViewColumnState(0, 0, 0);

        private readonly int elementsPerRow;

        public BetterListViewColumnState(int elementsPerRow, int width, int height)
            : this()
        {
            this.elementsPerRow = elementsPerRow;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Number of elements in one row (vertical layouts) or one column (horizontal layouts);
        /// at least 1, as navigation divides by it.
        /// </summary>
        public int ElementsPerRow
        {
            get
            {
                return Math.Max(elementsPerRow, 1);
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }

    /// <summary>
    /// An inclusive range of layout indices shown in the viewport.
    /// </summary>
    internal struct VisibleRange
    {
        public static readonly VisibleRange Empty = new VisibleRange();

        private readonly bool notEmpty;

        public VisibleRange(int first, int last)
            : this(first, last, last - first + 1)
        {
        }

        public VisibleRange(int first, int last, int pageSize)
            : this()
        {
            First = first;
            Last = last;
            PageSize = pageSize;
            notEmpty = true;
        }

        /// <summary>
        /// First index in range; 0 for the empty range.
        /// </summary>
        public int First { get; private set; }

        /// <summary>
        /// Last index in range; -1 for the empty range.
        /// </summary>
        public int Last
        {
            get
            {
                return notEmpty ? last : -1;
            }
            private set
            {
                last = value;
            }
        }

        private int last;

        /// <summary>
        /// Number of elements that fit into one page of the viewport.
        /// </summary>
        public int PageSize { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }
    }

    /// <summary>
    /// The content area found by the overflow passes and which scroll bars it needs.
    /// </summary>
    internal struct BetterListViewColumnLayout
    {
        public static readonly BetterListViewColumnLayout Empty = new BetterListViewColumnLayout();

        private readonly bool notEmpty;

        public BetterListViewColumnLayout(bool widthHeaderExceeded, bool heightHeaderExceeded, bool widthExceeded, bool heightExceeded, Size sizeMaximumContent)
            : this()
        {
            AllowHorizontalHeaderScrollBar = widthHeaderExceeded;
            AllowVerticalHeaderScrollBar = heightHeaderExceeded;
            AllowHorizontalScrollBar = widthExceeded;
            AllowVerticalScrollBar = heightExceeded;
            SizeMaximumContent = sizeMaximumContent;
            notEmpty = true;
        }

        public bool AllowHorizontalHeaderScrollBar { get; private set; }

        public bool AllowVerticalHeaderScrollBar { get; private set; }

        public bool AllowHorizontalScrollBar { get; private set; }

        public bool AllowVerticalScrollBar { get; private set; }

        public Size SizeMaximumContent { get; private set; }

        /// <summary>
        /// Index of the first column scrolled into view; headers scroll by pixels, so it is 0.
        /// </summary>
        public int ScrollIndex
        {
            get
            {
                return 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }
    }

    /// <summary>
    /// What MeasureColumns found for the whole header row.
    /// </summary>
    internal class BetterListViewColumnLayoutResult
    {
        public BetterListViewColumnLayoutResult(int height)
        {
            Height = height;
        }

        /// <summary>
        /// Height of the header row.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Left edge of the next column while the columns are measured in order.
        /// </summary>
        internal int NextLeft { get; set; }

        public bool IsEmpty
        {
            get
            {
                return Height <= 0;
            }
        }
    }

    /// <summary>
    /// What MeasureGroups found for all groups.
    /// </summary>
    internal class BetterListViewGroupLayoutResult
    {
        public BetterListViewGroupLayoutResult(Size contentSize, int headerHeight, bool showExpandButtons)
        {
            ContentSize = contentSize;
            HeaderHeight = headerHeight;
            ShowExpandButtons = showExpandButtons;
        }

        /// <summary>
        /// The size left for the items inside a group.
        /// </summary>
        public Size ContentSize { get; private set; }

        public int HeaderHeight { get; private set; }

        public bool ShowExpandButtons { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return HeaderHeight <= 0;
            }
        }
    }

    /// <summary>
    /// What MeasureItems found for the items measured in one pass; kept for the items measured
    /// later while scrolling.
    /// </summary>
    internal struct BetterListViewItemLayoutResult
    {
        public static readonly BetterListViewItemLayoutResult Empty = new BetterListViewItemLayoutResult();

        private readonly bool notEmpty;

        public BetterListViewItemLayoutResult(int indent)
            : this()
        {
            Indent = indent;
            notEmpty = true;
        }

        /// <summary>
        /// Indentation of one nesting level, in pixels.
        /// </summary>
        public int Indent { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }
    }

    /// <summary>
    /// The image frame of a layout: images are fitted into MaximumSize. A frame is fixed when it
    /// does not follow the images (minimum and maximum are equal).
    /// </summary>
    internal class BetterListViewImageSize
    {
        public BetterListViewImageSize(Size minimumSize, Size maximumSize)
        {
            MinimumSize = minimumSize;
            MaximumSize = maximumSize;
        }

        public Size MinimumSize { get; private set; }

        public Size MaximumSize { get; private set; }

        public bool IsFixed
        {
            get
            {
                return MinimumSize == MaximumSize;
            }
        }

        /// <summary>
        /// Places an image of the given size into the frame, shrunk to fit with its aspect ratio
        /// kept. The horizontal alignment is read from the column of horizontalAlignment and the
        /// vertical one from the row of verticalAlignment.
        /// </summary>
        public static Rectangle CreateImageBounds(Rectangle frame, Size imageSize, ContentAlignment horizontalAlignment, ContentAlignment verticalAlignment)
        {
            if (frame.Width <= 0 || frame.Height <= 0 || imageSize.Width <= 0 || imageSize.Height <= 0)
            {
                return Rectangle.Empty;
            }
            int width = imageSize.Width;
            int height = imageSize.Height;
            if (width > frame.Width || height > frame.Height)
            {
                double scale = Math.Min((double)frame.Width / width, (double)frame.Height / height);
                width = Math.Max(1, (int)(width * scale));
                height = Math.Max(1, (int)(height * scale));
            }
            int x;
            switch (horizontalAlignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = frame.Left + (frame.Width - width) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = frame.Right - width;
                    break;
                default:
                    x = frame.Left;
                    break;
            }
            int y;
            switch (verticalAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = frame.Top;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = frame.Bottom - height;
                    break;
                default:
                    y = frame.Top + (frame.Height - height) / 2;
                    break;
            }
            return new Rectangle(x, y, width, height);
        }
    }

    /// <summary>
    /// Text measuring shared by the layouts and the painter (TextRenderer, as the painter draws).
    /// </summary>
    internal static class BetterListViewTextMeasure
    {
        internal const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;

        /// <summary>
        /// Height of the given number of text lines in the font.
        /// </summary>
        public static int GetTextHeight(Graphics graphics, Font font, int lines)
        {
            int lineHeight = graphics != null ? TextRenderer.MeasureText(graphics, "Wg", font, Size.Empty, Flags).Height : font.Height;
            return lineHeight * Math.Max(lines, 1);
        }

        /// <summary>
        /// Size of a text on one line, or wrapped within the width to at most the given number
        /// of lines.
        /// </summary>
        internal static Size MeasureText(Graphics graphics, string text, Font font, int maximumWidth, int maximumLines)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Size.Empty;
            }
            if (maximumLines <= 1 || maximumWidth <= 0)
            {
                return Measure(graphics, text, font, Size.Empty, Flags | TextFormatFlags.SingleLine);
            }
            Size size = MeasureTextWrapped(graphics, text, font, maximumWidth);
            return new Size(Math.Min(size.Width, maximumWidth), Math.Min(size.Height, GetTextHeight(graphics, font, maximumLines)));
        }

        /// <summary>
        /// Size of a text wrapped within the width, with no limit of lines.
        /// </summary>
        internal static Size MeasureTextWrapped(Graphics graphics, string text, Font font, int width)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Size.Empty;
            }
            return Measure(graphics, text, font, new Size(Math.Max(width, 1), int.MaxValue), Flags | TextFormatFlags.WordBreak);
        }

        private static Size Measure(Graphics graphics, string text, Font font, Size proposedSize, TextFormatFlags flags)
        {
            return graphics != null ? TextRenderer.MeasureText(graphics, text, font, proposedSize, flags) : TextRenderer.MeasureText(text, font, proposedSize, flags);
        }
    }
}
