/*
 * Turns a keyboard direction into a new focus target and runs in-place label editing of subitems.
 * FindNavigationTarget handles an empty state, then hands items to FindItemNavigationTarget and
 * group headers to FindGroupNavigationTarget; the group path passes some page moves back to the
 * item path. Both read shared lists: selectableItems is indexed by SelectionIndex values,
 * visibleItems by DisplayIndex and layout indices, and visibleGroups by group SelectionIndex,
 * together with each group's FirstSelectionIndex, LastSelectionIndex and CircularSelection.
 * Editing moves InteractionState from Normal to LabelEditInit in StartSubItemEdit, then to
 * LabelEdit in ShowLabelEditor, which runs at once or on a labelEditTimer tick; EndLabelEditCore
 * tears the editor down, raises the after-edit events and writes the label back.
 * InitializeEditComponents must run before any of these, since it creates the timer and the
 * handler delegates they attach and detach.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView {

	public partial class BetterListView:BetterListViewBase,IEnumerable<BetterListViewItem> {
		#region Methods: elements
		/// <summary>
		/// With focusSubItem set, target.Element must be an item with a subitem column. Otherwise either an item or a
		/// group is accepted.
		/// </summary>
		private void EnsureElementVisible(BetterListViewNavigationState target, bool focusSubItem) {
			// These checks run before any cast below. With focusSubItem set, the element must be
			// an item and ColumnIndex must not be -1; otherwise it may be an item or a group.
			if (focusSubItem) {
				BetterListViewItem item = target.Element as BetterListViewItem;
				Guard.Requires(item != null && target.ColumnIndex != -1, ResourceStrings.GetString(31941));
			}
			else {
				BetterListViewItem item = target.Element as BetterListViewItem;
				Guard.Requires(item != null || target.Element is BetterListViewGroup, ResourceStrings.GetString(31860));
			}
			// The first pass scrolls to the subitem cell when focusSubItem is set, or else to the
			// whole element.
			if (focusSubItem) {
				BetterListViewElementBase element = ((BetterListViewItem)target.Element).SubItems[target.ColumnIndex];
				this.EnsureVisible(element);
			}
			else {
				this.EnsureVisible(target.Element);
			}
			// The second pass picks the element itself when ColumnIndex is -1, or when it is 0 and
			// focusSubItem is false; otherwise it picks the subitem at ColumnIndex. Example: an
			// item with ColumnIndex 2 and focusSubItem false is first scrolled to as a whole, then
			// to SubItems[2].
			if (target.ColumnIndex == -1 || (target.ColumnIndex == 0 && !focusSubItem)) {
				this.EnsureVisible(target.Element);
				return;
			}
			else {
				BetterListViewElementBase element = ((BetterListViewItem)target.Element).SubItems[target.ColumnIndex];
				this.EnsureVisible(element);
				return;
			}
		}
		/// <summary>
		/// Dispatches on the element type of current. The result is a new state,
		/// BetterListViewNavigationState.Empty, or current itself when no move is possible.
		/// </summary>
		private BetterListViewNavigationState FindNavigationTarget(BetterListViewNavigationState current, BetterListViewTargetElement direction) {
			// When current.IsEmpty is set, any key goes to the first selectable item at column 0. With no
			// selectable items it goes to the first visible group header, unless that group is the
			// default group.
			if (current.IsEmpty) {
				if (this.selectableItems.Count == 0) {
					if (this.ShowGroups && this.visibleGroups.Count != 0 && !object.ReferenceEquals(this.visibleGroups[0], this.defaultGroup)) {
						return new BetterListViewNavigationState(this.visibleGroups[0]);
					}
					else {
						return BetterListViewNavigationState.Empty;
					}
				}
				else {
					return new BetterListViewNavigationState(this.selectableItems[0], 0);
				}
			}
			if (current.Element is BetterListViewItem) {
				return this.FindItemNavigationTarget(current, direction);
			}
			if (!(current.Element is BetterListViewGroup)) {
				// An element that is neither an item nor a group has no navigation rules, so
				// ApplicationException is raised with its type name.
				throw new ApplicationException(string.Format(ResourceStrings.GetString(277), current.Element.GetType().FullName));
			}
			return this.FindGroupNavigationTarget(current, direction);
		}
		/// <summary>
		/// Moves from a focused group header. Groups are addressed by their SelectionIndex within
		/// visibleGroups. Each direction returns an item at column 0, a group header that
		/// ShouldShowGroupHeader accepts, or current unchanged.
		/// </summary>
		private BetterListViewNavigationState FindGroupNavigationTarget(BetterListViewNavigationState current, BetterListViewTargetElement direction) {
			BetterListViewGroup group = (BetterListViewGroup)current.Element;
			switch (direction) {
				case BetterListViewTargetElement.Up: {
					int currentIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					if (this.CircularSelection) {
						// Example: with 4 visible groups, Up from index 0 wraps to 3, and from
						// index 2 it goes to 1.
						index = currentIndex > 0 ? currentIndex - 1 : this.visibleGroups.Count - 1;
						BetterListViewGroup previousGroup = this.visibleGroups[index];
						// If the wrap lands on the default group while its header is hidden and it
						// has no LastSelectionIndex item, the wrap goes on to the last group instead.
						if (object.ReferenceEquals(previousGroup, this.defaultGroup) && !this.ShowDefaultGroupHeader && previousGroup.LastSelectionIndex == -1) {
							index = this.visibleGroups.Count - 1;
						}
					}
					else {
						// Without wrapping, Up from the first group gives -1, which fails the
						// range check below, so current is kept.
						index = currentIndex - 1;
					}
					// index equals currentIndex when the wrap leads back to the same group, as
					// with a single visible group.
					if (index >= 0 && index != currentIndex) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						// Up enters the previous group at its last selectable item when that group
						// is expanded and has one; a collapsed or empty group is reached by its
						// header, if shown.
						if (targetGroup.IsExpanded && targetGroup.LastSelectionIndex != -1) {
							return new BetterListViewNavigationState(this.selectableItems[targetGroup.LastSelectionIndex], 0);
						}
						else if (this.ShouldShowGroupHeader(targetGroup)) {
							return new BetterListViewNavigationState(targetGroup);
						}
						else {
							return current;
						}
					}
					else {
						return current;
					}
				}
				case BetterListViewTargetElement.Down: {
					int currentIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					if (this.CircularSelection) {
						// Example: with 4 groups, Down from index 3 wraps to 0 and from index 1
						// goes to 2.
						index = currentIndex < this.visibleGroups.Count - 1 ? currentIndex + 1 : 0;
					}
					else {
						index = currentIndex + 1;
					}
					if (index < this.visibleGroups.Count && index != currentIndex) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						// Down first enters the current group's own first selectable item when the
						// group is expanded and has one. Only after that does it step to the next
						// group's header.
						if (group.IsExpanded && group.FirstSelectionIndex != -1) {
							return new BetterListViewNavigationState(this.selectableItems[group.FirstSelectionIndex], 0);
						}
						else if (this.ShouldShowGroupHeader(targetGroup)) {
							return new BetterListViewNavigationState(targetGroup);
						}
						else {
							return current;
						}
					}
					// When there is no next group (last group, no wrapping), Down can still enter
					// the current group's items.
					if (group.IsExpanded && group.FirstSelectionIndex != -1) {
						return new BetterListViewNavigationState(this.selectableItems[group.FirstSelectionIndex], 0);
					}
					return current;
				}
				case BetterListViewTargetElement.Left: {
					// Left and Right move between headers only when groups are not laid out
					// vertically; in a vertical group layout they keep current.
					if (this.CurrentLayoutGroups.OrientationVertical) {
						return current;
					}
					int currentIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					if (this.CircularSelection) {
						index = currentIndex > 0 ? currentIndex - 1 : this.visibleGroups.Count - 1;
					}
					else {
						index = currentIndex - 1;
					}
					if (index >= 0 && index != currentIndex) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						if (this.ShouldShowGroupHeader(targetGroup)) {
							return new BetterListViewNavigationState(targetGroup);
						}
						else {
							return current;
						}
					}
					else {
						return current;
					}
				}
				case BetterListViewTargetElement.Right: {
					if (this.CurrentLayoutGroups.OrientationVertical) {
						return current;
					}
					int currentIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					if (this.CircularSelection) {
						index = currentIndex < this.visibleGroups.Count - 1 ? currentIndex + 1 : 0;
					}
					else {
						index = currentIndex + 1;
					}
					if (index < this.visibleGroups.Count && index != currentIndex) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						if (this.ShouldShowGroupHeader(targetGroup)) {
							return new BetterListViewNavigationState(targetGroup);
						}
						else {
							return current;
						}
					}
					else {
						return current;
					}
				}
				case BetterListViewTargetElement.PageUp: {
					BetterListViewGroup previousGroup = null;
					// Searches backward for the nearest group that has selectable items and a
					// shown header.
					for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex - 1; index >= 0; --index) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						if (targetGroup.FirstSelectionIndex != -1 && this.ShouldShowGroupHeader(targetGroup)) {
							previousGroup = targetGroup;
							break;
						}
					}
					if (previousGroup != null) {
						// The item paging in FindItemNavigationTarget takes over from an item: the
						// current group's first selectable item, or else the previous group's last
						// one.
						BetterListViewItem betterListViewItem = this.selectableItems[group.FirstSelectionIndex != -1 ? group.FirstSelectionIndex : previousGroup.LastSelectionIndex];
						return this.FindItemNavigationTarget(new BetterListViewNavigationState(betterListViewItem, 0), BetterListViewTargetElement.PageUp);
					}
					else {
						// Without such a group, header-to-header paging happens only when
						// GroupHeaderBehavior includes KeyboardFocus. GetAdjacentGroup picks the
						// target, and a null result falls back to the first visible group.
						if ((this.GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.KeyboardFocus) == BetterListViewGroupHeaderBehavior.KeyboardFocus) {
							BetterListViewGroup targetGroup = this.CurrentLayoutGroups.GetAdjacentGroup(this.visibleGroups, ((IBetterListViewLayoutElementSelectable)group).SelectionIndex, this.contentExtent.ElementsPerRow, this.visibleGroupRange.PageSize, 0, this.visibleGroups.Count - 1, BetterListViewTargetElement.PageUp) ?? this.visibleGroups[0];
							if (this.ShouldShowGroupHeader(targetGroup)) {
								return new BetterListViewNavigationState(targetGroup);
							}
							else {
								return current;
							}
						}
						else {
							return current;
						}
					}
				}
				case BetterListViewTargetElement.PageDown: {
					BetterListViewGroup nextGroup = null;
					// Mirrors PageUp: searches forward for the nearest group with selectable items
					// and a shown header.
					for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex + 1; index < this.visibleGroups.Count; ++index) {
						BetterListViewGroup targetGroup = this.visibleGroups[index];
						if (targetGroup.FirstSelectionIndex != -1 && this.ShouldShowGroupHeader(targetGroup)) {
							nextGroup = targetGroup;
							break;
						}
					}
					if (nextGroup != null) {
						// Starts item paging from the current group's first selectable item, or
						// else from the next group's LastSelectionIndex item.
						BetterListViewItem betterListViewItem = this.selectableItems[group.FirstSelectionIndex != -1 ? group.FirstSelectionIndex : nextGroup.LastSelectionIndex];
						return this.FindItemNavigationTarget(new BetterListViewNavigationState(betterListViewItem, 0), BetterListViewTargetElement.PageDown);
					}
					else {
						// With KeyboardFocus set, GetAdjacentGroup picks the header, and a null
						// result falls back to the last visible group.
						if ((this.GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.KeyboardFocus) == BetterListViewGroupHeaderBehavior.KeyboardFocus) {
							BetterListViewGroup targetGroup = this.CurrentLayoutGroups.GetAdjacentGroup(this.visibleGroups, ((IBetterListViewLayoutElementSelectable)group).SelectionIndex, this.contentExtent.ElementsPerRow, this.visibleGroupRange.PageSize, 0, this.visibleGroups.Count - 1, BetterListViewTargetElement.PageDown) ?? this.visibleGroups[this.visibleGroups.Count - 1];
							if (this.ShouldShowGroupHeader(targetGroup)) {
								return new BetterListViewNavigationState(targetGroup);
							}
							else {
								return current;
							}
						}
						else {
							return current;
						}
					}
				}
				case BetterListViewTargetElement.Home: {
					// Home prefers the first visible group's first selectable item, then its
					// header; End does the same with the last group's last item.
					BetterListViewGroup firstGroup = this.visibleGroups[0];
					if (firstGroup.FirstSelectionIndex != -1) {
						return new BetterListViewNavigationState(this.selectableItems[firstGroup.FirstSelectionIndex], 0);
					}
					else if (this.ShouldShowGroupHeader(firstGroup)) {
						return new BetterListViewNavigationState(firstGroup);
					}
					else {
						return current;
					}
				}
				case BetterListViewTargetElement.End: {
					BetterListViewGroup lastGroup = this.visibleGroups[this.visibleGroups.Count - 1];
					if (lastGroup.LastSelectionIndex != -1) {
						return new BetterListViewNavigationState(this.selectableItems[lastGroup.LastSelectionIndex], 0);
					}
					else if (this.ShouldShowGroupHeader(lastGroup)) {
						return new BetterListViewNavigationState(lastGroup);
					}
					else {
						return current;
					}
				}
				// Any other direction value raises ApplicationException.
				default:
					throw new ApplicationException(string.Format(ResourceStrings.GetString(9731), direction));
			}
		}
		/// <summary>
		/// Moves from a focused item. It first asks the layout for a neighbor inside the item's own
		/// group. Only when that yields nothing do the cross-group cases run, walking visibleGroups
		/// or indexing visibleItems.
		/// </summary>
		private BetterListViewNavigationState FindItemNavigationTarget(BetterListViewNavigationState current, BetterListViewTargetElement direction) {
			BetterListViewItem item = (BetterListViewItem)current.Element;
			// The item's group gives both the range for the in-group search and the start point
			// for the cross-group walks.
			BetterListViewGroup group = this.ResolveItemGroup(item, false);
			BetterListViewLayoutItems layoutItems = this.CurrentLayoutItems;
			int pageSize;
			// The page size is visibleItemRange.PageSize when items are shown, visibleGroupRange.PageSize when only
			// headers are shown, and 0 otherwise. For the in-group search it is capped at
			// selectableItems.Count.
			if (this.ShowItems)
				pageSize = this.visibleItemRange.PageSize;
			else if (this.ShowGroupHeaders)
				pageSize = this.visibleGroupRange.PageSize;
			else
				pageSize = 0;
			// The in-group search through GetAdjacentItem runs only when the group has both FirstSelectionIndex and LastSelectionIndex set.
			// Otherwise navigation falls through to the cross-group cases below.
			BetterListViewItem target = group.FirstSelectionIndex != -1 && group.LastSelectionIndex != -1 ? layoutItems.GetAdjacentItem(this.selectableItems, ((IBetterListViewLayoutElementSelectable)item).SelectionIndex, group.BoundsCache.ElementsPerRow, Math.Min(pageSize, this.selectableItems.Count), group.FirstSelectionIndex, group.LastSelectionIndex, direction) : null;
			// A neighbor inside the group keeps or resets the column according to
			// SubItemFocusBehavior.
			if (target != null) {
				int columnIndex;
				switch (this.SubItemFocusBehavior) {
					case BetterListViewSubItemFocusBehavior.None:
						columnIndex = 0;
						break;
					case BetterListViewSubItemFocusBehavior.All:
						columnIndex = current.ColumnIndex;
						break;
					case BetterListViewSubItemFocusBehavior.Auto:
						// Auto keeps the column only when the target's ChildItemsSelectable is set.
						columnIndex = target.ChildItemsSelectable ? current.ColumnIndex : 0;
						break;
					default:
						throw new ApplicationException(string.Format(ResourceStrings.GetString(31901), this.SubItemFocusBehavior));
				}
				// The column is capped to the target's last subitem bounds. Example: moving from
				// column 3 to an item with 2 subitem bounds gives column 1.
				return new BetterListViewNavigationState(target, Math.Min(columnIndex, ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)target).LayoutBounds).SubItemBounds.Count - 1));
			}
			// No in-group neighbor was found, so the move crosses the group boundary.
			switch (direction) {
				case BetterListViewTargetElement.Up: {
					int startIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					// Moves to the previous group, wrapping when circular, until it finds a shown
					// header or a group with a LastSelectionIndex item. In circular mode it stops after a full
					// lap.
					do {
						// On the first pass this checks the item's own group, so Up from a group's
						// top item focuses that group's header when it is shown.
						if (this.ShouldShowGroupHeader(group))
							return new BetterListViewNavigationState(group);
						index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
						if (this.CircularSelection) {
							index = index == 0 ? this.visibleGroups.Count - 1 : index - 1;
						}
						else {
							if (index == 0)
								return current;
							index--;
						}
						group = this.visibleGroups[index];
						// A group found this way is entered at its last selectable item, with the
						// column index carried over unchanged.
						if (group.LastSelectionIndex != -1)
							return new BetterListViewNavigationState(this.selectableItems[group.LastSelectionIndex], current.ColumnIndex);
					} while (!this.CircularSelection || index != startIndex);
					return current;
				}
				case BetterListViewTargetElement.Down: {
					int startIndex = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
					int index;
					// Unlike Up, Down never checks the current group's own header. For each
					// following group it tries the header before the items.
					do {
						index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex;
						if (this.CircularSelection) {
							index = index < this.visibleGroups.Count - 1 ? index + 1 : 0;
						}
						else {
							if (index == this.visibleGroups.Count - 1)
								return current;
							index++;
						}
						group = this.visibleGroups[index];
						if (this.ShouldShowGroupHeader(group))
							return new BetterListViewNavigationState(group);
						if (group.FirstSelectionIndex != -1)
							return new BetterListViewNavigationState(this.selectableItems[group.FirstSelectionIndex], current.ColumnIndex);
					} while (!this.CircularSelection || index != startIndex);
					return current;
				}
				// Left looks for the nearest earlier group that has selectable items. With
				// wrapping, the search then goes from the last group down to the current one, so
				// it can pick the current group itself.
				case BetterListViewTargetElement.Left: {
					BetterListViewGroup previousGroup = null;
					if (this.CircularSelection) {
						for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex - 1; index >= 0; --index) {
							BetterListViewGroup candidate = this.visibleGroups[index];
							if (candidate.FirstSelectionIndex != -1) {
								previousGroup = candidate;
								break;
							}
						}
						if (previousGroup == null) {
							for (int index = this.visibleGroups.Count - 1; index >= ((IBetterListViewLayoutElementSelectable)group).SelectionIndex; --index) {
								BetterListViewGroup candidate = this.visibleGroups[index];
								if (candidate.FirstSelectionIndex != -1) {
									previousGroup = candidate;
									break;
								}
							}
						}
					}
					else {
						for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex - 1; index >= 0; --index) {
							BetterListViewGroup candidate = this.visibleGroups[index];
							if (candidate.FirstSelectionIndex != -1) {
								previousGroup = candidate;
								break;
							}
						}
					}
					if (previousGroup != null) {
						// In a vertical item layout, the previous group's last selectable item is
						// taken and the column is kept.
						if (layoutItems.OrientationVertical)
							return new BetterListViewNavigationState(this.selectableItems[previousGroup.LastSelectionIndex], current.ColumnIndex);
						// Worked example: previousGroup FirstLayoutIndex=10, LastLayoutIndex=21, LayoutInfo.ItemsPerRow=4 gives 21 - (11 % 4)
						// = 18. An item at 13 in a group with FirstLayoutIndex=5 and LayoutInfo.ItemsPerRow=4 adds (13 - 5) % 4 =
						// 0, so targetIndex = 18. The result is capped at LastLayoutIndex and then stepped back past
						// entries whose IsSelectable is false.
						int targetIndex = previousGroup.LastLayoutIndex - (previousGroup.LastLayoutIndex - previousGroup.FirstLayoutIndex) % previousGroup.BoundsCache.ElementsPerRow + (((IBetterListViewLayoutElementDisplayable)item).DisplayIndex - group.FirstLayoutIndex) % group.BoundsCache.ElementsPerRow;
						targetIndex = Math.Min(targetIndex, previousGroup.LastLayoutIndex);
						while (targetIndex >= 0 && !this.visibleItems[targetIndex].IsSelectable)
							--targetIndex;
						// A negative index means there is no selectable entry at or before the
						// target, so focus stays.
						if (targetIndex >= 0)
							return new BetterListViewNavigationState(this.visibleItems[targetIndex], 0);
						else
							return current;
					}
					else
						return current;
				}
				// Mirror of Left. With wrapping, the second search runs from group 0 up to and
				// including the current group.
				case BetterListViewTargetElement.Right: {
					BetterListViewGroup nextGroup = null;
					if (this.CircularSelection) {
						for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex + 1; index < this.visibleGroups.Count; ++index) {
							BetterListViewGroup candidate = this.visibleGroups[index];
							if (candidate.FirstSelectionIndex != -1) {
								nextGroup = candidate;
								break;
							}
						}
						if (nextGroup == null) {
							for (int index = 0; index <= ((IBetterListViewLayoutElementSelectable)group).SelectionIndex; ++index) {
								BetterListViewGroup candidate = this.visibleGroups[index];
								if (candidate.FirstSelectionIndex != -1) {
									nextGroup = candidate;
									break;
								}
							}
						}
					}
					else {
						for (int index = ((IBetterListViewLayoutElementSelectable)group).SelectionIndex + 1; index < this.visibleGroups.Count; ++index) {
							BetterListViewGroup candidate = this.visibleGroups[index];
							if (candidate.FirstSelectionIndex != -1) {
								nextGroup = candidate;
								break;
							}
						}
					}
					if (nextGroup != null) {
						// In a vertical item layout, the next group's first selectable item is
						// taken and the column is kept.
						if (layoutItems.OrientationVertical)
							return new BetterListViewNavigationState(this.selectableItems[nextGroup.FirstSelectionIndex], current.ColumnIndex);
						// This applies the same offset toward the next group. With nextGroup.FirstLayoutIndex=30
						// and an offset of 3, targetIndex is 33, which is then capped at nextGroup.LastLayoutIndex and
						// stepped forward past entries whose IsSelectable is false.
						int targetIndex = nextGroup.FirstLayoutIndex + (((IBetterListViewLayoutElementDisplayable)item).DisplayIndex - group.FirstLayoutIndex) % group.BoundsCache.ElementsPerRow;
						targetIndex = Math.Min(targetIndex, nextGroup.LastLayoutIndex);
						while (targetIndex < this.visibleItems.Count && !this.visibleItems[targetIndex].IsSelectable)
							++targetIndex;
						// Running past the end of visibleItems means nothing selectable was found,
						// so focus stays.
						if (targetIndex < this.visibleItems.Count)
							return new BetterListViewNavigationState(this.visibleItems[targetIndex], 0);
						else
							return current;
					}
					else
						return current;
				}
				case BetterListViewTargetElement.PageUp: {
					int displayIndex = ((IBetterListViewLayoutElementDisplayable)item).DisplayIndex;
					// Example: an item at 25 with pageSize 10 aims at 15. If that entry's IsSelectable is
					// false, the search goes back toward 0, then forward up to but excluding 25.
					int targetIndex = Math.Max(displayIndex - pageSize, 0);
					// Search order: the target entry, then backward to 0, then forward. The
					// forward search stops before displayIndex, so the item itself is never
					// chosen.
					bool found = this.visibleItems[targetIndex].IsSelectable;
					if (!found) {
						for (int index = targetIndex - 1; index >= 0; --index) {
							if (this.visibleItems[index].IsSelectable) {
								targetIndex = index;
								found = true;
								break;
							}
						}
					}
					if (!found) {
						for (int index = targetIndex + 1; index < displayIndex; ++index) {
							if (this.visibleItems[index].IsSelectable) {
								targetIndex = index;
								found = true;
								break;
							}
						}
					}
					if (found)
						return new BetterListViewNavigationState(this.visibleItems[targetIndex], current.ColumnIndex);
					else
						return current;
				}
				case BetterListViewTargetElement.PageDown: {
					int displayIndex = ((IBetterListViewLayoutElementDisplayable)item).DisplayIndex;
					// The target is clamped to the last index. If its IsSelectable is false, later entries
					// are searched first, then earlier ones down to but excluding displayIndex.
					int targetIndex = Math.Min(displayIndex + pageSize, this.visibleItems.Count - 1);
					// If the clamped target is selectable, it is used directly, keeping the
					// column.
					bool found = this.visibleItems[targetIndex].IsSelectable;
					if (!found) {
						for (int index = targetIndex + 1; index < this.visibleItems.Count; ++index) {
							if (this.visibleItems[index].IsSelectable) {
								targetIndex = index;
								found = true;
								break;
							}
						}
					}
					if (!found) {
						// The backward search stops above displayIndex, so the starting item is
						// never the result.
						for (int index = targetIndex - 1; index > displayIndex; --index) {
							if (this.visibleItems[index].IsSelectable) {
								targetIndex = index;
								found = true;
								break;
							}
						}
					}
					if (found)
						return new BetterListViewNavigationState(this.visibleItems[targetIndex], current.ColumnIndex);
					else
						return current;
				}
				// Home and End span the whole list, taking the first or last entry of
				// selectableItems and keeping the column.
				case BetterListViewTargetElement.Home:
					return new BetterListViewNavigationState(this.selectableItems[0], current.ColumnIndex);
				case BetterListViewTargetElement.End:
					return new BetterListViewNavigationState(this.selectableItems[this.selectableItems.Count - 1], current.ColumnIndex);
				default:
					throw new ApplicationException(string.Format(ResourceStrings.GetString(9731), direction));
			}
		}
		#endregion
		#region Methods: edition
		/// <summary>
		/// Starts editing the focused subitem at once. With no focused subitem, nothing happens.
		/// </summary>
		public void BeginEdit() {
			if (this.FocusedSubItem == null)
				return;
			this.StartSubItemEdit(this.FocusedSubItem, true);
		}
		/// <summary>
		/// A null subItem fails Guard.NotNull. The edit is started on the control that owns the
		/// subitem, which may be a different BetterListView. A subitem with no owner collection or
		/// owner control is ignored.
		/// </summary>
		public void BeginEdit(BetterListViewSubItem subItem) {
			Guard.NotNull(subItem, ResourceStrings.GetString(8223));
			BetterListViewElementCollectionBase ownerCollection = subItem.OwnerCollection;
			if (ownerCollection != null) {
				BetterListViewBase ownerControl = ownerCollection.OwnerControl;
				if (ownerControl != null)
					((BetterListView) ownerControl).StartSubItemEdit(subItem, true);
			}
		}
		/// <summary>
		/// Uses LabelEditDefaultAccept to decide whether the label is accepted.
		/// </summary>
		public void EndEdit() {
			this.EndEdit(this.LabelEditDefaultAccept);
		}
		/// <summary>
		/// Always forces the end, so an extended editor's RequestEndEdit is never asked.
		/// </summary>
		public void EndEdit(bool accept) {
			this.EndLabelEditCore(true, accept);
		}
		/// <summary>
		/// A request is ignored while the timer is pending or an edit is in LabelEditInit or
		/// LabelEdit. The target is stored and the state becomes LabelEditInit before any editor
		/// exists, so ShowLabelEditor later reads its target from InteractionState.
		/// </summary>
		private void StartSubItemEdit(BetterListViewSubItem subItem, bool immediate) {
			InteractionState state = this.InteractionState;
			EditSession session = state.LabelEditInfo;
			if (this.labelEditTimer.Enabled || state.State == BetterListViewState.LabelEditInit || state.State == BetterListViewState.LabelEdit)
				return;
			session.Target = subItem;
			state.State = BetterListViewState.LabelEditInit;
			// The changed session is written back into state before SetInteractionState stores it.
			state.LabelEditInfo = session;
			this.SetInteractionState(state);
			// With immediate set, the editor opens now. Otherwise it opens after one labelEditTimer interval.
			if (immediate)
				this.ShowLabelEditor();
			else
				this.labelEditTimer.Start();
		}
		/// <summary>
		/// Creates the delay timer and the four editor handlers. They are kept in fields so
		/// ShowLabelEditor can attach them and EndLabelEditCore can detach them.
		/// </summary>
		private void InitializeEditComponents() {
			this.labelEditTimer = new System.Windows.Forms.Timer();
			// A delayed edit waits one system double-click interval before ShowLabelEditor runs.
			this.labelEditTimer.Interval = SystemInformation.DoubleClickTime;
			this.labelEditTimer.Tick += new EventHandler(this.OnEditTimerTick);
			this.editLeaveHandler = new EventHandler(this.OnEditorLeave);
			this.editLostFocusHandler = new EventHandler(this.OnEditorLostFocus);
			this.editAcceptHandler = new EventHandler(this.OnEditorRequestAccept);
			this.editCancelHandler = new EventHandler(this.OnEditorRequestCancel);
		}
		private bool EndLabelEdit(bool force) {
			// Uses LabelEditDefaultAccept. Passing force as true skips the editor's refusal check.
			return this.EndLabelEditCore(force, this.LabelEditDefaultAccept);
		}
		/// <summary>
		/// Returns false only when an edit is in LabelEdit, force is false, the editor is extended
		/// and RequestEndEdit refuses. In every other case it returns true, including when no edit
		/// is active. A pending timer is stopped first so a delayed editor can no longer open.
		/// </summary>
		private bool EndLabelEditCore(bool force, bool accept) {
			if (this.labelEditTimer.Enabled)
				this.labelEditTimer.Stop();
			if (this.InteractionState.State == BetterListViewState.LabelEditInit || this.InteractionState.State == BetterListViewState.LabelEdit) {
				InteractionState state = this.InteractionState;
				EditSession session = state.LabelEditInfo;
				IBetterListViewEmbeddedControl editor = session.Editor;
				IBetterListViewEmbeddedControlExtended extendedEditor = session.Editor as IBetterListViewEmbeddedControlExtended;
				if (this.InteractionState.State == BetterListViewState.LabelEdit && !force && extendedEditor != null && !extendedEditor.RequestEndEdit())
					return false;
				// The reset is made on a local copy. It takes effect only when SetInteractionState
				// stores it below.
				state.State = BetterListViewState.Normal;
				state.LabelEditInfo = EditSession.Empty;
				// When no editor was stored, the else branch only remeasures the item and stores
				// the reset state.
				if (editor != null) {
					try {
						// BeginUpdate is paired with EndUpdate(true) in finally, so updates resume
						// even if an event handler throws.
						this.BeginUpdate();
						// Only subitems whose ListView is this control are remeasured, written
						// back and re-sorted here.
						bool isOwnTarget = object.ReferenceEquals(session.Target.ListView, this);
						if (isOwnTarget)
							((IBetterListViewStateElement)session.Target.Item).ChangeState(ElementStateChange.Remeasure);
						this.Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
						this.SetInteractionState(state);
						// CancelEdit starts as the inverse of accept. The handlers of
						// OnAfterLabelEditCancel may change it and the label used below.
						BetterListViewLabelEditCancelEventArgs e = new BetterListViewLabelEditCancelEventArgs(!accept, session.Editor.LabelText, session.Target);
						this.OnAfterLabelEditCancel(e);
						// This is checked again because the handlers may have moved the target to
						// another control or removed it.
						isOwnTarget = object.ReferenceEquals(session.Target.ListView, this);
						int itemIndex;
						int subItemIndex;
						if (isOwnTarget) {
							this.SuspendSort();
							// The item and subitem indexes are captured before SetData, so the
							// target can be looked up again afterwards. If the item or column no
							// longer exists, Target becomes null.
							itemIndex = session.Target.Item.Index;
							subItemIndex = session.Target.Index;
							if (!e.CancelEdit) {
								session.Editor.SetData(session.Target, e.Label);
								if (itemIndex < this.Items.Count) {
									BetterListViewItem item = this.Items[itemIndex];
									if (subItemIndex < item.SubItems.Count)
										session.Target = item.SubItems[subItemIndex];
									else
										session.Target = null;
								}
								else
									session.Target = null;
							}
							// The embedded-control event is raised only when the edited column
							// uses CustomControl mode: LabelEditModeItems for column 0,
							// LabelEditModeSubItems for other columns.
							if (subItemIndex == 0 && this.LabelEditModeItems == BetterListViewLabelEditMode.CustomControl || subItemIndex != 0 && this.LabelEditModeSubItems == BetterListViewLabelEditMode.CustomControl)
								this.OnAfterLabelEditEmbeddedControl(new BetterListViewAfterLabelEditEmbeddedControlEventArgs(e.CancelEdit, e.Label, session.Target, session.Editor));
						}
						else {
							// These indexes are not read again when the target belongs to another
							// control; sorting was not suspended for it.
							itemIndex = 0;
							subItemIndex = 0;
						}
						this.OnAfterLabelEdit(e);
						// Undoes each step of ShowLabelEditor: the editor is removed from
						// Controls, its four handlers are detached, and it is disposed.
						Control control = (Control) session.Editor;
						// The keyboard goes back to the list when its editor had it.
						if (control.ContainsFocus) this.Focus();
						this.Controls.Remove(control);
						control.Leave -= this.editLeaveHandler;
						control.LostFocus -= this.editLostFocusHandler;
						session.Editor.RequestAccept -= this.editAcceptHandler;
						session.Editor.RequestCancel -= this.editCancelHandler;
						control.Dispose();
						// The argument to ResumeSort is true when subItemIndex is not in sortList.
						if (isOwnTarget)
							this.ResumeSort(!this.sortList.Contains(subItemIndex));
					}
					finally {
						this.EndUpdate(true);
					}
				}
				else {
					((IBetterListViewStateElement)session.Target.Item).ChangeState(ElementStateChange.Remeasure);
					this.Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
					this.SetInteractionState(state);
				}
				// Runs on both branches once an active edit has been ended.
				this.RefreshView();
			}
			return true;
		}
		/// <summary>
		/// The timer is stopped first, so each StartSubItemEdit opens the editor at most once.
		/// </summary>
		private void OnEditTimerTick(object sender, EventArgs e) {
			this.labelEditTimer.Stop();
			this.ShowLabelEditor();
		}
		/// <summary>
		/// Opens the editor for the target stored in InteractionState. The edit ends through
		/// EndLabelEdit(true) when the subitem has no bounds, when BeforeLabelEdit cancels, when no
		/// control is supplied, or when the bounds are gone after scrolling.
		/// </summary>
		private void ShowLabelEditor() {
			InteractionState state = this.InteractionState;
			EditSession session = state.LabelEditInfo;
			BetterListViewSubItem subItem = session.Target;
			Rectangle boundsText;
			Rectangle boundsCell;
			if (this.TryGetSubItemBounds(subItem, out boundsText, out boundsCell)) {
				BetterListViewLabelEditCancelEventArgs e = new BetterListViewLabelEditCancelEventArgs(false, session.Target.Text, session.Target);
				this.OnBeforeLabelEdit(e);
				if (!e.CancelEdit) {
					// Default alignment takes the layout's DefaultTextAlignmentHorizontal. The
					// result maps to a top-aligned ContentAlignment for the placement.
					TextAlignmentHorizontal alignment = subItem.AlignHorizontal == TextAlignmentHorizontal.Default ? this.CurrentLayoutItems.DefaultTextAlignmentHorizontal : subItem.AlignHorizontal;
					ContentAlignment contentAlignment;
					if (alignment == TextAlignmentHorizontal.Center)
						contentAlignment = ContentAlignment.TopCenter;
					else if (alignment == TextAlignmentHorizontal.Right)
						contentAlignment = ContentAlignment.TopRight;
					else
						contentAlignment = ContentAlignment.TopLeft;
					BetterListViewEmbeddedControlPlacement controlPlacement = new BetterListViewEmbeddedControlPlacement(boundsText, boundsCell, true, contentAlignment);
					BetterListViewRequestEmbeddedControlEventArgs requestArgs = new BetterListViewRequestEmbeddedControlEventArgs(subItem, controlPlacement);
					IBetterListViewEmbeddedControl embeddedControl = this.OnRequestEmbeddedControl(requestArgs);
					if (embeddedControl != null) {
						// The editor must be a Control, since it is parented, moved, shown and
						// focused as one.
						Guard.InstanceOf(embeddedControl, typeof(Control), ResourceStrings.GetString(32140));
						embeddedControl.SetSize(subItem, controlPlacement);
						Control control = (Control) embeddedControl;
						control.Leave += this.editLeaveHandler;
						control.LostFocus += this.editLostFocusHandler;
						embeddedControl.RequestAccept += this.editAcceptHandler;
						embeddedControl.RequestCancel += this.editCancelHandler;
						// The control stays hidden behind other content while it is configured,
						// and it is shown only after final positioning.
						control.Hide();
						control.Parent = this;
						control.SendToBack();
						// Receives e.Label, which starts as the subitem text but may have been
						// changed by BeforeLabelEdit handlers.
						embeddedControl.GetData(subItem, e.Label);
						int offsetX;
						// The offsets place the control inside the placement bounds according to
						// the alignment, which the request handlers may have changed. Example:
						// with bounds 200 wide and a control 120 wide, Center gives offsetX 40 and
						// Right gives 80.
						switch (requestArgs.ControlPlacement.Alignment) {
							case ContentAlignment.TopLeft:
							case ContentAlignment.MiddleLeft:
							case ContentAlignment.BottomLeft:
								offsetX = 0;
								break;
							case ContentAlignment.TopCenter:
							case ContentAlignment.MiddleCenter:
							case ContentAlignment.BottomCenter:
								offsetX = (requestArgs.ControlPlacement.Bounds.Width - control.Width) / 2;
								break;
							case ContentAlignment.TopRight:
							case ContentAlignment.MiddleRight:
							case ContentAlignment.BottomRight:
								offsetX = requestArgs.ControlPlacement.Bounds.Width - control.Width;
								break;
							default:
								offsetX = 0;
								break;
						}
						int offsetY;
						switch (requestArgs.ControlPlacement.Alignment) {
							case ContentAlignment.TopLeft:
							case ContentAlignment.TopCenter:
							case ContentAlignment.TopRight:
								offsetY = 0;
								break;
							case ContentAlignment.MiddleLeft:
							case ContentAlignment.MiddleCenter:
							case ContentAlignment.MiddleRight:
								offsetY = (requestArgs.ControlPlacement.Bounds.Height - control.Height) / 2;
								break;
							case ContentAlignment.BottomLeft:
							case ContentAlignment.BottomCenter:
							case ContentAlignment.BottomRight:
								offsetY = requestArgs.ControlPlacement.Bounds.Height - control.Height;
								break;
							default:
								offsetY = 0;
								break;
						}
						// Scrolling can change the layout, so the subitem bounds are fetched again
						// to check they still exist.
						this.EnsureVisible(new Rectangle(requestArgs.ControlPlacement.Bounds.Left + offsetX, requestArgs.ControlPlacement.Bounds.Top + offsetY, control.Width, control.Height));
						if (this.TryGetSubItemBounds(session.Target, out boundsText, out boundsCell)) {
							Rectangle boundsContent = this.BoundsContent;
							// The location is clamped into BoundsContent: first against the right
							// and bottom edges, then the left and top. Example: with content from
							// 0 to 300 and a control 100 wide at 250, x becomes 200.
							control.Location = new Point(Math.Max(Math.Min(requestArgs.ControlPlacement.Bounds.Left + offsetX, boundsContent.Right - control.Width), boundsContent.Left), Math.Max(Math.Min(requestArgs.ControlPlacement.Bounds.Top + offsetY, boundsContent.Bottom - control.Height), boundsContent.Top));
							session.Target = subItem;
							session.Editor = embeddedControl;
							// Only now does the state become LabelEdit with the editor stored,
							// which EndLabelEditCore needs to take the editor down.
							state.State = BetterListViewState.LabelEdit;
							state.LabelEditInfo = session;
							this.RefreshView();
							control.Show();
							control.Focus();
							this.SetInteractionState(state);
						}
						else {
							// The editor was never placed, so it is taken down and the edit ends.
							this.Controls.Remove(control);
							control.Dispose();
							this.EndLabelEdit(true);
						}
					}
					else
						this.EndLabelEdit(true);
				}
				else
					this.EndLabelEdit(true);
			}
			else
				this.EndLabelEdit(true);
		}
		#endregion
	}
}
