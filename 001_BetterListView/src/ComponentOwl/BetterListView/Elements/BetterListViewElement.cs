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
        void IBetterListViewStateElement.ChangeState(ElementState2 change)
        {
            switch (change)
            {
                case ElementState2.Undefined:
                case ElementState2.Invalid:
                case ElementState2.Invalidated:
                case ElementState2.Modified:
                case ElementState2.Reset:
                case ElementState2.Measure:
                case ElementState2.b:
                    state = ElementState.Measured;
                    break;
                case ElementState2.Layout:
                    state = ElementState.Layouted;
                    break;
                case ElementState2.Position:
                    state = ElementState.Positioned;
                    break;
                case ElementState2.c:
                    isActive = true;
                    break;
                case ElementState2.d:
                    isActive = false;
                    displayIndex = -1;
                    selectionIndex = -1;
                    break;
                case ElementState2.h:
                    if (state != ElementState.Measured)
                    {
                        state = ElementState.e;
                    }
                    break;
                case ElementState2.f:
                    state = ElementState.f;
                    break;
                case ElementState2.g:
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

        int IBetterListViewLayoutElementSelectable.x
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
