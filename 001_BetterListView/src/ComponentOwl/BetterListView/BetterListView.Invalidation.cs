/*
 * Handles repainting and deferred work for the list view. SetFocusedElement and SetHitTestInfo
 * store a new focus or hover state, mark for redraw the screen rectangles whose look can change,
 * and then raise a change event. ProcessInvalidation works through the pending InvalidationInfo in
 * a fixed order: rebuild, drop an inactive focus, measure and auto-resize columns until stable,
 * scroll bars, positions, scroll layout, ensure-visible, cache reset and redraw. PostponeCall
 * keeps one queued call per call type. TryExecutePostponedCall and ExecutePostponedCalls run
 * queued calls once a window handle exists and the requested level allows it. AppendDiagnostics
 * writes a text report of the control's state.
 */
namespace ComponentOwl.BetterListView
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Text;
    using System.Windows.Forms;

    public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
    {
        /// <summary>
        /// Moves focus to the group or item in navigation, requests a redraw of the old and new
        /// focused element, raises FocusedItemChanged and tells accessibility clients. Nothing
        /// happens when navigation equals the current NavigationState, so repeated calls with the
        /// same target raise no event.
        /// </summary>
        internal void SetFocusedElement(BetterListViewNavigationState navigation, BetterListViewSelectionChangeMode mode)
        {
            if (navigation == NavigationState)
            {
                return;
            }
            // Only keyboard changes turn the focus rectangle on. Other modes leave
            // FocusRectangleDisplayed as it is.
            if (mode == BetterListViewSelectionChangeMode.Keyboard)
            {
                FocusRectangleDisplayed = true;
            }
            // The focused element is a group or an item, so for each state one of the two as-casts
            // gives null.
            BetterListViewGroup oldGroup = focusedElement.Element as BetterListViewGroup;
            BetterListViewGroup newGroup = navigation.Element as BetterListViewGroup;
            BetterListViewItem oldItem = focusedElement.Element as BetterListViewItem;
            BetterListViewItem newItem = navigation.Element as BetterListViewItem;
            // A column index is kept only when the element is an item. For a group or an empty
            // state it is NoIndex.
            int oldColumnIndex = (oldItem != null) ? focusedElement.ColumnIndex : NoIndex;
            int newColumnIndex = (newItem != null) ? navigation.ColumnIndex : NoIndex;
            // The event arguments are built from focusedElement before it is overwritten on the
            // next line, so they still hold the old group, item and column.
            BetterListViewFocusedItemChangedEventArgs eventArgs = new BetterListViewFocusedItemChangedEventArgs(oldGroup, oldItem, oldColumnIndex, newGroup, newItem, newColumnIndex);
            // The new focus is stored before any redraw request or event, so drawing code and
            // event handlers see the new focused element.
            focusedElement = navigation;
            bool singleBoundary = CurrentLayoutItems.SingleBoundary;
            // The old group is repainted only while it still belongs to this control. For an
            // element that has left the list, its layout bounds say nothing about this control's
            // surface.
            if (oldGroup != null && object.ReferenceEquals(oldGroup.ListView, this))
            {
                Rectangle oldGroupBounds = ((IBetterListViewLayoutElementDisplayable)oldGroup).LayoutBounds.BoundsOuterExtended;
                // Layout bounds are shifted by ContentOrigin into the coordinates that Invalidate
                // takes here. The same shift is used for every focus rectangle below.
                oldGroupBounds.Offset(ContentOrigin);
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldGroupBounds);
            }
            if (newGroup != null)
            {
                Rectangle newGroupBounds = ((IBetterListViewLayoutElementDisplayable)newGroup).LayoutBounds.BoundsOuterExtended;
                newGroupBounds.Offset(ContentOrigin);
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, newGroupBounds);
            }
            if (oldItem != null && object.ReferenceEquals(oldItem.ListView, this))
            {
                Rectangle oldItemBounds = ((IBetterListViewLayoutElementDisplayable)oldItem).LayoutBounds.BoundsOuterExtended;
                oldItemBounds.Offset(ContentOrigin);
                // With a single boundary layout the rectangle grows by one pixel above and one
                // below. For example, (10, 20, 100, 18) becomes (10, 19, 100, 20), so the pixel
                // rows touching the item are repainted as well.
                if (singleBoundary)
                {
                    oldItemBounds = new Rectangle(oldItemBounds.Left, oldItemBounds.Top - 1, oldItemBounds.Width, oldItemBounds.Height + 2);
                }
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldItemBounds);
            }
            if (newItem != null)
            {
                Rectangle newItemBounds = ((IBetterListViewLayoutElementDisplayable)newItem).LayoutBounds.BoundsOuterExtended;
                newItemBounds.Offset(ContentOrigin);
                if (singleBoundary)
                {
                    newItemBounds = new Rectangle(newItemBounds.Left, newItemBounds.Top - 1, newItemBounds.Width, newItemBounds.Height + 2);
                }
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, newItemBounds);
            }
            // The event is raised only after all redraw requests are made.
            OnFocusedItemChanged(eventArgs);
            // Accessibility clients are notified only for a new item that is still attached to a
            // list view. Losing focus to a group or to nothing sends no notification.
            if (newItem != null && newItem.ListView != null)
            {
                int accessibleChildIndex = BetterListViewAccessibility.GetChildIndex(newItem);
                // In the DetailsColumns view the focused column index is passed as well. The other
                // views report only the item's child index.
                if (ViewInternal == BetterListViewViewInternal.DetailsColumns)
                {
                    AccessibilityNotifyClients(AccessibleEvents.Focus, accessibleChildIndex, newColumnIndex);
                }
                else
                {
                    AccessibilityNotifyClients(AccessibleEvents.Focus, accessibleChildIndex);
                }
            }
        }

        /// <summary>
        /// Stores a new hit test result, such as the element under the mouse, and requests redraws
        /// for whatever it changes, then raises HitTestChanged with the old and new values. Equal
        /// results return at once. When OptimizedInvalidation is off, the whole control is redrawn.
        /// When it is on, column headers, items and groups are each handled the same way: normalize
        /// the old and new state, compare them, and invalidate only the affected bounds.
        /// </summary>
        internal void SetHitTestInfo(BetterListViewHitTestInfo hitInfo)
        {
            BetterListViewHitTestInfo oldValue = HitTestResult;
            if (hitInfo == oldValue)
            {
                return;
            }
            // Both offsets are read once. Column header bounds below are shifted by ContentOffset,
            // while item and group bounds are shifted by ContentOrigin.
            Point contentOffset = ContentOffset;
            Point contentOrigin = ContentOrigin;
            if (OptimizedInvalidation)
            {
                BetterListViewColumnHeader oldColumnHeader = oldValue.ColumnHeader;
                BetterListViewColumnHeader newColumnHeader = hitInfo.ColumnHeader;
                BetterListViewColumnHeaderStateInfo oldColumnHeaderState;
                if (oldColumnHeader != null)
                {
                    BetterListViewColumnHeaderStateInfo oldColumnHeaderStateInfo = oldValue.ColumnHeaderStateInfo;
                    // Hot is folded into Normal, so a change that is only hover does not count as
                    // a state change. Other states, such as a pressed header, are kept together
                    // with the sort order. For example, old Hot and new Normal on the same header
                    // compare equal, so the header is repainted only when header hot tracking is
                    // on.
                    BetterListViewColumnHeaderState normalizedState = (oldColumnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Normal || oldColumnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Hot) ? BetterListViewColumnHeaderState.Normal : oldColumnHeaderStateInfo.ColumnHeaderState;
                    oldColumnHeaderState = new BetterListViewColumnHeaderStateInfo(normalizedState, oldColumnHeaderStateInfo.SortOrder);
                }
                else
                {
                    oldColumnHeaderState = BetterListViewColumnHeaderStateInfo.Empty;
                }
                BetterListViewColumnHeaderStateInfo newColumnHeaderState;
                if (newColumnHeader != null)
                {
                    BetterListViewColumnHeaderStateInfo newColumnHeaderStateInfo = hitInfo.ColumnHeaderStateInfo;
                    BetterListViewColumnHeaderState newNormalizedState = (newColumnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Normal || newColumnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Hot) ? BetterListViewColumnHeaderState.Normal : newColumnHeaderStateInfo.ColumnHeaderState;
                    newColumnHeaderState = new BetterListViewColumnHeaderStateInfo(newNormalizedState, newColumnHeaderStateInfo.SortOrder);
                }
                else
                {
                    newColumnHeaderState = BetterListViewColumnHeaderStateInfo.Empty;
                }
                // The headers are repainted either when column header hot tracking is enabled, so
                // that every hover move shows, or when the normalized states differ.
                if ((HotTracking & BetterListViewHotTracking.ColumnHeaderHot) == BetterListViewHotTracking.ColumnHeaderHot || oldColumnHeaderState != newColumnHeaderState)
                {
                    Rectangle oldColumnHeaderBounds;
                    if (oldColumnHeader != null)
                    {
                        oldColumnHeaderBounds = ((IBetterListViewLayoutElementDisplayable)oldColumnHeader).LayoutBounds.BoundsOuter;
                        oldColumnHeaderBounds.Offset(contentOffset);
                    }
                    else
                    {
                        oldColumnHeaderBounds = Rectangle.Empty;
                    }
                    Rectangle newColumnHeaderBounds;
                    if (newColumnHeader != null)
                    {
                        newColumnHeaderBounds = ((IBetterListViewLayoutElementDisplayable)newColumnHeader).LayoutBounds.BoundsOuter;
                        newColumnHeaderBounds.Offset(contentOffset);
                    }
                    else
                    {
                        newColumnHeaderBounds = Rectangle.Empty;
                    }
                    // When the header changed, both the old and the new one are repainted (each if
                    // not null). For the same header, its bounds are repainted once. When both are
                    // null, nothing happens.
                    if (!object.ReferenceEquals(oldColumnHeader, newColumnHeader))
                    {
                        if (oldColumnHeader != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldColumnHeaderBounds);
                        }
                        if (newColumnHeader != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, newColumnHeaderBounds);
                        }
                    }
                    else if (oldColumnHeader != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldColumnHeaderBounds);
                    }
                }
                // The item under the selection hit test is preferred. The display hit test item is
                // the fallback.
                BetterListViewItem oldItem = oldValue.ItemSelection ?? oldValue.ItemDisplay;
                BetterListViewItem newItem = hitInfo.ItemSelection ?? hitInfo.ItemDisplay;
                BetterListViewItemStateInfo oldItemState;
                if (oldItem != null)
                {
                    BetterListViewItemStateInfo oldItemStateInfo = oldValue.ItemStateInfo;
                    // The item state is forced to Normal, and only the expand button and check box
                    // states are kept. Without item hot tracking, only a change in those parts
                    // triggers a repaint.
                    oldItemState = new BetterListViewItemStateInfo(BetterListViewItemState.Normal, oldItemStateInfo.ExpandButtonState, oldItemStateInfo.CheckBoxStates);
                }
                else
                {
                    oldItemState = BetterListViewItemStateInfo.Empty;
                }
                BetterListViewItemStateInfo newItemState;
                if (newItem != null)
                {
                    BetterListViewItemStateInfo newItemStateInfo = hitInfo.ItemStateInfo;
                    newItemState = new BetterListViewItemStateInfo(BetterListViewItemState.Normal, newItemStateInfo.ExpandButtonState, newItemStateInfo.CheckBoxStates);
                }
                else
                {
                    newItemState = BetterListViewItemStateInfo.Empty;
                }
                if ((HotTracking & BetterListViewHotTracking.ItemHot) == BetterListViewHotTracking.ItemHot || oldItemState != newItemState)
                {
                    Rectangle oldItemBounds;
                    if (oldItem != null)
                    {
                        // Item rectangles come from GetItemInvalidationBounds rather than from the
                        // raw layout bounds, and are then shifted by ContentOrigin.
                        oldItemBounds = GetItemInvalidationBounds(oldItem);
                        oldItemBounds.Offset(contentOrigin);
                    }
                    else
                    {
                        oldItemBounds = Rectangle.Empty;
                    }
                    Rectangle newItemBounds;
                    if (newItem != null)
                    {
                        newItemBounds = GetItemInvalidationBounds(newItem);
                        newItemBounds.Offset(contentOrigin);
                    }
                    else
                    {
                        newItemBounds = Rectangle.Empty;
                    }
                    // This follows the same rule as for headers. Different items repaint both, the
                    // same item repaints once, and no items repaint nothing.
                    if (!object.ReferenceEquals(oldItem, newItem))
                    {
                        if (oldItem != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldItemBounds);
                        }
                        if (newItem != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, newItemBounds);
                        }
                    }
                    else if (oldItem != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldItemBounds);
                    }
                }
                BetterListViewGroup oldGroup = oldValue.Group;
                BetterListViewGroup newGroup = hitInfo.Group;
                BetterListViewGroupStateInfo oldGroupState;
                if (oldGroup != null)
                {
                    BetterListViewGroupStateInfo oldGroupStateInfo = oldValue.GroupStateInfo;
                    // Group state is normalized to Normal plus the expand button state, so only a
                    // change of the expand button counts without group hot tracking.
                    oldGroupState = new BetterListViewGroupStateInfo(BetterListViewGroupState.Normal, oldGroupStateInfo.ExpandButtonState);
                }
                else
                {
                    oldGroupState = BetterListViewGroupStateInfo.Empty;
                }
                BetterListViewGroupStateInfo newGroupState;
                if (newGroup != null)
                {
                    BetterListViewGroupStateInfo newGroupStateInfo = hitInfo.GroupStateInfo;
                    newGroupState = new BetterListViewGroupStateInfo(BetterListViewGroupState.Normal, newGroupStateInfo.ExpandButtonState);
                }
                else
                {
                    newGroupState = BetterListViewGroupStateInfo.Empty;
                }
                if ((HotTracking & BetterListViewHotTracking.GroupHot) == BetterListViewHotTracking.GroupHot || oldGroupState != newGroupState)
                {
                    Rectangle oldGroupBounds;
                    if (oldGroup != null)
                    {
                        // Groups use the selection bounds from their group-specific layout bounds,
                        // not the outer bounds used for focus.
                        oldGroupBounds = ((BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)oldGroup).LayoutBounds).BoundsSelection;
                        oldGroupBounds.Offset(contentOrigin);
                    }
                    else
                    {
                        oldGroupBounds = Rectangle.Empty;
                    }
                    Rectangle newGroupBounds;
                    if (newGroup != null)
                    {
                        newGroupBounds = ((BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)newGroup).LayoutBounds).BoundsSelection;
                        newGroupBounds.Offset(contentOrigin);
                    }
                    else
                    {
                        newGroupBounds = Rectangle.Empty;
                    }
                    if (!object.ReferenceEquals(oldGroup, newGroup))
                    {
                        if (oldGroup != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldGroupBounds);
                        }
                        if (newGroup != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, newGroupBounds);
                        }
                    }
                    else if (oldGroup != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, oldGroupBounds);
                    }
                }
            }
            else
            {
                // Without optimized invalidation, a Draw request with no region redraws the whole
                // control.
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
            }
            // The field is updated only after all redraw requests. oldValue was captured at the
            // start, so the event carries both results.
            hitTestInfo = hitInfo;
            OnHitTestChanged(new BetterListViewHitTestChangedEventArgs(oldValue, hitInfo));
        }

        /// <summary>
        /// Raises the System.Windows.Forms.Control.HandleCreated event.
        /// </summary>
        /// 
        /// <param name="eventArgs">
        /// An System.EventArgs that contains the event data.
        /// </param>
        protected override void OnHandleCreated(EventArgs eventArgs)
        {
            base.OnHandleCreated(eventArgs);
            // Calls queued while no handle existed could not run, because TryExecutePostponedCall
            // refuses without a handle. They are tried here at the Late level, unless the control
            // is inside an update.
            ExecutePostponedCalls(BetterListViewRedrawOptions.Late);
        }

        /// <summary>
        /// Carries out the pending InvalidationInfo step by step. Each `&gt;=` check means a level
        /// also runs every step whose threshold it reaches. The order matters: layout must be
        /// measured before columns auto-resize, scroll bars must be settled before items are
        /// positioned, and drawing comes last. The Position and Draw flags are cleared only after
        /// their step has succeeded.
        /// </summary>
        private void ProcessInvalidation()
        {
            // The snapshot is used only for the Setup check. Later checks read InvalidationInfo
            // again, so they see any changes made by the calls in between.
            BetterListViewInvalidationInfo info = InvalidationInfo;
            if (info.Level == BetterListViewInvalidationLevel.Setup)
            {
                RebuildLayout();
            }
            IBetterListViewStateElement focusedStateElement = NavigationState.Element as IBetterListViewStateElement;
            // A focused element that is not active is replaced through SetFocusedElement. This
            // happens before layout, so the later steps never work with that element still
            // focused.
            if (focusedStateElement != null && !focusedStateElement.IsActive)
            {
                SetFocusedElement(BetterListViewNavigationState.Empty, BetterListViewSelectionChangeMode.UserCode);
            }
            bool columnsResized;
            // Measures the layout, then runs a pending auto-resize at the Early level. A resize
            // that ran may change column widths, so the layout is measured again. Because
            // TryExecutePostponedCall removes the call it runs, the loop stops once no auto-resize
            // call is pending or eligible.
            do
            {
                if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.MeasureContent)
                {
                    UpdateLayout(HScrollBarVisible, VScrollBarVisible);
                }
                try
                {
                    // The try/finally pairs EndUpdate with BeginUpdate even when the resize call
                    // throws, so the update state is not left open.
                    BeginUpdate();
                    columnsResized = TryExecutePostponedCall(BetterListViewPostponedCallType.AutoResizeColumns, BetterListViewRedrawOptions.Early);
                }
                finally
                {
                    EndUpdate(true);
                }
            }
            while (columnsResized);
            if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.Layout)
            {
                UpdateScrollVisibility();
            }
            // The Position flag is removed only if TryLayoutItems succeeds, and Level and Region
            // are kept. On failure the flag stays set for a later pass.
            if ((InvalidationInfo.Flags & BetterListViewInvalidationFlags.Position) == BetterListViewInvalidationFlags.Position && TryLayoutItems())
            {
                InvalidationInfo = new BetterListViewInvalidationInfo(InvalidationInfo.Level, InvalidationInfo.Flags & ~BetterListViewInvalidationFlags.Position, InvalidationInfo.Region);
            }
            if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.Scroll)
            {
                ApplyScrollLayout();
            }
            // A pending EnsureVisible runs only after the scroll layout is applied, at the Middle
            // level, so it works with current scroll ranges.
            TryExecutePostponedCall(BetterListViewPostponedCallType.EnsureVisible, BetterListViewRedrawOptions.Middle);
            if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.Adjust)
            {
                ResetLayoutCaches();
            }
            // Drawing needs the Draw flag and a visible control. The flag is cleared after
            // DrawingRedraw. While the control is hidden, the flag stays set and drawing is left
            // for a later pass.
            if ((InvalidationInfo.Flags & BetterListViewInvalidationFlags.Draw) == BetterListViewInvalidationFlags.Draw && Visible)
            {
                DrawingRedraw();
                InvalidationInfo = new BetterListViewInvalidationInfo(InvalidationInfo.Level, InvalidationInfo.Flags & ~BetterListViewInvalidationFlags.Draw, InvalidationInfo.Region);
            }
        }

        /// <summary>
        /// Queues a call under actionType, and at most one call is kept per type. A new type is
        /// added. An existing non-auto-resize call is replaced, so the latest call wins. For
        /// AutoResizeColumns, args[0] must be a column-to-style dictionary. Its entries are merged
        /// into the pending call's dictionary, and the pending call's method and execution level
        /// are kept while the new ones are dropped. For example, pending {A: s1} merged with new
        /// {A: s2, B: s3} gives {A: s2, B: s3}.
        /// </summary>
        private void PostponeCall(BetterListViewPostponedCallType actionType, Delegate method, object[] args, BetterListViewRedrawOptions executionFlags)
        {
            if (!postponedCalls.ContainsKey(actionType))
            {
                postponedCalls.Add(actionType, new PostponedCall(method, args, executionFlags));
                return;
            }
            if (actionType != BetterListViewPostponedCallType.AutoResizeColumns)
            {
                postponedCalls[actionType] = new PostponedCall(method, args, executionFlags);
                return;
            }
            Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> pendingStyles = (Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>)postponedCalls[actionType].Args[0];
            Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> newStyles = (Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>)args[0];
            foreach (KeyValuePair<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> entry in newStyles)
            {
                BetterListViewColumnHeader column = entry.Key;
                BetterListViewColumnHeaderAutoResizeStyle style = entry.Value;
                // Remove followed by Add overwrites an existing entry or adds a missing one.
                // Remove on a missing key just returns false. This changes the dictionary object
                // held in the pending call's Args in place.
                pendingStyles.Remove(column);
                pendingStyles.Add(column, style);
            }
        }

        /// <summary>
        /// Tries every postponed call type in the order Enum.GetValues returns them, which is
        /// ascending by value. Each type runs only if its own level allows it.
        /// </summary>
        private void ExecutePostponedCalls(BetterListViewRedrawOptions executionFlags)
        {
            // During an update, or before the handle exists, nothing runs and the queued calls
            // stay for a later attempt.
            if (IsUpdating || !IsHandleCreated)
            {
                return;
            }
            foreach (BetterListViewPostponedCallType actionType in Enum.GetValues(typeof(BetterListViewPostponedCallType)))
            {
                TryExecutePostponedCall(actionType, executionFlags);
            }
        }

        /// <summary>
        /// Runs the queued call of one type and returns true only if it ran. It returns false when
        /// there is no handle, no call of that type, or when the call's Options compare greater
        /// than executionFlags. In those cases the call stays queued.
        /// </summary>
        private bool TryExecutePostponedCall(BetterListViewPostponedCallType actionType, BetterListViewRedrawOptions executionFlags)
        {
            if (!IsHandleCreated)
            {
                return false;
            }
            PostponedCall postponedCall;
            if (!postponedCalls.TryGetValue(actionType, out postponedCall))
            {
                return false;
            }
            if (postponedCall.Options > executionFlags)
            {
                return false;
            }
            // The entry is removed before the call is invoked. A call that queues a new call of
            // the same type therefore keeps that new entry, and a call that throws is not run
            // again.
            postponedCalls.Remove(actionType);
            // Control.Invoke runs the delegate on the control's thread and waits for it to finish,
            // so the call is complete when true is returned.
            Invoke(postponedCall.Method, postponedCall.Args);
            return true;
        }

        /// <summary>
        /// Requests a redraw of the area that the given interaction state draws. Column selection
        /// and pre-resize use that header's bounds, reorder uses the whole header area, a pending
        /// check uses the item, drags and drag selection use a union of the active elements
        /// involved, other non-Normal states use the inner client area, and Normal requests
        /// nothing.
        /// </summary>
        private void InvalidateInteractionBounds(InteractionState state)
        {
            Rectangle region = Rectangle.Empty;
            if (state.State == BetterListViewState.ColumnSelection)
            {
                region = ((IBetterListViewLayoutElementDisplayable)state.ColumnSelectionInfo.ColumnHeader).LayoutBounds.BoundsOuter;
            }
            else if (state.State == BetterListViewState.ColumnBeforeResize)
            {
                region = ((IBetterListViewLayoutElementDisplayable)state.ColumnResizeInfo.ColumnHeader).LayoutBounds.BoundsOuter;
            }
            else if (state.State == BetterListViewState.ColumnReorder)
            {
                region = HeaderBounds;
            }
            else if (state.State == BetterListViewState.ItemBeforeCheckKeyboard || state.State == BetterListViewState.ItemBeforeCheckMouse)
            {
                region = GetItemInvalidationBounds(state.CheckPressInfo.SubItem.Item);
            }
            else if (state.State == BetterListViewState.ItemBeforeDrag || state.State == BetterListViewState.ItemDrag)
            {
                // The cast gives both operands of ?? the same type. When dragInfo.Items is null,
                // the currently selected items are used instead.
                foreach (BetterListViewItem item in (IEnumerable<BetterListViewItem>)state.dragInfo.Items ?? SelectedItems)
                {
                    // Only active elements are added to the union.
                    if (((IBetterListViewStateElement)item).IsActive)
                    {
                        Rectangle itemBounds = GetItemInvalidationBounds(item);
                        // The first rectangle starts the union instead of being joined with
                        // Rectangle.Empty. Rectangle.Union with Empty would stretch the result to
                        // (0, 0): Empty joined with (50, 60, 10, 10) gives (0, 0, 60, 70).
                        region = region.IsEmpty ? itemBounds : Rectangle.Union(region, itemBounds);
                    }
                }
            }
            else if (state.State == BetterListViewState.ItemBeforeSelection || state.State == BetterListViewState.ItemSelection)
            {
                // Groups covered by a drag selection add their extended outer bounds. Selected
                // items add their item bounds.
                foreach (object element in state.DragSelectionInfo.Groups)
                {
                    if (((IBetterListViewStateElement)element).IsActive)
                    {
                        Rectangle elementBounds = ((IBetterListViewLayoutElementDisplayable)element).LayoutBounds.BoundsOuterExtended;
                        region = region.IsEmpty ? elementBounds : Rectangle.Union(region, elementBounds);
                    }
                }
                foreach (BetterListViewItem item in state.DragSelectionInfo.SelectedItems)
                {
                    if (((IBetterListViewStateElement)item).IsActive)
                    {
                        Rectangle itemBounds = GetItemInvalidationBounds(item);
                        region = region.IsEmpty ? itemBounds : Rectangle.Union(region, itemBounds);
                    }
                }
            }
            else if (state.State != BetterListViewState.Normal)
            {
                region = ClientRectangleInner;
            }
            // An empty region, as in the Normal state or when no involved element is active, sends
            // no request. Otherwise the region is shifted by ContentOrigin before Invalidate.
            if (region.IsEmpty)
            {
                return;
            }
            region.Offset(ContentOrigin);
            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, region);
        }

        /// <summary>
        /// Appends a plain text report of the control's state to stringBuilder. All labels and
        /// format patterns are looked up in ResourceStrings by number. General state comes first,
        /// then one section for each non-empty interaction detail, the selection snapshot and the
        /// hit test result. The method returns early when the hit test result or its group state is
        /// empty, so later sections are left out.
        /// </summary>
        private void AppendDiagnostics(ref StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(ResourceStrings.GetString(32325));
            stringBuilder.AppendLine(ResourceStrings.GetString(32332));
            stringBuilder.AppendLine(ResourceStrings.GetString(32325));
            Form form = FindForm();
            // Without a parent form, the same placeholder string used below for empty ranges is
            // written instead of the bounds.
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32347), (form != null) ? form.Bounds.ToString() : ResourceStrings.GetString(14198)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32682), Control.MousePosition));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32703), Control.MouseButtons));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32703), Control.MouseButtons));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32653), Control.ModifierKeys));
            stringBuilder.AppendLine(ResourceStrings.GetString(32739));
            stringBuilder.AppendLine(ResourceStrings.GetString(8234));
            stringBuilder.AppendLine(ResourceStrings.GetString(32739));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32748), IsUpdating));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32764), selectionChangedSuspendCount));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32546), sortSuspendCount));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32564), VScrollBarVisible));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32525), HScrollBarVisible));
            // Each visible range is written through a two-argument pattern with First and Last, or
            // as the placeholder when the range is empty.
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32614), visibleColumnRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), visibleColumnRange.First, visibleColumnRange.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32581), visibleGroupRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), visibleGroupRange.First, visibleGroupRange.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32605), visibleItemRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), visibleItemRange.First, visibleItemRange.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30911), visibleSelectableItemRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), visibleSelectableItemRange.First, visibleSelectableItemRange.Last)));
            stringBuilder.AppendLine(ResourceStrings.GetString(30879));
            // Every visible item is written on its own line using its ToString.
            foreach (BetterListViewItem item in visibleItems)
            {
                stringBuilder.AppendLine(item.ToString());
            }
            // Collections are formatted with ToString(true) and get Environment.NewLine as the
            // first format argument.
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30971), Environment.NewLine, Columns.ToString(true)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30916), Environment.NewLine, Items.ToString(true)));
            stringBuilder.AppendLine(ResourceStrings.GetString(30935));
            stringBuilder.AppendLine(ResourceStrings.GetString(30941));
            stringBuilder.AppendLine(ResourceStrings.GetString(30935));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30763), InteractionState.State));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30768), InteractionState.WasUnfocused));
            // Each detail section starts with a blank line and a three-line heading, and is
            // written only when its info is not empty.
            if (!InteractionState.ColumnSelectionInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(ResourceStrings.GetString(30823));
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.ColumnSelectionInfo.StartLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30798), InteractionState.ColumnSelectionInfo.ColumnHeader));
            }
            if (!InteractionState.ColumnResizeInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30810));
                stringBuilder.AppendLine(ResourceStrings.GetString(31148));
                stringBuilder.AppendLine(ResourceStrings.GetString(30810));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.ColumnResizeInfo.StartLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30798), InteractionState.ColumnResizeInfo.ColumnHeader));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31110), InteractionState.ColumnResizeInfo.StartWidth));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31133), InteractionState.ColumnResizeInfo.CurrentWidth));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31217), InteractionState.ColumnResizeInfo.SmoothResize));
            }
            if (!InteractionState.ColumnDragInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(ResourceStrings.GetString(31188));
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.ColumnDragInfo.StartLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31021), InteractionState.ColumnDragInfo.StartScrollPosition));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30798), InteractionState.ColumnDragInfo.Column));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30991), InteractionState.ColumnDragInfo.Image));
            }
            if (!InteractionState.CheckPressInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(ResourceStrings.GetString(31005));
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31092), InteractionState.CheckPressInfo.SubItem));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30916), Environment.NewLine, InteractionState.CheckPressInfo.Items.ToString(true)));
            }
            if (!InteractionState.dragInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31047));
                stringBuilder.AppendLine(ResourceStrings.GetString(31061));
                stringBuilder.AppendLine(ResourceStrings.GetString(31047));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31403), InteractionState.dragInfo.Direction));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31417), Environment.NewLine, InteractionState.dragInfo.Items.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31374), InteractionState.dragInfo.DragOverElement));
            }
            if (!InteractionState.DragSelectionInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(ResourceStrings.GetString(31456));
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.DragSelectionInfo.MouseDownLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31481), InteractionState.DragSelectionInfo.ScrollPosition));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31437), Environment.NewLine, InteractionState.DragSelectionInfo.Groups.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31271), Environment.NewLine, InteractionState.DragSelectionInfo.SelectedItems.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31290), InteractionState.DragSelectionInfo.InvertSelection));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31245), InteractionState.DragSelectionInfo.ExtendSelection));
            }
            if (!InteractionState.LabelEditInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31330));
                stringBuilder.AppendLine(ResourceStrings.GetString(31351));
                stringBuilder.AppendLine(ResourceStrings.GetString(31330));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31092), InteractionState.LabelEditInfo.Target));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31300), InteractionState.LabelEditInfo.Editor));
            }
            if (!SelectionSnapshot.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31319));
                stringBuilder.AppendLine(ResourceStrings.GetString(31649));
                stringBuilder.AppendLine(ResourceStrings.GetString(31319));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31437), Environment.NewLine, SelectionSnapshot.Groups.ToString(true)));
                stringBuilder.AppendLine(ResourceStrings.GetString(31667));
                // One line is written for each item in the snapshot's hit test map, pairing the
                // item with its address.
                foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> entry in SelectionSnapshot.HitTestItemMap)
                {
                    BetterListViewItem item = entry.Key;
                    BetterListViewAddress address = entry.Value;
                    stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31676), item, address));
                }
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31626), SelectionSnapshot.Anchor));
            }
            // An empty hit test result ends the report here, which also skips the state sections
            // below.
            if (HitTestResult.IsEmpty)
            {
                return;
            }
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(ResourceStrings.GetString(31713));
            stringBuilder.AppendLine(ResourceStrings.GetString(31725));
            stringBuilder.AppendLine(ResourceStrings.GetString(31713));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31737), HitTestResult.Locations));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31690), HitTestResult.ColumnHeader));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31704), HitTestResult.ColumnHeaderPart));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31538), HitTestResult.ItemDisplay));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31489), HitTestResult.ItemPartDisplay));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31508), HitTestResult.ItemSelection));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31593), HitTestResult.ItemPartSelection));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31092), HitTestResult.SubItem));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31554), HitTestResult.SubItemPart));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31569), HitTestResult.Group));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31582), HitTestResult.GroupPart));
            if (!HitTestResult.ColumnHeaderStateInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30810));
                stringBuilder.AppendLine(ResourceStrings.GetString(29871));
                stringBuilder.AppendLine(ResourceStrings.GetString(30810));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(29825), HitTestResult.ColumnHeaderStateInfo.ColumnHeaderState));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(29850), HitTestResult.ColumnHeaderStateInfo.SortOrder));
            }
            if (!HitTestResult.ItemStateInfo.IsEmpty)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(29931));
                stringBuilder.AppendLine(ResourceStrings.GetString(29941));
                stringBuilder.AppendLine(ResourceStrings.GetString(29931));
                // The item state is written as its raw enum text, without a format pattern.
                stringBuilder.AppendLine(HitTestResult.ItemStateInfo.ItemState.ToString());
            }
            // An empty group state ends the report without a group section.
            if (HitTestResult.GroupStateInfo.IsEmpty)
            {
                return;
            }
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(ResourceStrings.GetString(29895));
            stringBuilder.AppendLine(ResourceStrings.GetString(29904));
            stringBuilder.AppendLine(ResourceStrings.GetString(29895));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(29729), HitTestResult.GroupStateInfo.GroupState));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(29745), HitTestResult.GroupStateInfo.ExpandButtonState));
        }
    }
}
