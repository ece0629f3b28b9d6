/*
 * Implements keyboard type-ahead search, general item search, scroll requests, neighbour lookup
 * and the building of selection state for the list view. Typed characters collect in
 * typedSearchText until a pause longer than SearchTimeoutDelay. ProcessSearchKey hands that text
 * to SearchItems, which scans visible or selectable items from a start display index and wraps to
 * the beginning, testing sub-items through MatchSearchText and collecting hits through
 * AddSearchResult. A found item becomes new selection state through BuildSelectionState, which
 * edits copies of SelectionSnapshot and NavigationState; those copies take effect only when passed
 * to SetFocusedElement and ApplySelectionSnapshot. UpdateSelection turns Control and Shift
 * combinations into SelectionOptions flags before calling BuildSelectionState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView {
	public partial class BetterListView {
		/// <summary>
		/// Tests one sub-item text against the search string and reports the first hit as a
		/// highlight of sub-item index, start offset and length. When the search is not
		/// case-sensitive, callers pass both strings already upper-cased. isPrefixMatch is set true
		/// only by the PrefixPreference test that follows, where the whole text starts with the
		/// search. That StartsWith call uses the default culture-sensitive comparison, unlike the
		/// ordinal IndexOf further down.
		/// </summary>
		private static bool MatchSearchText(int subItemIndex, string search, string text, BetterListViewSearchMode searchMode, BetterListViewSearchOptions searchOptions, out bool isPrefixMatch, out BetterListViewSearchHighlight bestMatch) {
			if ((searchOptions & BetterListViewSearchOptions.PrefixPreference) == BetterListViewSearchOptions.PrefixPreference && text.StartsWith(search)) {
				isPrefixMatch = true;
				bestMatch = new BetterListViewSearchHighlight(subItemIndex, 0, search.Length);
				return true;
			}
			isPrefixMatch = false;
			// Each part pairs a word's start offset in text with the word itself; text.Length >> 1
			// is only the initial list capacity.
			List<KeyValuePair<int, string>> parts = new List<KeyValuePair<int, string>>(text.Length >> 1);
			// With WordSearch, text is split at runs of whitespace; with FirstWordOnly, splitting
			// stops after the first word. Example: "  red apple" yields (2,"red") and (6,"apple"),
			// or only (2,"red") with FirstWordOnly.
			if ((searchOptions & BetterListViewSearchOptions.WordSearch) == BetterListViewSearchOptions.WordSearch) {
				bool firstOnly = (searchOptions & BetterListViewSearchOptions.FirstWordOnly) == BetterListViewSearchOptions.FirstWordOnly;
				int partStart = 0;
				string part = string.Empty;
				for (int i = 0; i < text.Length; i++) {
					char c = text[i];
					if (char.IsWhiteSpace(c)) {
						if (part.Length != 0) {
							parts.Add(new KeyValuePair<int, string>(partStart, part));
							part = string.Empty;
							if (firstOnly) {
								break;
							}
						}
					} else {
						if (part.Length == 0) {
							partStart = i;
						}
						part += c;
					}
				}
				// Adds the last word when the text does not end in whitespace.
				if (part.Length != 0) {
					parts.Add(new KeyValuePair<int, string>(partStart, part));
				}
			} else {
				// Without WordSearch, the whole text is a single part at offset 0.
				parts.Add(new KeyValuePair<int, string>(0, text));
			}
			// Prefix and PrefixOrSubstring first try the start of each word. Any other mode skips
			// straight to the substring scan below.
			switch (searchMode) {
			case BetterListViewSearchMode.Prefix:
			case BetterListViewSearchMode.PrefixOrSubstring:
				foreach (var word in parts) {
					int wordStart = word.Key;
					string wordText = word.Value;
					if (wordText.StartsWith(search)) {
						bestMatch = new BetterListViewSearchHighlight(subItemIndex, wordStart, search.Length);
						return true;
					}
				}
				// Prefix mode ends here with no match. PrefixOrSubstring breaks out and falls
				// through to the substring scan.
				switch (searchMode) {
				case BetterListViewSearchMode.Prefix:
					bestMatch = BetterListViewSearchHighlight.Empty;
					return false;
				}
				break;
			}
			// Substring scan: the highlight starts at the word offset plus the hit position inside
			// the word. Example: "PP" in part (6,"APPLE") is found at 1, giving start 7 and length
			// 2.
			foreach (var word in parts) {
				int wordStart = word.Key;
				string wordText = word.Value;
				int matchIndex = wordText.IndexOf(search, StringComparison.Ordinal);
				if (matchIndex != -1) {
					bestMatch = new BetterListViewSearchHighlight(subItemIndex, wordStart + matchIndex, search.Length);
					return true;
				}
			}
			bestMatch = BetterListViewSearchHighlight.Empty;
			return false;
		}

		/// <summary>
		/// Puts a match into prefixResults or otherResults. With prefixPreference, a new prefix
		/// match pushes trailing non-prefix matches out so that both lists together stay within
		/// maxCount. Example: with maxCount 3, one prefix result and two others, another prefix
		/// match gives excess 1 and the last other result is removed.
		/// </summary>
		private static void AddSearchResult(SearchMatch result, bool isPrefixMatch, bool prefixPreference, int maxCount, ref List<SearchMatch> prefixResults, ref List<SearchMatch> otherResults) {
			if (isPrefixMatch) {
				prefixResults.Add(result);
				if (prefixPreference) {
					// When maxCount is 0, excess always exceeds otherResults.Count because
					// prefixResults is non-empty, so nothing is removed.
					int excess = prefixResults.Count + otherResults.Count - maxCount;
					if (excess > 0) {
						if (excess <= otherResults.Count) {
							otherResults.RemoveRange(otherResults.Count - excess, excess);
						}
					}
				}
			} else {
				// Without prefixPreference, every non-prefix match is kept here, and the limit is
				// enforced by the scan in SearchItems. With it, a non-prefix match is accepted
				// only while the lists still have room, or always when maxCount is 0.
				if (!prefixPreference || maxCount == 0 || prefixResults.Count + otherResults.Count < maxCount) {
					otherResults.Add(result);
				}
			}
		}

		/// <summary>
		/// Handles one typed character and returns whether focus or selection changed. Selection
		/// and navigation are copied and updated through BuildSelectionState, then applied only
		/// when they differ from the current state.
		/// </summary>
		private bool ProcessSearchKey(char keyChar) {
			if (ShowItems) {
				DateTime now = DateTime.Now;
				// A pause longer than SearchTimeoutDelay milliseconds since the previous key
				// starts a fresh search string.
				if (((now - lastKeyTime).TotalMilliseconds > SearchTimeoutDelay)) {
					this.ClearTypedSearch();
				}
				BetterListViewNavigationState navigation = NavigationState;
				SelectionSnapshot snapshot = SelectionSnapshot;
				bool changed;
				// Whitespace as the first key is ignored, so it never begins a search, but it
				// still refreshes lastKeyTime.
				if (typedSearchText.Length == 0 && char.IsWhiteSpace(keyChar)) {
					changed = false;
				} else {
					typedSearchText += keyChar;
					char firstChar = typedSearchText[0];
					// A run of one repeated character, such as "aaa", cycles through items
					// starting with that character rather than searching for the repeated string.
					bool sameChars = true;
					for (int i = 1; i < typedSearchText.Length; i++) {
						if (typedSearchText[i] != firstChar) {
							sameChars = false;
							break;
						}
					}
					BetterListViewItem focusedItem = FocusedItem;
					// The search starts at the focused item's display index when that item is
					// active, otherwise at index 0.
					int startIndex = focusedItem != null && ((IBetterListViewStateElement)focusedItem).IsActive ? ((IBetterListViewLayoutElementDisplayable)focusedItem).DisplayIndex : 0;
					BetterListViewSearchOptions options = searchSettings.Options;
					options |= BetterListViewSearchOptions.SelectableItemsOnly;
					BetterListViewItemCollection results;
					if (sameChars) {
						// The first key of a new search drops SelectableItemsOnly, so SearchItems
						// scans visibleItems instead of selectableItems.
						if (typedSearchText.Length == 1) {
							options &= ~BetterListViewSearchOptions.SelectableItemsOnly;
						}
						BetterListViewSearchSettings prefixSettings = new BetterListViewSearchSettings(BetterListViewSearchMode.Prefix, options, searchSettings.SubItemIndices);
						// Cycling begins one past the focused item and wraps. Example: with 5
						// visible items and focus at index 4, the search starts at 0. Only a
						// single-character Prefix search is made, limited to one result.
						results = this.SearchItems(typedSearchText[0].ToString(System.Globalization.CultureInfo.InvariantCulture), (startIndex + 1) % visibleItems.Count, prefixSettings, 1);
					} else {
						BetterListViewSearchSettings textSettings = new BetterListViewSearchSettings(searchSettings.Mode, options, searchSettings.SubItemIndices);
						// Longer text is searched from the focused item itself, so that item stays
						// the result while it still matches.
						results = this.SearchItems(typedSearchText, startIndex, textSettings, 1);
					}
					if (results.Count != 0) {
						BetterListViewItem foundItem = results[0];
						this.BuildSelectionState(foundItem, SelectionOptions.Focus | SelectionOptions.Select | SelectionOptions.Anchor, BetterListViewSelectionChangeMode.Keyboard, ref snapshot, ref navigation);
						// Compares the edited copies against the live state, and scrolls only when
						// something actually changed.
						changed = snapshot != SelectionSnapshot || navigation != NavigationState;
						if (changed) {
							this.EnsureVisible(foundItem);
						}
					} else {
						changed = false;
					}
					// ItemSearch is raised for every non-ignored key, whether or not an item was
					// found.
					BetterListViewItemSearchEventArgs eventArgs = new BetterListViewItemSearchEventArgs(results, typedSearchText, changed, BetterListViewItemSearchSource.Keyboard);
					this.OnItemSearch(eventArgs);
				}
				lastKeyTime = DateTime.Now;
				if (changed) {
					// Focus is written back first, then the selection snapshot, and only when a
					// change was detected.
					this.SetFocusedElement(navigation, BetterListViewSelectionChangeMode.Keyboard);
					this.ApplySelectionSnapshot(snapshot, BetterListViewSelectionChangeMode.Keyboard);
				}
				return changed;
			}
			return false;
		}

		private void ClearTypedSearch() {
			typedSearchText = string.Empty;
		}

		/// <summary>
		/// Returns up to maxCount matching items, or all matches when maxCount is 0. The scan runs
		/// from startIndex to the end and then from 0 to startIndex. Prefix matches come before
		/// other matches in the result. The result is empty for an empty search string, or when the
		/// chosen item source has nothing to show.
		/// </summary>
		private BetterListViewItemCollection SearchItems(string search, int startIndex, BetterListViewSearchSettings settings, int maxCount) {
			bool selectableOnly = (settings.Options & BetterListViewSearchOptions.SelectableItemsOnly) == BetterListViewSearchOptions.SelectableItemsOnly;
			if ((selectableOnly && !HasRows) || (!selectableOnly && !ShowItems) || search.Length == 0) {
				return new BetterListViewItemCollection();
			}
			ReadOnlyCollection<BetterListViewItem> items;
			if (selectableOnly) {
				items = selectableItems;
			} else {
				items = visibleItems;
			}
			int capacity;
			if (maxCount != 0) {
				capacity = maxCount;
			} else {
				capacity = items.Count;
			}
			List<SearchMatch> prefixResults = new List<SearchMatch>(capacity);
			List<SearchMatch> otherResults = new List<SearchMatch>(capacity);
			try {
				// BeginUpdate is paired with EndUpdate in the finally block, so EndUpdate runs
				// even if the scan throws.
				this.BeginUpdate();
				if ((settings.Options & BetterListViewSearchOptions.CaseSensitive) != BetterListViewSearchOptions.CaseSensitive) {
					// A case-insensitive search upper-cases the search string here and each
					// sub-item text below, using current-culture ToUpper.
					search = search.ToUpper();
				}
				if ((settings.Options & BetterListViewSearchOptions.UpdateSearchHighlight) == BetterListViewSearchOptions.UpdateSearchHighlight) {
					// Existing highlights are cleared before the new ones are assigned after the
					// scan.
					this.RemoveSearchHighlight();
				}
				bool caseSensitive = (settings.Options & BetterListViewSearchOptions.CaseSensitive) == BetterListViewSearchOptions.CaseSensitive;
				bool prefixPreference = (settings.Options & BetterListViewSearchOptions.PrefixPreference) == BetterListViewSearchOptions.PrefixPreference;
				bool updateHighlight = (settings.Options & BetterListViewSearchOptions.UpdateSearchHighlight) == BetterListViewSearchOptions.UpdateSearchHighlight;
				bool limitReached = false;
				int index;
				for (index = startIndex; index < items.Count; index++) {
					// The limit is checked before each item. With prefixPreference, only prefix
					// matches count toward it. Once the limit is reached, the loop stops unless
					// highlights are being updated. In that case scanning continues so later
					// matches are highlighted, but they are flagged LimitReached and left out of
					// the result.
					if (!limitReached && maxCount != 0) {
						if (prefixPreference) {
							if (prefixResults.Count == maxCount) {
								limitReached = true;
							}
						} else {
							if (otherResults.Count == maxCount) {
								limitReached = true;
							}
						}
						if (limitReached && !updateHighlight) {
							break;
						}
					}
					BetterListViewItem item = items[index];
					// Only sub-items listed in SubItemIndices are tested, or every sub-item when
					// that list is empty. The first matching sub-item wins, and the break skips
					// the rest of that item.
					for (int subItemIndex = 0; subItemIndex < item.SubItems.Count; subItemIndex++) {
						if (settings.SubItemIndices.Count == 0 || settings.SubItemIndices.Contains(subItemIndex)) {
							string text = item.SubItems[subItemIndex].Text;
							// Null or empty sub-item texts never match.
							if (!string.IsNullOrEmpty(text)) {
								if (!caseSensitive) {
									text = text.ToUpper();
								}
								bool isPrefixMatch;
								BetterListViewSearchHighlight highlight;
								if (MatchSearchText(subItemIndex, search, text, settings.Mode, settings.Options, out isPrefixMatch, out highlight)) {
									AddSearchResult(new SearchMatch(item, highlight, limitReached), isPrefixMatch, prefixPreference, maxCount, ref prefixResults, ref otherResults);
									break;
								}
							}
						}
					}
				}
				// The wrap-around pass shares limitReached with the first pass. If the first pass
				// stopped at the limit, this check is skipped, so the pass still scans, but its
				// matches carry LimitReached and are dropped from the result.
				for (index = 0; index < startIndex; index++) {
					if (!limitReached && maxCount != 0) {
						if (prefixPreference) {
							if (prefixResults.Count == maxCount) {
								limitReached = true;
							}
						} else {
							if (otherResults.Count == maxCount) {
								limitReached = true;
							}
						}
						if (limitReached && !updateHighlight) {
							break;
						}
					}
					BetterListViewItem item = items[index];
					for (int subItemIndex = 0; subItemIndex < item.SubItems.Count; subItemIndex++) {
						if (settings.SubItemIndices.Count == 0 || settings.SubItemIndices.Contains(subItemIndex)) {
							string text = item.SubItems[subItemIndex].Text;
							if (!string.IsNullOrEmpty(text)) {
								if (!caseSensitive) {
									text = text.ToUpper();
								}
								bool isPrefixMatch;
								BetterListViewSearchHighlight highlight;
								if (MatchSearchText(subItemIndex, search, text, settings.Mode, settings.Options, out isPrefixMatch, out highlight)) {
									AddSearchResult(new SearchMatch(item, highlight, limitReached), isPrefixMatch, prefixPreference, maxCount, ref prefixResults, ref otherResults);
									break;
								}
							}
						}
					}
				}
				// Every collected match is highlighted, including those found after the limit.
				if ((settings.Options & BetterListViewSearchOptions.UpdateSearchHighlight) == BetterListViewSearchOptions.UpdateSearchHighlight) {
					foreach (SearchMatch result in prefixResults) {
						result.Item.SearchHighlight = result.Highlight;
					}
					foreach (SearchMatch result in otherResults) {
						result.Item.SearchHighlight = result.Highlight;
					}
				}
			} finally {
				this.EndUpdate();
			}
			// Example: maxCount 1, prefixPreference off, start 2, matches at 3 and 7. With
			// highlight updating, both items are highlighted, but only the item at 3 is returned.
			BetterListViewItemCollection foundItems = new BetterListViewItemCollection();
			foreach (SearchMatch result in prefixResults) {
				if (!result.LimitReached) {
					foundItems.Add(result.Item);
				}
			}
			foreach (SearchMatch result in otherResults) {
				if (!result.LimitReached) {
					foundItems.Add(result.Item);
				}
			}
			if (foundItems.Count == 0) {
				// A beep signals an empty result only when PlaySound is set.
				if ((settings.Options & BetterListViewSearchOptions.PlaySound) == BetterListViewSearchOptions.PlaySound) {
					System.Media.SystemSounds.Beep.Play();
				}
			}
			return foundItems;
		}

		public void EnsureVisible(int index) {
			this.EnsureVisible(new int[] { index });
		}

		/// <summary>
		/// Each index is clamped to the item range and duplicates are kept. Example: with 10 items,
		/// -3 maps to item 0 and 15 maps to item 9.
		/// </summary>
		public void EnsureVisible(IEnumerable<int> indices) {
			Guard.NotNull(indices, ResourceStrings.GetString(13852));
			Rectangle bounds = this.BoundsContent;
			// Nothing is scrolled while the content area has no size or the list has no items.
			if (bounds.Width <= 0 || bounds.Height <= 0 || this.Items.Count == 0) {
				return;
			}
			BetterListViewItemCollection items = new BetterListViewItemCollection();
			int lastIndex = this.Items.Count - 1;
			foreach (int index in indices) {
				items.Add(this.Items[Math.Min(Math.Max(index, 0), lastIndex)]);
			}
			this.EnsureVisible(items);
		}

		/// <summary>
		/// While the control is updating, the scroll is postponed through PostponeCall and
		/// ScrollIntoView later receives true. Otherwise it scrolls at once with false.
		/// </summary>
		public void EnsureVisible(ICollection<BetterListViewItem> items) {
			BetterListViewScrollRequest request = new BetterListViewScrollRequest(items);
			if (IsUpdating) {
				this.PostponeCall(BetterListViewPostponedCallType.EnsureVisible, new EnsureVisibleDelegate(this.ScrollIntoView), new object[] { request, true }, BetterListViewRedrawOptions.Middle);
			} else {
				this.ScrollIntoView(request, false);
			}
		}

		/// <summary>
		/// Applies the same postpone-or-scroll rule as the collection overload, for a single
		/// element.
		/// </summary>
		public void EnsureVisible(BetterListViewElementBase element) {
			BetterListViewScrollRequest request = new BetterListViewScrollRequest(element);
			if (IsUpdating) {
				this.PostponeCall(BetterListViewPostponedCallType.EnsureVisible, new EnsureVisibleDelegate(this.ScrollIntoView), new object[] { request, true }, BetterListViewRedrawOptions.Middle);
			} else {
				this.ScrollIntoView(request, false);
			}
		}

		/// <summary>
		/// Applies the same postpone-or-scroll rule, for a rectangle of content.
		/// </summary>
		public void EnsureVisible(Rectangle area) {
			BetterListViewScrollRequest request = new BetterListViewScrollRequest(area);
			if (IsUpdating) {
				this.PostponeCall(BetterListViewPostponedCallType.EnsureVisible, new EnsureVisibleDelegate(this.ScrollIntoView), new object[] { request, true }, BetterListViewRedrawOptions.Middle);
			} else {
				this.ScrollIntoView(request, false);
			}
		}

		/// <summary>
		/// Returns the neighbouring item in the given direction. It returns null when the item is
		/// inactive, when the move would leave the item's group, or when navigation lands on the
		/// item itself. Items belonging to another list view are forwarded to that view.
		/// </summary>
		public BetterListViewItem FindNearestItem(BetterListViewItem item, SearchDirectionHint searchDirection) {
			Guard.NotNull(item, ResourceStrings.GetString(14066));
			Guard.NotNullArgument(item.ListView, ResourceStrings.GetString(32066), ResourceStrings.GetString(7023));
			if (!(object.ReferenceEquals(item.ListView, this))) {
				return item.ListView.FindNearestItem(item, searchDirection);
			}
			if (!((IBetterListViewStateElement)item).IsActive) {
				return null;
			}
			bool vertical = CurrentLayoutItems.OrientationVertical;
			bool horizontal = !vertical;
			BetterListViewGroup group = this.ResolveItemGroup(item, false);
			int layoutIndex = ((IBetterListViewLayoutElementDisplayable)item).DisplayIndex;
			// These checks return null when a move in the given direction would leave the item's
			// group. They compare the layout index, shifted by group.BoundsCache.ElementsPerRow or tested modulo it,
			// against the group's limits.
			if (vertical && searchDirection == SearchDirectionHint.Up) {
				if (layoutIndex - group.BoundsCache.ElementsPerRow < group.FirstLayoutIndex) {
					return null;
				}
			} else if (vertical && searchDirection == SearchDirectionHint.Down) {
				if (layoutIndex + group.BoundsCache.ElementsPerRow > group.LastLayoutIndex) {
					return null;
				}
			} else if ((vertical && searchDirection == SearchDirectionHint.Left) || (horizontal && searchDirection == SearchDirectionHint.Up)) {
				// Example: with ElementsPerRow 4, layout index 8 cannot move Left in vertical
				// orientation because 8 % 4 is 0. Likewise index 7 cannot move Right, because (7 +
				// 1) % 4 is 0.
				if (layoutIndex % group.BoundsCache.ElementsPerRow == 0) {
					return null;
				}
			} else if ((vertical && searchDirection == SearchDirectionHint.Right) || (horizontal && searchDirection == SearchDirectionHint.Down)) {
				if ((layoutIndex + 1) % group.BoundsCache.ElementsPerRow == 0) {
					return null;
				}
			}
			BetterListViewTargetElement targetElement;
			switch (searchDirection) {
			case SearchDirectionHint.Up:
				targetElement = BetterListViewTargetElement.Up;
				break;
			case SearchDirectionHint.Down:
				targetElement = BetterListViewTargetElement.Down;
				break;
			case SearchDirectionHint.Left:
				targetElement = BetterListViewTargetElement.Left;
				break;
			case SearchDirectionHint.Right:
				targetElement = BetterListViewTargetElement.Right;
				break;
			default:
				// Any value other than the four directions throws.
				throw new ApplicationException(string.Format(ResourceStrings.GetString(32076), searchDirection));
			}
			BetterListViewNavigationState target = this.FindNavigationTarget(new BetterListViewNavigationState(item, 0), targetElement);
			return (!object.ReferenceEquals(item, target.Element)) ? target.Element as BetterListViewItem : null;
		}

		/// <summary>
		/// Uses the same copy, build and apply sequence as ProcessSearchKey. Unlike it, this
		/// applies and refreshes unconditionally, without comparing against the previous state.
		/// </summary>
		internal void SelectElement(BetterListViewElementBase element, SelectionOptions options, BetterListViewSelectionChangeMode mode) {
			Guard.NotNull(element, ResourceStrings.GetString(32435));
			BetterListViewNavigationState navigation = NavigationState;
			SelectionSnapshot snapshot = SelectionSnapshot;
			this.BuildSelectionState(element, options, mode, ref snapshot, ref navigation);
			this.SetFocusedElement(navigation, mode);
			this.ApplySelectionSnapshot(snapshot, mode);
			this.RefreshView();
		}

		/// <summary>
		/// For an item, membership is checked in HitTestItemMap; for a group, in the snapshot's
		/// Groups. A null element counts as unselected, with hasSelection based on items. Any other
		/// element type throws.
		/// </summary>
		private static void GetSelectionState(SelectionSnapshot snapshot, BetterListViewElementBase element, out bool isSelected, out bool hasSelection) {
			if (element == null) {
				isSelected = false;
				hasSelection = snapshot.HitTestItemMap.Count != 0;
				return;
			}
			BetterListViewItem item = element as BetterListViewItem;
			if (item != null) {
				isSelected = snapshot.HitTestItemMap.Keys.Contains(item);
				hasSelection = snapshot.HitTestItemMap.Count != 0;
				return;
			}
			BetterListViewGroup group = element as BetterListViewGroup;
			if (group != null) {
				isSelected = snapshot.Groups.Contains(group);
				hasSelection = snapshot.Groups.Count != 0;
				return;
			}
			throw new ApplicationException(string.Format(ResourceStrings.GetString(32444), element.GetType().FullName));
		}

		/// <summary>
		/// Builds the drag-selection rectangle in current view coordinates. The current point is
		/// clamped into the content bounds. The mouse-down point is shifted by the scroll change
		/// since the press. Example: a press at y 40 with scroll y 0, after scrolling to y 30,
		/// starts at y 10.
		/// </summary>
		private Rectangle GetSelectionRectangle(Point point) {
			BetterListViewDragSelectionArgs dragSelection = InteractionState.DragSelectionInfo;
			Rectangle bounds = this.BoundsContent;
			Point scrollPoint = ScrollPoint;
			int currentX = Math.Min(Math.Max(point.X, bounds.Left), bounds.Right - 1);
			int currentY = Math.Min(Math.Max(point.Y, bounds.Top), bounds.Bottom - 1);
			int startX = dragSelection.MouseDownLocation.X + (dragSelection.ScrollPosition.X - scrollPoint.X);
			int startY = dragSelection.MouseDownLocation.Y + (dragSelection.ScrollPosition.Y - scrollPoint.Y);
			// The +1 makes both corners inclusive; points (10,10) and (12,15) give a 3 by 6
			// rectangle.
			return new Rectangle(Math.Min(currentX, startX), Math.Min(currentY, startY), Math.Abs(currentX - startX) + 1, Math.Abs(currentY - startY) + 1);
		}

		/// <summary>
		/// Maps modifier keys to selection options. No modifier selects the element and moves the
		/// anchor there. Shift applies a range from the anchor. Ctrl with Shift adds the range when
		/// the anchor is selected and otherwise removes it. Ctrl alone toggles the element.
		/// </summary>
		private void UpdateSelection(BetterListViewElementBase element, bool control, bool shift, SelectionOptions options, BetterListViewSelectionChangeMode mode, ref SelectionSnapshot snapshot, ref BetterListViewNavigationState navigation) {
			if (!control && !shift) {
				options |= SelectionOptions.Select | SelectionOptions.Anchor;
			} else if (shift) {
				options |= SelectionOptions.Range;
				if (control) {
					bool anchorSelected;
					bool hasSelection;
					// In single-select mode, a range whose anchor is unselected replaces an
					// existing selection rather than removing from it.
					GetSelectionState(snapshot, snapshot.Anchor, out anchorSelected, out hasSelection);
					if (anchorSelected) {
						options |= SelectionOptions.Add;
					} else if (!MultiSelect && hasSelection) {
						options |= SelectionOptions.Select;
					} else {
						options |= SelectionOptions.Remove;
					}
				} else {
					options |= SelectionOptions.Select;
				}
			} else {
				bool isSelected;
				bool hasSelection;
				GetSelectionState(snapshot, element, out isSelected, out hasSelection);
				if (isSelected) {
					// This branch overwrites the caller's options, so flags passed in such as
					// Focus are not kept; only Anchor is added back.
					options = SelectionOptions.Remove;
				} else if (!MultiSelect && hasSelection) {
					options = SelectionOptions.Select;
				} else {
					options = SelectionOptions.Add;
				}
				options |= SelectionOptions.Anchor;
			}
			this.BuildSelectionState(element, options, mode, ref snapshot, ref navigation);
		}

		/// <summary>
		/// Computes the new selected set, anchor and focus into the ref copies, without touching
		/// the control's live selection. Select, Add and Remove are mutually exclusive. itemSet
		/// starts empty, so any path that does not copy the current selection replaces it. With no
		/// Range and none of Select, Add or Remove, the resulting snapshot has no items selected.
		/// </summary>
		private void BuildSelectionState(BetterListViewElementBase element, SelectionOptions options, BetterListViewSelectionChangeMode mode, ref SelectionSnapshot snapshot, ref BetterListViewNavigationState navigation) {
			bool focusFlag = (options & SelectionOptions.Focus) == SelectionOptions.Focus;
			bool selectFlag = (options & SelectionOptions.Select) == SelectionOptions.Select;
			bool rangeFlag = (options & SelectionOptions.Range) == SelectionOptions.Range;
			bool addFlag = (options & SelectionOptions.Add) == SelectionOptions.Add;
			bool removeFlag = (options & SelectionOptions.Remove) == SelectionOptions.Remove;
			bool anchorFlag = (options & SelectionOptions.Anchor) == SelectionOptions.Anchor;
			bool clearSearchFlag = (options & SelectionOptions.ClearSearch) == SelectionOptions.ClearSearch;
			Guard.RequiresNot(addFlag & removeFlag, ResourceStrings.GetString(32412));
			Guard.RequiresNot(addFlag & selectFlag, ResourceStrings.GetString(32463));
			Guard.RequiresNot(removeFlag & selectFlag, ResourceStrings.GetString(32308));
			BetterListViewItemSet itemSet = new BetterListViewItemSet();
			BetterListViewElementBase anchor = snapshot.Anchor;
			// Without an anchor, the range starts at the first visible group or the first
			// selectable item when navigation.IsEmpty is set. Otherwise it starts at the focused
			// element.
			if (anchor == null) {
				if (navigation.IsEmpty) {
					if (ShowGroups && visibleGroups.Count != 0) {
						anchor = visibleGroups[0];
					} else {
						anchor = selectableItems[0];
					}
				} else {
					anchor = navigation.Element;
				}
			}
			if (rangeFlag) {
				if (selectFlag) {
					if (MultiSelect) {
						// With Select, the range replaces the whole selection. In single-select
						// mode, only the element itself is taken.
						ReadOnlyCollection<BetterListViewItem> rangeItems = this.GetItemsBetween(anchor, element);
						if (addFlag) {
							itemSet.AddRange(rangeItems);
						} else if (!removeFlag) {
							itemSet.AddRange(rangeItems);
						}
					} else if (!removeFlag) {
						BetterListViewItem item = element as BetterListViewItem;
						if (item != null) {
							itemSet.Add(item);
						}
					}
				} else {
					// Without Select, Add unions the range with the current selection, Remove
					// subtracts it, and neither flag replaces the selection with the range.
					if (MultiSelect) {
						ReadOnlyCollection<BetterListViewItem> rangeItems = this.GetItemsBetween(anchor, element);
						if (addFlag) {
							itemSet.AddRange(snapshot.HitTestItemMap.Keys);
							itemSet.AddRange(rangeItems);
						} else if (removeFlag) {
							itemSet.AddRange(snapshot.HitTestItemMap.Keys);
							itemSet.RemoveRange(rangeItems);
						} else {
							itemSet.AddRange(rangeItems);
						}
					} else if (!removeFlag) {
						BetterListViewItem item = element as BetterListViewItem;
						if (item != null) {
							itemSet.Add(item);
						}
					}
				}
			} else {
				if (selectFlag) {
					BetterListViewItem item = element as BetterListViewItem;
					if (item != null) {
						itemSet.Add(item);
					}
					// A group expands to its items, in order, only when MultiSelect is on. In
					// single-select mode, selecting a group leaves the set empty.
					if (MultiSelect) {
						BetterListViewGroup group = element as BetterListViewGroup;
						if (group != null) {
							itemSet.AddRange(group.GetItemsInOrder(this));
						}
					}
				} else {
					if (addFlag) {
						itemSet.AddRange(snapshot.HitTestItemMap.Keys);
						BetterListViewItem item = element as BetterListViewItem;
						if (item != null) {
							itemSet.Add(item);
						}
						if (MultiSelect) {
							BetterListViewGroup group = element as BetterListViewGroup;
							if (group != null) {
								itemSet.AddRange(group.GetItemsInOrder(this));
							}
						}
					} else {
						if (removeFlag) {
							itemSet.AddRange(snapshot.HitTestItemMap.Keys);
							BetterListViewItem item = element as BetterListViewItem;
							if (item != null) {
								itemSet.Remove(item);
							}
							if (MultiSelect) {
								BetterListViewGroup group = element as BetterListViewGroup;
								if (group != null) {
									itemSet.RemoveRange(group.GetItemsInOrder(this));
								}
							}
						}
					}
				}
			}
			// The anchor moves only to items. Focusing or selecting a group keeps the previous
			// anchor.
			if (anchorFlag && element is BetterListViewItem) {
				anchor = element;
			}
			// Navigation is rebuilt only when the element differs from the focused one. A
			// keyboard-driven focus change turns on the focus rectangle.
			if (focusFlag) {
				if (!(object.ReferenceEquals(element, navigation.Element))) {
					if (element is BetterListViewItem) {
						navigation = new BetterListViewNavigationState((BetterListViewItem)element, 0);
					} else {
						navigation = new BetterListViewNavigationState((BetterListViewGroup)element);
					}
					if (mode == BetterListViewSelectionChangeMode.Keyboard) {
						FocusRectangleDisplayed = true;
					}
				}
			}
			if (clearSearchFlag) {
				this.ClearTypedSearch();
			}
			// A keyboard change in the selected items, compared by content with the current
			// selection, also shows the focus rectangle.
			if (!(itemSet.EqualsContent(new ComponentOwl.BetterListView.Collections.Set<BetterListViewItem>(snapshot.HitTestItemMap.Keys)))) {
				if (mode == BetterListViewSelectionChangeMode.Keyboard) {
					FocusRectangleDisplayed = true;
				}
			}
			// The group part of the snapshot is derived from the chosen items through
			// GetItemGroups.
			snapshot = new SelectionSnapshot(this.GetItemGroups(itemSet), itemSet, anchor);
		}
	}
}
