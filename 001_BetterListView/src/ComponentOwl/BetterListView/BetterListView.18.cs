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
        internal void SetFocusedElement(BetterListViewNavigationState address, BetterListViewSelectionChangeMode selectionChangeMode)
        {
            BetterListViewNavigationState invokeBlockVariable0 = NavigationState;
            if (address == invokeBlockVariable0)
            {
                return;
            }
            if (selectionChangeMode == BetterListViewSelectionChangeMode.Keyboard)
            {
                FocusRectangleDisplayed = true;
            }
            BetterListViewGroup from = focusedElement.Element as BetterListViewGroup;
            BetterListViewGroup oldObject = address.Element as BetterListViewGroup;
            BetterListViewItem from2 = focusedElement.Element as BetterListViewItem;
            BetterListViewItem oldObject2 = address.Element as BetterListViewItem;
            // The value paired with the element is kept only when the element is an item. For
            // groups or for no element, -1 is passed.
            int num = (from2 != null) ? focusedElement.ColumnIndex : -1;
            int num2 = (oldObject2 != null) ? address.ColumnIndex : -1;
            BetterListViewFocusedItemChangedEventArgs e = new BetterListViewFocusedItemChangedEventArgs(from, from2, num, oldObject, oldObject2, num2);
            // The new focus is stored before the redraw areas are queued and before the event is
            // raised, so handlers already see the new focused element.
            focusedElement = address;
            bool singleBoundary = CurrentLayoutItems.SingleBoundary;
            // The previous group is redrawn only if it still belongs to this list view, since an
            // element that was removed has no valid bounds here.
            if (from != null && object.ReferenceEquals(from.ListView, this))
            {
                Rectangle boundsOuterExtended = ((IBetterListViewLayoutElementDisplayable)from).LayoutBounds.BoundsOuterExtended;
                boundsOuterExtended.Offset(ContentOrigin);
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, boundsOuterExtended);
            }
            if (oldObject != null)
            {
                Rectangle boundsOuterExtended2 = ((IBetterListViewLayoutElementDisplayable)oldObject).LayoutBounds.BoundsOuterExtended;
                boundsOuterExtended2.Offset(ContentOrigin);
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, boundsOuterExtended2);
            }
            if (from2 != null && object.ReferenceEquals(from2.ListView, this))
            {
                Rectangle rectangle = ((IBetterListViewLayoutElementDisplayable)from2).LayoutBounds.BoundsOuterExtended;
                rectangle.Offset(ContentOrigin);
                // With single-boundary layout, adjacent items share their border lines. The area
                // is therefore grown by one pixel above and below. For example, bounds (0, 20,
                // 100, 18) become (0, 19, 100, 20).
                if (singleBoundary)
                {
                    rectangle = new Rectangle(rectangle.Left, rectangle.Top - 1, rectangle.Width, rectangle.Height + 2);
                }
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle);
            }
            if (oldObject2 != null)
            {
                Rectangle rectangle2 = ((IBetterListViewLayoutElementDisplayable)oldObject2).LayoutBounds.BoundsOuterExtended;
                rectangle2.Offset(ContentOrigin);
                if (singleBoundary)
                {
                    rectangle2 = new Rectangle(rectangle2.Left, rectangle2.Top - 1, rectangle2.Width, rectangle2.Height + 2);
                }
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle2);
            }
            OnFocusedItemChanged(e);
            // Accessibility clients are told only about a newly focused item that is still in a
            // list. In DetailsColumns view the item's paired index is sent as the child ID.
            if (oldObject2 != null && oldObject2.ListView != null)
            {
                int accessibleChildIndex = BetterListViewAccessibility.a(oldObject2);
                if (ViewInternal == BetterListViewViewInternal.DetailsColumns)
                {
                    AccessibilityNotifyClients(AccessibleEvents.Focus, accessibleChildIndex, num2);
                }
                else
                {
                    AccessibilityNotifyClients(AccessibleEvents.Focus, accessibleChildIndex);
                }
            }
        }

        internal void SetHitTestInfo(BetterListViewHitTestInfo hitInfo)
        {
            // The early return compares the new hit-test result with the stored one, so an
            // unchanged result raises no HitTestChanged event and queues no drawing.
            BetterListViewHitTestInfo oldValue = HitTestResult;
            if (hitInfo == oldValue)
            {
                return;
            }
            Point point = ContentOffset;
            Point pt = ContentOrigin;
            if (OptimizedInvalidation)
            {
                BetterListViewColumnHeader columnHeader = oldValue.ColumnHeader;
                BetterListViewColumnHeader columnHeader2 = hitInfo.ColumnHeader;
                BetterListViewColumnHeaderStateInfo columnHeaderStateInfo2;
                if (columnHeader != null)
                {
                    BetterListViewColumnHeaderStateInfo columnHeaderStateInfo = oldValue.ColumnHeaderStateInfo;
                    // Hot is folded into Normal before old and new header states are compared. A
                    // header that only gains or loses hot tracking is therefore redrawn only when
                    // ColumnHeaderHot is enabled. A change in pressed state or sort order still
                    // forces a redraw: Hot to Normal with the same sort order compares equal,
                    // while Hot to a pressed state does not.
                    BetterListViewColumnHeaderState columnHeaderState = (columnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Normal || columnHeaderStateInfo.ColumnHeaderState == BetterListViewColumnHeaderState.Hot) ? BetterListViewColumnHeaderState.Normal : columnHeaderStateInfo.ColumnHeaderState;
                    columnHeaderStateInfo2 = new BetterListViewColumnHeaderStateInfo(columnHeaderState, columnHeaderStateInfo.SortOrder);
                }
                else
                {
                    columnHeaderStateInfo2 = BetterListViewColumnHeaderStateInfo.Empty;
                }
                BetterListViewColumnHeaderStateInfo columnHeaderStateInfo4;
                if (columnHeader2 != null)
                {
                    BetterListViewColumnHeaderStateInfo columnHeaderStateInfo3 = hitInfo.ColumnHeaderStateInfo;
                    BetterListViewColumnHeaderState columnHeaderState5 = (columnHeaderStateInfo3.ColumnHeaderState == BetterListViewColumnHeaderState.Normal || columnHeaderStateInfo3.ColumnHeaderState == BetterListViewColumnHeaderState.Hot) ? BetterListViewColumnHeaderState.Normal : columnHeaderStateInfo3.ColumnHeaderState;
                    columnHeaderStateInfo4 = new BetterListViewColumnHeaderStateInfo(columnHeaderState5, columnHeaderStateInfo3.SortOrder);
                }
                else
                {
                    columnHeaderStateInfo4 = BetterListViewColumnHeaderStateInfo.Empty;
                }
                // With hot tracking enabled the old and new headers are always redrawn. Otherwise
                // they are redrawn only when the normalized states differ.
                if ((HotTracking & BetterListViewHotTracking.ColumnHeaderHot) == BetterListViewHotTracking.ColumnHeaderHot || columnHeaderStateInfo2 != columnHeaderStateInfo4)
                {
                    Rectangle rectangle;
                    if (columnHeader != null)
                    {
                        rectangle = ((IBetterListViewLayoutElementDisplayable)columnHeader).LayoutBounds.BoundsOuter;
                        // Header bounds are shifted by ContentOffset, while item and group bounds
                        // below use ContentOrigin. Each kind of element must keep its own origin
                        // or the redrawn area will not line up with what is painted.
                        rectangle.Offset(point);
                    }
                    else
                    {
                        rectangle = Rectangle.Empty;
                    }
                    Rectangle rectangle2;
                    if (columnHeader2 != null)
                    {
                        rectangle2 = ((IBetterListViewLayoutElementDisplayable)columnHeader2).LayoutBounds.BoundsOuter;
                        rectangle2.Offset(point);
                    }
                    else
                    {
                        rectangle2 = Rectangle.Empty;
                    }
                    // When old and new refer to the same header, only one rectangle is passed on,
                    // so the same area is not queued twice.
                    if (!object.ReferenceEquals(columnHeader, columnHeader2))
                    {
                        if (columnHeader != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle);
                        }
                        if (columnHeader2 != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle2);
                        }
                    }
                    else if (columnHeader != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle);
                    }
                }
                // ItemSelection takes priority and ItemDisplay is the fallback, so the same rule
                // picks the item for both the old and the new result.
                BetterListViewItem betterListViewItem = oldValue.ItemSelection ?? oldValue.ItemDisplay;
                BetterListViewItem betterListViewItem2 = hitInfo.ItemSelection ?? hitInfo.ItemDisplay;
                BetterListViewItemStateInfo betterListViewItemStateInfo;
                if (betterListViewItem != null)
                {
                    BetterListViewItemStateInfo itemStateInfo = oldValue.ItemStateInfo;
                    // The item state is forced to Normal but keeps the expand-button and check-box
                    // states. Moving over an item's expand button or check box therefore triggers
                    // a redraw even when ItemHot is off.
                    betterListViewItemStateInfo = new BetterListViewItemStateInfo(BetterListViewItemState.Normal, itemStateInfo.ExpandButtonState, itemStateInfo.CheckBoxStates);
                }
                else
                {
                    betterListViewItemStateInfo = BetterListViewItemStateInfo.Empty;
                }
                BetterListViewItemStateInfo betterListViewItemStateInfo2;
                if (betterListViewItem2 != null)
                {
                    BetterListViewItemStateInfo itemStateInfo2 = hitInfo.ItemStateInfo;
                    betterListViewItemStateInfo2 = new BetterListViewItemStateInfo(BetterListViewItemState.Normal, itemStateInfo2.ExpandButtonState, itemStateInfo2.CheckBoxStates);
                }
                else
                {
                    betterListViewItemStateInfo2 = BetterListViewItemStateInfo.Empty;
                }
                if ((HotTracking & BetterListViewHotTracking.ItemHot) == BetterListViewHotTracking.ItemHot || betterListViewItemStateInfo != betterListViewItemStateInfo2)
                {
                    Rectangle rectangle3;
                    if (betterListViewItem != null)
                    {
                        rectangle3 = de(betterListViewItem);
                        rectangle3.Offset(pt);
                    }
                    else
                    {
                        rectangle3 = Rectangle.Empty;
                    }
                    Rectangle rectangle4;
                    if (betterListViewItem2 != null)
                    {
                        rectangle4 = de(betterListViewItem2);
                        rectangle4.Offset(pt);
                    }
                    else
                    {
                        rectangle4 = Rectangle.Empty;
                    }
                    if (!object.ReferenceEquals(betterListViewItem, betterListViewItem2))
                    {
                        if (betterListViewItem != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle3);
                        }
                        if (betterListViewItem2 != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle4);
                        }
                    }
                    else if (betterListViewItem != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle3);
                    }
                }
                BetterListViewGroup group = oldValue.Group;
                BetterListViewGroup group2 = hitInfo.Group;
                BetterListViewGroupStateInfo betterListViewGroupStateInfo;
                if (group != null)
                {
                    BetterListViewGroupStateInfo groupStateInfo = oldValue.GroupStateInfo;
                    // Groups compare only the expand-button state after normalizing, so without
                    // GroupHot only expand-button changes cause a group redraw.
                    betterListViewGroupStateInfo = new BetterListViewGroupStateInfo(BetterListViewGroupState.Normal, groupStateInfo.ExpandButtonState);
                }
                else
                {
                    betterListViewGroupStateInfo = BetterListViewGroupStateInfo.Empty;
                }
                BetterListViewGroupStateInfo betterListViewGroupStateInfo2;
                if (group2 != null)
                {
                    BetterListViewGroupStateInfo groupStateInfo2 = hitInfo.GroupStateInfo;
                    betterListViewGroupStateInfo2 = new BetterListViewGroupStateInfo(BetterListViewGroupState.Normal, groupStateInfo2.ExpandButtonState);
                }
                else
                {
                    betterListViewGroupStateInfo2 = BetterListViewGroupStateInfo.Empty;
                }
                if ((HotTracking & BetterListViewHotTracking.GroupHot) == BetterListViewHotTracking.GroupHot || betterListViewGroupStateInfo != betterListViewGroupStateInfo2)
                {
                    Rectangle rectangle5;
                    if (group != null)
                    {
                        // Groups use their selection bounds, not their outer bounds, so only that
                        // part of the group is redrawn.
                        rectangle5 = ((BetterListViewGroupBounds)(object)((IBetterListViewLayoutElementDisplayable)group).LayoutBounds).BoundsSelection;
                        rectangle5.Offset(pt);
                    }
                    else
                    {
                        rectangle5 = Rectangle.Empty;
                    }
                    Rectangle rectangle6;
                    if (group2 != null)
                    {
                        rectangle6 = ((BetterListViewGroupBounds)(object)((IBetterListViewLayoutElementDisplayable)group2).LayoutBounds).BoundsSelection;
                        rectangle6.Offset(pt);
                    }
                    else
                    {
                        rectangle6 = Rectangle.Empty;
                    }
                    if (!object.ReferenceEquals(group, group2))
                    {
                        if (group != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle5);
                        }
                        if (group2 != null)
                        {
                            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle6);
                        }
                    }
                    else if (group != null)
                    {
                        Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, rectangle5);
                    }
                }
            }
            else
            {
                // Without optimized invalidation, every hit-test change falls back to one
                // whole-control Draw request with no rectangle.
                Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
            }
            // The new result is stored only after the old one has been used for invalidation. The
            // event receives both values.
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
            // Postponed calls return without running until a handle exists. Using the Late
            // threshold here releases every kind of pending call once the handle has been created.
            ExecutePostponedCalls(BetterListViewRedrawOptions.Late);
        }

        private void ProcessInvalidation()
        {
            BetterListViewInvalidationInfo info = InvalidationInfo;
            // Only the Setup level rebuilds the layout. All other thresholds below are compared
            // with >=, so a higher level also runs every cheaper step after it.
            if (info.Level == BetterListViewInvalidationLevel.Setup)
            {
                RebuildLayout();
            }
            IBetterListViewStateElement focusedStateElement = NavigationState.Element as IBetterListViewStateElement;
            // A focused element that fails the y check is replaced through SetFocusedElement. This
            // happens before layout, so the later steps never work with that element still
            // focused.
            if (focusedStateElement != null && !focusedStateElement.IsActive)
            {
                SetFocusedElement(BetterListViewNavigationState.Empty, BetterListViewSelectionChangeMode.UserCode);
            }
            // This loop repeats as long as a postponed column auto-resize actually ran. It ends
            // because TryExecutePostponedCall removes the entry before invoking it, so a further
            // pass happens only if the resize queued a new request.
            bool columnsResized;
            do
            {
                // The level is read from InvalidationInfo on every check rather than from the
                // local copy, because this method itself rewrites InvalidationInfo further down.
                if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.MeasureContent)
                {
                    UpdateLayout(HScrollBarVisible, VScrollBarVisible);
                }
                // BeginUpdate and EndUpdate are paired in try/finally so the update nesting is
                // restored even if the resize throws.
                try
                {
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
            // The Position flag is cleared only when TryLayoutItems succeeds. If the layout fails,
            // the flag stays set for a later pass.
            if ((InvalidationInfo.Flags & BetterListViewInvalidationFlags.Position) == BetterListViewInvalidationFlags.Position && TryLayoutItems())
            {
                InvalidationInfo = new BetterListViewInvalidationInfo(InvalidationInfo.Level, InvalidationInfo.Flags & ~BetterListViewInvalidationFlags.Position, InvalidationInfo.Region);
            }
            if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.Scroll)
            {
                ApplyScrollLayout();
            }
            // EnsureVisible runs only after the scroll layout has been applied, and only if its
            // stored threshold is Middle or lower.
            TryExecutePostponedCall(BetterListViewPostponedCallType.EnsureVisible, BetterListViewRedrawOptions.Middle);
            if (InvalidationInfo.Level >= BetterListViewInvalidationLevel.Adjust)
            {
                ResetLayoutCaches();
            }
            // Drawing is skipped while the control is hidden. The Draw flag then stays set, so the
            // redraw happens on a later pass once the control is Visible.
            if ((InvalidationInfo.Flags & BetterListViewInvalidationFlags.Draw) == BetterListViewInvalidationFlags.Draw && Visible)
            {
                DrawingRedraw();
                InvalidationInfo = new BetterListViewInvalidationInfo(InvalidationInfo.Level, InvalidationInfo.Flags & ~BetterListViewInvalidationFlags.Draw, InvalidationInfo.Region);
            }
        }

        /// <summary>
        /// Only one pending call is kept per call type. For most types the newest call replaces the
        /// older one, including its delegate, arguments and threshold.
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
            // Auto-resize requests are merged instead of replaced. The existing entry keeps its
            // delegate, its threshold and any arguments after the first. Only its column
            // dictionary is updated. args[0] must be a dictionary of the same type, or the cast
            // throws.
            Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> widths = (Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>)postponedCalls[actionType].b[0];
            Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> obj3 = (Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>)args[0];
            foreach (KeyValuePair<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> keyValuePair in obj3)
            {
                BetterListViewColumnHeader key = keyValuePair.Key;
                BetterListViewColumnHeaderAutoResizeStyle value = keyValuePair.Value;
                // Remove then Add lets the newer style win for a column that is already pending.
                // For example, pending {A: X} merged with {A: Y, B: Z} becomes {A: Y, B: Z}.
                widths.Remove(key);
                widths.Add(key, value);
            }
        }

        private void ExecutePostponedCalls(BetterListViewRedrawOptions executionFlags)
        {
            // Nothing runs while an update is in progress or before the handle exists. Those calls
            // stay queued, and OnHandleCreated drains them later.
            if (IsUpdating || !IsHandleCreated)
            {
                return;
            }
            // Call types are tried in ascending enum value order, so the enum's order decides
            // which postponed work runs first.
            foreach (BetterListViewPostponedCallType actionType in Enum.GetValues(typeof(BetterListViewPostponedCallType)))
            {
                TryExecutePostponedCall(actionType, executionFlags);
            }
        }

        private bool TryExecutePostponedCall(BetterListViewPostponedCallType actionType, BetterListViewRedrawOptions executionFlags)
        {
            if (!IsHandleCreated)
            {
                return false;
            }
            PostponedCall postponedCallInfo;
            bool flag = postponedCalls.TryGetValue(actionType, out postponedCallInfo);
            if (!flag)
            {
                return false;
            }
            // A call runs only when its stored threshold is no greater than the one passed in.
            // Because of this, a Late caller can run Early entries, but not the other way round.
            if (postponedCallInfo.c > executionFlags)
            {
                return false;
            }
            // The entry is removed before it is invoked. A call that postpones work of the same
            // type during its run therefore creates a new entry instead of being lost. If the call
            // throws, it is not retried.
            postponedCalls.Remove(actionType);
            // Control.Invoke runs the delegate synchronously on the thread that owns the control's
            // handle.
            Invoke(postponedCallInfo.a, postponedCallInfo.b);
            return true;
        }

        private void GetInvalidatedBounds(InteractionState state)
        {
            Rectangle region = Rectangle.Empty;
            // Each interaction state contributes the area its visual feedback covers. Normal
            // contributes nothing. Any other unlisted state marks the whole inner client area.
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
                region = de(state.CheckPressInfo.SubItem.Item);
            }
            else if (state.State == BetterListViewState.ItemBeforeDrag || state.State == BetterListViewState.ItemDrag)
            {
                foreach (BetterListViewItem item in (IEnumerable<BetterListViewItem>)state.dragInfo.Items ?? SelectedItems)
                {
                    // Only elements that pass the y check are added to the union.
                    if (((IBetterListViewStateElement)item).IsActive)
                    {
                        Rectangle itemBounds = de(item);
                        // The union of separate rectangles also covers the gaps between them. For
                        // example, (0, 0, 10, 10) and (0, 20, 10, 10) give (0, 0, 10, 30).
                        region = region.IsEmpty ? itemBounds : Rectangle.Union(region, itemBounds);
                    }
                }
            }
            else if (state.State == BetterListViewState.ItemBeforeSelection || state.State == BetterListViewState.ItemSelection)
            {
                foreach (object element in state.DragSelectionInfo.c)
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
                        Rectangle itemBounds = de(item);
                        region = region.IsEmpty ? itemBounds : Rectangle.Union(region, itemBounds);
                    }
                }
            }
            else if (state.State != BetterListViewState.Normal)
            {
                region = ClientRectangleInner;
            }
            // When no element contributed any bounds, nothing is queued for drawing.
            if (region.IsEmpty)
            {
                return;
            }
            region.Offset(ContentOrigin);
            Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, region);
        }

        private void AppendDiagnostics(ref StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(ResourceStrings.GetString(32325));
            stringBuilder.AppendLine(ResourceStrings.GetString(32332));
            stringBuilder.AppendLine(ResourceStrings.GetString(32325));
            Form form = FindForm();
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32347), (form != null) ? form.Bounds.ToString() : ResourceStrings.GetString(14198)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32682), Control.MousePosition));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32703), Control.MouseButtons));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32703), Control.MouseButtons));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32653), Control.ModifierKeys));
            stringBuilder.AppendLine(ResourceStrings.GetString(32739));
            stringBuilder.AppendLine(ResourceStrings.GetString(8234));
            stringBuilder.AppendLine(ResourceStrings.GetString(32739));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32748), IsUpdating));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32764), pendingUpdateCount));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32546), pendingLayoutCount));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32564), VScrollBarVisible));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32525), HScrollBarVisible));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32614), bottomColumnRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), bottomColumnRange.First, bottomColumnRange.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32581), altItemStyle.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), altItemStyle.First, altItemStyle.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(32605), bottomItemRange.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), bottomItemRange.First, bottomItemRange.Last)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30911), focusedItemStyle.IsEmpty ? ResourceStrings.GetString(14198) : string.Format(ResourceStrings.GetString(32637), focusedItemStyle.First, focusedItemStyle.Last)));
            stringBuilder.AppendLine(ResourceStrings.GetString(30879));
            foreach (BetterListViewItem current in visibleItems)
            {
                stringBuilder.AppendLine(current.ToString());
            }
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30971), Environment.NewLine, Columns.ToString(true)));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30916), Environment.NewLine, Items.ToString(true)));
            stringBuilder.AppendLine(ResourceStrings.GetString(30935));
            stringBuilder.AppendLine(ResourceStrings.GetString(30941));
            stringBuilder.AppendLine(ResourceStrings.GetString(30935));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30763), InteractionState.State));
            stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30768), InteractionState.WasUnfocused));
            // Each section of the report is written only when its flag is false, so inactive parts
            // of the interaction state are left out.
            if (!InteractionState.ColumnSelectionInfo.c)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(ResourceStrings.GetString(30823));
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.ColumnSelectionInfo.StartLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30798), InteractionState.ColumnSelectionInfo.ColumnHeader));
            }
            if (!InteractionState.ColumnResizeInfo.f)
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
            if (!InteractionState.ColumnDragInfo.a)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(ResourceStrings.GetString(31188));
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.ColumnDragInfo.b));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31021), InteractionState.ColumnDragInfo.c));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30798), InteractionState.ColumnDragInfo.Column));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30991), InteractionState.ColumnDragInfo.e));
            }
            if (!InteractionState.CheckPressInfo.c)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(ResourceStrings.GetString(31005));
                stringBuilder.AppendLine(ResourceStrings.GetString(30728));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31092), InteractionState.CheckPressInfo.SubItem));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30916), Environment.NewLine, InteractionState.CheckPressInfo.Items.ToString(true)));
            }
            if (!InteractionState.dragInfo.d)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31047));
                stringBuilder.AppendLine(ResourceStrings.GetString(31061));
                stringBuilder.AppendLine(ResourceStrings.GetString(31047));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31403), InteractionState.dragInfo.Direction));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31417), Environment.NewLine, InteractionState.dragInfo.Items.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31374), InteractionState.dragInfo.DragOverElement));
            }
            if (!InteractionState.DragSelectionInfo.g)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(ResourceStrings.GetString(31456));
                stringBuilder.AppendLine(ResourceStrings.GetString(31171));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(30846), InteractionState.DragSelectionInfo.MouseDownLocation));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31481), InteractionState.DragSelectionInfo.ScrollPosition));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31437), Environment.NewLine, InteractionState.DragSelectionInfo.c.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31271), Environment.NewLine, InteractionState.DragSelectionInfo.SelectedItems.ToString(true)));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31290), InteractionState.DragSelectionInfo.e));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31245), InteractionState.DragSelectionInfo.f));
            }
            if (!InteractionState.LabelEditInfo.c)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31330));
                stringBuilder.AppendLine(ResourceStrings.GetString(31351));
                stringBuilder.AppendLine(ResourceStrings.GetString(31330));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31092), InteractionState.LabelEditInfo.Target));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31300), InteractionState.LabelEditInfo.b));
            }
            if (!SelectionSnapshot.d)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(ResourceStrings.GetString(31319));
                stringBuilder.AppendLine(ResourceStrings.GetString(31649));
                stringBuilder.AppendLine(ResourceStrings.GetString(31319));
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31437), Environment.NewLine, SelectionSnapshot.p_.ToString(true)));
                stringBuilder.AppendLine(ResourceStrings.GetString(31667));
                foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> keyValuePair in SelectionSnapshot.HitTestItemMap)
                {
                    BetterListViewItem key = keyValuePair.Key;
                    BetterListViewAddress value = keyValuePair.Value;
                    stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31676), key, value));
                }
                stringBuilder.AppendLine(string.Format(ResourceStrings.GetString(31626), SelectionSnapshot.Anchor));
            }
            // An empty hit test ends the report here, which also skips the state blocks for column
            // headers, items and groups below.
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
                stringBuilder.AppendLine(HitTestResult.ItemStateInfo.ItemState.ToString());
            }
            // The group state block comes last, so an empty group state simply ends the report.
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
