/*
 * Hit-tests a point in the list control and reports which parts of it lie under that point: column
 * area, content area, column header, item, sub-item, group, and their images, text, check boxes
 * and buttons. It also works out the look each element under the point should be drawn with.
 * HitTest(Point) runs the column, item, sub-item and group lookups first and builds up one
 * location flags value. It calls the private state helpers only after the bits each helper reads
 * have been set. Those helpers combine the flags with the interaction state, keyboard focus,
 * read-only mode and design mode. The file also holds paired counters that hold back
 * selection-change events and sorting, and sets up the tool tip.
 */
namespace ComponentOwl.BetterListView
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;

    public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>, IEnumerable
    {
        /// <summary>
        /// Maps one column header and the location flags gathered so far to a header draw state,
        /// returned together with the column's own sort order.
        /// </summary>
        private BetterListViewColumnHeaderStateInfo GetColumnHeaderState(BetterListViewColumnHeader column, BetterListViewHitTestLocations hitTest)
        {
            BetterListViewColumnHeaderStyle style = column.GetStyle(this);
            bool isClickable = false;
            bool isSorted = false;
            // With style None both flags stay false, so the header can only be drawn as Normal,
            // never Hot, Pressed or Sorted.
            if (style != BetterListViewColumnHeaderStyle.None)
            {
                isClickable = (style == BetterListViewColumnHeaderStyle.Clickable) || (style == BetterListViewColumnHeaderStyle.Sortable) || (style == BetterListViewColumnHeaderStyle.Unsortable);
                // A column counts as sorted only when its index is in SortList and its order is
                // not None, so a listed column with order None still draws as Normal.
                isSorted = this.SortList.Contains(column.Index) && (column.SortOrder != BetterListViewSortOrder.None);
            }
            bool isHotTracked = (this.HotTracking & BetterListViewHotTracking.ColumnHeaderHot) == BetterListViewHotTracking.ColumnHeaderHot;
            BetterListViewColumnHeaderState normalState = isSorted ? BetterListViewColumnHeaderState.Sorted : BetterListViewColumnHeaderState.Normal;
            BetterListViewState currentState = this.InteractionState.State;
            BetterListViewColumnHeaderState state;
            // Off a header, in design mode or in read-only mode, no interaction look is shown,
            // only Normal or Sorted.
            if (((hitTest & BetterListViewHitTestLocations.ColumnHeader) != BetterListViewHitTestLocations.ColumnHeader) || this.DesignMode || this.ReadOnly)
            {
                state = normalState;
            }
            else if (currentState == BetterListViewState.Normal)
            {
                // Example: a Sortable column with the ColumnHeaderHot bit in HotTracking becomes
                // Hot; with that bit cleared it falls back to Sorted or Normal.
                state = (isClickable && isHotTracked) ? BetterListViewColumnHeaderState.Hot : normalState;
            }
            else if ((currentState == BetterListViewState.ColumnSelection) && object.ReferenceEquals(column, this.InteractionState.ColumnSelectionInfo.ColumnHeader))
            {
                // Pressed is limited to the header whose selection is in progress. Other headers
                // in this state reach the final branch and draw normally.
                state = isClickable ? BetterListViewColumnHeaderState.Pressed : normalState;
            }
            else if ((currentState == BetterListViewState.ColumnBeforeResize) && object.ReferenceEquals(column, this.InteractionState.ColumnResizeInfo.ColumnHeader))
            {
                // Before a resize starts, only the header named in ColumnResizeInfo can turn Hot;
                // the rest fall through to the normal look.
                state = (isClickable && isHotTracked) ? BetterListViewColumnHeaderState.Hot : normalState;
            }
            else if (currentState == BetterListViewState.ColumnResize)
            {
                // HitTest forces the column to the resizing header during a resize, so this branch
                // in practice lights up that header while it is being dragged.
                state = (isClickable && isHotTracked) ? BetterListViewColumnHeaderState.Hot : normalState;
            }
            else
            {
                state = normalState;
            }
            return new BetterListViewColumnHeaderStateInfo(state, column.SortOrder);
        }

        /// <summary>
        /// Builds the item's state flags and one check box state per sub-item, using the
        /// selection-bounds hit item and the sub-item under the point.
        /// </summary>
        private BetterListViewItemStateInfo GetItemState(BetterListViewItem item, BetterListViewSubItem mouseSubItem, BetterListViewHitTestLocations hitTest)
        {
            BetterListViewItemState state = BetterListViewItemState.None;
            // Read-only mode skips focus, hot and drop-highlight flags, but the Selected flag and
            // the check box states below are still computed.
            if (!this.ReadOnly)
            {
                // Focused needs both that the navigation element is this very item and that the
                // control holds keyboard focus.
                BetterListViewItem focusedItem = !this.NavigationState.IsEmpty ? this.NavigationState.Element as BetterListViewItem : null;
                if (object.ReferenceEquals(focusedItem, item) && this.Focused)
                {
                    state |= BetterListViewItemState.Focused;
                }
                // Hot and drop highlight need the point inside the item's selection bounds and a
                // selectable item.
                if (((hitTest & BetterListViewHitTestLocations.ItemSelection) == BetterListViewHitTestLocations.ItemSelection) && item.IsSelectable)
                {
                    BetterListViewState currentState = this.InteractionState.State;
                    if ((currentState == BetterListViewState.ItemBeforeCheckKeyboard) || (currentState == BetterListViewState.ItemBeforeCheckMouse) || (currentState == BetterListViewState.ItemBeforeSelection) || (currentState == BetterListViewState.ItemSelection) || (currentState == BetterListViewState.Normal))
                    {
                        if ((this.HotTracking & BetterListViewHotTracking.ItemHot) == BetterListViewHotTracking.ItemHot)
                        {
                            state |= BetterListViewItemState.Hot;
                        }
                    }
                    else if ((currentState == BetterListViewState.ItemDrag) && (this.GetDropDisplay(item) == BetterListViewDragDropDisplay.Highlight))
                    {
                        state |= BetterListViewItemState.DropHighlight;
                    }
                }
            }
            // Selection is read from SelectableItem rather than from the item itself. A null
            // SelectableItem leaves Selected off.
            BetterListViewItem selectionItem = item.SelectableItem;
            if ((selectionItem != null) && selectionItem.Selected)
            {
                state |= BetterListViewItemState.Selected;
            }
            BetterListViewItemExpandButtonState expandButtonState = BetterListViewItemExpandButtonState.Collapsed;
            // The array has one entry per sub-item. Entry 0 takes its check state and enabled flag
            // from the item, the others from each sub-item.
            CheckBoxState[] checkBoxStates = new CheckBoxState[item.SubItems.Count];
            for (int index = 0; index < item.SubItems.Count; index++)
            {
                CheckBoxState checkBoxState = CheckBoxState.UncheckedNormal;
                BetterListViewSubItem subItem = item.SubItems[index];
                CheckState checkState = (index == 0) ? item.CheckState : subItem.CheckState;
                if ((index == 0) ? item.IsCheckBoxEnabled : item.SubItems[index].IsCheckBoxEnabled)
                {
                    // With no sub-item under the mouse, the sub-item held in
                    // InteractionState.CheckPressInfo is used. A check started by keyboard or mouse
                    // keeps its pressed look even when the pointer is elsewhere.
                    BetterListViewSubItem hotSubItem = mouseSubItem;
                    if (mouseSubItem == null)
                    {
                        hotSubItem = this.InteractionState.CheckPressInfo.SubItem;
                    }
                    bool isHot = false;
                    bool isPressed = false;
                    // Only the sub-item matching hotSubItem can look hot or pressed, and never in
                    // design or read-only mode.
                    if (object.ReferenceEquals(hotSubItem, subItem) && !this.DesignMode && !this.ReadOnly)
                    {
                        BetterListViewState currentState = this.InteractionState.State;
                        if (currentState == BetterListViewState.ItemBeforeCheckKeyboard)
                        {
                            // A keyboard-started check looks pressed wherever the pointer is, as
                            // long as the press belongs to this item.
                            isHot = isPressed = object.ReferenceEquals(this.InteractionState.CheckPressInfo.SubItem.Item, item);
                        }
                        else if (currentState == BetterListViewState.ItemBeforeCheckMouse)
                        {
                            // A mouse-started check looks pressed only while the press belongs to
                            // this item and the pointer is still over a check box.
                            isHot = isPressed = object.ReferenceEquals(this.InteractionState.CheckPressInfo.SubItem.Item, item) & ((hitTest & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox);
                        }
                        else if (currentState == BetterListViewState.Normal)
                        {
                            // With no interaction in progress, hovering a check box shows it as
                            // hot but never pressed.
                            isHot = (hitTest & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox;
                            isPressed = false;
                        }
                    }
                    // Pressed wins over hot. Example: an Indeterminate check that is pressed and
                    // hot gives MixedPressed.
                    if (isPressed)
                    {
                        switch (checkState)
                        {
                            case CheckState.Checked:
                                checkBoxState = CheckBoxState.CheckedPressed;
                                break;

                            case CheckState.Indeterminate:
                                checkBoxState = CheckBoxState.MixedPressed;
                                break;

                            case CheckState.Unchecked:
                                checkBoxState = CheckBoxState.UncheckedPressed;
                                break;
                        }
                    }
                    else if (isHot)
                    {
                        switch (checkState)
                        {
                            case CheckState.Checked:
                                checkBoxState = CheckBoxState.CheckedHot;
                                break;

                            case CheckState.Indeterminate:
                                checkBoxState = CheckBoxState.MixedHot;
                                break;

                            case CheckState.Unchecked:
                                checkBoxState = CheckBoxState.UncheckedHot;
                                break;
                        }
                    }
                    else
                    {
                        switch (checkState)
                        {
                            case CheckState.Checked:
                                checkBoxState = CheckBoxState.CheckedNormal;
                                break;

                            case CheckState.Indeterminate:
                                checkBoxState = CheckBoxState.MixedNormal;
                                break;

                            case CheckState.Unchecked:
                                checkBoxState = CheckBoxState.UncheckedNormal;
                                break;
                        }
                    }
                }
                else
                {
                    // A disabled check box always uses the Disabled variants, whatever the hover
                    // or press state.
                    switch (checkState)
                    {
                        case CheckState.Checked:
                            checkBoxState = CheckBoxState.CheckedDisabled;
                            break;

                        case CheckState.Indeterminate:
                            checkBoxState = CheckBoxState.MixedDisabled;
                            break;

                        case CheckState.Unchecked:
                            checkBoxState = CheckBoxState.UncheckedDisabled;
                            break;
                    }
                }
                checkBoxStates[index] = checkBoxState;
            }
            return new BetterListViewItemStateInfo(state, expandButtonState, checkBoxStates);
        }

        /// <summary>
        /// Computes the focus and hot flags of the group under the point and the look of its expand
        /// button. HitTest calls it only with a non-null group.
        /// </summary>
        private BetterListViewGroupStateInfo GetGroupState(BetterListViewGroup mouseGroup, BetterListViewHitTestLocations hitTest)
        {
            BetterListViewGroupState state = BetterListViewGroupState.None;
            if (!this.ReadOnly)
            {
                BetterListViewGroup focusedGroup = !this.NavigationState.IsEmpty ? this.NavigationState.Element as BetterListViewGroup : null;
                // Focused requires the navigation element to be this group and the control to hold
                // keyboard focus.
                if (object.ReferenceEquals(focusedGroup, mouseGroup) && this.Focused)
                {
                    state |= BetterListViewGroupState.Focused;
                }
                if ((hitTest & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group)
                {
                    BetterListViewState currentState = this.InteractionState.State;
                    if ((currentState == BetterListViewState.GroupBeforeExpand) || (currentState == BetterListViewState.GroupBeforeSelection) || (currentState == BetterListViewState.Normal))
                    {
                        // Group hot tracking needs both the MouseHighlight header behavior and the
                        // GroupHot bit in HotTracking.
                        if (((this.GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.MouseHighlight) == BetterListViewGroupHeaderBehavior.MouseHighlight) && ((this.HotTracking & BetterListViewHotTracking.GroupHot) == BetterListViewHotTracking.GroupHot))
                        {
                            state |= BetterListViewGroupState.Hot;
                        }
                    }
                }
            }
            BetterListViewGroupExpandButtonState expandButtonState;
            BetterListViewState interactionState = this.InteractionState.State;
            // The expand button look is worked out outside the read-only check, so the button
            // still reacts to the pointer in read-only mode, including during an item drag.
            if (((interactionState == BetterListViewState.GroupBeforeExpand) || (interactionState == BetterListViewState.ItemDrag) || (interactionState == BetterListViewState.Normal)) && ((hitTest & BetterListViewHitTestLocations.GroupExpandButton) == BetterListViewHitTestLocations.GroupExpandButton))
            {
                // Equality with Left means only the left button may be down. Example: left and
                // right pressed together give the Hot look, not Pressed.
                if (Control.MouseButtons == MouseButtons.Left)
                {
                    expandButtonState = mouseGroup.IsExpanded ? BetterListViewGroupExpandButtonState.ExpandedPressed : BetterListViewGroupExpandButtonState.CollapsedPressed;
                }
                else
                {
                    expandButtonState = mouseGroup.IsExpanded ? BetterListViewGroupExpandButtonState.ExpandedHot : BetterListViewGroupExpandButtonState.CollapsedHot;
                }
            }
            else
            {
                expandButtonState = mouseGroup.IsExpanded ? BetterListViewGroupExpandButtonState.ExpandedNormal : BetterListViewGroupExpandButtonState.CollapsedNormal;
            }
            return new BetterListViewGroupStateInfo(state, expandButtonState);
        }

        /// <summary>Hit test the contents of the <see cref="T:ComponentOwl.BetterListView.BetterListView" />.</summary>
        /// <returns>The location and state of the specified point within the <see cref="T:ComponentOwl.BetterListView.BetterListView" /></returns>
        public BetterListViewHitTestInfo HitTest()
        {
            // A disposed control returns an empty result before PointToClient is called.
            if (this.IsDisposed)
            {
                return BetterListViewHitTestInfo.Empty;
            }
            // The cursor position is converted from screen to client coordinates, then tested like
            // any other point.
            return this.HitTest(this.PointToClient(Control.MousePosition));
        }

        /// <summary>Hit test the contents of the <see cref="T:ComponentOwl.BetterListView.BetterListView" />.</summary>
        /// <param name="ptMouse">The point to hit test</param>
        /// <returns>The location and state of the specified point within the <see cref="T:ComponentOwl.BetterListView.BetterListView" /></returns>
        public BetterListViewHitTestInfo HitTest(Point ptMouse)
        {
            // While the control is updating, hit testing returns nothing, so stale layout is never
            // reported.
            if (this.IsUpdating)
            {
                return BetterListViewHitTestInfo.Empty;
            }
            Rectangle clientRectangle = this.ClientRectangle;
            // Points outside the client rectangle produce an empty result.
            if (!clientRectangle.Contains(ptMouse) || this.IsDisposed)
            {
                return BetterListViewHitTestInfo.Empty;
            }
            // When GetCapture returns a non-zero handle other than this control's, the result is
            // empty. An item drag skips this check.
            if (this.InteractionState.State != BetterListViewState.ItemDrag)
            {
                IntPtr handle = BetterListView.NativeMethods.GetCapture();
                if ((handle != IntPtr.Zero) && (handle != this.Handle))
                {
                    return BetterListViewHitTestInfo.Empty;
                }
            }
            BetterListViewHitTestLocations locations = BetterListViewHitTestLocations.None;
            BetterListViewColumnHeader column;
            BetterListViewHitPart columnPart;
            // During a resize the column and its Right part come from the resize state, so the
            // header keeps being reported while the pointer leaves it.
            if ((this.InteractionState.State == BetterListViewState.ColumnBeforeResize) || (this.InteractionState.State == BetterListViewState.ColumnResize))
            {
                column = this.InteractionState.ColumnResizeInfo.ColumnHeader;
                columnPart = BetterListViewHitPart.Right;
            }
            else
            {
                this.GetColumnHeaderAt(ptMouse, true, out column, out columnPart);
            }
            BetterListViewItem itemDisplay;
            BetterListViewHitPart itemPartDisplay;
            BetterListViewItem itemSelection;
            BetterListViewHitPart itemPartSelection;
            BetterListViewSubItem subItem;
            BetterListViewHitPart subItemPart;
            BetterListViewGroup group;
            BetterListViewHitPart groupPart;
            // Two item hit tests are made. The first result (itemDisplay) drives ItemImage and ItemText.
            // The second (itemSelection) drives ItemSelection and the item state.
            this.HitTestItem(ptMouse, false, false, out itemDisplay, out itemPartDisplay);
            this.HitTestItem(ptMouse, true, false, out itemSelection, out itemPartSelection);
            // Sub-item and group lookups run for every point, independent of the item results
            // above.
            this.GetSubItemAt(ptMouse, out subItem, out subItemPart);
            this.GetGroupAt(ptMouse, out group, out groupPart);
            BetterListViewColumnHeaderStateInfo columnHeaderState = BetterListViewColumnHeaderStateInfo.Empty;
            BetterListViewItemStateInfo itemState = BetterListViewItemStateInfo.Empty;
            BetterListViewGroupStateInfo groupState = BetterListViewGroupStateInfo.Empty;
            // Header bounds are shifted by ContentOffset, while item, sub-item and group bounds
            // are shifted by ContentOrigin.
            Point contentOffset = this.ContentOffset;
            Point contentOrigin = this.ContentOrigin;
            BetterListViewLayoutItems contentLayout = this.CurrentLayoutItems;
            // A header or content area with zero width or height never sets its area flag.
            if ((this.HeaderBounds.Width != 0) && (this.HeaderBounds.Height != 0))
            {
                if (this.HeaderBounds.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ColumnArea;
                }
            }
            if ((this.BoundsContent.Width != 0) && (this.BoundsContent.Height != 0))
            {
                if (this.BoundsContent.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ContentArea;
                }
            }
            if (column != null)
            {
                locations |= BetterListViewHitTestLocations.ColumnHeader;
                // Offset is applied to the value returned by Clone, not to the column's
                // LayoutBounds itself.
                BetterListViewColumnHeaderBounds columnBounds = (BetterListViewColumnHeaderBounds) (((IBetterListViewLayoutElementDisplayable)column).LayoutBounds.Clone());
                columnBounds.Offset(contentOffset);
                // Each part counts only when it has a non-empty size and contains the point.
                if (!columnBounds.BoundsImage.Size.IsEmpty && columnBounds.BoundsImage.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ColumnHeaderImage;
                }
                if (!columnBounds.BoundsText.Size.IsEmpty && columnBounds.BoundsText.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ColumnHeaderText;
                }
                if (!columnBounds.BoundsSortGlyph.Size.IsEmpty && columnBounds.BoundsSortGlyph.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ColumnHeaderSortGlyph;
                }
                // The border is tested without the empty-size check that the other header parts
                // use.
                if (columnBounds.BoundsBorder.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ColumnHeaderBorder;
                }
                // The header state is computed after all header bits are set, because
                // GetColumnHeaderState reads the ColumnHeader bit.
                columnHeaderState = this.GetColumnHeaderState(column, locations);
            }
            if (itemDisplay != null)
            {
                locations |= BetterListViewHitTestLocations.Item;
                BetterListViewItemBounds itemBounds = (BetterListViewItemBounds) (((IBetterListViewLayoutElementDisplayable)itemDisplay).LayoutBounds.Clone());
                itemBounds.Offset(contentOrigin);
                // Image and text tests use the first sub-item's bounds, the item's own column.
                Rectangle boundsImage = itemBounds.SubItemBounds[0].BoundsImage;
                if (!boundsImage.Size.IsEmpty && boundsImage.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ItemImage;
                }
                Rectangle boundsText = itemBounds.SubItemBounds[0].BoundsText;
                BetterListViewSubItem firstSubItem = itemDisplay.SubItems[0];
                // Text needs the point over the rendered text, found through HitTestText with the
                // cached graphics and the layout's line limit, not just inside the text rectangle.
                // A point that already hit the image never counts as text.
                if (!boundsText.Size.IsEmpty && firstSubItem.HitTestText(this.CachedGraphics, contentLayout.GetMaximumTextLines(firstSubItem), boundsText, ptMouse) && ((locations & BetterListViewHitTestLocations.ItemImage) != BetterListViewHitTestLocations.ItemImage))
                {
                    locations |= BetterListViewHitTestLocations.ItemText;
                }
            }
            if (itemSelection != null)
            {
                locations |= BetterListViewHitTestLocations.Item;
                BetterListViewItemBounds selectionItemBounds = (BetterListViewItemBounds) (((IBetterListViewLayoutElementDisplayable)itemSelection).LayoutBounds.Clone());
                selectionItemBounds.Offset(contentOrigin);
                // ItemSelection is set only from the selection-bounds item; the display item adds
                // no such bit.
                if (!selectionItemBounds.BoundsSelection.Size.IsEmpty && selectionItemBounds.BoundsSelection.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.ItemSelection;
                }
                // Item state is computed after the ItemSelection bit is set, because GetItemState
                // reads it.
                itemState = this.GetItemState(itemSelection, subItem, locations);
            }
            if (subItem != null)
            {
                locations |= BetterListViewHitTestLocations.SubItem;
                // Sub-item bounds come from the owning item's layout, indexed by the sub-item's
                // Index, and are cloned before being offset.
                BetterListViewSubItemBounds subItemBounds = (BetterListViewSubItemBounds) ((BetterListViewItemBounds) ((IBetterListViewLayoutElementDisplayable)subItem.Item).LayoutBounds).SubItemBounds[subItem.Index].Clone();
                subItemBounds.Offset(contentOrigin);
                // Sub-item 0 takes its check box appearance from the item; other sub-items use
                // their own.
                BetterListViewCheckBoxAppearance appearance = (subItem.Index == 0) ? subItem.Item.EffectiveCheckBoxAppearance : subItem.EffectiveCheckBoxAppearance;
                // A Hide appearance means the check box location is never reported, even if its
                // bounds contain the point.
                if (appearance != BetterListViewCheckBoxAppearance.Hide)
                {
                    if (!subItemBounds.BoundsCheckBox.Size.IsEmpty && subItemBounds.BoundsCheckBox.Contains(ptMouse))
                    {
                        locations |= BetterListViewHitTestLocations.SubItemCheckBox;
                    }
                }
                if (!subItemBounds.BoundsImage.Size.IsEmpty && subItemBounds.BoundsImage.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.SubItemImage;
                }
                Rectangle boundsText = subItemBounds.BoundsText;
                // As with the item text, the rendered text must be hit, and an image hit takes
                // precedence over text.
                if (!boundsText.Size.IsEmpty && subItem.HitTestText(this.CachedGraphics, contentLayout.GetMaximumTextLines(subItem), boundsText, ptMouse) && ((locations & BetterListViewHitTestLocations.SubItemImage) != BetterListViewHitTestLocations.SubItemImage))
                {
                    locations |= BetterListViewHitTestLocations.SubItemText;
                }
            }
            if (group != null)
            {
                locations |= BetterListViewHitTestLocations.Group;
                BetterListViewGroupBounds groupBounds = (BetterListViewGroupBounds) (((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.Clone());
                groupBounds.Offset(contentOrigin);
                if (!groupBounds.BoundsExpandButton.Size.IsEmpty && groupBounds.BoundsExpandButton.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.GroupExpandButton;
                }
                if (!groupBounds.BoundsImage.Size.IsEmpty && groupBounds.BoundsImage.Contains(ptMouse))
                {
                    locations |= BetterListViewHitTestLocations.GroupImage;
                }
                // Group text is tested on X only. Example: with text from X 20 to 120, a point at
                // X 50 anywhere within the group's row sets GroupText.
                if ((!groupBounds.BoundsText.Size.IsEmpty && (ptMouse.X >= groupBounds.BoundsText.Left)) && (ptMouse.X < groupBounds.BoundsText.Right))
                {
                    locations |= BetterListViewHitTestLocations.GroupText;
                }
                // Group state is computed last, after all group bits are set, because
                // GetGroupState reads them.
                groupState = this.GetGroupState(group, locations);
            }
            // The result carries the point, the flags, the three state infos, and each element
            // found with its hit part. Any of them may be null.
            return new BetterListViewHitTestInfo(ptMouse, locations, columnHeaderState, itemState, groupState, column, columnPart, itemDisplay, itemPartDisplay, itemSelection, itemPartSelection, subItem, subItemPart, group, groupPart);
        }

        /// <summary>Suppress the <see cref="E:ComponentOwl.BetterListView.BetterListView.SelectedIndexChanged" /> and <see cref="E:ComponentOwl.BetterListView.BetterListView.SelectionChanged" /> events.</summary>
        /// <remarks>Use this method to ignore changes to the <see cref="P:ComponentOwl.BetterListView.BetterListView.SelectedIndices" /> and related collections while making bulk changes to multiple items.</remarks>
        public void SuppressSelectionChanged()
        {
            // Each call must be matched by a ResumeSelectionChanged call; the events stay held
            // back while the counter is above zero.
            this.selectionChangedSuspendCount++;
        }

        /// <summary>Resume the <see cref="E:ComponentOwl.BetterListView.BetterListView.SelectedIndexChanged" /> and <see cref="E:ComponentOwl.BetterListView.BetterListView.SelectionChanged" /> events.</summary>
        public void ResumeSelectionChanged()
        {
            // The counter is clamped at zero, so an extra resume has no effect and does not offset
            // a later suppress.
            this.selectionChangedSuspendCount = Math.Max(this.selectionChangedSuspendCount - 1, 0);
        }

        /// <summary>Suppresses sorting of the items and determination of group membership.</summary>
        public void SuspendSort()
        {
            // Calls nest. Sorting resumes only when every SuspendSort has been matched.
            this.sortSuspendCount++;
        }

        /// <summary>Resumes suppressed sorting of the items and determination of group membership.</summary>
        public void ResumeSort()
        {
            // Same as ResumeSort(false): a sort runs if this resume brings the counter to zero.
            this.ResumeSort(false);
        }

        /// <summary>Resumes the sorting of the items and determination of group membership.</summary>
        /// <param name="suppressSort">true to suppress sorting</param>
        public void ResumeSort(bool suppressSort)
        {
            // A resume with no pending suspend returns without changing anything.
            if (this.sortSuspendCount == 0)
            {
                return;
            }
            this.sortSuspendCount = this.sortSuspendCount - 1;
            // Example: after two SuspendSort calls, the first resume leaves the counter at 1 with
            // no sort. The second brings it to 0 and calls ApplySort, but only if sortList has
            // entries and suppressSort is false.
            if ((this.sortSuspendCount == 0) && !suppressSort && (this.sortList.Count != 0))
            {
                this.ApplySort(false, false);
            }
        }

        /// <summary>Initializes the tool tip.</summary>
        private void InitializeToolTip()
        {
            // The tool tip starts tagged with ToolTipKey.Default, and its Draw and Popup events
            // are routed to this control's handlers.
            this.toolTip = new ToolTip();
            this.toolTip.Tag = ToolTipKey.Default;
            this.toolTip.Draw += new DrawToolTipEventHandler(this.OnToolTipDraw);
            this.toolTip.Popup += new PopupEventHandler(this.OnToolTipPopup);
        }
    }
}
