/*
 * Finishes mouse and wheel input for the list control and exposes a group of appearance and
 * accessibility properties. OnMouseUp reads the interaction state recorded at press time and works
 * on local copies of the interaction state, the navigation state and the selection snapshot. Each
 * region handles one pressed state: header click, resize commit, column reorder, group expand or
 * select, check box toggle, activation, label edit start, selection and context menu. The copies
 * are committed only at the end, then the view refreshes and any chosen menu opens. Double-click,
 * wheel and capture-loss handlers follow, and the property setters redraw only when a value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Text;
using System.ComponentModel.Design.Serialization;
using System.Management;
using ComponentOwl.BetterListView.Collections;

namespace ComponentOwl.BetterListView
{
    public partial class BetterListView: BetterListViewBase, IEnumerable<BetterListViewItem>
    {
        #region Mouse and touch events

        /// <summary>
        /// Does nothing of its own while IsUpdating, but base.OnMouseUp is called either way. The
        /// regions run one after another against the same local state, so a region that changes it
        /// (state.State set to Normal on activation, or state re-read after a label edit starts)
        /// changes which later checks match.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!IsUpdating)
            {
                // Holds the menu chosen by the regions below. It is shown only after the state,
                // focus and selection have been committed and the view refreshed.
                ContextMenuStrip contextMenu = null;
                var state = InteractionState;
                var navigation = NavigationState;
                var selection = SelectionSnapshot;
                // Stays Undefined unless some branch changes selection or focus. While it is
                // Undefined, the navigation and selection copies are not applied at the end, so
                // edits to them are dropped.
                BetterListViewSelectionChangeMode changeMode = BetterListViewSelectionChangeMode.Undefined;
                // Hit test at the release point. Several regions compare it with lastHitTest, so
                // an action fires only when press and release land on the same element.
                var hitTest = HitTest(e.Location);

                ResetCursor();

                // Only a single-click release resets the double-click bookkeeping. A release with
                // Clicks of 2 leaves lastClickTime as it was.
                if (e.Clicks == 1)
                {
                    lastClickTime = DateTime.Now;
                    isDoubleClickPending = false;
                }

                # region Context menu

                // In Normal state a right click on the header picks HeaderContextMenu. A right
                // click elsewhere in the content picks ContextMenuStrip and replaces the selection
                // with an empty snapshot that keeps the old anchor.
                if (state.State == BetterListViewState.Normal)
                {
                    if (HeaderBounds.Contains(e.Location) && e.Button == MouseButtons.Right && HeaderContextMenu != null)
                    {
                        //Выводит ContextMenu Хедер
                        contextMenu = HeaderContextMenu;
                    }
                    else if (BoundsContent.Contains(e.Location) && e.Button == MouseButtons.Right && ContextMenuStrip != null)
                    {
                        //Выводит ContextMenu БетерЛистВью
                        selection = new SelectionSnapshot(new BetterListViewGroup[0], new BetterListViewItem[0], selection.Anchor);
                        // Setting the change mode is what makes the empty snapshot take effect at
                        // the end, so everything is deselected before the menu appears.
                        changeMode = BetterListViewSelectionChangeMode.MouseButton;
                        contextMenu = ContextMenuStrip;
                    }
                }

                # endregion

                # region Column Header

                // Press began on a column header. The default action runs only if the release is
                // on that same header and its effective style is Clickable, Sortable or
                // Unsortable. Any other outcome just redraws.
                if (state.State == BetterListViewState.ColumnSelection)
                {
                    if (ReferenceEquals(hitTest.ColumnHeader, state.ColumnSelectionInfo.ColumnHeader))
                    {
                        var columnHeaderStyle = hitTest.ColumnHeader.GetEffectiveStyle(this);

                        if (columnHeaderStyle == BetterListViewColumnHeaderStyle.Clickable
                            || columnHeaderStyle == BetterListViewColumnHeaderStyle.Sortable
                            || columnHeaderStyle == BetterListViewColumnHeaderStyle.Unsortable)
                        {
                            DoDefaultAction(state.ColumnSelectionInfo.ColumnHeader);
                        }
                        else
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                        }
                    }
                    else
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                    }
                }
                # endregion

                # region Column resize

                // Commits a column resize drag. BeginUpdate and EndUpdate(true) sit in try/finally
                // so the update block is closed even if a width change or event handler throws.
                if (state.State == BetterListViewState.ColumnResize)
                {
                    try
                    {
                        BeginUpdate();

                        var columnResize = state.ColumnResizeInfo;

                        // When the column was auto-resized the width is not written here, but
                        // OnColumnWidthChanged is still raised below.
                        if (!columnResize.IsColumnHeaderAutoResized)
                        {
                            //source of the change: column resizing
                            columnResize.ColumnHeader.UpdateWidth(columnResize.CurrentWidth, BetterListViewColumnWidthChangeSource.ResizeMouse, false);

                            // In Details view item layout depends on column widths, so every item
                            // is marked invalidated and elements are remeasured and repositioned.
                            // The other views only need a redraw.
                            if (View == BetterListViewView.Details)
                            {
                                foreach (var item in this)
                                {
                                    //invalidate item
                                    ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Invalidated);
                                }
                                Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
                            }
                            else
                            {
                                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                            }
                        }

                        // Raised inside the update block, so handlers run before EndUpdate
                        // refreshes the control.
                        OnColumnWidthChanged(new BetterListViewColumnWidthChangedEventArgs(state.ColumnResizeInfo.ColumnHeader, BetterListViewColumnWidthChangeSource.ResizeMouse));
                    }
                    finally
                    {
                        EndUpdate(true);
                    }
                }
                # endregion

                # region Column reorder
                // Completes a column drag. The column under the release point, clamped into the
                // header, decides the target index.
                if (state.State == BetterListViewState.ColumnReorder)
                {
                    var columnReorder = state.ColumnDragInfo;

                    var bounds = HeaderBounds;
                    var reorderedColumn = columnReorder.Column;
                    var columnHeaderLayout = (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)reorderedColumn).LayoutBounds;

                    // The probe point clamps X into the range from bounds.Left to bounds.Left +
                    // columnDisplayState.Width - 1. With Left 0 and width 300, a release at X -20
                    // probes 0 and one at X 450 probes 299, so dropping past either end still
                    // finds the first or last column. Y is the dragged header's outer top plus the
                    // content offset.
                    var contentOffset = ContentOffset;

                    BetterListViewColumnHeader newLocationColumn;
                    BetterListViewHitPart newLocationHitPart;

                    //Проверяет была ли колонка отпущена над хедером и запоминает хит-объекты
                    GetColumnHeaderAt(new Point(Math.Min(Math.Max(e.X, bounds.Left), bounds.Left + columnDisplayState.Width - 1), columnHeaderLayout.BoundsOuter.Top + contentOffset.Y), out newLocationColumn, out newLocationHitPart);

                    // No header found means no reorder. The drag info is still disposed and
                    // cleared below.
                    if (newLocationColumn != null)
                    {
                        BetterListViewColumnReorderedEventArgs args = null;

                        try
                        {
                            BeginUpdate();

                            var oldIndex = columnReorder.Column.Index;
                            // If the hit part has the Right flag, the column is inserted after the
                            // target. Dropping on the right part of the column at index 2 gives
                            // newIndex 3; otherwise newIndex is 2.
                            var newIndex = (newLocationHitPart & BetterListViewHitPart.Right) == BetterListViewHitPart.Right ? newLocationColumn.Index + 1 : newLocationColumn.Index;

                            var reorderArgs = new BetterListViewColumnReorderEventArgs(reorderedColumn, oldIndex, newIndex);
                            // Handlers may set Cancel. In Custom mode the control never moves
                            // columns itself, whatever the handlers do.
                            OnColumnReorder(reorderArgs);

                            // Enabled mode moves the actual contents; any other non-Custom mode
                            // calls ReorderColumns with no options.
                            if (ColumnReorderMode != BetterListViewColumnReorderMode.Custom && !reorderArgs.Cancel)
                            {
                                //Окончательная установка коодинат колонки
                                ReorderColumns(oldIndex, newIndex, ColumnReorderMode == BetterListViewColumnReorderMode.Enabled ? BetterListViewColumnReorderOptions.MoveActualContents : BetterListViewColumnReorderOptions.None);

                                // Created only when a reorder was performed. ColumnReordered is
                                // raised after EndUpdate, so handlers see the finished layout.
                                args = new BetterListViewColumnReorderedEventArgs(reorderedColumn, oldIndex, newIndex);
                            }
                        }
                        finally
                        {
                            EndUpdate(true);
                        }

                        //column reordered event
                        if (args != null)
                        {
                            OnColumnReordered(args);
                        }
                    }

                    // Runs whether or not the drop hit a header, so drag resources never outlive
                    // the gesture.
                    columnReorder.Dispose();
                    state.ColumnDragInfo = ColumnDragState.Empty;
                    Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                }
                # endregion

                # region Group before expand

                // Toggles expansion when the release is over a group expand button. The group is
                // taken from the release hit test.
                if (state.State == BetterListViewState.GroupBeforeExpand)
                {
                    if ((hitTest.Locations & BetterListViewHitTestLocations.GroupExpandButton) == BetterListViewHitTestLocations.GroupExpandButton)
                    {
                        try
                        {
                            BeginUpdate();
                            var group = hitTest.Group;
                            group.IsExpanded = !group.IsExpanded;
                        }
                        finally
                        {
                            EndUpdate(true);
                        }
                    }
                }
                # endregion

                # region Group before selection

                // A group press counts only if it is released over the same group that lastHitTest
                // recorded.
                if (state.State == BetterListViewState.GroupBeforeSelection)
                {
                    if ((hitTest.Locations & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group)
                    {
                        if (ReferenceEquals(hitTest.Group, lastHitTest.Group))
                        {
                            // Set before the behavior flags are checked, so the snapshot and
                            // navigation are applied at the end even when neither flag is set.
                            changeMode = BetterListViewSelectionChangeMode.MouseButton;

                            // With MouseSelect the group is selected, and also focused if
                            // MouseFocus is set, honoring Ctrl and Shift. With only MouseFocus,
                            // navigation moves to the group without touching selection.
                            if ((GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.MouseSelect) == BetterListViewGroupHeaderBehavior.MouseSelect)
                            {
                                var options = SelectionOptions.Select;

                                if ((GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.MouseFocus) == BetterListViewGroupHeaderBehavior.MouseFocus)
                                {
                                    options = options | SelectionOptions.Focus;
                                }
                                //Выделяет item-группу по нажатию
                                UpdateSelection(hitTest.Group, (ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Shift) == Keys.Shift, options, BetterListViewSelectionChangeMode.MouseButton, ref selection, ref navigation);

                            }
                            else
                            {
                                if ((GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.MouseFocus) == BetterListViewGroupHeaderBehavior.MouseFocus)
                                {
                                    navigation = new BetterListViewNavigationState(hitTest.Group);
                                }
                            }

                        }
                    }
                }

                # endregion

                # region Item before selection / check / drag
                // A check box click needs the same item under press and release, the left button,
                // a release over a sub-item check box, and the item must be among the items
                // recorded at press.
                if (state.State == BetterListViewState.ItemBeforeCheckMouse)
                {
                    if (ReferenceEquals(hitTest.ItemDisplay, lastHitTest.ItemDisplay))
                    {
                        var checkPress = state.CheckPressInfo;

                        if (e.Button == MouseButtons.Left)
                        {
                            if ((hitTest.Locations & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox)
                            {
                                if (checkPress.Items.Contains(hitTest.ItemDisplay))
                                {
                                    //item under cursor
                                    var subItem = checkPress.SubItem;
                                    try
                                    {
                                        BeginUpdate();

                                        // If the pressed item is selected, the new check state
                                        // goes to all SelectedItems together. Otherwise only that
                                        // one item changes.
                                        if (subItem.Item.Selected)
                                        {
                                            //in selected
                                            ChangeCheckState(subItem, SelectedItems, BetterListViewCheckStateChangeMode.Mouse);
                                        }
                                        else
                                        {
                                            //out of selected
                                            ChangeCheckState(subItem, new BetterListViewItemCollection(new[] { subItem.Item }), BetterListViewCheckStateChangeMode.Mouse);
                                        }

                                    }
                                    finally
                                    {
                                        EndUpdate(true);
                                    }

                                    Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                                }
                            }
                        }
                    }
                }
                # endregion

                // These are the item and group press states that can end in activation, label
                // editing, selection or an item context menu.
                if (state.State == BetterListViewState.GroupBeforeSelection || state.State == BetterListViewState.ItemBeforeSelection || state.State == BetterListViewState.ItemSelection || state.State == BetterListViewState.ItemBeforeDrag || state.State == BetterListViewState.ItemBeforeLabelEdit)
                {
                    # region Item before activate

                    // One-click activation needs the left button, a single click, an item under
                    // the pointer, and a release at exactly the same pixel as the press.
                    if (Activation == ItemActivation.OneClick && e.Button == MouseButtons.Left && e.Clicks == 1 && hitTest.ItemSelection != null)
                    {
                        if (e.Location.X == state.DragSelectionInfo.MouseDownLocation.X)
                        {
                            if (e.Location.Y == state.DragSelectionInfo.MouseDownLocation.Y)
                            {
                                var args = new BetterListViewItemActivateEventArgs(hitTest.ItemSelection, BetterListViewItemActivationSource.Mouse);

                                try
                                {
                                    BeginUpdate();

                                    // State becomes Normal and is committed before ItemActivate is
                                    // raised, so handlers see an idle control. Later checks in
                                    // this block now see Normal instead of the pressed state.
                                    state.State = BetterListViewState.Normal;
                                    SetInteractionState(state);
                                    OnItemActivate(args);
                                }
                                finally
                                {
                                    EndUpdate(true);
                                }
                            }
                        }
                    }
                    # endregion

                    # region Item before selection

                    //л-вой клик не в режиме ItemSelection || п-вый клик в данном режиме
                    if (e.Button == MouseButtons.Left && state.State != BetterListViewState.ItemSelection || e.Button == MouseButtons.Right && state.State == BetterListViewState.ItemSelection)
                    {
                        //в области item
                        if (hitTest.Group == null && ReferenceEquals(hitTest.ItemSelection, lastHitTest.ItemSelection))
                        {
                            //кооринаты выделения
                            var selectionRect = GetSelectionRectangle(e.Location);

                            // Reached for a left release outside ItemSelection or a right release
                            // during ItemSelection (&& binds before ||). The release must be on no
                            // group and on the same selectable item as the press.
                            BetterListViewItem foundItem = null;
                            // Counts the visible selectable items whose extended outer bounds meet
                            // the selection rectangle. foundItem keeps the last one found and is
                            // used only when the count is exactly 1.
                            var foundCount = 0;

                            // With no rows the scan is skipped and foundCount stays 0.
                            if (HasRows)
                            {
                                var contentOrigin = ContentOrigin;

                                //проходим по выборке
                                for (int index = visibleSelectableItemRange.First; index <= visibleSelectableItemRange.Last; index++)
                                {
                                    //находим item с нужными координатами
                                    var item = selectableItems[index];

                                    // Bounds are offset by ContentOrigin so they can be compared
                                    // with the rectangle built from the mouse location.
                                    var itemBounds = ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.BoundsOuterExtended;
                                    itemBounds.Offset(contentOrigin);

                                    //if Intersects
                                    if (selectionRect.IntersectsWith(itemBounds))
                                    {
                                        //запоминает данный item
                                        foundItem = item;
                                        foundCount += 1;
                                    }
                                }
                            }

                            // No item hit and a release purely in the content area clears the
                            // selection by assigning SelectedItemKeys directly, not through the
                            // snapshot.
                            if (foundCount == 0 && hitTest.Locations == BetterListViewHitTestLocations.ContentArea)
                            {
                                SelectedItemKeys = new BetterListViewItem[0];
                            }

                            //Если в области item
                            else if (foundCount == 1 && (hitTest.Locations & BetterListViewHitTestLocations.ColumnHeader) != BetterListViewHitTestLocations.ColumnHeader && (hitTest.Locations & BetterListViewHitTestLocations.SubItemCheckBox) != BetterListViewHitTestLocations.SubItemCheckBox)
                            {
                                // Exactly one item was hit and the release is not on a column
                                // header or check box. This branch either starts a label edit or
                                // updates the selection.
                                var editOnSingleClick = (LabelEditActivation & BetterListViewLabelEditActivation.SingleClick) == BetterListViewLabelEditActivation.SingleClick;
                                var editOnClickThrough = (LabelEditActivation & BetterListViewLabelEditActivation.ClickThrough) == BetterListViewLabelEditActivation.ClickThrough;
                                var shouldResetState = false;
                                bool canEdit;

                                // The sub-item to edit is the hit sub-item if there is one,
                                // otherwise the first sub-item of the hit item, otherwise null.
                                BetterListViewSubItem subItem;
                                if (hitTest.SubItem != null)
                                {
                                    subItem = hitTest.SubItem;
                                }
                                else if (hitTest.ItemSelection != null)
                                {
                                    subItem = hitTest.ItemSelection.SubItems[0];
                                }
                                else
                                {
                                    subItem = null;
                                }

                                // Editing needs LabelEdit on, a left click with no modifier keys,
                                // and exactly one item in the selection snapshot.
                                if (LabelEdit && subItem != null && e.Button == MouseButtons.Left && ModifierKeys == Keys.None && selection.HitTestItemMap.Count == 1)
                                {
                                    // Without ClickThrough, a click that only brought focus to the
                                    // control does not start an edit.
                                    if (editOnClickThrough || !editOnClickThrough && !InteractionState.WasUnfocused)
                                    {
                                        //копия его layout
                                        var layout = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)subItem.Item).LayoutBounds.Clone();
                                        // Offset by ContentOrigin so the cell bounds can be tested
                                        // against e.Location.
                                        layout.Offset(ContentOrigin);
                                        if ((hitTest.Locations & BetterListViewHitTestLocations.SubItem) == BetterListViewHitTestLocations.SubItem)
                                        {
                                            // A hit on column 0 is governed by LabelEditModeItems
                                            // and any other column by LabelEditModeSubItems. The
                                            // release must also fall inside that cell, and the
                                            // item must be the only key in HitTestItemMap.
                                            if (hitTest.SubItem.Index == 0 && LabelEditModeItems != BetterListViewLabelEditMode.None || hitTest.SubItem.Index != 0 && LabelEditModeSubItems != BetterListViewLabelEditMode.None)
                                            {
                                                canEdit = layout.SubItemBounds[subItem.Index].BoundsCell.Contains(e.Location);

                                                // The check above guarantees a count of 1, so
                                                // selectedItems[0] is the only selected item.
                                                var selectedItems = new BetterListViewItem[selection.HitTestItemMap.Count];
                                                selection.HitTestItemMap.Keys.CopyTo(selectedItems, 0);

                                                canEdit &= ReferenceEquals(subItem.Item, selectedItems[0]);
                                            }
                                            else
                                            {
                                                canEdit = false;
                                            }
                                        }
                                        else if ((hitTest.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item)
                                        {
                                            // A hit on the item but not on a sub-item part uses
                                            // the first cell's bounds.
                                            if (LabelEditModeItems != BetterListViewLabelEditMode.None)
                                            {
                                                canEdit = layout.SubItemBounds[0].BoundsCell.Contains(e.Location);

                                                var selectedItems = new BetterListViewItem[selection.HitTestItemMap.Count];
                                                selection.HitTestItemMap.Keys.CopyTo(selectedItems, 0);

                                                canEdit &= ReferenceEquals(hitTest.ItemSelection, selectedItems[0]);
                                            }
                                            else
                                            {
                                                canEdit = false;
                                            }
                                        }
                                        else
                                        {
                                            canEdit = false;
                                        }
                                    }
                                    else
                                    {

                                        canEdit = false;
                                    }
                                }
                                else
                                {
                                    canEdit = false;
                                }


                                // Passing the checks is not enough. Editing also needs the
                                // SingleClick flag, or the items recorded in DragSelectionInfo
                                // must equal the current snapshot keys, which means the click did
                                // not change the selection.
                                if (canEdit)
                                {
                                    if (editOnSingleClick || InteractionState.DragSelectionInfo.SelectedItems.EqualsContent(new Set<BetterListViewItem>(selection.HitTestItemMap.Keys)))
                                    {
                                        //make edit
                                        StartSubItemEdit(subItem, (LabelEditActivation & BetterListViewLabelEditActivation.Immediate) == BetterListViewLabelEditActivation.Immediate);
                                        // Re-read so the state set by StartSubItemEdit is what
                                        // gets committed. The label-edit check before the final
                                        // reset to Normal sees that state.
                                        state = InteractionState;

                                        //Set to true
                                        shouldResetState = true;
                                    }
                                }

                                // When no edit started, the clicked item is selected only if
                                // MultiSelect is on; otherwise this branch leaves the selection
                                // alone.
                                if (!shouldResetState)
                                {
                                    if (MultiSelect)
                                    {
                                        //Флаги с выделением
                                        var flags = SelectionOptions.Select;
                                        // Focus moves only when ending a click-like press. Ending
                                        // a drag selection selects without refocusing.
                                        if (state.State == BetterListViewState.ItemBeforeDrag || state.State == BetterListViewState.ItemBeforeSelection)
                                        {
                                            flags = flags | SelectionOptions.Focus;
                                        }

                                        if (state.State == BetterListViewState.ItemSelection)
                                        {
                                            changeMode = BetterListViewSelectionChangeMode.MouseDragSelection;
                                        }
                                        else
                                        {
                                            changeMode = BetterListViewSelectionChangeMode.MouseButton;
                                        }

                                        // Ctrl and Shift are read at release time. foundItem is
                                        // the single intersecting item found above.
                                        UpdateSelection(foundItem, (ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Shift) == Keys.Shift, flags, changeMode, ref selection, ref navigation);
                                    }
                                }
                            }
                        }
                    }
                    # endregion

                    # region Context menu click
                    //п-вый клик
                    if (e.Button == MouseButtons.Right)
                    {
                        // On a selected item BlankAreaContextMenu is used if set, otherwise
                        // ContextMenuStrip, and the selection is kept. On an unselected item the
                        // selection is cleared and ContextMenuStrip is used.
                        if ((hitTest.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item)
                        {
                            if (hitTest.ItemDisplay != null && hitTest.ItemDisplay.Selected)
                            {
                                if (BlankAreaContextMenu != null)
                                {
                                    contextMenu = BlankAreaContextMenu;
                                }
                                else
                                {
                                    contextMenu = ContextMenuStrip;
                                }
                            }
                            else
                            {
                                // Replaces any snapshot built by UpdateSelection earlier in this
                                // call, so right-clicking an unselected item ends with nothing
                                // selected.
                                selection = new SelectionSnapshot(new BetterListViewGroup[0], new BetterListViewItem[0], selection.Anchor);
                                changeMode = BetterListViewSelectionChangeMode.MouseButton;
                                contextMenu = ContextMenuStrip;
                            }
                        }
                        else if ((hitTest.Locations & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group && ItemContextMenu != null)
                        {
                            // Chosen only if ItemContextMenu is set; otherwise no menu comes from
                            // a group right-click here.
                            contextMenu = ItemContextMenu;
                        }
                        else if (BoundsContent.Contains(e.Location) && ContextMenuStrip != null)
                        {
                            // Same clear-and-show pattern as a right click in empty content in
                            // Normal state.
                            selection = new SelectionSnapshot(new BetterListViewGroup[0], new BetterListViewItem[0], selection.Anchor);
                            changeMode = BetterListViewSelectionChangeMode.MouseButton;
                            contextMenu = ContextMenuStrip;
                        }
                    }
                    # endregion

                    if (state.State == BetterListViewState.ItemSelection)
                    {
                        // Raised with the items gathered during the drag, before the state is
                        // reset below.
                        RaiseDragSelectionEnded(state.DragSelectionInfo.SelectedItems);
                    }
                }

                // Every state except the two label-edit states goes back to Normal, so an editor
                // just opened is not torn down.
                if (state.State != BetterListViewState.LabelEditInit && state.State != BetterListViewState.LabelEdit)
                {
                    state.State = BetterListViewState.Normal;
                }
                SetInteractionState(state);

                // Focus is set before the snapshot is applied, and both happen only if some region
                // chose a change mode.
                if (changeMode != BetterListViewSelectionChangeMode.Undefined)
                {
                    SetFocusedElement(navigation, changeMode);
                    ApplySelectionSnapshot(selection, changeMode);
                }

                // Recomputed after the changes above so the stored hit-test info matches the
                // updated layout.
                SetHitTestInfo(HitTest());

                RefreshView();

                if (contextMenu != null)
                {
                    // e.Location is client-relative and is converted to screen coordinates for the
                    // menu.
                    ShowContextMenu(contextMenu, PointToScreen(e.Location), ContextMenuPlacement);
                }
            }

            // Always called, so MouseUp subscribers are notified even while the control is
            // updating.
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Handles double-click. A pending flag drops the event entirely, base included. It
        /// auto-resizes a column on a border double-click, activates items in Standard or TwoClick
        /// mode, and raises the base event only for hits in the content area.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (isDoubleClickPending)
            {
                return;
            }

            // The event args are not always MouseEventArgs. When they are not, the stored
            // HitTestResult is used, and the guard below then forwards to base and returns.
            var args = e as MouseEventArgs;

            var state = InteractionState;

            BetterListViewHitTestInfo hitTest;

            if (args != null)
            {
                hitTest = HitTest(args.Location);
            }
            else
            {
                hitTest = HitTestResult;
            }

            // Updating, read-only, non-mouse and non-left double-clicks skip all handling but
            // still reach base.OnDoubleClick.
            if (IsUpdating || ReadOnly || args == null || args.Button != MouseButtons.Left)
            {
                base.OnDoubleClick(e);
                return;
            }

            // A double-click on a header border auto-sizes that column to its header and content.
            // This needs Details view, at least one item, and a click within
            // SystemInformation.DoubleClickSize of where the resize press began. With a width of 4
            // and a start X of 100, X 103 passes and X 105 does not.
            if (InteractionState.State == BetterListViewState.ColumnBeforeResize)
            {
                if ((hitTest.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) == BetterListViewHitTestLocations.ColumnHeaderBorder)
                {
                    if (View == BetterListViewView.Details)
                    {
                        if (Items.Count != 0)
                        {
                            if (Math.Abs(args.X - InteractionState.ColumnResizeInfo.StartLocation.X) <= SystemInformation.DoubleClickSize.Width)
                            {
                                if (Math.Abs(args.Y - InteractionState.ColumnResizeInfo.StartLocation.Y) <= SystemInformation.DoubleClickSize.Height)
                                {
                                    var columns = new Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>();
                                    columns.Add(hitTest.ColumnHeader, BetterListViewColumnHeaderAutoResizeStyle.HeaderSize | BetterListViewColumnHeaderAutoResizeStyle.ColumnContent);
                                    ApplyColumnAutoResize(columns, 0, false);
                                }
                            }
                        }
                    }
                }
            }

            // Activation on double-click applies to the item press states when the pointer is over
            // an item's selection area, and only in Standard or TwoClick activation.
            if (InteractionState.State == BetterListViewState.ItemBeforeDrag || InteractionState.State == BetterListViewState.ItemBeforeLabelEdit || InteractionState.State == BetterListViewState.ItemBeforeSelection || InteractionState.State == BetterListViewState.ItemSelection)
            {
                if ((hitTest.Locations & BetterListViewHitTestLocations.ItemSelection) == BetterListViewHitTestLocations.ItemSelection)
                {
                    if (Activation == ItemActivation.Standard || Activation == ItemActivation.TwoClick)
                    {
                        //Проверяем координаты их выделения
                        if (Math.Abs(args.X - InteractionState.DragSelectionInfo.MouseDownLocation.X) <= SystemInformation.DoubleClickSize.Width)
                        {
                            if (Math.Abs(args.Y - InteractionState.DragSelectionInfo.MouseDownLocation.Y) <= SystemInformation.DoubleClickSize.Height)
                            {
                                //activate

                                var activateArgs = new BetterListViewItemActivateEventArgs(hitTest.ItemSelection, BetterListViewItemActivationSource.Mouse);

                                // Returns to Normal and commits before raising ItemActivate, as in
                                // the one-click path of OnMouseUp.
                                state.State = BetterListViewState.Normal;
                                SetInteractionState(state);
                                OnItemActivate(activateArgs);
                            }
                        }
                    }
                }
            }

            // The base DoubleClick event is raised only for hits that include the content area.
            // Header or border double-clicks stop here after their own handling.
            if ((hitTest.Locations & BetterListViewHitTestLocations.ContentArea) == BetterListViewHitTestLocations.ContentArea)
            {
                state.State = BetterListViewState.Normal;
                SetInteractionState(state);

                base.OnDoubleClick(e);
            }
        }

        /// <summary>
        /// Wheel scrolling runs only when the control is not updating or read-only and no modifier
        /// other than Shift is held. base.OnMouseWheel is called in every case.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (!IsUpdating && !ReadOnly && (ModifierKeys & ~Keys.Shift) == Keys.None)
            {
                if (e.Delta != 0f && (HScrollBarVisible || VScrollBarVisible))
                {
                    // Converts the wheel delta to scroll steps with the sign flipped. Delta 120
                    // with MouseWheelScrollExtent 3 gives -3, scrolling back; Delta -240 gives 6.
                    var delta = -e.Delta * MouseWheelScrollExtent / 120f;

                    //true if VScroll
                    var orientationVertical = CurrentLayoutItems.OrientationVertical;

                    // Shift, or a missing scroll bar along the layout's own direction, switches
                    // scrolling to the other axis.
                    if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift || orientationVertical && !VScrollBarVisible || !orientationVertical && !HScrollBarVisible)
                    {
                        orientationVertical = !orientationVertical;
                    }

                    int currentValue;
                    int newValue;

                    if (orientationVertical)
                    {
                        currentValue = ScrollPositionVertical;
                        // Adds SmallChange times delta, rounded, then clamps between Minimum and
                        // Maximum - LargeChange + 1, the last position that still fills the view.
                        // With Max 199, LargeChange 50, SmallChange 10, current 140 and delta 3,
                        // the sum 170 clamps to 150.
                        newValue = Math.Min(Math.Max(ScrollPositionVertical + (int)Math.Round(VScrollBar.SmallChange * delta), VScrollBar.Minimum), VScrollBar.Maximum - VScrollBar.LargeChange + 1);

                        // The position is assigned only when it actually changes.
                        if (newValue != currentValue)
                        {
                            //Скролл
                            ScrollPositionVertical = newValue;
                        }
                    }
                    else
                    {
                        currentValue = ScrollPositionHorizontal;
                        // Same clamp as the vertical case, using the horizontal scroll bar limits.
                        newValue = Math.Min(Math.Max(ScrollPositionHorizontal + (int)Math.Round(HScrollBar.SmallChange * delta), HScrollBar.Minimum), HScrollBar.Maximum - HScrollBar.LargeChange + 1);

                        if (newValue != currentValue)
                        {
                            ScrollPositionHorizontal = newValue;
                        }
                    }
                }
            }
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Losing mouse capture during a drag selection raises the drag-selection-ended event. The
        /// state then returns to Normal unless an item drag or label edit is in progress, since
        /// those outlive capture.
        /// </summary>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            var state = InteractionState;

            if (state.State == BetterListViewState.ItemSelection)
            {
                RaiseDragSelectionEnded(InteractionState.DragSelectionInfo.SelectedItems);
            }

            if (InteractionState.State != BetterListViewState.ItemDrag && InteractionState.State != BetterListViewState.LabelEditInit && InteractionState.State != BetterListViewState.LabelEdit)
            {
                var currentState = InteractionState;
                currentState.State = BetterListViewState.Normal;

                SetInteractionState(currentState);
            }

            base.OnMouseCaptureChanged(e);
        }

        /// <summary>
        /// Sets the pointer for the given kind. Custom uses the cursor field. Hand goes through the
        /// native SetCursor with the system hand cursor instead of the Cursor property. Any other
        /// kind leaves the cursor unchanged.
        /// </summary>
        private void ApplyCursor(CursorKind kind)
        {

            switch (kind)
            {
                case CursorKind.Move:
                    base.Cursor = Cursors.SizeAll;
                    break;
                case CursorKind.ResizeColumn:
                    base.Cursor = Cursors.VSplit;
                    break;
                case CursorKind.Custom:
                    base.Cursor = cursor;
                    break;
                case CursorKind.Hand:
                    NativeMethods.SetCursor(NativeMethods.LoadCursor(0, NativeMethods.IDC_HAND));
                    break;
            }
        }
        #endregion

        #region Misc properties
        /// <summary>
        /// The accessibility properties repeat the base members with designer category and
        /// default-value attributes. Reads and writes go straight to the base control, and
        /// DefaultValue affects only designer serialization and reset.
        /// </summary>
        [Category("Accessibility")]
        [DefaultValue("")]
        public string AccessibleDefaultActionDescription
        {
            get
            {
                return base.AccessibleDefaultActionDescription;
            }
            set
            {
                base.AccessibleDefaultActionDescription = value;
            }
        }

        [Category("Accessibility")]
        [DefaultValue("List Control")]
        public string AccessibleDescription
        {
            get
            {
                return base.AccessibleDescription;
            }
            set
            {
                base.AccessibleDescription = value;
            }
        }

        [Category("Accessibility")]
        [DefaultValue("BetterListView")]
        public string AccessibleName
        {
            get
            {
                return base.AccessibleName;
            }
            set
            {
                base.AccessibleName = value;
            }
        }

        [Category("Accessibility")]
        [DefaultValue(AccessibleRole.List)]
        public AccessibleRole AccessibleRole
        {
            get
            {
                return base.AccessibleRole;
            }
            set
            {
                base.AccessibleRole = value;
            }
        }

        /// <summary>
        /// Skips equal values. Any change only needs a redraw, done by invalidating at level None
        /// with the Draw flag and then calling RefreshView.
        /// </summary>
        [Category("Appearance")]
        [Description("Background image alignment; works with BackgroundImageLayout.None")]
        public ContentAlignment BackgroundImageAlignment
        {
            get
            {
                return backgroundImageAlignment;
            }
            set
            {
                if (backgroundImageAlignment == value)
                {
                    return;
                }
                backgroundImageAlignment = value;
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                RefreshView();
            }
        }

        /// <summary>
        /// Same equal-value guard and redraw as the alignment setter, applied to the base layout
        /// property.
        /// </summary>
        [Category("Appearance")]
        [Description("Gets or sets the background image layout as defined in the System.Windows.Forms.ImageLayout enumeration.")]
        public override ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }
            set
            {
                if (base.BackgroundImageLayout == value)
                {
                    return;
                }
                base.BackgroundImageLayout = value;
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                RefreshView();
            }
        }

        /// <summary>
        /// A byte, so the value is limited to 0 through 255. Changes trigger a redraw only.
        /// </summary>
        [Category("Appearance")]
        [Description("Background image opacity")]
        public byte BackgroundImageOpacity
        {
            get
            {
                return backgroundImageOpacity;
            }
            set
            {
                if (backgroundImageOpacity == value)
                {
                    return;
                }
                backgroundImageOpacity = value;
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                RefreshView();
            }
        }

        /// <summary>
        /// Switching to TwoState turns every indeterminate item to Unchecked, with change mode
        /// UserCode. Any change then invalidates all items and remeasures, since check boxes affect
        /// item layout.
        /// </summary>
        [Category("Appearance")]
        [Description("Display of the check boxes")]
        public BetterListViewCheckBoxes CheckBoxes
        {
            get
            {
                return checkBoxMode;
            }
            set
            {
                if (checkBoxMode == value)
                {
                    return;
                }
                checkBoxMode = value;

                if (value == BetterListViewCheckBoxes.TwoState)
                {
                    foreach (var item in Items)
                    {
                        if (item.CheckState == CheckState.Indeterminate)
                        {
                            item.UpdateCheckState(CheckState.Unchecked, BetterListViewCheckStateChangeMode.UserCode, false);
                        }
                    }
                }

                foreach (var item in this)
                {
                    ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Invalidated);
                }

                Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);

                RefreshView();
            }
        }

        /// <summary>
        /// Affects the position of items without visible check boxes, so every item is invalidated
        /// and remeasured, not just redrawn.
        /// </summary>
        [Category("Appearance")]
        [Description("Keep items with hidden check box aligned the same way as items with visible check box")]
        [DefaultValue(true)]
        public bool CheckBoxesAlign
        {
            get
            {
                return checkBoxesAlign;
            }
            set
            {
                if (checkBoxesAlign == value)
                {
                    return;
                }
                checkBoxesAlign = value;

                foreach (var item in this)
                {
                    ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Invalidated);
                }

                Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);

                RefreshView();
            }
        }

        /// <summary>
        /// Unlike the other color setters, this one has no equality check and no invalidation, so a
        /// new color shows on the next paint.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the column resizing line")]
        public Color ColorColumnResizeLine
        {
            get
            {
                return colorColumnResizeLine;
            }
            set
            {
                // An empty color falls back to DefaultColorColumnResizeLine.
                colorColumnResizeLine = value.IsEmpty ? DefaultColorColumnResizeLine : value;
            }
        }

        /// <summary>
        /// Equal values return early. An empty color is replaced by the default before storing, and
        /// a change causes a redraw.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the grid lines")]
        public Color ColorGridLines
        {
            get
            {
                return colorGridLines;
            }
            set
            {
                if (colorGridLines == value)
                {
                    return;
                }
                // An empty color falls back to DefaultColorGridLines.
                colorGridLines = (value.IsEmpty ? DefaultColorGridLines : value);

                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);

                RefreshView();
            }
        }

        /// <summary>
        /// An empty color falls back to the color of BetterListViewInsertionMark.Empty. No redraw
        /// is requested, so the change shows on the next paint.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the insertion mark (column headers)")]
        public Color ColorInsertionMark
        {
            get
            {
                return insertionMarkColor;
            }
            set
            {
                if (insertionMarkColor == value)
                {
                    return;
                }
                insertionMarkColor = (value.IsEmpty ? BetterListViewInsertionMark.Empty.Color : value);
            }
        }

        /// <summary>
        /// Equal values return early. A changed color triggers a redraw through Invalidate and
        /// RefreshView.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the label highlight rectangle.")]
        public Color ColorSearchHighlight
        {
            get
            {
                return colorSearchHighlight;
            }
            set
            {
                if (colorSearchHighlight == value)
                {
                    return;
                }
                // An empty color falls back to DefaultColorSearchHighlight.
                colorSearchHighlight = (value.IsEmpty ? DefaultColorSearchHighlight : value);

                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);

                RefreshView();
            }
        }

        /// <summary>
        /// Same pattern as ColorSearchHighlight: equality guard, default for empty colors, then a
        /// redraw.
        /// </summary>
        [Category("Appearance")]
        [Description("Color of the label highlight rectangle border.")]
        public Color ColorSearchHighlightBorder
        {
            get
            {
                return colorSearchHighlightBorder;
            }
            set
            {
                if (colorSearchHighlightBorder == value)
                {
                    return;
                }
                // An empty color falls back to DefaultColorSearchHighlightBorder.
                colorSearchHighlightBorder = (value.IsEmpty ? DefaultColorSearchHighlightBorder : value);

                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);

                RefreshView();
            }
        }
        #endregion
    }
}
