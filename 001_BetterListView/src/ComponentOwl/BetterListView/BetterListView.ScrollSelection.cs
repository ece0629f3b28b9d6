/*
 * Scrolls the control so that an element, a range of items or an area comes into view, works out
 * the items lying between two selection endpoints, turns a drag rectangle into a new selection,
 * and applies selection snapshots. ScrollIntoView and ApplyDragSelection read the layout bounds of
 * items and groups and shift them by ContentOrigin before comparing them with the content area or
 * the drag rectangle. ApplyDragSelection hands its result back through a ref SelectionSnapshot.
 * ApplySelectionSnapshot stores a snapshot, compares it with the previous one, and notifies event
 * listeners, accessibility clients and any data source. ScrollIntoView and RaiseDragSelectionEnded
 * wrap their work in BeginUpdate and EndUpdate, and RefreshView does nothing while an update is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView {
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem> {
		/// <summary>
		/// Handles three request kinds in order of precedence: Element, then Items, then Area. The
		/// Element and Area kinds end in one target rectangle, which is scrolled by GetScrollDelta
		/// near the end. The Items branch scrolls on its own and leaves targetBounds empty. Scroll
		/// positions are clamped to the scroll bar range, so a target may still end up partly out
		/// of view.
		/// </summary>
		private void ScrollIntoView(BetterListViewScrollRequest request, bool suppressRefresh) {
			Rectangle contentBounds = BoundsContent;
			// A zero-sized content area leaves nothing to scroll into, so the method returns
			// before BeginUpdate is entered.
			if (contentBounds.Width <= 0 || contentBounds.Height <= 0) {
				return;
			}
			try {
				// Paired with EndUpdate(suppressRefresh) in the finally.
				BeginUpdate();
				Rectangle targetBounds = Rectangle.Empty;
				if (request.Element != null) {
					BetterListViewItem item = request.Element as BetterListViewItem;
					BetterListViewGroup group = request.Element as BetterListViewGroup;
					BetterListViewSubItem subItem = request.Element as BetterListViewSubItem;

					// An element of any other type is an error. An element owned by another list
					// view, or by none, is ignored instead.
					if (item == null && group == null && subItem == null) {
						throw new ArgumentException(string.Format(ResourceStrings.GetString(32358), request.Element.GetType().FullName));
					}
					if ((item != null && !ReferenceEquals(item.ListView, this)) || (group != null && !ReferenceEquals(group.ListView, this)) || (subItem != null && !ReferenceEquals(subItem.ListView, this))) {
						return;
					}
					if (item != null) {
						Rectangle itemBounds = ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.BoundsOuterExtended;
						BetterListViewItem rootItem = item;
						while (rootItem.Parent != null) {
							rootItem = rootItem.Parent;
						}
						if (ReferenceEquals(item, rootItem)) {
							targetBounds = ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.BoundsOuterExtended;
						}
						else {
							Rectangle rootBounds = ((IBetterListViewLayoutElementDisplayable)rootItem).LayoutBounds.BoundsOuterExtended;
							// The target spans from the leftmost to the rightmost edge of the item
							// and the end of its parent chain, at the item's own height.
							int left = Math.Min(rootBounds.Left, itemBounds.Left), right = Math.Max(rootBounds.Right, itemBounds.Right);
							// Example: a root spanning 0..300 and a child spanning 20..280 at top
							// 100 with height 18 give the rectangle (0, 100, 300, 18).
							targetBounds = new Rectangle(left, itemBounds.Top, right - left, itemBounds.Height);
						}
					}
					else if (group != null) {
						// Groups use their selection bounds, not the outer bounds used for items.
						targetBounds = ((BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)group).LayoutBounds).BoundsSelection;
					}
					else {
						BetterListViewItem ownerItem = subItem.Item;
						// A sub-item with no owner item, or whose index has no laid-out bounds, is
						// skipped without scrolling.
						if (ownerItem == null) {
							return;
						}
						BetterListViewItemBounds ownerBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)ownerItem).LayoutBounds;
						if (subItem.Index >= ownerBounds.SubItemBounds.Count) {
							return;
						}
						targetBounds = ownerBounds.SubItemBounds[subItem.Index].BoundsOuter;
					}
					// Applies the same ContentOrigin shift that the Items branch applies to its
					// item rectangles, so the target can be compared with BoundsContent.
					targetBounds.Offset(ContentOrigin);
				}
				else if (request.Items != null) {
					// One foreign item cancels the whole request before any scrolling happens.
					foreach (BetterListViewItem requestedItem in request.Items) {
						if (!ReferenceEquals(requestedItem.ListView, this)) {
							return;
						}
					}
					// The sentinels mean no active item has been seen yet. The range is made of
					// display indices, which are used as positions in visibleItems.
					int firstIndex = int.MaxValue, lastIndex = int.MinValue;
					foreach (BetterListViewItem requestedItem in request.Items) {
						if (requestedItem != null) {
							int layoutIndex = ((IBetterListViewLayoutElementDisplayable)requestedItem).DisplayIndex;
							// Only active items count toward the index range.
							if (((IBetterListViewStateElement)requestedItem).IsActive) {
								if (layoutIndex < firstIndex) {
									firstIndex = layoutIndex;
								}
								if (layoutIndex > lastIndex) {
									lastIndex = layoutIndex;
								}
							}
						}
					}
					// A request with no active item has nothing to scroll to.
					if (firstIndex == int.MaxValue && lastIndex == int.MinValue) {
						return;
					}
					if (firstIndex == int.MaxValue) {
						firstIndex = lastIndex;
					}
					if (lastIndex == int.MinValue) {
						lastIndex = firstIndex;
					}
					Point origin = ContentOrigin;
					BetterListViewItemBounds firstBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)visibleItems[firstIndex]).LayoutBounds;
					Rectangle firstRectangle = new Rectangle(firstBounds.BoundsOuterExtended.X + origin.X, firstBounds.BoundsOuterExtended.Y + origin.Y, firstBounds.BoundsOuterExtended.Width, firstBounds.BoundsOuterExtended.Height);
					// The view ends are passed as Right - 1 and Bottom - 1. A positive delta means
					// the content must move right or down, which lowers the scroll position.
					int firstDeltaX = GetScrollDelta(firstRectangle.Left, firstRectangle.Right, contentBounds.Left, contentBounds.Right - 1), firstDeltaY = GetScrollDelta(firstRectangle.Top, firstRectangle.Bottom, contentBounds.Top, contentBounds.Bottom - 1);
					int deltaX, deltaY;
					if (firstIndex == lastIndex) {
						deltaX = firstDeltaX;
						deltaY = firstDeltaY;
					}
					else {
						BetterListViewItemBounds lastBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)visibleItems[lastIndex]).LayoutBounds;
						Rectangle lastRectangle = new Rectangle(lastBounds.BoundsOuterExtended.Left + origin.X, lastBounds.BoundsOuterExtended.Top + origin.Y, lastBounds.BoundsOuterExtended.Width, lastBounds.BoundsOuterExtended.Height);
						// When the first item does not lie left of the view, the view moves far
						// enough to show the last item too. Math.Max limits that move so the first
						// item's left edge stays at or inside the view's left edge. Example: view
						// 0..199, first item 50..100, last item 250..300 give lastDeltaX -101 and
						// a limit of 0 - 50, so deltaX is -50.
						if (firstDeltaX <= 0) {
							int lastDeltaX = GetScrollDelta(lastRectangle.Left, lastRectangle.Right, contentBounds.Left, contentBounds.Right - 1);
							deltaX = Math.Max(Math.Min(firstDeltaX, lastDeltaX), contentBounds.Left - firstRectangle.Left);
						}
						else {
							deltaX = firstDeltaX;
						}
						if (firstDeltaY <= 0) {
							int lastDeltaY = GetScrollDelta(lastRectangle.Top, lastRectangle.Bottom, contentBounds.Top, contentBounds.Bottom - 1);
							deltaY = Math.Max(Math.Min(firstDeltaY, lastDeltaY), contentBounds.Top - firstRectangle.Top);
						}
						else {
							deltaY = firstDeltaY;
						}
					}
					if (deltaX != 0) {
						// The delta is subtracted because the scroll position moves opposite to
						// the content, and the result is clamped to the scroll bar range.
						ScrollPositionHorizontal = Math.Min(Math.Max(ScrollPositionHorizontal - deltaX, HScrollBar.Minimum), HScrollBar.Maximum);
					}
					if (deltaY != 0) {
						ScrollPositionVertical = Math.Min(Math.Max(ScrollPositionVertical - deltaY, VScrollBar.Minimum), VScrollBar.Maximum);
					}
					// Scrolling asks for a scroll-level invalidation, and otherwise only a redraw
					// is requested.
					if (deltaX != 0 || deltaY != 0) {
						Invalidate(BetterListViewInvalidationLevel.Scroll, BetterListViewInvalidationFlags.Draw);
					}
					else {
						Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
					}
				}
				else {
					// The requested area is used as given, with no origin shift.
					targetBounds = request.Area;
				}
				// An empty target, including the one the Items branch always leaves, needs no
				// further scrolling.
				if (targetBounds.IsEmpty) {
					return;
				}
				int offsetX, offsetY;
				// Applies the same scroll rule as the Items branch, here to a single rectangle.
				offsetX = GetScrollDelta(targetBounds.Left, targetBounds.Right, contentBounds.Left, contentBounds.Right - 1);
				offsetY = GetScrollDelta(targetBounds.Top, targetBounds.Bottom, contentBounds.Top, contentBounds.Bottom - 1);
				bool scrollHorizontal = offsetX != 0, scrollVertical = offsetY != 0;
				if (scrollHorizontal) {
					ScrollPositionHorizontal = Math.Min(Math.Max(ScrollPositionHorizontal - offsetX, HScrollBar.Minimum), HScrollBar.Maximum);
				}
				if (scrollVertical) {
					ScrollPositionVertical = Math.Min(Math.Max(ScrollPositionVertical - offsetY, VScrollBar.Minimum), VScrollBar.Maximum);
				}
				if (scrollHorizontal || scrollVertical) {
					Invalidate(BetterListViewInvalidationLevel.Scroll, BetterListViewInvalidationFlags.Draw);
				}
			}
			finally {
				// Runs on every exit after BeginUpdate, including the early returns and the
				// ArgumentException, so each BeginUpdate is matched.
				EndUpdate(suppressRefresh);
			}
		}
		/// <summary>
		/// Creates the selected and checked index and item collections, each bound to this list
		/// view. It must run before ApplySelectionSnapshot, which calls ResetCache on the selected
		/// collections.
		/// </summary>
		private void InitializeCollections() {
			selectedIndexCollection = new BetterListViewSelectedIndexCollection(this);
			selectedItemCollection = new BetterListViewSelectedItemCollection(this);
			checkedIndexCollection = new BetterListViewCheckedIndexCollection(this);
			checkedItems = new BetterListViewCheckedItemCollection(this);
		}
		/// <summary>
		/// Returns how far an element spanning start..end must shift to show within
		/// viewStart..viewEnd, where a positive value moves it toward higher coordinates. An
		/// element smaller than the view is moved the least distance that fits it wholly inside. A
		/// larger one stays put if its start lies in the view, and otherwise its start is aligned
		/// with viewStart. Example: with view 0..99, element 120..140 gives 99 - 140 = -41, and
		/// element 150..400 gives -150.
		/// </summary>
		private static int GetScrollDelta(int start, int end, int viewStart, int viewEnd) {
			int size = end - start, viewSize = viewEnd - viewStart;
			if (size < viewSize) {
				if (start < viewStart) {
					return viewStart - start;
				}
				if (end > viewEnd) {
					return viewEnd - end;
				}
				return 0;
			}
			// A large element lying wholly before the view is aligned the same way as one starting
			// past its end.
			if (end < viewStart) {
				return viewStart - start;
			}
			if (start >= viewStart && start <= viewEnd) {
				return 0;
			}
			return viewStart - start;
		}

		/// <summary>
		/// Both ends are ordered by their x index, and a group end widens to its first or last
		/// item. Any element that is not an item is taken as a group, and that group's
		/// GetItemsInOrder must return at least one item.
		/// </summary>
		private ReadOnlyCollection<BetterListViewItem> GetItemsBetween(BetterListViewElementBase fromElement, BetterListViewElementBase toElement) {
			BetterListViewItem fromItem = fromElement as BetterListViewItem;
			BetterListViewGroup fromGroup = fromElement as BetterListViewGroup;
			BetterListViewItem firstItem, lastItem;
			bool fromIsItem = fromItem != null;
			BetterListViewItem toItem = toElement as BetterListViewItem;
			BetterListViewGroup toGroup = toElement as BetterListViewGroup;
			bool toIsItem = toItem != null;
			ReadOnlyCollection<BetterListViewItem> toItems, fromItems, toGroupItems, fromGroupItems;
			// Endpoints are ordered by SelectionIndex. When one end is an item and the other a
			// group, the item's own group is compared with that group. On such a tie the group's
			// first item becomes first and the item becomes last; two items with equal indices put
			// toItem first.
			if (fromIsItem) {
				if (toIsItem) {
					if (((IBetterListViewLayoutElementSelectable)toItem).SelectionIndex > ((IBetterListViewLayoutElementSelectable)fromItem).SelectionIndex) {
						firstItem = fromItem;
						lastItem = toItem;
					}
					else {
						firstItem = toItem;
						lastItem = fromItem;
					}
				}
				else {
					toItems = toGroup.GetItemsInOrder(this);
					if (((IBetterListViewLayoutElementSelectable)toGroup).SelectionIndex > ((IBetterListViewLayoutElementSelectable)ResolveItemGroup(fromItem, false)).SelectionIndex) {
						firstItem = fromItem;
						lastItem = toItems[toItems.Count - 1];
					}
					else {
						firstItem = toItems[0];
						lastItem = fromItem;
					}
				}
			}
			else if (toIsItem) {
				fromItems = fromGroup.GetItemsInOrder(this);
				if (((IBetterListViewLayoutElementSelectable)ResolveItemGroup(toItem, false)).SelectionIndex >= ((IBetterListViewLayoutElementSelectable)fromGroup).SelectionIndex) {
					firstItem = fromItems[0];
					lastItem = toItem;
				}
				else {
					firstItem = toItem;
					lastItem = fromItems[fromItems.Count - 1];
				}
			}
			else {
				toGroupItems = toGroup.GetItemsInOrder(this);
				fromGroupItems = fromGroup.GetItemsInOrder(this);
				if (((IBetterListViewLayoutElementSelectable)toGroup).SelectionIndex >= ((IBetterListViewLayoutElementSelectable)fromGroup).SelectionIndex) {
					firstItem = fromGroupItems[0];
					lastItem = toGroupItems[toGroupItems.Count - 1];
				}
				else {
					firstItem = toGroupItems[0];
					lastItem = fromGroupItems[fromGroupItems.Count - 1];
				}
			}
			List<BetterListViewItem> items = new List<BetterListViewItem>();
			// With groups shown, the walk runs from the first endpoint's group to the last one's.
			// Group SelectionIndex is used as a position in visibleGroups, and item SelectionIndex
			// as a position in selectableItems.
			if (ShowGroups) {
				bool allowsExpandableGroups = CurrentLayoutGroups.AllowsExpandableGroups;
				for (int groupIndex = ((IBetterListViewLayoutElementSelectable)ResolveItemGroup(firstItem, false)).SelectionIndex; groupIndex <= ((IBetterListViewLayoutElementSelectable)ResolveItemGroup(lastItem, false)).SelectionIndex; groupIndex++) {
					BetterListViewGroup group = visibleGroups[groupIndex];
					// A collapsed group, or one with FirstSelectionIndex of -1, adds every item GetItemsInOrder returns, not an
					// index range from selectableItems.
					if (allowsExpandableGroups && (!group.IsExpanded || group.FirstSelectionIndex == -1)) {
						items.AddRange(group.GetItemsInOrder(this));
					}
					else {
						int startIndex, endIndex;
						// The first and last groups are clipped to the endpoint indices, and
						// groups in between are taken from FirstSelectionIndex through LastSelectionIndex. Example: FirstSelectionIndex 5, LastSelectionIndex 9 and
						// a first item at 7 give 7..9.
						startIndex = (((IBetterListViewLayoutElementSelectable)firstItem).SelectionIndex >= group.FirstSelectionIndex && ((IBetterListViewLayoutElementSelectable)firstItem).SelectionIndex <= group.LastSelectionIndex) ? ((IBetterListViewLayoutElementSelectable)firstItem).SelectionIndex : group.FirstSelectionIndex;
						endIndex = (((IBetterListViewLayoutElementSelectable)lastItem).SelectionIndex >= group.FirstSelectionIndex && ((IBetterListViewLayoutElementSelectable)lastItem).SelectionIndex <= group.LastSelectionIndex) ? ((IBetterListViewLayoutElementSelectable)lastItem).SelectionIndex : group.LastSelectionIndex;
						for (int itemIndex = startIndex; itemIndex <= endIndex; itemIndex++) {
							items.Add(selectableItems[itemIndex]);
						}
					}
				}
			}
			else {
				// Without groups, the result is the plain run of selectableItems between the two
				// endpoints, both included.
				for (int itemIndex = ((IBetterListViewLayoutElementSelectable)firstItem).SelectionIndex; itemIndex <= ((IBetterListViewLayoutElementSelectable)lastItem).SelectionIndex; itemIndex++) {
					items.Add(selectableItems[itemIndex]);
				}
			}
			return items.AsReadOnly();
		}
		/// <summary>
		/// Builds the item set that a drag rectangle selects and returns it through snapshot. The
		/// selection in force when the drag began arrives in args.SelectedItems.
		/// </summary>
		private void ApplyDragSelection(BetterListViewDragSelectionArgs args, Point location, ref SelectionSnapshot snapshot) {
			Rectangle selection = GetSelectionRectangle(location);
			// A rectangle smaller than the system drag size in both directions counts as no drag
			// yet, and snapshot is left unchanged.
			if (selection.Width < SystemInformation.DragSize.Width && selection.Height < SystemInformation.DragSize.Height) {
				return;
			}
			Point origin = ContentOrigin;
			int originX = origin.X, originY = origin.Y;
			Point hitOffset = HitOffset;
			// The corners are shifted by HitOffset only to find the nearest items and groups. The
			// intersection tests below compare the unshifted rectangle with bounds shifted by
			// ContentOrigin. Right and Bottom are exclusive, hence the -1.
			Point topLeft = new Point(selection.Left + hitOffset.X, selection.Top + hitOffset.Y);
			Point bottomRight = new Point(selection.Right - 1 + hitOffset.X, selection.Bottom - 1 + hitOffset.Y);
			BetterListViewItem firstHitItem = null;
			BetterListViewItemSet items = new BetterListViewItemSet();
			bool invert = args.InvertSelection, extend = args.ExtendSelection;

			if (!DragSelectionInversion) {
				if (invert) {
					invert = false;
					extend = true;
				}
			}

			int firstItemIndex, lastItemIndex;
			bool hasRows = HasRows;
			// Only items from the one nearest the top-left corner to the one nearest the
			// bottom-right corner are tested.
			if (hasRows) {
				BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
				firstItemIndex = ((IBetterListViewLayoutElementSelectable)layoutItems.FindNearestItem(selectableItems, topLeft, true)).SelectionIndex;
				lastItemIndex = ((IBetterListViewLayoutElementSelectable)layoutItems.FindNearestItem(selectableItems, bottomRight, true)).SelectionIndex;
			}
			else {
				// These indices go unused when there are no rows, because every item loop checks
				// hasRows.
				firstItemIndex = lastItemIndex = 0;
			}
			int firstGroupIndex, lastGroupIndex;
			bool showGroupHeaders = ShowGroupHeaders;
			if (showGroupHeaders) {
				BetterListViewLayoutGroups layoutGroups = CurrentLayoutGroups;
				firstGroupIndex = ((IBetterListViewLayoutElementSelectable)layoutGroups.FindNearestGroup(visibleGroups, topLeft, true)).SelectionIndex;
				lastGroupIndex = ((IBetterListViewLayoutElementSelectable)layoutGroups.FindNearestGroup(visibleGroups, bottomRight, true)).SelectionIndex;
			}
			else {
				firstGroupIndex = lastGroupIndex = 0;
			}
			if (invert) {
				if (hasRows) {
					for (int itemIndex = firstItemIndex; itemIndex <= lastItemIndex; itemIndex++) {
						BetterListViewItem item = selectableItems[itemIndex];
						Rectangle bounds = ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).BoundsSelection;
						bounds.Offset(originX, originY);
						// The XOR toggles: an item inside the rectangle flips its membership in
						// args.SelectedItems, and one outside keeps it.
						if (selection.IntersectsWith(bounds) ^ args.SelectedItems.Contains(item)) {
							if (firstHitItem == null) {
								firstHitItem = item;
							}
							items.Add(item);
						}
					}
				}
				// Items from args.SelectedItems whose state is not ElementState.Displayed are added whatever the
				// rectangle covers, so invert mode cannot drop them.
				foreach (BetterListViewItem selectedItem in args.SelectedItems) {
					if (selectedItem == null || ((IBetterListViewStateElement)selectedItem).State != ElementState.Displayed) {
						items.Add(selectedItem);
					}
				}
				// Collapsed groups are treated the same way in all three modes.
				if (showGroupHeaders) {
					for (int groupIndex = firstGroupIndex; groupIndex <= lastGroupIndex; groupIndex++) {
						BetterListViewGroup group = visibleGroups[groupIndex];
						// Only collapsed groups are tested, and hitting one adds all the items
						// GetItemsInOrder returns.
						if (!group.IsExpanded) {
							Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.BoundsOuter;
							bounds.Offset(originX, originY);
							if (selection.IntersectsWith(bounds)) {
								items.AddRange(group.GetItemsInOrder(this));
							}
						}
					}
				}
			}
			else if (extend) {
				if (hasRows) {
					for (int itemIndex = firstItemIndex; itemIndex <= lastItemIndex; itemIndex++) {
						BetterListViewItem item = selectableItems[itemIndex];
						Rectangle bounds = ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).BoundsSelection;
						bounds.Offset(originX, originY);
						// Extend mode keeps each scanned item that was already selected and adds
						// each one the rectangle touches.
						if (selection.IntersectsWith(bounds) || args.SelectedItems.Contains(item)) {
							if (firstHitItem == null) {
								firstHitItem = item;
							}
							items.Add(item);
						}
					}
				}
				foreach (BetterListViewItem selectedItem in args.SelectedItems) {
					if (selectedItem == null || ((IBetterListViewStateElement)selectedItem).State != ElementState.Displayed) {
						items.Add(selectedItem);
					}
				}
				if (showGroupHeaders) {
					for (int groupIndex = firstGroupIndex; groupIndex <= lastGroupIndex; groupIndex++) {
						BetterListViewGroup group = visibleGroups[groupIndex];
						if (!group.IsExpanded) {
							Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.BoundsOuter;
							bounds.Offset(originX, originY);
							if (selection.IntersectsWith(bounds)) {
								items.AddRange(group.GetItemsInOrder(this));
							}
						}
					}
				}
			}
			else {
				// Plain mode keeps only what the rectangle touches now.
				if (hasRows) {
					for (int itemIndex = firstItemIndex; itemIndex <= lastItemIndex; itemIndex++) {
						BetterListViewItem item = selectableItems[itemIndex];
						Rectangle bounds = ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).BoundsSelection;
						bounds.Offset(originX, originY);
						if (selection.IntersectsWith(bounds)) {
							if (firstHitItem == null) {
								firstHitItem = item;
							}
							items.Add(item);
						}
					}
				}
				if (showGroupHeaders) {
					for (int groupIndex = firstGroupIndex; groupIndex <= lastGroupIndex; groupIndex++) {
						BetterListViewGroup group = visibleGroups[groupIndex];
						if (!group.IsExpanded) {
							Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.BoundsOuter;
							bounds.Offset(originX, originY);
							if (selection.IntersectsWith(bounds)) {
								items.AddRange(group.GetItemsInOrder(this));
							}
						}
					}
				}
			}
			// The drag ends in a new snapshot, so it is applied as a change. Its anchor changes only
			// when an item was hit, and then holds the first hit in index order.
			snapshot = new SelectionSnapshot(GetItemGroups(items), items, firstHitItem != null ? firstHitItem : snapshot.Anchor);
			// Only a redraw is requested here, because the snapshot is not stored by this method.
			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
		}
		/// <summary>
		/// Raises one SelectedItemsChanged event with mode MouseDragSelectionEnd. It passes
		/// dragItems and the current selection in the argument positions ApplySelectionSnapshot
		/// uses for its new and previous lists. Nothing is raised when both sets hold the same
		/// items or selection events are suspended.
		/// </summary>
		private void RaiseDragSelectionEnded(BetterListViewReadOnlyItemSet dragItems) {
			BetterListViewReadOnlyItemSet selectedItems = new BetterListViewReadOnlyItemSet(SelectedItemKeys);
			if (dragItems.EqualsContent(selectedItems)) {
				return;
			}
			if (IsSelectionChangedSuspended) {
				return;
			}
			try {
				BeginUpdate();
				BetterListViewItemCollection dragCollection = new BetterListViewItemCollection(dragItems);
				BetterListViewItemCollection selectedCollection = new BetterListViewItemCollection(selectedItems);
				// Both lists are sorted by item address, the same order ApplySelectionSnapshot
				// gives its lists.
				dragCollection.Sort(BetterListViewItemAddressComparer.Instance);
				selectedCollection.Sort(BetterListViewItemAddressComparer.Instance);
				OnSelectedItemsChanged(new BetterListViewSelectedItemsChangedEventArgs(BetterListViewSelectionChangeMode.MouseDragSelectionEnd, dragCollection, selectedCollection));
			}
			finally {
				// Passes true to EndUpdate, as ScrollIntoView does with its suppressRefresh flag.
				EndUpdate(true);
			}
		}
		internal InteractionState InteractionState {
			get {
				return interactionState;
			}
		}
		internal SelectionSnapshot SelectionSnapshot {
			get {
				return this.selectionSnapshot;
			}
		}
		/// <summary>
		/// Returns the focusedElement field.
		/// </summary>
		internal BetterListViewNavigationState NavigationState {
			get {
				return focusedElement;
			}
		}
		internal BetterListViewHitTestInfo HitTestResult {
			get {
				return hitTestInfo;
			}
		}

		/// <summary>
		/// Does nothing while an update is open, while the control is disposing or disposed, or
		/// when it has no cached graphics. Otherwise pending invalidation is processed before the
		/// base repaint, and calls postponed to the Late stage run after it.
		/// </summary>
		internal override void RefreshView() {
			if (IsUpdating) {
				return;
			}
			if (Disposing || IsDisposed || CachedGraphics == null) {
				return;
			}
			ProcessInvalidation();
			base.RefreshView();
			ExecutePostponedCalls(BetterListViewRedrawOptions.Late);
		}

		/// <summary>
		/// A state equal to the current one changes nothing. Going from item selection back to the
		/// normal state requests a redraw with no region given. Any other change invalidates the
		/// bounds of both the old and new states, so the old look is erased and the new one drawn.
		/// </summary>
		internal void SetInteractionState(InteractionState state) {
			InteractionState previous = InteractionState;
			if (state == previous) {
				return;
			}
			interactionState = state;
			if (previous.State == BetterListViewState.ItemSelection && state.State == BetterListViewState.Normal) {
				Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
				return;
			}
			InvalidateInteractionBounds(previous);
			InvalidateInteractionBounds(state);
		}

		/// <summary>
		/// A snapshot equal to the stored one changes nothing, not even the data source position.
		/// Otherwise events are raised only when the HitTestItemMap contents differ and events are
		/// not suspended. They go in this order: per-item ItemSelectionChanged, then
		/// SelectedItemsChanged and SelectedIndexChanged, then repainting and accessibility
		/// notices.
		/// </summary>
		internal void ApplySelectionSnapshot(SelectionSnapshot snapshot, BetterListViewSelectionChangeMode mode) {
			SelectionSnapshot previous = SelectionSnapshot;
			if (snapshot == previous) {
				return;
			}
			// Both caches are reset before the swap, so later reads rebuild from the new snapshot.
			selectedIndexCollection.ResetCache();
			selectedItemCollection.ResetCache();
			this.selectionSnapshot = snapshot;
			// The new snapshot is stored even when events are suspended. Events are raised only
			// when the HitTestItemMap contents differ.
			if (!snapshot.HitTestItemMap.EqualsContent(previous.HitTestItemMap) && !IsSelectionChangedSuspended) {
				List<KeyValuePair<BetterListViewItem, BetterListViewAddress>> deselected = new List<KeyValuePair<BetterListViewItem, BetterListViewAddress>>();
				foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> entry in previous.HitTestItemMap) {
					BetterListViewItem item = entry.Key;
					// Items now owned by another list view, or by none, produce no per-item
					// events.
					if (ReferenceEquals(item.ListView, this) && !snapshot.HitTestItemMap.ContainsKey(item)) {
						deselected.Add(entry);
					}
				}
				List<KeyValuePair<BetterListViewItem, BetterListViewAddress>> selected = new List<KeyValuePair<BetterListViewItem, BetterListViewAddress>>();
				foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> entry in snapshot.HitTestItemMap) {
					BetterListViewItem item = entry.Key;
					if (ReferenceEquals(item.ListView, this) && !previous.HitTestItemMap.ContainsKey(item)) {
						selected.Add(entry);
					}
				}
				int changeCount = deselected.Count + selected.Count;
				BetterListViewItem[] changedItems = null;
				if (changeCount != 0) {
					changedItems = new BetterListViewItem[changeCount];
					KeyValuePair<BetterListViewAddress, bool>[] changes = new KeyValuePair<BetterListViewAddress, bool>[changeCount];
					int index = 0;
					foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> entry in deselected) {
						changedItems[index] = entry.Key;
						changes[index] = new KeyValuePair<BetterListViewAddress, bool>(entry.Value, false);
						index++;
					}
					foreach (KeyValuePair<BetterListViewItem, BetterListViewAddress> entry in selected) {
						changedItems[index] = entry.Key;
						changes[index] = new KeyValuePair<BetterListViewAddress, bool>(entry.Value, true);
						index++;
					}
					// Sorting the two arrays together by address mixes deselections and selections
					// in address order, so events fire in item order rather than all removals
					// first.
					Array.Sort<BetterListViewItem, KeyValuePair<BetterListViewAddress, bool>>(changedItems, changes, BetterListViewItemAddressComparer.Instance);
					index = 0;
					while (index < changeCount) {
						BetterListViewItem changedItem = changedItems[index];
						BetterListViewAddress address = changes[index].Key;
						bool isSelected = changes[index].Value;
						OnItemSelectionChanged(new BetterListViewItemSelectionChangedEventArgs(isSelected, changedItem, address, address.Index));
						index++;
					}
				}
				// These lists hold every key of each map, sorted by address, including items no
				// longer owned by this list.
				BetterListViewItemCollection currentItems = new BetterListViewItemCollection(snapshot.HitTestItemMap.Keys);
				BetterListViewItemCollection previousItems = new BetterListViewItemCollection(previous.HitTestItemMap.Keys);
				currentItems.Sort(BetterListViewItemAddressComparer.Instance);
				previousItems.Sort(BetterListViewItemAddressComparer.Instance);
				OnSelectedItemsChanged(new BetterListViewSelectedItemsChangedEventArgs(mode, currentItems, previousItems));
				OnSelectedIndexChanged(this, EventArgs.Empty);
				if (changedItems != null) {
					Point origin = ContentOrigin;
					// The changed items' bounds are merged into one rectangle, shifted by
					// ContentOrigin and clipped to the content area. Example: bounds (0,0,100,20)
					// and (0,40,100,20) with origin (5,-10) give (5,-10,101,61) before clipping.
					int top = int.MaxValue, bottom = int.MinValue, left = int.MaxValue, right = int.MinValue;
					foreach (BetterListViewItem changedItem in changedItems) {
						Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)changedItem).LayoutBounds.BoundsOuterExtended;
						top = Math.Min(top, bounds.Top);
						bottom = Math.Max(bottom, bounds.Bottom);
						left = Math.Min(left, bounds.Left);
						right = Math.Max(right, bounds.Right);
					}
					Rectangle invalidBounds = Rectangle.Intersect(new Rectangle(left + origin.X, top + origin.Y, right - left + 1, bottom - top + 1), BoundsContent);
					// For a SingleBoundary layout the region grows by one pixel above and below.
					if (CurrentLayoutItems.SingleBoundary) {
						invalidBounds = new Rectangle(invalidBounds.Left, invalidBounds.Top - 1, invalidBounds.Width, invalidBounds.Height + 2);
					}
					Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, invalidBounds);
					// Headers of groups that enter or leave the snapshot's groups change their look
					// with the items, so they are repainted too.
					foreach (BetterListViewGroup group in GetItemGroups(changedItems)) {
						if (snapshot.Groups.Contains(group) != previous.Groups.Contains(group)) {
							Rectangle bounds = ((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.BoundsOuter;
							bounds.Offset(origin);
							Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, bounds);
						}
					}
				}
				// Accessibility gets one event. Selection is sent when exactly one item is now
				// selected, SelectionAdd or SelectionRemove for a single addition or removal, and
				// SelectionWithin otherwise. Items with no list view are skipped.
				if (currentItems.Count == 1) {
					BetterListViewItem selectedItem = currentItems[0];
					if (selectedItem.ListView != null) {
						AccessibilityNotifyClients(AccessibleEvents.Selection, BetterListViewAccessibility.GetChildIndex(selectedItem));
					}
				}
				else if (selected.Count == 1 && deselected.Count == 0) {
					BetterListViewItem addedItem = selected[0].Key;
					if (addedItem.ListView != null) {
						AccessibilityNotifyClients(AccessibleEvents.SelectionAdd, BetterListViewAccessibility.GetChildIndex(addedItem));
					}
				}
				else if (selected.Count == 0 && deselected.Count == 1) {
					BetterListViewItem removedItem = deselected[0].Key;
					if (removedItem.ListView != null) {
						AccessibilityNotifyClients(AccessibleEvents.SelectionRemove, BetterListViewAccessibility.GetChildIndex(removedItem));
					}
				}
				else {
					AccessibilityNotifyClients(AccessibleEvents.SelectionWithin, 0);
				}
			}

			// Sits outside the event block, so it runs whenever a different snapshot is stored,
			// even with events suspended. The DataBinding mode is left out.
			if (dataSource != null && mode != BetterListViewSelectionChangeMode.DataBinding) {
				SyncPositionToData();
			}
		}
	}

}
