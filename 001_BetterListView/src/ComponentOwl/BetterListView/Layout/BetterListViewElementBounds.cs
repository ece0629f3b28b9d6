using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Bounds shared by every laid out element. Layout bounds are kept in content coordinates;
    /// callers clone them and shift the clone with Offset before drawing or hit testing.
    /// </summary>
    public abstract class BetterListViewElementBounds : ICloneable
    {
        /// <summary>
        /// The whole slot of the element, spacing included.
        /// </summary>
        public Rectangle BoundsSpacing { get; set; }

        /// <summary>
        /// The element's own area.
        /// </summary>
        public Rectangle BoundsOuter { get; set; }

        /// <summary>
        /// The element's area widened to everything drawn for it (a whole row in Details view).
        /// </summary>
        public Rectangle BoundsOuterExtended { get; set; }

        /// <summary>
        /// The element's area within its padding.
        /// </summary>
        public Rectangle BoundsInner { get; set; }

        /// <summary>
        /// Moves every rectangle by the given offset.
        /// </summary>
        public virtual void Offset(Point offset)
        {
            BoundsSpacing = Move(BoundsSpacing, offset);
            BoundsOuter = Move(BoundsOuter, offset);
            BoundsOuterExtended = Move(BoundsOuterExtended, offset);
            BoundsInner = Move(BoundsInner, offset);
        }

        /// <summary>
        /// Sets every rectangle to empty.
        /// </summary>
        public virtual void Reset()
        {
            BoundsSpacing = Rectangle.Empty;
            BoundsOuter = Rectangle.Empty;
            BoundsOuterExtended = Rectangle.Empty;
            BoundsInner = Rectangle.Empty;
        }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Offsets a rectangle; empty rectangles (nothing laid out there) stay empty.
        /// </summary>
        internal static Rectangle Move(Rectangle rectangle, Point offset)
        {
            if (rectangle.IsEmpty)
            {
                return rectangle;
            }
            rectangle.Offset(offset);
            return rectangle;
        }
    }

    /// <summary>
    /// Bounds of an element drawn with an image and a text (column header, group, sub-item).
    /// </summary>
    public abstract class BetterListViewTextElementBounds : BetterListViewElementBounds
    {
        /// <summary>
        /// The space reserved for the image.
        /// </summary>
        public Rectangle BoundsImageFrame { get; set; }

        /// <summary>
        /// The image itself, aligned within BoundsImageFrame.
        /// </summary>
        public Rectangle BoundsImage { get; set; }

        public Rectangle BoundsText { get; set; }

        /// <summary>
        /// Whether the text does not fit into BoundsText.
        /// </summary>
        public bool IsTextShrunk { get; set; }

        public override void Offset(Point offset)
        {
            base.Offset(offset);
            BoundsImageFrame = Move(BoundsImageFrame, offset);
            BoundsImage = Move(BoundsImage, offset);
            BoundsText = Move(BoundsText, offset);
        }

        public override void Reset()
        {
            base.Reset();
            BoundsImageFrame = Rectangle.Empty;
            BoundsImage = Rectangle.Empty;
            BoundsText = Rectangle.Empty;
            IsTextShrunk = false;
        }
    }

    /// <summary>
    /// Bounds of a column header, in header coordinates.
    /// </summary>
    public class BetterListViewColumnHeaderBounds : BetterListViewTextElementBounds
    {
        /// <summary>
        /// The resize strip around the header's right edge.
        /// </summary>
        public Rectangle BoundsBorder { get; set; }

        public Rectangle BoundsSortGlyph { get; set; }

        public override void Offset(Point offset)
        {
            base.Offset(offset);
            BoundsBorder = Move(BoundsBorder, offset);
            BoundsSortGlyph = Move(BoundsSortGlyph, offset);
        }

        public override void Reset()
        {
            base.Reset();
            BoundsBorder = Rectangle.Empty;
            BoundsSortGlyph = Rectangle.Empty;
        }
    }

    /// <summary>
    /// Bounds of a group: BoundsOuter and BoundsSelection are the header, BoundsSpacing the whole
    /// group with its items.
    /// </summary>
    public class BetterListViewGroupBounds : BetterListViewTextElementBounds
    {
        public Rectangle BoundsSelection { get; set; }

        public Rectangle BoundsExpandButton { get; set; }

        public override void Offset(Point offset)
        {
            base.Offset(offset);
            BoundsSelection = Move(BoundsSelection, offset);
            BoundsExpandButton = Move(BoundsExpandButton, offset);
        }

        public override void Reset()
        {
            base.Reset();
            BoundsSelection = Rectangle.Empty;
            BoundsExpandButton = Rectangle.Empty;
        }
    }

    /// <summary>
    /// Bounds of an item and of its sub-items (one entry per laid out sub-item).
    /// </summary>
    public class BetterListViewItemBounds : BetterListViewElementBounds
    {
        private BetterListViewSubItemBounds[] subItemBounds;

        public BetterListViewItemBounds(int subItemCount)
        {
            subItemBounds = new BetterListViewSubItemBounds[subItemCount];
            for (int index = 0; index < subItemCount; index++)
            {
                subItemBounds[index] = new BetterListViewSubItemBounds();
            }
            SubItemBounds = new ReadOnlyCollection<BetterListViewSubItemBounds>(subItemBounds);
        }

        /// <summary>
        /// The area painted as selected and hit tested for selection.
        /// </summary>
        public Rectangle BoundsSelection { get; set; }

        /// <summary>
        /// The expand button of an item with child items.
        /// </summary>
        public Rectangle BoundsExpandButton { get; set; }

        public ReadOnlyCollection<BetterListViewSubItemBounds> SubItemBounds { get; private set; }

        public override void Offset(Point offset)
        {
            base.Offset(offset);
            BoundsSelection = Move(BoundsSelection, offset);
            BoundsExpandButton = Move(BoundsExpandButton, offset);
            foreach (BetterListViewSubItemBounds bounds in subItemBounds)
            {
                bounds.Offset(offset);
            }
        }

        public override void Reset()
        {
            base.Reset();
            BoundsSelection = Rectangle.Empty;
            BoundsExpandButton = Rectangle.Empty;
            foreach (BetterListViewSubItemBounds bounds in subItemBounds)
            {
                bounds.Reset();
            }
        }

        public override object Clone()
        {
            BetterListViewItemBounds clone = (BetterListViewItemBounds)MemberwiseClone();
            clone.subItemBounds = new BetterListViewSubItemBounds[subItemBounds.Length];
            for (int index = 0; index < subItemBounds.Length; index++)
            {
                clone.subItemBounds[index] = (BetterListViewSubItemBounds)subItemBounds[index].Clone();
            }
            clone.SubItemBounds = new ReadOnlyCollection<BetterListViewSubItemBounds>(clone.subItemBounds);
            return clone;
        }
    }

    /// <summary>
    /// Bounds of one sub-item: its cell, check box, image and text.
    /// </summary>
    public class BetterListViewSubItemBounds : BetterListViewTextElementBounds
    {
        /// <summary>
        /// The whole cell (column) the sub-item occupies.
        /// </summary>
        public Rectangle BoundsCell { get; set; }

        public Rectangle BoundsCheckBox { get; set; }

        public override void Offset(Point offset)
        {
            base.Offset(offset);
            BoundsCell = Move(BoundsCell, offset);
            BoundsCheckBox = Move(BoundsCheckBox, offset);
        }

        public override void Reset()
        {
            base.Reset();
            BoundsCell = Rectangle.Empty;
            BoundsCheckBox = Rectangle.Empty;
        }
    }
}
