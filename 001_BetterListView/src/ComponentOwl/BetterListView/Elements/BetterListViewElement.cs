using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Base of the elements the control lays out itself: column headers, groups and items.
    /// It keeps the element's layout state, its bounds and its indices in the current layout.
    /// </summary>
    public abstract class BetterListViewElement : BetterListViewElementBase, IBetterListViewStateElement, IBetterListViewLayoutElementDisplayable, IBetterListViewLayoutElementSelectable
    {
        private ElementState state = ElementState.Measured;
        private bool isActive;
        private BetterListViewElementBounds layoutBounds;
        private int displayIndex = -1;
        private int selectionIndex = -1;

        /// <summary>
        /// Creates the empty bounds object of the element's kind.
        /// </summary>
        internal abstract BetterListViewElementBounds CreateLayoutBounds();

        ElementState IBetterListViewStateElement.State
        {
            get
            {
                return state;
            }
        }

        bool IBetterListViewStateElement.IsActive
        {
            get
            {
                return isActive;
            }
        }

        /// <summary>
        /// The layout state moves as follows. Any invalidation (Undefined, Invalid, Invalidated,
        /// Modified, Reset, Measure, b) puts the element back to Measured, where the next layout
        /// pass measures it. Layout gives Layouted, Position gives Positioned. Within the visible
        /// range, h marks an element for measuring (e), f marks it measured (f) and g marks it
        /// ready for drawing (g). c and d only place the element in the current layout or take it
        /// out of it.
        /// </summary>
        void IBetterListViewStateElement.ChangeState(ElementStateChange change)
        {
            switch (change)
            {
                case ElementStateChange.Undefined:
                case ElementStateChange.Invalid:
                case ElementStateChange.Invalidated:
                case ElementStateChange.Modified:
                case ElementStateChange.Reset:
                case ElementStateChange.Measure:
                case ElementStateChange.Remeasure:
                    state = ElementState.Measured;
                    break;
                case ElementStateChange.Layout:
                    state = ElementState.Layouted;
                    break;
                case ElementStateChange.Position:
                    state = ElementState.Positioned;
                    break;
                case ElementStateChange.Activate:
                    isActive = true;
                    break;
                case ElementStateChange.Deactivate:
                    isActive = false;
                    displayIndex = -1;
                    selectionIndex = -1;
                    break;
                case ElementStateChange.MarkVisible:
                    if (state != ElementState.Measured)
                    {
                        state = ElementState.MeasurePending;
                    }
                    break;
                case ElementStateChange.ContentMeasured:
                    state = ElementState.ContentMeasured;
                    break;
                case ElementStateChange.Display:
                    state = ElementState.Displayed;
                    break;
            }
        }

        BetterListViewElementBounds IBetterListViewLayoutElementDisplayable.LayoutBounds
        {
            get
            {
                if (layoutBounds == null)
                {
                    layoutBounds = CreateLayoutBounds();
                }
                return layoutBounds;
            }
            set
            {
                layoutBounds = value;
            }
        }

        int IBetterListViewLayoutElementDisplayable.DisplayIndex
        {
            get
            {
                return displayIndex;
            }
            set
            {
                displayIndex = value;
            }
        }

        int IBetterListViewLayoutElementSelectable.SelectionIndex
        {
            get
            {
                return selectionIndex;
            }
            set
            {
                selectionIndex = value;
            }
        }

        /// <summary>
        /// Drops the element's layout: it gets new, empty bounds and must be measured again.
        /// </summary>
        internal void ResetLayout()
        {
            layoutBounds = null;
            state = ElementState.Measured;
        }

        /// <summary>
        /// Repaints the area of the element in its control.
        /// </summary>
        internal void Invalidate()
        {
            BetterListView listView = ListView;
            if (listView == null)
            {
                return;
            }
            Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)this).LayoutBounds.BoundsOuter;
            Point offset = GetContentOffset(listView);
            bounds.Offset(offset);
            listView.Invalidate(bounds);
        }

        /// <summary>
        /// Offset from layout coordinates to client coordinates for this kind of element.
        /// </summary>
        internal virtual Point GetContentOffset(BetterListView listView)
        {
            return listView.ContentOrigin;
        }
    }
}
