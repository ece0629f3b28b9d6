using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Members of the control that the other parts use: the shared layouts, the drag source
    /// identity, the remaining defaults and designer initialisation.
    /// </summary>
    public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>, ISupportInitialize
    {
        /// <summary>Layout of the column headers, shared by all views.</summary>
        private BetterListViewLayoutColumns layoutsDetailsColumns;

        /// <summary>Group layout of the views whose items are laid out horizontally.</summary>
        private BetterListViewLayoutGroupsHorizontal layoutGroupsHorizontal;

        /// <summary>Group layout of the views whose items are laid out vertically.</summary>
        private BetterListViewLayoutGroupsVertical layoutGroupsVertical;

        private readonly string dragSourceId = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets the identity of this control as a drag source, so a drop can tell whether the
        /// items come from this control.
        /// </summary>
        internal string DragSourceID
        {
            get
            {
                return dragSourceId;
            }
        }

        /// <summary>
        /// Signals the start of initialisation by the designer: updates are held back until
        /// EndInit.
        /// </summary>
        public void BeginInit()
        {
            BeginUpdate();
        }

        /// <summary>
        /// Signals the end of initialisation by the designer and refreshes the view.
        /// </summary>
        public void EndInit()
        {
            EndUpdate();
        }

        /// <summary>
        /// Sets the options that have a default value of their own and creates the tool tip.
        /// </summary>
        private void InitializeDefaults()
        {
            InitializeToolTip();
            checkBoxMode = DefaultCheckBoxes;
            columnReorderMode = DefaultColumnReorderMode;
            hideSelectionMode = DefaultHideSelectionMode;
            itemActivation = DefaultItemActivation;
            itemReorderMode = DefaultItemReorderMode;
            itemReorderOptions = DefaultItemReorderOptions;
            labelEditModeItems = DefaultLabelEditModeItems;
            labelEditModeSubItems = DefaultLabelEditModeSubItems;
        }

        /// <summary>
        /// Gets the area an item covers, in content coordinates; it is redrawn when the item
        /// changes.
        /// </summary>
        private Rectangle GetItemInvalidationBounds(BetterListViewItem item)
        {
            return ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.BoundsOuterExtended;
        }
    }
}
