/*
 * Handles sorting, clearing, check toggling and keyboard input for the list control. A sort
 * request goes through UpdateSortList, which raises BeforeItemSort and edits the shared sortList,
 * then through ApplySort, which gives that list to itemComparer, reorders Items and raises
 * AfterItemSort. Arrow keys are handled in ProcessCmdKey, while paging keys, Enter, F2 and Space
 * are handled in OnKeyDown. Each key handler copies InteractionState, NavigationState and
 * SelectionSnapshot into locals, changes the copies, then writes them back through
 * SetInteractionState, SetFocusedElement and ApplySelectionSnapshot before refreshing hit-test
 * info and the view. A Space check happens in two steps: key down records a pending
 * CheckPressState and key up applies it through ChangeCheckState.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		#region Private Methods

		/// <summary>
		/// Gets the groups that had any of the items in the given collection assigned to.
		/// </summary>
		/// <param name="items">ItemCollection or SubsetCollection of items.</param>
		/// <returns></returns>
		private IEnumerable<BetterListViewGroup> GetItemGroups(IEnumerable<BetterListViewItem> items)
		{
			// The set is ordered by OrderingComparer, so groups come back in that comparer's order
			// rather than in the order the items were met; an empty input gives an empty set.
			Collections.SortedSet<BetterListViewGroup> groups = new Collections.SortedSet<BetterListViewGroup>(OrderingComparer<BetterListViewGroup>.Instance);
			foreach (BetterListViewItem item in items)
			{
				// Items with no group count as members of defaultGroup, so the result can contain
				// the default group even though no item references it directly.
				BetterListViewGroup group = item.Group == null ? defaultGroup : item.Group;
				// Skips groups already collected, so each group appears once however many of its
				// items are passed in.
				if (groups.Contains(group)) continue;
				groups.Add(group);
			}
			return groups;
		}

		/// <summary>
		/// Determines whether the header of the given group should be displayed.
		/// </summary>
		/// <param name="group">The group.</param>
		/// <returns></returns>
		private bool ShouldShowGroupHeader(BetterListViewGroup group)
		{
			if (!this.ShowGroups) return false; //Return false if groups are disabled.
			// Headers are shown only when the MouseFocus flag is present in GroupHeaderBehavior;
			// other flags alone return false.
			if ((this.GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.MouseFocus) != BetterListViewGroupHeaderBehavior.MouseFocus) return false;
			// The default group is matched by reference, and its header is hidden only when
			// ShowDefaultGroupHeader is off; every other group passes this check.
			if (ReferenceEquals(group, this.defaultGroup) && !this.ShowDefaultGroupHeader) return false; //If the group is the default group and ShowDefaultGroupHeader is set to false.

			return true;
		}

		#endregion

		#region Public Methods

		public void Clear()
		{
			Clear(false);
		}

		/// <summary>
		/// With itemsOnly false, columns, groups and items are all removed; with true, only items
		/// go and columns and groups stay.
		/// </summary>
		public void Clear(bool itemsOnly)
		{
			try
			{
				// The whole removal happens inside one update block, and EndUpdate runs in finally
				// so the control leaves update mode even if a Clear throws.
				BeginUpdate();
				if (!itemsOnly)
				{
					this.Columns.Clear();
					this.Groups.Clear();
				}

				this.Items.Clear();
			}
			finally
			{
				EndUpdate();
			}
		}

		public void Sort()
		{
			// Re-applies the existing sortList without changing it and without raising
			// BeforeItemSort, because UpdateSortList is bypassed.
			ApplySort(false, true);
		}

		public void Sort(int columnIndex)
		{
			// Both guards throw before any state changes: a list with no columns, or an index
			// outside 0 to Columns.Count - 1, cannot be sorted.
			Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(31906));
			Guard.InRange<int>(columnIndex, 0, Columns.Count - 1, ResourceStrings.GetString(8352));
			// Keeps the column's current direction: only a column already marked Descending sorts
			// descending, so Ascending or unsorted columns give ascending order.
			bool ascendingOrder = Columns[columnIndex].SortOrder != BetterListViewSortOrder.Descending;
			UpdateSortList(columnIndex, BetterListViewSortOptions.None, ascendingOrder);

			RefreshView();
		}

		public void Sort(int columnIndex, bool ascendingOrder)
		{
			Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(31906));
			Guard.InRange<int>(columnIndex, 0, Columns.Count - 1, ResourceStrings.GetString(8352));
			UpdateSortList(columnIndex, BetterListViewSortOptions.None, ascendingOrder);

			RefreshView();
		}

		/// <summary>
		/// Clears the sort columns but does not call Items.Sort, so items keep whatever order they
		/// have now; only drawing and the view are refreshed.
		/// </summary>
		public void Unsort()
		{
			sortList.Clear();
			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);

			RefreshView();
		}

		protected internal void DoDefaultAction(BetterListViewItem item)
		{
			// The item must be non-null and belong to this list; otherwise the guards throw before
			// ItemActivate is raised.
			Guard.NotNull(item, ResourceStrings.GetString(14066));
			Guard.Requires(ReferenceEquals(item.ListView, this), ResourceStrings.GetString(31930));

			// Raises the same activation event as Enter, but with Accessibility as the source, so
			// handlers can tell the two apart.
			OnItemActivate(new BetterListViewItemActivateEventArgs(item, BetterListViewItemActivationSource.Accessibility));
		}

		private static CheckState GetNextCheckState(CheckState state, bool threeState)
		{
			// Two-state cycling: Checked goes to Unchecked, and both Unchecked and Indeterminate
			// go to Checked.
			if (!threeState)
				return state == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;

			// Three-state cycle is Checked, then Indeterminate, then Unchecked, then back to
			// Checked.
			switch (state)
			{
				case CheckState.Checked: return CheckState.Indeterminate;
				case CheckState.Indeterminate: return CheckState.Unchecked;
				case CheckState.Unchecked: return CheckState.Checked;
			}

			// Reached only for a CheckState value outside the three cases, which falls back to the
			// two-state rule.
			return state == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
		}

		/// <summary>
		/// Applies one user check action to a single sub-item, a single item or, with
		/// GroupItemCheck, to a whole set of items; ItemCheck is raised first and may cancel, and
		/// CheckedItemsChanged is raised only after the change is made.
		/// </summary>
		private void ChangeCheckState(BetterListViewSubItem modifiedSubItem, IEnumerable<BetterListViewItem> enabledItems, BetterListViewCheckStateChangeMode changeMode)
		{
			// Column 0 is the item's own check box, so any other sub-item index means a sub-item
			// check that affects only that one item.
			BetterListViewItem item = modifiedSubItem.Item;

			/* is this check operation by item or sub item */
			bool subItemCheck = modifiedSubItem.Index != 0;

			/* collect enabled items to work on */
			BetterListViewItemCollection items = new BetterListViewItemCollection();
			// For item checks, only items whose check box is shown and enabled take part; the
			// collected list goes into the event arguments.
			if (!subItemCheck) {
				foreach (BetterListViewItem enabledItem in enabledItems) {
					if (enabledItem.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide && enabledItem.IsCheckBoxEnabled)
						items.Add(enabledItem);
				}
			} else
				items.Add(item);

			// Only an item check can end up empty here, since a sub-item check always adds its
			// item; in that case no event is raised and nothing changes.
			if (items.Count == 0) return;

			/* sort items so we have a predictable order of selected items for the event */
			items.Sort(BetterListViewItemAddressComparer.Instance);

			/* determine reference check state */
			CheckState referenceState;
			// The clicked element's own state decides the new state for every affected item, even
			// when the others differ.
			if (subItemCheck) {
				referenceState = modifiedSubItem.CheckState;
			} else {
				referenceState = item.CheckState;
			}

			// Two-state cycling is always used here, so the new state is only Checked or
			// Unchecked: for example a reference state of Indeterminate becomes Checked.
			CheckState checkState = GetNextCheckState(referenceState, false);

			/* collect proposed states */
			List<CheckState> proposedStates = new List<CheckState>();
			// With group checking, one proposed state is collected per item, in address order,
			// matching the items list in the event; otherwise the list holds just the reference
			// state.
			if ((!subItemCheck) && GroupItemCheck) {
				foreach (BetterListViewItem checkItem in items) {
					proposedStates.Add(checkItem.CheckState);
				}
			} else {
				proposedStates.Add(referenceState);
			}

			BetterListViewItemCheckEventArgs checkEvent = new BetterListViewItemCheckEventArgs(item, modifiedSubItem, items, proposedStates.AsReadOnly(), checkState, changeMode);
			OnItemCheck(checkEvent);
			// A handler that sets Cancel stops the change before any state is written, and
			// CheckedItemsChanged is not raised.
			if (checkEvent.Cancel) return;

			try {
				BeginUpdate();
				/* set item state to given value */
				if (subItemCheck) {
					// Sub-items receive checkState as it is; items below receive it folded to
					// Checked or Unchecked.
					modifiedSubItem.UpdateCheckState(checkState, changeMode, false);
				} else {
					if (GroupItemCheck) {
						// Group checking writes the new state to each entry of enabledItems, not
						// just the focused item.
						foreach (BetterListViewItem enabledItem in enabledItems) {
							enabledItem.UpdateCheckState((checkState == CheckState.Checked ? CheckState.Checked : CheckState.Unchecked), changeMode, false);
						}
					} else {
						item.UpdateCheckState((checkState == CheckState.Checked ? CheckState.Checked : CheckState.Unchecked), changeMode, false);
					}
				}

				// Hit-test info is refreshed while still in update mode, since check box visuals
				// under the cursor may have changed.
				SetHitTestInfo(HitTest());
			}
			finally {
				EndUpdate(true);
			}

			// Raised after EndUpdate, so handlers see the finished state; it carries the same
			// items and proposed states as the earlier ItemCheck event.
			OnCheckedItemsChanged(new BetterListViewCheckedItemsChangedEventArgs(item, modifiedSubItem, items, proposedStates.AsReadOnly(), checkState, changeMode));
		}

		/// <summary>
		/// Applies sorting to items collection.
		/// </summary>
		/// <param name="columnIndex"></param>
		/// <param name="sortOptions"></param>
		private void SortByColumn(int columnIndex, BetterListViewSortOptions sortOptions)
		{
			// Same guards as the public Sort overloads: an empty column list or an out-of-range
			// index throws.
			Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(31906));
			Guard.InRange<int>(columnIndex, 0, Columns.Count - 1, ResourceStrings.GetString(8352));

			// Flips the column's direction: a column now marked Ascending becomes descending, and
			// any other column, including an unsorted one, becomes ascending.
			bool ascendingOrder = Columns[columnIndex].SortOrder != BetterListViewSortOrder.Ascending;
			UpdateSortList(columnIndex, sortOptions, ascendingOrder);
		}

		/// <summary>
		/// Updates the sort list and applies sorting to items collection.
		/// </summary>
		/// <param name="columnIndex"></param>
		/// <param name="sortOptions"></param>
		/// <param name="ascendingOrder"></param>
		private void UpdateSortList(int columnIndex, BetterListViewSortOptions sortOptions, bool ascendingOrder)
		{
			/* determine insert option */
			bool addColumn = (sortOptions & BetterListViewSortOptions.AddColumn) == BetterListViewSortOptions.AddColumn;
			// When several option flags are set, AddColumn wins over RemoveColumn, and with
			// neither the column is set through Set.
			bool removeColumn = (sortOptions & BetterListViewSortOptions.RemoveColumn) == BetterListViewSortOptions.RemoveColumn;
			// ColumnClicked is forwarded to both the before and after sort events so handlers can
			// tell a header click from a call in code.
			bool columnClicked = (sortOptions & BetterListViewSortOptions.ColumnClicked) == BetterListViewSortOptions.ColumnClicked;

			/* give application a chance to reorganize sort list */
			BetterListViewBeforeItemSortEventArgs args = new BetterListViewBeforeItemSortEventArgs(sortList, columnClicked);
			OnBeforeItemSort(args);
			// Cancelling leaves sortList and item order as they were, and neither ApplySort nor
			// AfterItemSort runs.
			if (args.Cancel) return;

			if (addColumn) {
				sortList.Add(columnIndex, ascendingOrder);
			} else if (removeColumn) {
				sortList.Remove(columnIndex);
			} else {
				sortList.Set(columnIndex, ascendingOrder);
			}

			// Passes false as partOfSort, whereas the parameterless Sort passes true.
			ApplySort(columnClicked, false);
		}

		/// <summary>
		/// Applies current sorting colum to items collection.
		/// </summary>
		private void ApplySort(bool columnClicked, bool partOfSort)
		{
			// The comparer must be given the current sort list and columns before Items.Sort uses
			// it.
			itemComparer.SetSortList(sortList, Columns, partOfSort);

			// Virtual sorting and empty lists reorder nothing; layout and header drawing are
			// refreshed to show the new sort state whether or not any item moved.
			if (!SortVirtual && Items.Count != 0) {

				Items.Sort(itemComparer);
			}

			// Header bounds are invalidated together with element measurement and item positions,
			// so both the header and the item layout are redrawn.
			this.Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw, HeaderBounds);
			this.RefreshView();

			// Raised even when no items were reordered, such as for an empty or virtually sorted
			// list.
			OnAfterItemSort(new BetterListViewAfterItemSortEventArgs(columnClicked, sortList));
		}

		private bool TypeAheadAllowed
		{
			get
			{
				BetterListViewSearchSettings settings = SearchSettings;
				// Type-ahead is off entirely when the search mode is None.
				if (settings.Mode == BetterListViewSearchMode.None) return false;

				// Case-sensitive search also accepts Shift so capital letters can be typed;
				// case-insensitive search accepts only unmodified keys, so Shift+letter is not a
				// search key.
				if ((settings.Options & BetterListViewSearchOptions.CaseSensitive) == BetterListViewSearchOptions.CaseSensitive) {
					if (ModifierKeys == Keys.None) return true;
					return ModifierKeys == Keys.Shift;
				} else { ////CaseInsensitive
					return ModifierKeys == Keys.None;
				}
			}
		}

		protected override bool IsInputChar(char charCode)
		{
			// Characters are treated as input, and reach OnKeyPress, only outside an update and
			// while type-ahead is allowed.
			return !IsUpdating && TypeAheadAllowed;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (!IsUpdating) {
				if (!ReadOnly) {
					if (TypeAheadAllowed) {
						// The key is marked handled and the view refreshed only when
						// ProcessSearchKey reports it acted; the base handler runs in every case.
						if (ProcessSearchKey(e.KeyChar)) {
							e.Handled = true;
							RefreshView();
						}
					}
				}
			}

			base.OnKeyPress(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool callBase = true;

			if (!IsUpdating) {
				if (!ReadOnly) {
					// A key already handled elsewhere is ignored entirely, and the base OnKeyDown
					// is not called either.
					if (e.Handled) return;

					/* initialize and assign some objects to speedup code */
					InteractionState state = InteractionState;
					BetterListViewNavigationState navigationState = NavigationState;
					SelectionSnapshot selectionSnapshot = SelectionSnapshot;

					/* handle user cancellation */
					if (state.State == BetterListViewState.ColumnReorder && e.KeyCode == Keys.Escape) {
						callBase = false;
						e.Handled = true;
						e.SuppressKeyPress = true;

						state.State = BetterListViewState.Normal;
						ResetCursor();
					}

					/* update keyboard item check interaction state */
					if (((state.State == BetterListViewState.ItemBeforeCheckKeyboard && e.KeyCode != Keys.Space) || state.State == BetterListViewState.ItemBeforeCheckMouse))
						state.State = BetterListViewState.Normal;

					bool controlModified = e.Control;
					bool shiftModified = e.Shift;
					bool altModified = e.Alt;

					// Paging keys only compute a new navigation target here; selection and
					// scrolling are applied in the shared block further down.
					if (e.KeyCode == Keys.PageUp) {
						navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.PageUp);
						e.Handled = true;
					} else if (e.KeyCode == Keys.PageDown) {
						navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.PageDown);
						e.Handled = true;
					} else if (e.KeyCode == Keys.Home) {
						navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.Home);
						e.Handled = true;
					} else if (e.KeyCode == Keys.End) {
						navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.End);
						e.Handled = true;
					} else if (e.KeyCode == Keys.Enter) {

						// Enter does nothing without a focused item; the activation handler runs
						// inside an update block.
						if (FocusedItem != null) {
							BetterListViewItemActivateEventArgs eventArgs = new BetterListViewItemActivateEventArgs(FocusedItem, BetterListViewItemActivationSource.Keyboard);
							try {
								BeginUpdate();
								OnItemActivate(eventArgs);
							} finally {
								EndUpdate(true);
							}

							// The activation handler may change interaction, navigation or
							// selection, so the locals are reloaded to avoid writing back stale
							// copies below.
							state = InteractionState;
							navigationState = NavigationState;
							selectionSnapshot = SelectionSnapshot;
							e.Handled = true;
						}

					} else if (e.KeyCode == Keys.F2 && (this.LabelEditActivation & BetterListViewLabelEditActivation.Keyboard) == BetterListViewLabelEditActivation.Keyboard) {
						/* storing and discarding old state since entering edit mode discards previous state */
						SetInteractionState(state);
						BetterListViewSubItem focusedSubItem = FocusedSubItem;
						if (focusedSubItem != null) {
							StartSubItemEdit(focusedSubItem, true);
							state = InteractionState;
							e.Handled = true;
							e.SuppressKeyPress = true;
						}

					} else if (e.KeyCode == Keys.Space && !altModified) {
						/* check current item and skip rest */
						BetterListViewItem item; BetterListViewSubItem subItem;
						// A column index above 0 on an item means the focus is on a sub-item,
						// whose own check box is used instead of the item's.
						if (!navigationState.IsEmpty) {
							item = navigationState.Element as BetterListViewItem;
							subItem = (item != null && navigationState.ColumnIndex != 0) ? item.SubItems[navigationState.ColumnIndex] : null;
						} else {
							item = null; subItem = null;
						}

						bool itemCheck;
						if (subItem != null) itemCheck = (subItem.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide && subItem.IsCheckBoxEnabled);
						else itemCheck = this.CheckBoxes != BetterListViewCheckBoxes.Hide;

						// Type-ahead gets Space first, so a space inside a search is not taken as
						// a check or selection.
						if (ProcessSearchKey(' ')) {
							e.Handled = true;
							e.SuppressKeyPress = true;
						} else if (itemCheck && e.Modifiers == Keys.None) {
							BetterListViewReadOnlyItemSet items = new BetterListViewReadOnlyItemSet();

							if (subItem != null) {
								items = new BetterListViewReadOnlyItemSet(new BetterListViewItem[] { item });
							} else {
								BetterListViewItemCollection checkableItems = new BetterListViewItemCollection();
								foreach (BetterListViewItem selectedItem in SelectedItemKeys) {
									if (selectedItem.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide && selectedItem.IsCheckBoxEnabled)
										checkableItems.Add(selectedItem);
								}

								// Address order fixes the order of checkable selected items; with
								// no focused item, the first one after sorting becomes the item
								// whose state leads the check.
								checkableItems.Sort(BetterListViewItemAddressComparer.Instance);

								if (item != null) {
									// With group checking, the whole checkable selection is
									// toggled only when the focused item is part of it; otherwise
									// only the focused item, if checkable itself.
									if (GroupItemCheck && (checkableItems.Contains(item))) {
										items = new BetterListViewReadOnlyItemSet(checkableItems);
									} else if (item.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide && item.IsCheckBoxEnabled) {
										items = new BetterListViewReadOnlyItemSet(new BetterListViewItem[] { item });
									}
								} else if (checkableItems.Count != 0) {
									item = checkableItems[0];
									if (GroupItemCheck) {
										items = new BetterListViewReadOnlyItemSet(checkableItems);
									} else {
										items = new BetterListViewReadOnlyItemSet(new BetterListViewItem[] { item });
									}
								}
							}

							if (item != null && items.Count != 0) {
								e.Handled = true;
								e.SuppressKeyPress = true;

								// The check is only recorded here; OnKeyUp applies it when Space
								// is released, and suppressing the key press keeps Space out of
								// type-ahead.
								state.State = BetterListViewState.ItemBeforeCheckKeyboard;
								// Without a focused sub-item, column 0, the item's own check box,
								// is recorded as the target.
								state.CheckPressInfo = new CheckPressState(subItem ?? item.SubItems[0], items);
							}
						} else if (!navigationState.IsEmpty && navigationState.Element is BetterListViewItem) {
							e.Handled = true;
							e.SuppressKeyPress = true;

							// When no check applies, Space selects the focused item, honouring
							// Ctrl and Shift for toggle and range selection.
							UpdateSelection(navigationState.Element, controlModified, shiftModified, SelectionOptions.Select, BetterListViewSelectionChangeMode.Keyboard, ref selectionSnapshot, ref navigationState);
						}
					}

					/* we need to check for anchor as pressing the space key in the cases above may not have availability of an active item */
					if (!navigationState.IsEmpty && navigationState != NavigationState) {
						try {
							BeginUpdate();

							if (!controlModified || shiftModified) UpdateSelection(navigationState.Element, controlModified, shiftModified, SelectionOptions.Select | SelectionOptions.Anchor, BetterListViewSelectionChangeMode.Keyboard, ref selectionSnapshot, ref navigationState);

							EnsureElementVisible(navigationState, false);
						} finally {
							EndUpdate(true);
						}
					}
					// Local copies are written back in a fixed order: interaction state, then
					// focus, then the selection snapshot.
					SetInteractionState(state);

					/* anchor/current item notify */
					SetFocusedElement(navigationState, BetterListViewSelectionChangeMode.Keyboard);
					ApplySelectionSnapshot(selectionSnapshot, BetterListViewSelectionChangeMode.Keyboard);

					SetHitTestInfo(HitTest());
					RefreshView();
				}
			}

			// The base handler is skipped only after the column-reorder Escape case.
			if (callBase) base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (!IsUpdating) {
				if (!ReadOnly) {
					InteractionState state = InteractionState;
					// Any key release while a keyboard check is pending ends it, but only
					// releasing Space applies the check.
					if (state.State == BetterListViewState.ItemBeforeCheckKeyboard) {
						CheckPressState checkPress = state.CheckPressInfo;
						if (e.KeyCode == Keys.Space) {
							BetterListViewItemCollection items = new BetterListViewItemCollection();
							// Items are copied from the recorded press state into a fresh
							// collection that ChangeCheckState can filter and sort.
							foreach (BetterListViewItem item in checkPress.Items)
								items.Add(item);

							try {
								BeginUpdate();
								ChangeCheckState(checkPress.SubItem, items, BetterListViewCheckStateChangeMode.Keyboard);
							} finally {
								EndUpdate(true);
							}

							Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
						}

						// The pending state is cleared after the check so a later Space release
						// does nothing unless a new key down records one.
						state.State = BetterListViewState.Normal;
						state.CheckPressInfo = CheckPressState.Empty;
					}

					SetInteractionState(state);

					SetHitTestInfo(HitTest());
					RefreshView();
				}
			}

			base.OnKeyUp(e);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// During label editing the method returns false at once, skipping navigation and the
			// base handler.
			switch (InteractionState.State)
			{
				case BetterListViewState.LabelEditInit:
				case BetterListViewState.LabelEdit: return false;
			}

			/* if any key was handled, the message is consumed */
			bool handled = false;

			if (!IsUpdating) {
				if (!ReadOnly) {
					/* initialize and assign some objects to speedup code */
					InteractionState state = InteractionState;
					BetterListViewNavigationState navigationState = NavigationState;
					SelectionSnapshot selectionSnapshot = SelectionSnapshot;

					/* determine if any key result in navigation */
					bool navigate = false;

					// Here keyData includes modifiers, so Shift+Space also cancels a pending
					// keyboard check.
					if (state.State == BetterListViewState.ItemBeforeCheckKeyboard && keyData != Keys.Space) {
						state.State = BetterListViewState.Normal;
					}

					/* determine if modifier keys were active */
					bool controlModified = ((keyData & Keys.Control) == Keys.Control);
					bool shiftModified = ((keyData & Keys.Shift) == Keys.Shift);
					/* isolate key code */
					Keys keyCode = (keyData & ~(Keys.Control | Keys.Shift));

					/* if collection is empty, dont do anything with navigation */
					if (Items.Count != 0) {
						#region key navigation
						switch (keyCode)
						{
								/*
								 * Pressing Up key - Moves the current item up
								 */
							case Keys.Up:
								navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.Up);
								// The navigate flag is passed on to EnsureElementVisible and is
								// true only when the new target sits on a sub-item column.
								navigate = navigationState.ColumnIndex > 0; handled = true;
								break;

								/*
								 * Pressing Down key - Moves the current item down
								 */
							case Keys.Down:
								navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.Down);
								navigate = navigationState.ColumnIndex > 0; handled = true;
								break;

								/* 
								 * Pressing the left arrow key moves the focus or the scroll bar
								 */
							case Keys.Left:

								/* if group, pressing the left arrow key collapses the group
								 * if no group is collapsable or visible, pressing moves the horizontal slider
								 * to the left by the amount of one line */
								BetterListViewGroup leftKeyGroup = navigationState.Element as BetterListViewGroup;
								// Left on an expanded group collapses it, but only when expand
								// buttons are shown, the layout allows expandable groups and the
								// group allows a button.
								if (leftKeyGroup != null && ShowGroupExpandButtons && CurrentLayoutGroups.AllowsExpandableGroups && leftKeyGroup.AllowShowExpandButton && leftKeyGroup.IsExpanded) {
									try {
										BeginUpdate();
										leftKeyGroup.IsExpanded = false;
									} finally {
										EndUpdate(true);
									}

									handled = true;
								}

								// A group that could not collapse in a vertical group layout
								// scrolls one small step left, clamped at the scroll bar minimum;
								// the key counts as handled even at the edge.
								if (!handled && leftKeyGroup != null && CurrentLayoutGroups.OrientationVertical) {
									int oldPos = ScrollPositionHorizontal;
									int newPos = Math.Max(ScrollPositionHorizontal - HScrollBar.SmallChange, HScrollBar.Minimum);
									if (newPos != oldPos) {
										try {
											BeginUpdate();
											ScrollPositionHorizontal = newPos;
										} finally {
											EndUpdate(true);
										}
									}

									handled = true;
								}

								/* if sub-items are available, pressing the left arrow key moves the focus between items and between
								 * subitems and scrolls horizontal if available or determined */
								BetterListViewItem leftKeyItem = navigationState.Element as BetterListViewItem;
								// In Details view, Left on an item first tries to move focus to
								// the previous sub-item column.
								if (!handled && leftKeyItem != null && View == BetterListViewView.Details) {
									if (navigationState.ColumnIndex != 0) //if last item was focussed and subitem isnt first one
									{
										int columnIndex = navigationState.ColumnIndex - 1;

										bool useSubItemFocus;
										switch (this.SubItemFocusBehavior)
										{
											case BetterListViewSubItemFocusBehavior.None:
												useSubItemFocus = false;
												break;
											case BetterListViewSubItemFocusBehavior.All:
												useSubItemFocus = true;
												break;
											case BetterListViewSubItemFocusBehavior.Auto:
												useSubItemFocus = leftKeyItem.HasFocusableSubItems;
												break;
											default:
												// An enum value outside the three known behaviors
												// throws.
												throw new ApplicationException(string.Format(ResourceStrings.GetString(31901), SubItemFocusBehavior));
										}

										if (useSubItemFocus) {
											/* if action was accepted, move focus to eligible sub item */
											while (columnIndex > 0 && !Columns[columnIndex].IsDisplayed) {
												columnIndex--;
											}
											navigationState = new BetterListViewNavigationState(leftKeyItem, columnIndex);
											navigate = true;
											handled = true;
										}
									}

									if (!handled) { //if it wasnt handled because of another circumstances e.g. scroll bar is able to scroll
										// When focus cannot move to another sub-item, Left jumps
										// up to the item's group if it resolves to one; otherwise
										// it scrolls left.
										BetterListViewGroup itemGroup = ResolveItemGroup(leftKeyItem, true);
										if (itemGroup != null) {
											navigationState = new BetterListViewNavigationState(itemGroup);
											navigate = false;
										} else {
											int oldPos = ScrollPositionHorizontal;
											int newPos = Math.Max(ScrollPositionHorizontal - HScrollBar.SmallChange, HScrollBar.Minimum);
											if (newPos != oldPos) {
												try {
													BeginUpdate();
													ScrollPositionHorizontal = newPos;
												} finally {
													EndUpdate(true);
												}
											}
										}

										handled = true;
									}
								}

								if (!handled) {
									// Any other case, such as a non-Details view, uses the generic
									// Left target.
									navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.Left);
									navigate = false;
									handled = true;
								}

								break;
							/*
							 * Pressing the right arrow key moves the focus or the scroll bar
							 */
							case Keys.Right:

								/* if group, pressing the right arrow key expands the group (if collapsed) */
								BetterListViewGroup rightKeyGroup = navigationState.Element as BetterListViewGroup;
								// Right expands a collapsed group under the same expand-button
								// conditions that allow Left to collapse one.
								if (rightKeyGroup != null && ShowGroupExpandButtons && CurrentLayoutGroups.AllowsExpandableGroups && rightKeyGroup.AllowShowExpandButton && !rightKeyGroup.IsExpanded) {
									try {
										BeginUpdate();
										rightKeyGroup.IsExpanded = true;
									} finally {
										EndUpdate(true);
									}
									handled = true;
								}

								/* if group, pressing the right arrow key moves the horizontal scroll bar
								 * to the right by the amount of one line */
								if (!handled && rightKeyGroup != null && CurrentLayoutGroups.OrientationVertical) {
									int oldPos = ScrollPositionHorizontal;
									// The right limit is Maximum - LargeChange + 1, the largest
									// value a scroll bar reaches by user scrolling: for example
									// Maximum 500 and LargeChange 101 give 400.
									int newPos = Math.Min(ScrollPositionHorizontal + HScrollBar.SmallChange, (HScrollBar.Maximum - HScrollBar.LargeChange) + 1);
									if (newPos != oldPos) {
										try {
											BeginUpdate();
											ScrollPositionHorizontal = newPos;
										} finally {
											EndUpdate(true);
										}
									}
									handled = true;
								}

								/* if sub-items are available, pressing the right arrow key moves the focus between items and between
								 * subitems and scrolls horizontal if available or determined */
								BetterListViewItem rightKeyItem = navigationState.Element as BetterListViewItem;
								if (!handled && rightKeyItem != null && View == BetterListViewView.Details) {
									// An expandable item that has child items and is collapsed,
									// with ShowHiddenItems on, skips sub-item movement and goes
									// straight to scrolling.
									if (!ShowHiddenItems || rightKeyItem.ChildItems.Count == 0 || !rightKeyItem.IsExpandable || rightKeyItem.IsExpanded) {
										// The limit comes from the item's laid-out sub-item
										// bounds, so focus cannot move past the last sub-item that
										// was measured.
										if (navigationState.ColumnIndex < ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)rightKeyItem).LayoutBounds).SubItemBounds.Count - 1) {
											int columnIndex = navigationState.ColumnIndex + 1;

											bool useSubItemFocus;
											switch (this.SubItemFocusBehavior)
											{
												case BetterListViewSubItemFocusBehavior.None:
													useSubItemFocus = false;
													break;
												case BetterListViewSubItemFocusBehavior.All:
													useSubItemFocus = true;
													break;
												case BetterListViewSubItemFocusBehavior.Auto:
													useSubItemFocus = rightKeyItem.HasFocusableSubItems;
													break;
												default:
													throw new ApplicationException(string.Format(ResourceStrings.GetString(31901), SubItemFocusBehavior));
											}

											if (useSubItemFocus) {
												// Hidden columns are skipped rightward but never
												// past the last column: at column 1 with column 2
												// hidden, focus lands on column 3.
												while (columnIndex < Columns.Count - 1 && !Columns[columnIndex].IsDisplayed) {
													columnIndex++;
												}
												navigationState = new BetterListViewNavigationState(rightKeyItem, columnIndex);
												navigate = true;
												handled = true;
											}
										}
									}

									// When focus cannot move right, the view scrolls one small
									// step right, and the key is still handled at the edge.
									if (!handled) {
										int oldPos = ScrollPositionHorizontal;
										int newPos = Math.Min(ScrollPositionHorizontal + HScrollBar.SmallChange, (HScrollBar.Maximum - HScrollBar.LargeChange) + 1);
										if (newPos != oldPos) {
											try {
												BeginUpdate();
												ScrollPositionHorizontal = newPos;
											} finally {
												EndUpdate(true);
											}
										}
										handled = true;
									}
								}

								if (!handled) {
									navigationState = FindNavigationTarget(navigationState, BetterListViewTargetElement.Right);
									navigate = false;
									handled = true;
								}

								break;
						}
						#endregion

						if (!navigationState.IsEmpty && navigationState != NavigationState) {
							try {
								BeginUpdate();
								/* if there was any change to the anchor, and no control key was pressed and/or shift key was pressed */
								if (!controlModified || shiftModified) {

									/* BetterListViewGroup selectability */
									if (!(navigationState.Element is BetterListViewGroup) || (this.GroupHeaderBehavior & BetterListViewGroupHeaderBehavior.KeyboardSelectAndFocus) == BetterListViewGroupHeaderBehavior.KeyboardSelectAndFocus) {
										UpdateSelection(navigationState.Element, controlModified, shiftModified, SelectionOptions.Select | SelectionOptions.Anchor, BetterListViewSelectionChangeMode.Keyboard, ref selectionSnapshot, ref navigationState);
									}
								}

								EnsureElementVisible(navigationState, navigate);
							} finally {
								EndUpdate(true);
							}
						}
					}

					/* anchor/current item notify */
					SetInteractionState(state);
					// Unlike OnKeyDown, the selection snapshot is applied here before the focused
					// element is set.
					ApplySelectionSnapshot(selectionSnapshot, BetterListViewSelectionChangeMode.Keyboard);
					SetFocusedElement(navigationState, BetterListViewSelectionChangeMode.Keyboard);
					SetHitTestInfo(HitTest());
					RefreshView();

					// A handled key is consumed here; all other keys, and all keys while updating
					// or read-only, go to the base handler.
					if (handled) return true;
				}
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion
	}
}
