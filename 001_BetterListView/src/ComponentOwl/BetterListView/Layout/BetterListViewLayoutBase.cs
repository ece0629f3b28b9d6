using System;
using System.Collections;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Common base of the column, group and item layouts. Every layout belongs to one control and
    /// keeps its elements' bounds in content coordinates.
    /// </summary>
    internal abstract class BetterListViewLayoutBase
    {
        /// <summary>
        /// Space between a check box, an image and a text placed side by side.
        /// </summary>
        protected const int ElementSpacing = 3;

        /// <summary>
        /// Size of a check box glyph.
        /// </summary>
        protected static readonly Size CheckBoxSize = new Size(13, 13);

        protected BetterListViewLayoutBase(BetterListView listView)
        {
            ListView = listView;
        }

        protected BetterListView ListView { get; private set; }

        /// <summary>
        /// Tells the control that a property of this layout changed.
        /// </summary>
        protected void OnPropertyChanged(LayoutPropertyKind layoutPropertyKind)
        {
            ListView.OnLayoutPropertyChanged(this, layoutPropertyKind);
        }

        protected static T GetBounds<T>(object element) where T : BetterListViewElementBounds
        {
            return (T)((IBetterListViewLayoutElementDisplayable)element).LayoutBounds;
        }

        /// <summary>
        /// The elements whose whole slot (BoundsSpacing), shifted by the origin, meets the content
        /// bounds.
        /// </summary>
        protected static VisibleRange GetVisibleRange<T>(IList elements, Rectangle contentBounds, Point origin) where T : BetterListViewElementBounds
        {
            int firstVisible = -1;
            int lastVisible = -1;
            for (int index = 0; index < elements.Count; index++)
            {
                Rectangle bounds = GetBounds<T>(elements[index]).BoundsSpacing;
                bounds.Offset(origin);
                if (bounds.IntersectsWith(contentBounds))
                {
                    if (firstVisible == -1)
                    {
                        firstVisible = index;
                    }
                    lastVisible = index;
                }
            }
            return firstVisible == -1 ? VisibleRange.Empty : new VisibleRange(firstVisible, lastVisible);
        }

        /// <summary>
        /// Moves the bounds so that the given rectangle of them starts at the location.
        /// </summary>
        protected static void MoveTo(BetterListViewElementBounds bounds, Rectangle anchor, Point location)
        {
            Point offset = new Point(location.X - anchor.X, location.Y - anchor.Y);
            if (offset.X != 0 || offset.Y != 0)
            {
                bounds.Offset(offset);
            }
        }

        /// <summary>
        /// A rectangle of the given size centered vertically in the row, at the given left edge.
        /// </summary>
        protected static Rectangle CenterVertically(int left, Size size, Rectangle row)
        {
            return new Rectangle(left, row.Top + (row.Height - size.Height) / 2, size.Width, size.Height);
        }

        protected static Rectangle Deflate(Rectangle rectangle, int horizontal, int vertical)
        {
            return new Rectangle(rectangle.Left + horizontal, rectangle.Top + vertical, Math.Max(0, rectangle.Width - 2 * horizontal), Math.Max(0, rectangle.Height - 2 * vertical));
        }
    }
}
