/*
 * Handles mouse presses and moves with a state machine kept in InteractionState. OnMouseDown
 * hit-tests the press, takes focus, and picks a pending state: group expand, group selection,
 * check box press, item drag, selection or label edit, rubber-band selection, column resize or
 * column selection. OnMouseMove advances those pending states once the pointer has moved at least
 * the system drag size: column selection becomes reorder, before-resize becomes resize,
 * before-selection becomes rubber-band selection, and before-drag starts drag-and-drop. Both
 * methods edit local copies of the interaction state, navigation state and selection snapshot,
 * then write them back in that order before refreshing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView {
    public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>, IEnumerable {
        protected override void OnMouseDown(MouseEventArgs e) {
            // Any label edit in progress is ended before the press is examined; the second
            // argument is true only when the current state is LabelEdit.
            EndLabelEditCore(false, InteractionState.State == BetterListViewState.LabelEdit);

            // These are local copies; every change below is made to them and applied together at
            // the end of the method.
            InteractionState state = InteractionState;
            BetterListViewNavigationState navigation = NavigationState;
            SelectionSnapshot selection = SelectionSnapshot;

            BetterListViewHitTestInfo hitInfo = HitTest(e.Location);
            // The hit test of the press itself is stored here, apart from the hover hit test set
            // further down.
            lastHitTest = hitInfo;

            // While the control is updating, a press changes no state and only reaches the base
            // handler.
            if(!IsUpdating) {
                // A right-button press cancels a column reorder in progress.
                if(state.State == BetterListViewState.ColumnReorder && e.Button == MouseButtons.Right) {
                    state.State = BetterListViewState.Normal;
                }

                // Recorded before Focus is called, so it tells whether the control lacked focus at
                // the moment of the press.
                state.WasUnfocused = !Focused;

                if(!Focused) {
                    try {
                        // Focus is taken inside an update block, and the finally clause makes sure
                        // EndUpdate runs even if focusing throws.
                        BeginUpdate();
                        Focus();
                    } finally {
                        EndUpdate(true);
                    }
                }

                // While a keyboard check box press is pending, a mouse press starts nothing new,
                // though the state is still written back below.
                if(state.State != BetterListViewState.ItemBeforeCheckKeyboard) {
                    // The group expand button is tested first and is not gated by ReadOnly, so
                    // groups can still be expanded in a read-only list.
                    if((hitInfo.Locations & BetterListViewHitTestLocations.GroupExpandButton) == BetterListViewHitTestLocations.GroupExpandButton) {
                        state.State = BetterListViewState.GroupBeforeExpand;
                    } else if(!ReadOnly && (hitInfo.Locations & BetterListViewHitTestLocations.Group) == BetterListViewHitTestLocations.Group && (GroupHeaderBehavior & (BetterListViewGroupHeaderBehavior.MouseFocus | BetterListViewGroupHeaderBehavior.MouseHighlight | BetterListViewGroupHeaderBehavior.MouseSelect)) != 0) {
                        state.State = BetterListViewState.GroupBeforeSelection;

                        try {
                            BeginUpdate();
                            EnsureVisible(hitInfo.Group);
                        } finally {
                            EndUpdate();
                        }
                    } else if(!ReadOnly) {
                        bool checkBoxHit;
                        if((hitInfo.Locations & BetterListViewHitTestLocations.SubItemCheckBox) == BetterListViewHitTestLocations.SubItemCheckBox) {
                            // Sub-item 0 is the item's own column, so its check box uses the
                            // item's setting; other columns use the sub-item's own flag.
                            checkBoxHit = hitInfo.SubItem.Index == 0 ? hitInfo.ItemDisplay.IsCheckBoxEnabled : hitInfo.SubItem.IsCheckBoxEnabled;
                        } else {
                            checkBoxHit = false;
                        }

                        if(checkBoxHit) {
                            BetterListViewItem item = hitInfo.ItemDisplay;
                            BetterListViewSubItem subItem = hitInfo.SubItem;
                            BetterListViewReadOnlyItemSet items;
                            // With GroupItemCheck on, pressing the check box of a selected item
                            // targets every selected item. With three items selected, the set has
                            // all three; on an unselected item it has only that item.
                            if(GroupItemCheck && item.Selected) {
                                items = new BetterListViewReadOnlyItemSet(SelectedItemKeys);
                            } else {
                                items = new BetterListViewReadOnlyItemSet(new BetterListViewItem[] { hitInfo.ItemDisplay });
                            }
                            // The check state is not changed here; the press is only recorded with
                            // its target sub-item and items.
                            state.State = BetterListViewState.ItemBeforeCheckMouse;
                            state.CheckPressInfo = new CheckPressState(subItem, items);
                        } else if((hitInfo.Locations & BetterListViewHitTestLocations.ItemSelection) == BetterListViewHitTestLocations.ItemSelection) {
                            bool selectNow;
                            if(MultiSelect) {
                                // In multi-select mode the item is selected at once only for a
                                // press on its image or text, while it is not selected and Ctrl is
                                // up. Pressing an already selected item therefore leaves the
                                // current multi-selection as it is.
                                selectNow = (hitInfo.Locations & (BetterListViewHitTestLocations.ItemImage | BetterListViewHitTestLocations.ItemText | BetterListViewHitTestLocations.SubItemImage | BetterListViewHitTestLocations.SubItemText)) != 0 && !hitInfo.ItemSelection.Selected && !((Control.ModifierKeys & Keys.Control) == Keys.Control);
                            } else {
                                selectNow = true;
                            }

                            if(selectNow) {
                                // The second argument is true only for Ctrl in single-select mode,
                                // and the third for Shift. Focus and anchor move with the
                                // selection, and the changes land in the local copies through ref.
                                UpdateSelection(hitInfo.ItemSelection, !MultiSelect && (Control.ModifierKeys & Keys.Control) == Keys.Control, (Control.ModifierKeys & Keys.Shift) == Keys.Shift, SelectionOptions.UpdateFocus | SelectionOptions.UpdateAnchor, BetterListViewSelectionChangeMode.MouseButton, ref selection, ref navigation);
                            }

                            // Dragging needs the item to be selected, or just selected, and either
                            // item reordering or AllowDrag.
                            bool canDrag = (hitInfo.ItemSelection.Selected || selectNow) && (ItemReorderMode != BetterListViewItemReorderMode.Disabled || AllowDrag);

                            // A possible drag takes priority, then multi-select rubber banding. In
                            // single-select mode with no drag, selectNow is always true, so the
                            // press arms label editing.
                            if(canDrag || MultiSelect) {
                                state.State = canDrag ? BetterListViewState.ItemBeforeDrag : BetterListViewState.ItemBeforeSelection;
                            } else if(hitInfo.ItemSelection.Selected || selectNow) {
                                state.State = BetterListViewState.ItemBeforeLabelEdit;
                            }

                            // This reads the SelectionSnapshot property rather than the local
                            // copy, so it captures the items and groups as they were before this
                            // press changed the selection.
                            state.DragSelectionInfo = new BetterListViewDragSelectionArgs(e.Location, ScrollPosition, new BetterListViewReadOnlyGroupSet(GetItemGroups(SelectionSnapshot.HitTestItemMap.Keys)), new BetterListViewReadOnlyItemSet(SelectionSnapshot.HitTestItemMap.Keys), (Control.ModifierKeys & Keys.Control) == Keys.Control, (Control.ModifierKeys & Keys.Shift) == Keys.Shift);

                            // Only the left button moves keyboard navigation to the pressed item.
                            if(e.Button == MouseButtons.Left) {
                                navigation = new BetterListViewNavigationState(hitInfo.ItemSelection, 0);
                            }

                            try {
                                BeginUpdate();
                                EnsureVisible(hitInfo.ItemSelection);
                            } finally {
                                EndUpdate();
                            }
                        } else {
                            // This is a press on empty space inside the content bounds.
                            if((hitInfo.Locations & BetterListViewHitTestLocations.ItemSelection) != BetterListViewHitTestLocations.ItemSelection && BoundsContent.Contains(e.Location)) {
                                // Rubber-band selection is armed only in multi-select mode, and
                                // only when there are rows or group headers to select.
                                if(HasRows || ShowGroupHeaders) {
                                    if(MultiSelect) {
                                        state.State = BetterListViewState.ItemBeforeSelection;
                                        state.DragSelectionInfo = new BetterListViewDragSelectionArgs(e.Location, ScrollPosition, new BetterListViewReadOnlyGroupSet(GetItemGroups(SelectionSnapshot.HitTestItemMap.Keys)), new BetterListViewReadOnlyItemSet(SelectionSnapshot.HitTestItemMap.Keys), (Control.ModifierKeys & Keys.Control) == Keys.Control, (Control.ModifierKeys & Keys.Shift) == Keys.Shift);

                                        if(AllowAutoScroll) {
                                            AutoScrollStart(BetterListViewAutoScrollMode.Outside);
                                        }
                                    }
                                }

                                // In single-select mode a press on empty space clears the
                                // selection.
                                if(HasRows && !MultiSelect) {
                                    selection = SelectionSnapshot.Empty;
                                }
                            } else if((hitInfo.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) == BetterListViewHitTestLocations.ColumnHeaderBorder && hitInfo.ColumnHeader.AllowResize && ColumnsVisible && e.Button == MouseButtons.Left) {
                                state.State = BetterListViewState.ColumnBeforeResize;
                                state.ColumnResizeInfo = new ColumnResizeState(e.Location, hitInfo.ColumnHeader, hitInfo.ColumnHeader.Width, hitInfo.ColumnHeader.Width, hitInfo.ColumnHeader.SmoothResize);
                            } else if((hitInfo.Locations & BetterListViewHitTestLocations.ColumnHeader) == BetterListViewHitTestLocations.ColumnHeader && ColumnsVisible && e.Button == MouseButtons.Left && e.Location.X >= 0 && e.Location.Y >= 0) {
                                state.State = BetterListViewState.ColumnSelection;
                                state.ColumnSelectionInfo = new ColumnHeaderElement(e.Location, hitInfo.ColumnHeader);
                            }
                        }
                    }
                }


                // The pieces are written back in a fixed order: interaction state, focused
                // element, selection, then a fresh hit test, followed by a single refresh.
                SetInteractionState(state);
                SetFocusedElement(navigation, BetterListViewSelectionChangeMode.MouseButton);
                ApplySelectionSnapshot(selection, BetterListViewSelectionChangeMode.MouseButton);
                SetHitTestInfo(HitTest());

                RefreshView();
            }

            // The base handler runs in every case, including while updating, so MouseDown
            // subscribers still receive the event.
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            // The state machine only advances when the control is not updating and not read-only.
            // Hover hit testing and tooltips further down need only the first condition.
            if(!IsUpdating && !ReadOnly) {
                InteractionState state = InteractionState;
                BetterListViewNavigationState navigation = NavigationState;
                SelectionSnapshot selection = SelectionSnapshot;

                BetterListViewHitTestInfo hitInfo = HitTest(e.Location);

                if(state.State == BetterListViewState.ColumnReorder) {
                    // The reorder is cancelled once the pointer leaves a band of three header
                    // heights above or below the header. With a 24-pixel header the band is 72
                    // pixels, so y = -73 cancels it.
                    int reorderMargin = HeaderBounds.Height * 3;

                    if(e.Y < -reorderMargin || e.Y >= HeaderBounds.Bottom + reorderMargin) {
                        state.State = BetterListViewState.Normal;
                    }
                }

                // In the idle state the cursor follows the hover target: a resize cursor on a
                // resizable border, a hand over an item when activation is OneClick, otherwise the
                // default.
                if(state.State == BetterListViewState.Normal) {
                    if((hitInfo.Locations & BetterListViewHitTestLocations.ColumnHeaderBorder) == BetterListViewHitTestLocations.ColumnHeaderBorder && hitInfo.ColumnHeader.AllowResize) {
                        ApplyCursor(CursorKind.ResizeColumn);
                    } else if(Activation == ItemActivation.OneClick && (hitInfo.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item) {
                        ApplyCursor(CursorKind.Hand);
                    } else {
                        ResetCursor();
                    }
                }

                if(state.State == BetterListViewState.ColumnSelection) {
                    // Only horizontal travel counts here. A move of at least the drag width turns
                    // the header press into a reorder, provided reordering is enabled.
                    if(Math.Abs(e.Location.X - state.ColumnSelectionInfo.StartLocation.X) >= SystemInformation.DragSize.Width && ColumnReorderMode != BetterListViewColumnReorderMode.None) {
                        BetterListViewColumnHeader column = hitInfo.ColumnHeader;

                        if(column != null && ClientRectangleInner.Contains(e.Location)) {
                            ApplyCursor(CursorKind.Drag);

                            BetterListViewColumnHeaderBounds columnBounds = (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)column).LayoutBounds;

                            // A snapshot image of the header is taken for drag feedback; the sort
                            // glyph is drawn only if the column is in sortList.
                            Bitmap columnImage = ListViewPainter.CreateColumnHeaderImage(ImageListColumns, column, columnBounds, sortList.Contains(column.Index) ? column.SortOrder : BetterListViewSortOrder.None, LayoutColumns.MaximumTextLines, Columns.Count);

                            state.State = BetterListViewState.ColumnReorder;
                            state.ColumnDragInfo = new ColumnDragState(e.Location, ScrollPositionHorizontal, column, columnImage);

                            // Horizontal auto-scroll is started only for a vertical item layout
                            // whose horizontal scroll bar is visible.
                            if(AllowAutoScroll && CurrentLayoutItems.OrientationVertical && HScrollBarVisible) {
                                AutoScrollStart(BetterListViewAutoScrollMode.Horizontal);
                            }
                        }
                    }
                }

                if(state.State == BetterListViewState.ColumnReorder) {
                    // During a reorder, each move redraws only the header area.
                    Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, HeaderBounds);
                }

                if(state.State == BetterListViewState.ColumnBeforeResize || state.State == BetterListViewState.ColumnResize) {
                    ColumnResizeState resizeState = state.ColumnResizeInfo;

                    // The width follows the horizontal travel from the press. Start width 100,
                    // press at x=200, pointer at x=230 gives 130, which is then clamped; because
                    // the minimum is applied last, it wins if it exceeds the maximum.
                    int newWidth = resizeState.StartWidth + e.X - resizeState.StartLocation.X;
                    newWidth = Math.Min(newWidth, resizeState.ColumnHeader.MaximumWidth);
                    newWidth = Math.Max(newWidth, resizeState.ColumnHeader.MinimumWidth);

                    // The width-changing event fires only when the clamped width actually differs
                    // from the width set so far.
                    if(newWidth != resizeState.CurrentWidth) {
                        BetterListViewColumnWidthChangingEventArgs widthArgs = new BetterListViewColumnWidthChangingEventArgs(resizeState.ColumnHeader, BetterListViewColumnWidthChangeSource.ResizeMouse, newWidth);

                        try {
                            BeginUpdate();
                            // Handlers see the proposed width and may cancel, which drops the
                            // interaction back to Normal.
                            OnColumnWidthChanging(widthArgs);
                        } finally {
                            EndUpdate(true);
                        }

                        if(widthArgs.Cancel) {
                            state.State = BetterListViewState.Normal;
                        } else {
                            state.State = BetterListViewState.ColumnResize;

                            // With smooth resize the width is applied live and every item is
                            // invalidated in Details view. Otherwise the width is not changed here
                            // and only a redraw is requested.
                            if(resizeState.SmoothResize) {
                                resizeState.ColumnHeader.UpdateWidth(newWidth, BetterListViewColumnWidthChangeSource.ResizeMouse, false);

                                if(View == BetterListViewView.Details) {
                                    foreach(BetterListViewItem item in this) {
                                        ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Invalidated);
                                    }
                                }

                                Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
                            } else {
                                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
                            }
                        }

                        // CurrentWidth is updated even after a cancel, and the edited copy is
                        // stored back into the state.
                        resizeState.CurrentWidth = newWidth;
                        state.ColumnResizeInfo = resizeState;
                    }
                }

                if(state.State == BetterListViewState.ItemBeforeSelection) {
                    Rectangle selectionRect = GetSelectionRectangle(e.Location);

                    // Rubber banding starts only once the rectangle reaches the drag size on
                    // either axis, and only if at least the double-click time has passed since
                    // lastClickTime.
                    if(selectionRect.Width >= SystemInformation.DragSize.Width || selectionRect.Height >= SystemInformation.DragSize.Height) {
                        if(DateTime.Now.Subtract(lastClickTime).TotalMilliseconds >= SystemInformation.DoubleClickTime) {
                            state.State = BetterListViewState.ItemSelection;
                            BetterListViewDragSelectionArgs dragSelection = state.DragSelectionInfo;
                            // The scroll position and the selected items are captured again at the
                            // moment the band actually starts.
                            dragSelection.ScrollPosition = ScrollPosition;
                            dragSelection.SelectedItems = new BetterListViewReadOnlyItemSet(SelectedItemKeys);
                            state.DragSelectionInfo = dragSelection;

                            // A band started on bare content area without Shift clears keyboard
                            // focus.
                            if(hitInfo.Locations == BetterListViewHitTestLocations.ContentArea && (Control.ModifierKeys & Keys.Shift) != Keys.Shift) {
                                navigation = BetterListViewNavigationState.Empty;
                            }

                            if(AllowAutoScroll) {
                                AutoScrollStart(BetterListViewAutoScrollMode.Outside);
                            }
                        }
                    }
                }

                if(state.State == BetterListViewState.ItemSelection) {
                    // The selection is recomputed from the band on every move.
                    ApplyDragSelection(state.DragSelectionInfo, e.Location, ref selection);
                }

                if(state.State == BetterListViewState.ItemBeforeDrag) {
                    if(ItemReorderMode != BetterListViewItemReorderMode.Disabled || AllowDrag) {
                        Rectangle dragRect = GetSelectionRectangle(e.Location);

                        if(dragRect.Width >= SystemInformation.DragSize.Width || dragRect.Height >= SystemInformation.DragSize.Height) {
                            DataObject dataObject = new DataObject();

                            // The drag payload carries the control name, DragSourceID and a
                            // collection of the selected items, stored with its own type as the
                            // format.
                            BetterListViewItemDragData dragData = new BetterListViewItemDragData(Name, DragSourceID, new BetterListViewItemCollection(SelectedItems));
                            dataObject.SetData(typeof(BetterListViewItemDragData), dragData);

                            // DoDragDrop uses whatever Data and AllowedEffect the args hold after
                            // OnBeforeDrag, so handlers can replace them or cancel the drag.
                            BetterListViewBeforeDragEventArgs beforeDragArgs = new BetterListViewBeforeDragEventArgs(dataObject, 0, e.X, e.Y, AllowedDragEffects, DragDropEffects.None);

                            try {
                                BeginUpdate();
                                OnBeforeDrag(beforeDragArgs);
                            } finally {
                                EndUpdate(true);
                            }

                            if(!beforeDragArgs.Cancel) {
                                state.State = BetterListViewState.ItemDrag;
                                isDoubleClickPending = true;

                                // DoDragDrop blocks until the drag ends. The live selection and
                                // navigation are then read again so that the copies taken before
                                // the drag do not overwrite changes made during it.
                                DoDragDrop(beforeDragArgs.Data, beforeDragArgs.AllowedEffect);

                                state.State = BetterListViewState.Normal;
                                selection = SelectionSnapshot;
                                navigation = NavigationState;

                                foreach(BetterListViewItem item in this) {
                                    ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Invalidated);
                                }

                                // Every item is invalidated and elements are measured again, since
                                // the drag may have changed the list.
                                Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
                            }
                        }
                    }
                }

                // Write-back happens in the same order as in OnMouseDown, tagged as a
                // drag-selection change.
                SetInteractionState(state);
                SetFocusedElement(navigation, BetterListViewSelectionChangeMode.MouseDragSelection);
                ApplySelectionSnapshot(selection, BetterListViewSelectionChangeMode.MouseDragSelection);
            }

            if(!IsUpdating) {
                // Hover hit testing, repaint and tooltip updates run even in read-only mode.
                SetHitTestInfo(HitTest(e.Location));

                RefreshView();
                UpdateToolTip();
            }

            base.OnMouseMove(e);
        }
    }
}
