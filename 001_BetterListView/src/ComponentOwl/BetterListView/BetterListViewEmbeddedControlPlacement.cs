using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Where an embedded control goes: the sub-item's text and cell bounds, which of them to use
    /// and how the control is aligned in them.
    /// </summary>
    public class BetterListViewEmbeddedControlPlacement
    {
        public BetterListViewEmbeddedControlPlacement(Rectangle boundsText, Rectangle boundsCell, bool useCellBounds, ContentAlignment alignment)
        {
            BoundsText = boundsText;
            BoundsCell = boundsCell;
            UseCellBounds = useCellBounds;
            Alignment = alignment;
        }

        public Rectangle BoundsText { get; }

        public Rectangle BoundsCell { get; }

        /// <summary>True to place the control over the whole cell, false over the text.</summary>
        public bool UseCellBounds { get; }

        public ContentAlignment Alignment { get; }

        /// <summary>The bounds the control is placed in.</summary>
        public Rectangle Bounds
        {
            get { return UseCellBounds ? BoundsCell : BoundsText; }
        }
    }
}
