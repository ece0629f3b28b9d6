using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Lays out the groups: each group is its header ([expand button] [image] [text]) followed
    /// by its items, laid out by the item layout within the group's padding.
    /// </summary>
    internal abstract class BetterListViewLayoutGroups : BetterListViewLayoutBase
    {
        private const int HeaderPaddingHorizontal = 4;
        private const int HeaderPaddingVertical = 3;
        private const int ExpandButtonSize = 11;

        private int headerHeight;

        protected BetterListViewLayoutGroups(BetterListView listView)
            : base(listView)
        {
            AutoSizeImages = true;
            AutoSizeText = true;
            ImageSize = new BetterListViewImageSize(Size.Empty, Size.Empty);
            LayoutPadding = new Padding(8, 2, 0, 6);
        }

        /// <summary>
        /// Whether groups are stacked top to bottom (otherwise side by side).
        /// </summary>
        public abstract bool OrientationVertical { get; }

        /// <summary>
        /// Whether groups can be collapsed with their expand buttons.
        /// </summary>
        public abstract bool AllowsExpandableGroups { get; }

        public bool AutoSizeImages { get; private set; }

        public bool AutoSizeText { get; private set; }

        public BetterListViewImageSize ImageSize { get; set; }

        /// <summary>
        /// Height of one text line of the headers.
        /// </summary>
        public int MinimumTextHeight { get; set; }

        /// <summary>
        /// Space between a group's header and its items and around the items.
        /// </summary>
        public Padding LayoutPadding { get; private set; }

        public TextAlignmentHorizontal DefaultTextAlignmentHorizontal
        {
            get
            {
                return TextAlignmentHorizontal.Left;
            }
        }

        public TextAlignmentHorizontal DefaultImageAlignmentHorizontal
        {
            get
            {
                return TextAlignmentHorizontal.Left;
            }
        }

        /// <summary>
        /// Finds the header height and the size left for the items of a group.
        /// </summary>
        public BetterListViewGroupLayoutResult MeasureGroups(ReadOnlyCollection<BetterListViewGroup> groups, Graphics graphics, Size viewportSize, bool showExpandButtons)
        {
            if (groups.Count == 0)
            {
                headerHeight = 0;
                return new BetterListViewGroupLayoutResult(Size.Empty, 0, false);
            }
            int textHeight = MinimumTextHeight;
            if (textHeight == 0)
            {
                foreach (BetterListViewGroup group in groups)
                {
                    textHeight = Math.Max(textHeight, BetterListViewTextMeasure.GetTextHeight(graphics, group.Font, 1));
                }
            }
            headerHeight = Math.Max(Math.Max(textHeight, ImageSize.MaximumSize.Height), ExpandButtonSize) + 2 * HeaderPaddingVertical;
            Size contentSize = OrientationVertical
                ? new Size(Math.Max(0, viewportSize.Width - LayoutPadding.Horizontal), viewportSize.Height)
                : new Size(viewportSize.Width, Math.Max(0, viewportSize.Height - headerHeight - LayoutPadding.Vertical));
            return new BetterListViewGroupLayoutResult(contentSize, headerHeight, showExpandButtons && AllowsExpandableGroups);
        }

        /// <summary>
        /// Lays out the header of one group at the content origin; LayoutGroups moves it.
        /// </summary>
        public void MeasureGroup(BetterListViewGroup group, Graphics graphics, BetterListViewGroupLayoutResult result, ImageList imageList, bool showHeader)
        {
            BetterListViewGroupBounds bounds = GetBounds<BetterListViewGroupBounds>(group);
            int height = showHeader ? result.HeaderHeight : 0;
            int width = OrientationVertical ? result.ContentSize.Width + LayoutPadding.Horizontal : 0;
            ArrangeHeader(bounds, group, graphics, imageList, width, height, result.ShowExpandButtons && group.AllowShowExpandButton);
        }

        /// <summary>
        /// Lays out the headers again for the final content size.
        /// </summary>
        public void UpdateGroups(ReadOnlyCollection<BetterListViewGroup> groups, Size contentSize, Graphics graphics, ImageList imageList, bool showExpandButtons, BetterListViewGroup groupWithoutHeader)
        {
            foreach (BetterListViewGroup group in groups)
            {
                BetterListViewGroupBounds bounds = GetBounds<BetterListViewGroupBounds>(group);
                int height = ReferenceEquals(group, groupWithoutHeader) ? 0 : headerHeight;
                int width = OrientationVertical ? contentSize.Width : 0;
                Point location = bounds.BoundsOuter.Location;
                ArrangeHeader(bounds, group, graphics, imageList, width, height, showExpandButtons && AllowsExpandableGroups && group.AllowShowExpandButton);
                MoveTo(bounds, bounds.BoundsOuter, location);
            }
        }

        /// <summary>
        /// Places the groups first..last with their items and returns their extent.
        /// </summary>
        public BetterListViewColumnState LayoutGroups(ReadOnlyCollection<BetterListViewGroup> groups, int first, int last, Size contentSize)
        {
            return Layout(groups, ListView.ItemsView, ListView.CurrentLayoutItems, first, last, contentSize);
        }

        /// <summary>
        /// Whether the groups with their items need more than the given content size.
        /// </summary>
        public void CheckOverflows(ReadOnlyCollection<BetterListViewGroup> groups, ReadOnlyCollection<BetterListViewItem> items, BetterListViewLayoutItems layoutItems, Size contentSize, ref bool widthExceeded, ref bool heightExceeded)
        {
            if (groups.Count == 0)
            {
                widthExceeded = false;
                heightExceeded = false;
                return;
            }
            BetterListViewColumnState state = Layout(groups, items, layoutItems, 0, groups.Count - 1, contentSize);
            widthExceeded = state.Width > contentSize.Width;
            heightExceeded = state.Height > contentSize.Height;
        }

        /// <summary>
        /// Places all groups with their items in the content size and returns the whole range.
        /// </summary>
        public VisibleRange PlaceGroups(ReadOnlyCollection<BetterListViewGroup> groups, ReadOnlyCollection<BetterListViewItem> items, BetterListViewColumnHeaderBounds firstColumnBounds, Size contentSize, BetterListViewLayoutItems layoutItems)
        {
            Layout(groups, items, layoutItems, 0, groups.Count - 1, contentSize);
            return new VisibleRange(0, groups.Count - 1);
        }

        /// <summary>
        /// The groups shown within the content bounds, with the groups shifted by the origin.
        /// </summary>
        public VisibleRange GetVisibleRange(ReadOnlyCollection<BetterListViewGroup> groups, Rectangle contentBounds, Point origin, int first, int last)
        {
            return GetVisibleRange<BetterListViewGroupBounds>(groups, contentBounds, origin);
        }

        /// <summary>
        /// The group among first..last whose header contains the point (content coordinates).
        /// </summary>
        public BetterListViewGroup FindGroup(ReadOnlyCollection<BetterListViewGroup> groups, Point point, int first, int last, bool headerOnly)
        {
            for (int index = Math.Max(first, 0); index <= last && index < groups.Count; index++)
            {
                if (GetBounds<BetterListViewGroupBounds>(groups[index]).BoundsSelection.Contains(point))
                {
                    return groups[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The group whose area contains the point, or else the nearest one (content coordinates).
        /// </summary>
        public BetterListViewGroup FindNearestGroup(ReadOnlyCollection<BetterListViewGroup> groups, Point point, bool nearest)
        {
            BetterListViewGroup found = null;
            long bestDistance = long.MaxValue;
            foreach (BetterListViewGroup group in groups)
            {
                long distance = Distance(GetBounds<BetterListViewGroupBounds>(group).BoundsSpacing, point);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    found = group;
                }
            }
            return found;
        }

        /// <summary>
        /// The group to move to from the group at currentIndex, within first..last.
        /// </summary>
        public BetterListViewGroup GetAdjacentGroup(ReadOnlyCollection<BetterListViewGroup> groups, int currentIndex, int groupsPerRow, int pageSize, int first, int last, BetterListViewTargetElement target)
        {
            int index = BetterListViewLayoutItems.GetTargetIndex(currentIndex, OrientationVertical ? Math.Max(groupsPerRow, 1) : 1, OrientationVertical ? 1 : Math.Max(groupsPerRow, 1), pageSize, first, last, target);
            return index >= first && index <= last && index >= 0 && index < groups.Count ? groups[index] : null;
        }

        /// <summary>
        /// What a change of the content size requires of the groups.
        /// </summary>
        public BetterListViewInvalidationInfo GetInvalidationInfo(BetterListViewInvalidationInfo itemsInvalidationInfo)
        {
            return new BetterListViewInvalidationInfo(BetterListViewInvalidationLevel.Layout, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw, Rectangle.Empty);
        }

        /// <summary>
        /// Indentation of the group's items from its left edge.
        /// </summary>
        public int HorizontalPadding(BetterListViewGroup group)
        {
            return LayoutPadding.Left;
        }

        private BetterListViewColumnState Layout(ReadOnlyCollection<BetterListViewGroup> groups, ReadOnlyCollection<BetterListViewItem> items, BetterListViewLayoutItems layoutItems, int first, int last, Size contentSize)
        {
            int position = 0;
            if (first > 0)
            {
                Rectangle previous = GetBounds<BetterListViewGroupBounds>(groups[first - 1]).BoundsSpacing;
                position = OrientationVertical ? previous.Bottom : previous.Right;
            }
            int extent = 0;
            for (int index = first; index <= last; index++)
            {
                BetterListViewGroup group = groups[index];
                BetterListViewGroupBounds bounds = GetBounds<BetterListViewGroupBounds>(group);
                Point location = OrientationVertical ? new Point(0, position) : new Point(position, 0);
                MoveTo(bounds, bounds.BoundsOuter, location);
                int header = bounds.BoundsOuter.Height;
                BetterListViewColumnState itemsState = new BetterListViewColumnState(1, 0, 0);
                bool hasItems = group.IsExpanded && group.FirstLayoutIndex != -1 && group.LastLayoutIndex >= group.FirstLayoutIndex;
                if (hasItems)
                {
                    Point itemsOrigin = new Point(location.X + LayoutPadding.Left, location.Y + header + LayoutPadding.Top);
                    Size itemsSize = OrientationVertical
                        ? new Size(Math.Max(0, contentSize.Width - LayoutPadding.Horizontal), contentSize.Height)
                        : new Size(contentSize.Width, Math.Max(0, contentSize.Height - header - LayoutPadding.Vertical));
                    itemsState = layoutItems.LayoutItems(items, group.FirstLayoutIndex, group.LastLayoutIndex, itemsSize, itemsOrigin);
                }
                group.BoundsCache = itemsState;
                int width;
                int height;
                if (OrientationVertical)
                {
                    width = Math.Max(contentSize.Width, itemsState.Width + LayoutPadding.Horizontal);
                    height = header + (hasItems ? itemsState.Height + LayoutPadding.Vertical : 0);
                }
                else
                {
                    width = Math.Max(bounds.BoundsOuter.Width, itemsState.Width + LayoutPadding.Horizontal);
                    height = Math.Max(contentSize.Height, header + (hasItems ? itemsState.Height + LayoutPadding.Vertical : 0));
                    SetHeaderWidth(bounds, width);
                }
                bounds.BoundsSpacing = new Rectangle(location, new Size(width, height));
                if (OrientationVertical)
                {
                    position += height;
                    extent = Math.Max(extent, width);
                }
                else
                {
                    position += width;
                    extent = Math.Max(extent, height);
                }
            }
            int count = last - first + 1;
            return OrientationVertical
                ? new BetterListViewColumnState(1, extent, position)
                : new BetterListViewColumnState(Math.Max(count, 1), position, extent);
        }

        private void ArrangeHeader(BetterListViewGroupBounds bounds, BetterListViewGroup group, Graphics graphics, ImageList imageList, int width, int height, bool showExpandButton)
        {
            bounds.Reset();
            if (height <= 0)
            {
                // A group without a header still has a place; its rectangles are only empty.
                bounds.BoundsOuter = new Rectangle(0, 0, width, 0);
                bounds.BoundsOuterExtended = bounds.BoundsOuter;
                return;
            }
            Size textSize = BetterListViewTextMeasure.MeasureText(graphics, group.Header, group.Font, 0, 1);
            // Only a header with an image reserves the image frame.
            Size frameSize = ImageSize.MaximumSize;
            Image image = BetterListViewImageUtil.GetElementImage(group, imageList);
            bool hasImage = image != null && frameSize.Width > 0 && frameSize.Height > 0;
            if (width <= 0)
            {
                // Side by side groups take the width of their header's content.
                width = 2 * HeaderPaddingHorizontal + textSize.Width + (showExpandButton ? ExpandButtonSize + ElementSpacing : 0) + (hasImage ? frameSize.Width + ElementSpacing : 0);
            }
            Rectangle outer = new Rectangle(0, 0, width, height);
            bounds.BoundsOuter = outer;
            bounds.BoundsOuterExtended = outer;
            bounds.BoundsSelection = outer;
            bounds.BoundsSpacing = outer;
            Rectangle inner = Deflate(outer, HeaderPaddingHorizontal, HeaderPaddingVertical);
            bounds.BoundsInner = inner;
            int left = inner.Left;
            if (showExpandButton)
            {
                bounds.BoundsExpandButton = CenterVertically(left, new Size(ExpandButtonSize, ExpandButtonSize), inner);
                left += ExpandButtonSize + ElementSpacing;
            }
            if (hasImage)
            {
                Rectangle frame = CenterVertically(left, frameSize, inner);
                bounds.BoundsImageFrame = frame;
                bounds.BoundsImage = BetterListViewImageSize.CreateImageBounds(frame, image.Size, group.HeaderAlignmentHorizontalImage, group.HeaderAlignmentVerticalImage);
                left = frame.Right + ElementSpacing;
            }
            int available = Math.Max(0, inner.Right - left);
            if (textSize.Width > 0 && available > 0)
            {
                bounds.BoundsText = CenterVertically(left, new Size(Math.Min(textSize.Width, available), Math.Min(textSize.Height, inner.Height)), inner);
            }
            bounds.IsTextShrunk = textSize.Width > available;
        }

        private static void SetHeaderWidth(BetterListViewGroupBounds bounds, int width)
        {
            if (bounds.BoundsOuter.Height <= 0)
            {
                return;
            }
            Rectangle outer = new Rectangle(bounds.BoundsOuter.Location, new Size(width, bounds.BoundsOuter.Height));
            bounds.BoundsOuter = outer;
            bounds.BoundsOuterExtended = outer;
            bounds.BoundsSelection = outer;
            bounds.BoundsInner = Deflate(outer, HeaderPaddingHorizontal, HeaderPaddingVertical);
        }

        /// <summary>
        /// Squared distance from the point to the rectangle (0 inside).
        /// </summary>
        internal static long Distance(Rectangle bounds, Point point)
        {
            long dx = point.X < bounds.Left ? bounds.Left - point.X : (point.X >= bounds.Right ? point.X - bounds.Right + 1 : 0);
            long dy = point.Y < bounds.Top ? bounds.Top - point.Y : (point.Y >= bounds.Bottom ? point.Y - bounds.Bottom + 1 : 0);
            return dx * dx + dy * dy;
        }
    }

    /// <summary>
    /// Groups side by side, left to right (List view).
    /// </summary>
    internal class BetterListViewLayoutGroupsHorizontal : BetterListViewLayoutGroups
    {
        public BetterListViewLayoutGroupsHorizontal(BetterListView listView)
            : base(listView)
        {
        }

        public override bool OrientationVertical
        {
            get
            {
                return false;
            }
        }

        public override bool AllowsExpandableGroups
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Groups stacked top to bottom, each header as wide as the content.
    /// </summary>
    internal class BetterListViewLayoutGroupsVertical : BetterListViewLayoutGroups
    {
        public BetterListViewLayoutGroupsVertical(BetterListView listView)
            : base(listView)
        {
        }

        public override bool OrientationVertical
        {
            get
            {
                return true;
            }
        }

        public override bool AllowsExpandableGroups
        {
            get
            {
                return true;
            }
        }
    }
}
