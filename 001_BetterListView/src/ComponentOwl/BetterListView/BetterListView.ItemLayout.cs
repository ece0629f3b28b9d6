/*
 * Computes the on-screen layout of the list's columns, groups and items, and answers geometry and
 * hit-test queries against it. RebuildLayout flattens Columns, Groups and Items into the read-only
 * columnHeaders, visibleGroups, visibleItems and selectableItems lists, and assigns display and
 * selection indices; it uses LayoutItemsRecursive, which adds child items only in Details view.
 * TryLayoutItems then places those lists through the current layout objects. After scrolling,
 * RefreshLayoutAndHover runs ResetLayoutCaches, which rebuilds the visible column, item and group
 * ranges, measures pending items in view and refreshes hit-test info. ContentOrigin and HitOffset
 * convert between client and layout coordinates, so each must stay the other's inverse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
	public partial class BetterListView
	{
		/// <summary>
		/// Uses the bounds stored for the item, with no offset added here. Icon, Label, ItemOnly
		/// and CheckBox read the first sub-item's entry, SubItemBounds[0], while Entire, Selection
		/// and ExpandButton come from the item-level bounds. An item without bounds gives
		/// Rectangle.Empty, and an enum value not listed throws ApplicationException.
		/// </summary>
		public Rectangle GetItemRect(int indexItem, BetterListViewItemBoundsPortion itemBoundsPortion)
		{
			// The emptiness check runs first, so an empty list reports that message and not a
			// range error from InRange(0, -1).
			Guard.Requires(Items.Count != 0, ResourceStrings.GetString(341));
			Guard.InRange<int>(indexItem, 0, Items.Count - 1, ResourceStrings.GetString(32217));

			BetterListViewItemBounds itemBounds = GetItemBounds(Items[indexItem]);
			if (itemBounds == null)
			{
				return Rectangle.Empty;
			}

			switch (itemBoundsPortion)
			{
				case BetterListViewItemBoundsPortion.Entire:
					return itemBounds.BoundsOuterExtended;
				case BetterListViewItemBoundsPortion.Icon:
					return itemBounds.SubItemBounds[0].BoundsImage;
				case BetterListViewItemBoundsPortion.Label:
					return itemBounds.SubItemBounds[0].BoundsText;
				case BetterListViewItemBoundsPortion.ItemOnly:
					return itemBounds.SubItemBounds[0].BoundsOuter;
				case BetterListViewItemBoundsPortion.Selection:
					return itemBounds.BoundsSelection;
				case BetterListViewItemBoundsPortion.ExpandButton:
					return itemBounds.BoundsExpandButton;
				case BetterListViewItemBoundsPortion.CheckBox:
					return itemBounds.SubItemBounds[0].BoundsCheckBox;
				default:
					throw new ApplicationException(string.Format(ResourceStrings.GetString(6777), itemBoundsPortion));
			}
		}

		/// <summary>
		/// Returns null while this control is updating or hiding items, when the sub-item has no
		/// owning list, or when no bounds exist for its index. A sub-item owned by another list
		/// view is forwarded to that control and answered from its layout.
		/// </summary>
		public BetterListViewSubItemBounds GetSubItemBounds(BetterListViewSubItem subItem)
		{
			Guard.NotNull(subItem, ResourceStrings.GetString(8223));

			// This check runs before forwarding, so a forwarded call succeeds only if both this
			// control and the owner are neither updating nor hiding items.
			if (IsUpdating || !ShowItems)
			{
				return null;
			}

			BetterListView listView = subItem.ListView;
			if (listView == null)
			{
				return null;
			}

			if (!ReferenceEquals(listView, this))
			{
				return listView.GetSubItemBounds(subItem);
			}

			BetterListViewItemBounds itemBounds = GetItemBounds(subItem.Item);
			// The bounds list is sized by GetSubItemCount in LayoutItemsRecursive, which can be
			// below the sub-item count. For example, 3 bounds for an item with 5 sub-items makes
			// sub-item 4 return null.
			if (itemBounds == null || subItem.Index >= itemBounds.SubItemBounds.Count)
			{
				return null;
			}

			return itemBounds.SubItemBounds[subItem.Index];
		}

		/// <summary>
		/// Guard errors cover the empty and out-of-range cases, while a sub-item that has no
		/// measured bounds yields Rectangle.Empty and not an exception.
		/// </summary>
		public Rectangle GetSubItemRect(int indexItem, int indexColumn)
		{
			Guard.Requires(Items.Count != 0, ResourceStrings.GetString(341));
			Guard.InRange<int>(indexItem, 0, Items.Count - 1, ResourceStrings.GetString(32217));
			Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(432));
			Guard.InRange<int>(indexColumn, 0, Columns.Count - 1, ResourceStrings.GetString(32242));

			// A column past the item's last sub-item has no sub-item, and so no bounds.
			if (indexColumn >= Items[indexItem].SubItems.Count)
			{
				return Rectangle.Empty;
			}

			BetterListViewSubItemBounds subItemBounds = GetSubItemBounds(Items[indexItem].SubItems[indexColumn]);
			if (subItemBounds == null)
			{
				return Rectangle.Empty;
			}

			return subItemBounds.BoundsOuter;
		}

		/// <summary>
		/// Shifts the client point into layout space with HitOffset. It then searches either every
		/// candidate item (FindNearestItem, when searchAll is set) or only the current visible
		/// range (FindItem). Selectable mode searches selectableItems and indexes them by selection
		/// index, while the other mode uses visibleItems. Once an item is found, hitPart always
		/// holds Other, plus flags for where the point sits inside that item's rectangle.
		/// </summary>
		private void HitTestItem(Point point, bool selectableOnly, bool searchAll, out BetterListViewItem item, out BetterListViewHitPart hitPart)
		{
			// Each search is gated by the same range it is given below: visibleSelectableItemRange for
			// selectable items and visibleItemRange for the rest.
			if (!ShowItems || (selectableOnly && visibleSelectableItemRange.IsEmpty) || (!selectableOnly && visibleItemRange.IsEmpty))
			{
				item = null;
				hitPart = BetterListViewHitPart.Undefined;
				return;
			}

			Rectangle boundsContent = BoundsContent;
			if (!boundsContent.Contains(point))
			{
				item = null;
				hitPart = BetterListViewHitPart.Undefined;
				return;
			}

			BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
			Point hitOffset = HitOffset;
			// The stored item bounds are in layout space, so the point must be moved into that
			// space before FindItem or FindNearestItem compares against them.
			Point layoutPoint = new Point(point.X + hitOffset.X, point.Y + hitOffset.Y);

			BetterListViewItem foundItem;
			if (selectableOnly)
			{
				if (searchAll)
				{
					foundItem = layoutItems.FindNearestItem(selectableItems, layoutPoint, true);
				}
				else
				{
					foundItem = layoutItems.FindItem(selectableItems, layoutPoint, visibleSelectableItemRange.First, visibleSelectableItemRange.Last, true);
				}
			}
			else if (searchAll)
			{
				foundItem = layoutItems.FindNearestItem(visibleItems, layoutPoint, true);
			}
			else
			{
				foundItem = layoutItems.FindItem(visibleItems, layoutPoint, visibleItemRange.First, visibleItemRange.Last, true);
			}

			if (foundItem == null)
			{
				item = null;
				hitPart = BetterListViewHitPart.Undefined;
				return;
			}

			item = foundItem;

			BetterListViewItemBounds itemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)foundItem).LayoutBounds;
			Point contentOrigin = ContentOrigin;
			// Moves the item rectangle back to client space with ContentOrigin, the inverse of
			// HitOffset, so it is compared with the original client point.
			Rectangle bounds = new Rectangle(
				itemBounds.BoundsOuterExtended.X + contentOrigin.X,
				itemBounds.BoundsOuterExtended.Y + contentOrigin.Y,
				itemBounds.BoundsOuterExtended.Width,
				itemBounds.BoundsOuterExtended.Height);

			hitPart = BetterListViewHitPart.Other;

			// A top of 100 and a height of 20 give a bottom of 120 and a midpoint of (100+120)>>1
			// = 110. Y 110 adds Bottom, and Y 109 does not.
			if (point.Y >= (bounds.Top + bounds.Bottom) >> 1)
			{
				hitPart |= BetterListViewHitPart.Bottom;
			}

			if (point.X >= (bounds.Left + bounds.Right) >> 1)
			{
				hitPart |= BetterListViewHitPart.Right;
			}

			// With a height of 20, integer division gives 20/3 = 6 and 40/3 = 13. With a top of
			// 100, only Y 106 to 112 adds VCenter.
			if (point.Y >= bounds.Top + bounds.Height / 3 && point.Y < bounds.Top + bounds.Height * 2 / 3)
			{
				hitPart |= BetterListViewHitPart.VCenter;
			}

			if (point.X >= bounds.Left + bounds.Width / 3 && point.X < bounds.Left + bounds.Width * 2 / 3)
			{
				hitPart |= BetterListViewHitPart.HCenter;
			}
		}

		/// <summary>
		/// Columns are placed first. When groups are shown and any exist, PlaceGroups lays out the
		/// items as well and the method returns early. Otherwise items are placed directly under
		/// the single group.
		/// </summary>
		private bool TryLayoutItems()
		{
			// Returns false only when columnLayoutSettings.IsEmpty is set. An empty list still counts as
			// laid out.
			if (columnLayoutSettings.IsEmpty)
			{
				return false;
			}

			if (columnHeaders.Count != 0)
			{
				// This must precede group and item placement, because both receive the first
				// column's LayoutBounds.
				layoutsDetailsColumns.PlaceColumns(columnHeaders, 0, columnHeaders.Count - 1);
			}

			if (ShowGroups && visibleGroups.Count != 0)
			{
				BetterListViewLayoutGroups layoutGroups = CurrentLayoutGroups;
				layoutGroups.PlaceGroups(
					visibleGroups,
					visibleItems,
					columnHeaders.Count != 0 ? (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)columnHeaders[0]).LayoutBounds : null,
					columnLayoutSettings.SizeMaximumContent,
					CurrentLayoutItems);

				return true;
			}

			if (visibleItems.Count == 0)
			{
				return true;
			}

			((IBetterListViewLayoutElementDisplayable)visibleGroups[0]).LayoutBounds.Reset();

			BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
			// Places the whole range 0..Count-1, passing the first column's bounds, or null when
			// there are no columns.
			layoutItems.PlaceItems(
				visibleItems,
				columnHeaders.Count != 0 ? (BetterListViewColumnHeaderBounds)((IBetterListViewLayoutElementDisplayable)columnHeaders[0]).LayoutBounds : null,
				0,
				visibleItems.Count - 1,
				columnLayoutSettings.SizeMaximumContent,
				Size.Empty);

			return true;
		}

		/// <summary>
		/// Height is capped at the client height, and width excludes a visible vertical scrollbar.
		/// For example, a 300x200 client at (2,2), a header 24 high and a 17-wide scrollbar give
		/// (2,2,283,24).
		/// </summary>
		internal Rectangle HeaderBounds
		{
			get
			{
				if (!ColumnsVisible || columnHeaders.Count == 0)
				{
					return Rectangle.Empty;
				}

				Rectangle clientRectangle = ClientRectangleInner;
				int height = Math.Min(clientRectangle.Height, ((IBetterListViewLayoutElementDisplayable)columnHeaders[0]).LayoutBounds.BoundsOuter.Height);
				int width = VScrollBarVisible ? clientRectangle.Width - VScrollBar.Width : clientRectangle.Width;

				return new Rectangle(clientRectangle.Left, clientRectangle.Top, width, height);
			}
		}

		/// <summary>
		/// RebuildLayout assigns new collections rather than altering these, so a reference kept
		/// across a rebuild still shows the earlier layout.
		/// </summary>
		internal ReadOnlyCollection<BetterListViewColumnHeader> ColumnHeadersView
		{
			get
			{
				return columnHeaders;
			}
		}

		internal ReadOnlyCollection<BetterListViewGroup> GroupsView
		{
			get
			{
				return visibleGroups;
			}
		}

		internal ReadOnlyCollection<BetterListViewItem> ItemsView
		{
			get
			{
				return visibleItems;
			}
		}

		/// <summary>
		/// Adds horizontal scroll only for vertical orientation, and adds neither vertical scroll
		/// nor header height, unlike ContentOrigin. ResetLayoutCaches passes it when finding
		/// visible columns. Scroll X 30 with client left 2 and top 2 gives (-28,2).
		/// </summary>
		internal Point ContentOffset
		{
			get
			{
				Rectangle clientRectangle = ClientRectangleInner;
				int offsetX = CurrentLayoutItems.OrientationVertical ? -ScrollOffset.X : 0;

				return new Point(offsetX + clientRectangle.Left, clientRectangle.Top);
			}
		}

		/// <summary>
		/// Only the horizontal position is carried, and Y is always 0.
		/// </summary>
		internal Point ScrollOffset
		{
			get
			{
				return new Point(ScrollPositionHorizontal, 0);
			}
		}

		/// <summary>
		/// This is the negation of ContentOffset; the same example gives (28,-2).
		/// </summary>
		internal Point ViewportOffset
		{
			get
			{
				Rectangle clientRectangle = ClientRectangleInner;
				int offsetX = CurrentLayoutItems.OrientationVertical ? ScrollOffset.X : 0;

				return new Point(offsetX - clientRectangle.Left, -clientRectangle.Top);
			}
		}

		/// <summary>
		/// Maps layout coordinates to client coordinates. Scroll (10,0), client origin (0,0) and a
		/// header 20 high give (-10,20), so an item at layout (0,0) is drawn at client (-10,20),
		/// below the header.
		/// </summary>
		internal Point ContentOrigin
		{
			get
			{
				Point scrollPoint = ScrollPoint;
				Rectangle clientRectangle = ClientRectangleInner;

				// The Y term adds columnDisplayState.Height. Any change here needs the opposite change
				// in HitOffset.
				return new Point(-scrollPoint.X + clientRectangle.Left, columnDisplayState.Height - scrollPoint.Y + clientRectangle.Top);
			}
		}

		internal Point ScrollPoint
		{
			get
			{
				return ScrollPosition;
			}
		}

		internal Point HitOffset
		{
			get
			{
				Point scrollPoint = ScrollPoint;
				Rectangle clientRectangle = ClientRectangleInner;

				// Must stay the negation of ContentOrigin. For example, scroll (0,40), client left
				// 2 and top 2, and columnDisplayState.Height 24 give (-2,14), so client point (50,30)
				// maps to layout (48,44).
				return new Point(scrollPoint.X - clientRectangle.Left, -columnDisplayState.Height + scrollPoint.Y - clientRectangle.Top);
			}
		}

		/// <summary>
		/// Returns Empty when groups are hidden, and otherwise only the left and top of the group
		/// layout padding. ResetLayoutCaches passes this value to MeasureItem.
		/// </summary>
		private Size GroupPaddingSize
		{
			get
			{
				if (!ShowGroups)
				{
					return Size.Empty;
				}

				BetterListViewLayoutGroups layoutGroups = CurrentLayoutGroups;

				return new Size(layoutGroups.LayoutPadding.Left, layoutGroups.LayoutPadding.Top);
			}
		}

		/// <summary>
		/// isThumbTracking is set while the thumb is dragged and cleared by any other scroll type.
		/// Without smooth scrolling, EndScroll performs the single refresh that was skipped during
		/// the drag.
		/// </summary>
		protected override void OnScrollBarScroll(object sender, ScrollEventArgs e)
		{
			if (e.Type == ScrollEventType.EndScroll)
			{
				isThumbTracking = false;

				if (!SmoothScroll)
				{
					RefreshLayoutAndHover();
				}
			}
			else
			{
				isThumbTracking = e.Type == ScrollEventType.ThumbTrack;
			}

			base.OnScrollBarScroll(sender, e);
		}

		/// <summary>
		/// With smooth scrolling every value change refreshes. Otherwise changes during a thumb
		/// drag are skipped, leaving EndScroll to refresh once.
		/// </summary>
		protected override void OnScrollBarValueChanged(object sender, EventArgs e)
		{
			if (SmoothScroll || !isThumbTracking)
			{
				RefreshLayoutAndHover();
			}

			base.OnScrollBarValueChanged(sender, e);
		}

		/// <summary>
		/// Visible ranges are rebuilt first, so that ending a label edit, the drag selection and
		/// the hit test all use the new scroll position.
		/// </summary>
		private void RefreshLayoutAndHover()
		{
			ResetLayoutCaches();

			InteractionState interactionState = InteractionState;

			if (interactionState.State == BetterListViewState.LabelEdit)
			{
				// The try/finally guarantees EndUpdate runs even when EndLabelEdit throws, so the
				// update nesting stays balanced.
				try
				{
					BeginUpdate();
					EndLabelEdit(true);
				}
				finally
				{
					EndUpdate(true);
				}
			}
			else if (InteractionState.State == BetterListViewState.ItemSelection)
			{
				SelectionSnapshot selectionSnapshot = SelectionSnapshot;
				// Reapplies the drag selection from the current mouse position, so the selected
				// span follows content that scrolls under a mouse that has not moved.
				ApplyDragSelection(InteractionState.DragSelectionInfo, PointToClient(Control.MousePosition), ref selectionSnapshot);
				ApplySelectionSnapshot(selectionSnapshot, BetterListViewSelectionChangeMode.MouseDragSelection);
			}

			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
			// ResetLayoutCaches already hit-tested, but the label-edit and selection steps above
			// can change state, so the test runs again.
			SetHitTestInfo(HitTest());
			RefreshView();
		}

		/// <summary>
		/// Handles columns, items and groups in turn. For each, it clamps the previous visible
		/// range into the current count as a seed, and the layout object's GetVisibleRange supplies
		/// the real range. For items it also measures those still pending and moves them to
		/// Display, and rebuilds visibleSelectableItemRange. The lists and layouts from
		/// RebuildLayout and TryLayoutItems must already be in place.
		/// </summary>
		private void ResetLayoutCaches()
		{
			if (columnHeaders.Count != 0)
			{
				int firstColumn;
				int lastColumn;

				// With no previous range, the search is seeded from index 0.
				if (visibleColumnRange.IsEmpty)
				{
					firstColumn = 0;
					lastColumn = 0;
				}
				else
				{
					// Clamps the previous range into the current column count. An inverted result
					// collapses to its middle, so 6..2 becomes 4..4. The range is only a seed, and
					// layoutsDetailsColumns.GetVisibleRange's result replaces it.
					firstColumn = Math.Min(Math.Max(visibleColumnRange.First, 0), columnHeaders.Count - 1);
					lastColumn = Math.Min(Math.Max(visibleColumnRange.Last, 0), columnHeaders.Count - 1);

					if (firstColumn > lastColumn)
					{
						int middle = (firstColumn + lastColumn) >> 1;
						firstColumn = middle;
						lastColumn = middle;
					}

					visibleColumnRange = new VisibleRange(firstColumn, lastColumn);
				}

				visibleColumnRange = layoutsDetailsColumns.GetVisibleRange(columnHeaders, HeaderBounds, ContentOffset, firstColumn, lastColumn);
			}
			else
			{
				visibleColumnRange = VisibleRange.Empty;
			}

			// Items are handled only when itemLayoutResult is non-empty. Otherwise both item
			// ranges become Empty and nothing is measured.
			if (!itemLayoutResult.IsEmpty && visibleItems.Count != 0)
			{
				int firstItem;
				int lastItem;

				if (visibleItemRange.IsEmpty)
				{
					firstItem = 0;
					lastItem = 0;
				}
				else
				{
					firstItem = Math.Min(Math.Max(visibleItemRange.First, 0), visibleItems.Count - 1);
					lastItem = Math.Min(Math.Max(visibleItemRange.Last, 0), visibleItems.Count - 1);

					// Items in the clamped old range are marked visible. This loop runs before the
					// collapse below, so an inverted range marks nothing. An old range of 6..9
					// with 4 items clamps to 3..3 and marks item 3.
					for (int index = firstItem; index <= lastItem; index++)
					{
						((IBetterListViewStateElement)visibleItems[index]).ChangeState(ElementStateChange.MarkVisible);
					}

					if (firstItem > lastItem)
					{
						int middle = (firstItem + lastItem) >> 1;
						firstItem = middle;
						lastItem = middle;
					}
				}

				visibleItemRange = new VisibleRange(firstItem, lastItem);

				BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
				visibleItemRange = layoutItems.GetVisibleRange(visibleItems, BoundsContent, ContentOrigin, firstItem, lastItem);

				if (!visibleItemRange.IsEmpty)
				{
					Graphics graphics = CachedGraphics;
					ImageList imageList = ImageListCurrent;
					// The extreme start values let the first selectable item set both bounds. The
					// range spans from the lowest to the highest selection index in view, so
					// indices 7, none and 8 give 7..8; with no selectable item it stays Empty.
					int minSelectionIndex = int.MaxValue;
					int maxSelectionIndex = int.MinValue;
					bool hasSelectable = false;

					for (int index = visibleItemRange.First; index <= visibleItemRange.Last; index++)
					{
						BetterListViewItem item = visibleItems[index];

						// Only items in state MeasurePending are measured. The state check below then sees
						// whatever state the measuring left.
						if (((IBetterListViewStateElement)item).State == ElementState.MeasurePending)
						{
							bool checkBoxVisible = item.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide;

							// With CheckBoxesAlign set, the first checkbox argument is true even
							// for an item whose checkbox is hidden, while the second checkbox
							// argument stays false for it.
							layoutItems.MeasureItem(
								item,
								graphics,
								imageList,
								columnHeaders,
								FullRowSelect,
								this.hasChildItems && ShowHiddenItems,
								ShowHiddenItems && item.IsExpanded && item.ChildItems.Count != 0,
								CheckBoxesVisible && (CheckBoxesAlign || checkBoxVisible),
								CheckBoxesVisible && checkBoxVisible,
								GroupPaddingSize,
								itemLayoutResult,
								checkedIndices);

							((IBetterListViewStateElement)item).ChangeState(ElementStateChange.ContentMeasured);
						}

						if (((IBetterListViewStateElement)item).State == ElementState.ContentMeasured)
						{
							((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Display);
						}

						if (item.IsSelectable)
						{
							int selectionIndex = ((IBetterListViewLayoutElementSelectable)item).SelectionIndex;
							minSelectionIndex = Math.Min(minSelectionIndex, selectionIndex);
							maxSelectionIndex = Math.Max(maxSelectionIndex, selectionIndex);
							hasSelectable = true;
						}
					}

					visibleSelectableItemRange = hasSelectable ? new VisibleRange(minSelectionIndex, maxSelectionIndex) : VisibleRange.Empty;
				}
				else
				{
					visibleSelectableItemRange = VisibleRange.Empty;
				}
			}
			else
			{
				visibleItemRange = VisibleRange.Empty;
				visibleSelectableItemRange = VisibleRange.Empty;
			}

			// Groups are seeded the same way as items, but they are never measured here. Only
			// groups already in ContentMeasured move to Display.
			if (visibleGroups.Count != 0)
			{
				int firstGroup;
				int lastGroup;

				if (visibleGroupRange.IsEmpty)
				{
					firstGroup = 0;
					lastGroup = 0;
				}
				else
				{
					firstGroup = Math.Min(Math.Max(visibleGroupRange.First, 0), visibleGroups.Count - 1);
					lastGroup = Math.Min(Math.Max(visibleGroupRange.Last, 0), visibleGroups.Count - 1);

					for (int index = firstGroup; index <= lastGroup; index++)
					{
						((IBetterListViewStateElement)visibleGroups[index]).ChangeState(ElementStateChange.MarkVisible);
					}

					if (firstGroup > lastGroup)
					{
						int middle = (firstGroup + lastGroup) >> 1;
						firstGroup = middle;
						lastGroup = middle;
					}
				}

				visibleGroupRange = new VisibleRange(firstGroup, lastGroup);
				visibleGroupRange = CurrentLayoutGroups.GetVisibleRange(visibleGroups, BoundsContent, ContentOrigin, firstGroup, lastGroup);

				if (!visibleGroupRange.IsEmpty)
				{
					for (int index = visibleGroupRange.First; index <= visibleGroupRange.Last; index++)
					{
						BetterListViewGroup group = visibleGroups[index];

						if (((IBetterListViewStateElement)group).State == ElementState.ContentMeasured)
						{
							((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Display);
						}
					}
				}
			}
			else
			{
				visibleGroupRange = VisibleRange.Empty;
			}

			// The cached collections are dropped, so no cache built from the old ranges outlives
			// them.
			cachedColumns = null;
			cachedGroups = null;
			cachedItems = null;

			// Runs after all ranges are rebuilt, because HitTestItem reads visibleItemRange and
			// visibleSelectableItemRange.
			SetHitTestInfo(HitTest());
		}

		/// <summary>
		/// Deactivates every column, item and group, then reactivates only those placed into the
		/// new lists, giving them DisplayIndex and SelectionIndex in order. With ShowGroups the
		/// default group is considered first, then Groups in their own order. The item ranges,
		/// columnDisplayState and contentExtent are reset here. Placement is left to TryLayoutItems
		/// and visible ranges to ResetLayoutCaches.
		/// </summary>
		private void RebuildLayout()
		{
			List<BetterListViewColumnHeader> columns = new List<BetterListViewColumnHeader>();

			// When columns are hidden, columnHeaders ends up empty, so LayoutItemsRecursive works
			// with a column count of 0.
			if (ColumnsVisible)
			{
				foreach (BetterListViewColumnHeader column in Columns)
				{
					((IBetterListViewLayoutElementDisplayable)column).DisplayIndex = column.Index;
					((IBetterListViewStateElement)column).ChangeState(ElementStateChange.Activate);
					columns.Add(column);
				}
			}
			else
			{
				foreach (BetterListViewColumnHeader column in Columns)
				{
					((IBetterListViewStateElement)column).ChangeState(ElementStateChange.Deactivate);
				}
			}

			columnHeaders = new ReadOnlyCollection<BetterListViewColumnHeader>(columns);
			columnDisplayState = BetterListViewColumnState.Empty;

			List<BetterListViewGroup> layoutGroups = new List<BetterListViewGroup>();
			List<BetterListViewItem> layoutItems = new List<BetterListViewItem>();
			List<BetterListViewItem> layoutSelectableItems = new List<BetterListViewItem>();
			int itemIndex = 0;
			int selectionIndex = 0;
			bool hasChildItems = false;

			visibleItemRange = VisibleRange.Empty;
			visibleSelectableItemRange = VisibleRange.Empty;

			if (Items.Count != 0)
			{
				foreach (BetterListViewItem item in this)
				{
					((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Deactivate);
				}
			}

			if (Groups.Count != 0)
			{
				((IBetterListViewStateElement)defaultGroup).ChangeState(ElementStateChange.Deactivate);

				foreach (BetterListViewGroup group in Groups)
				{
					((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Deactivate);
				}
			}

			if (ShowGroups)
			{
				Dictionary<BetterListViewGroup, ReadOnlyCollection<BetterListViewItem>> groupItems = new Dictionary<BetterListViewGroup, ReadOnlyCollection<BetterListViewItem>>();

				// The default group is kept only when it holds an item in layout; ShowEmptyGroups
				// does not apply to it.
				ReadOnlyCollection<BetterListViewItem> itemsOfGroup = defaultGroup.GetItemsInOrder(this);
				int visibleCount = 0;

				foreach (BetterListViewItem item in itemsOfGroup)
				{
					if (item.IsInLayout)
					{
						visibleCount++;
					}
				}

				if (visibleCount != 0)
				{
					groupItems.Add(defaultGroup, itemsOfGroup);
				}

				foreach (BetterListViewGroup group in Groups)
				{
					itemsOfGroup = group.GetItemsInOrder(this);
					visibleCount = 0;

					foreach (BetterListViewItem item in itemsOfGroup)
					{
						if (item.IsInLayout)
						{
							visibleCount++;
						}
					}

					if (visibleCount != 0 || ShowEmptyGroups)
					{
						groupItems.Add(group, itemsOfGroup);
					}
				}

				int groupIndex = 0;

				foreach (KeyValuePair<BetterListViewGroup, ReadOnlyCollection<BetterListViewItem>> pair in groupItems)
				{
					BetterListViewGroup group = pair.Key;
					ReadOnlyCollection<BetterListViewItem> groupContent = pair.Value;

					((IBetterListViewLayoutElementDisplayable)group).DisplayIndex = groupIndex;
					((IBetterListViewLayoutElementSelectable)group).SelectionIndex = groupIndex;
					((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Activate);
					layoutGroups.Add(group);

					// Copies of the counters let the group's span come from the difference. For
					// example, itemIndex 5 before and 8 after gives FirstLayoutIndex 5 and
					// LastLayoutIndex 7. Collapsed or empty groups get -1 for all four indices.
					if (group.IsExpanded && groupContent.Count != 0)
					{
						int nextItemIndex = itemIndex;
						int nextSelectionIndex = selectionIndex;

						LayoutItemsRecursive(group, groupContent, View == BetterListViewView.Details, true, ref layoutItems, ref layoutSelectableItems, ref nextItemIndex, ref nextSelectionIndex, ref hasChildItems);

						// A group with content can still add nothing when LayoutItemsRecursive
						// skips all its items, and then it gets -1.
						if (itemIndex != nextItemIndex)
						{
							group.FirstLayoutIndex = itemIndex;
							group.LastLayoutIndex = nextItemIndex - 1;
						}
						else
						{
							group.FirstLayoutIndex = -1;
							group.LastLayoutIndex = -1;
						}

						if (selectionIndex != nextSelectionIndex)
						{
							group.FirstSelectionIndex = selectionIndex;
							group.LastSelectionIndex = nextSelectionIndex - 1;
						}
						else
						{
							group.FirstSelectionIndex = -1;
							group.LastSelectionIndex = -1;
						}

						itemIndex = nextItemIndex;
						selectionIndex = nextSelectionIndex;
					}
					else
					{
						group.FirstLayoutIndex = -1;
						group.LastLayoutIndex = -1;
						group.FirstSelectionIndex = -1;
						group.LastSelectionIndex = -1;
					}

					groupIndex++;
				}
			}
			else if (Items.Count != 0)
			{
				((IBetterListViewLayoutElementDisplayable)defaultGroup).DisplayIndex = 0;
				((IBetterListViewLayoutElementSelectable)defaultGroup).SelectionIndex = 0;
				((IBetterListViewStateElement)defaultGroup).ChangeState(ElementStateChange.Activate);
				layoutGroups.Add(defaultGroup);

				LayoutItemsRecursive(defaultGroup, Items, View == BetterListViewView.Details, true, ref layoutItems, ref layoutSelectableItems, ref itemIndex, ref selectionIndex, ref hasChildItems);

				// If no item was placed, LastLayoutIndex becomes -1 while FirstLayoutIndex stays
				// 0.
				defaultGroup.FirstLayoutIndex = 0;
				defaultGroup.LastLayoutIndex = layoutItems.Count - 1;
				defaultGroup.FirstSelectionIndex = 0;
				defaultGroup.LastSelectionIndex = layoutSelectableItems.Count - 1;
			}

			visibleGroups = new ReadOnlyCollection<BetterListViewGroup>(layoutGroups);
			visibleItems = new ReadOnlyCollection<BetterListViewItem>(layoutItems);
			selectableItems = new ReadOnlyCollection<BetterListViewItem>(layoutSelectableItems);
			contentExtent = BetterListViewColumnState.Empty;

			// hasChildItems feeds the measurement in ResetLayoutCaches, so when it flips,
			// every item is marked in Details view to be measured again.
			if (this.hasChildItems != hasChildItems)
			{
				this.hasChildItems = hasChildItems;

				if (View == BetterListViewView.Details)
				{
					foreach (BetterListViewItem item in this)
					{
						((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
					}
				}
			}
		}

		/// <summary>
		/// Works depth-first, adding each parent before its children to the shared lists and
		/// advancing the shared counters through ref. Items are skipped when they are not
		/// IsInLayout, when they resolve to a different group, or when their own group belongs to
		/// another list. Children are visited only in Details view and only under expanded items.
		/// </summary>
		private void LayoutItemsRecursive(BetterListViewGroup group, IEnumerable<BetterListViewItem> items, bool detailsView, bool selectable, ref List<BetterListViewItem> layoutItems, ref List<BetterListViewItem> layoutSelectableItems, ref int itemIndex, ref int selectionIndex, ref bool hasChildItems)
		{
			BetterListViewLayoutItems currentLayoutItems = CurrentLayoutItems;
			int columnCount = columnHeaders.Count;

			foreach (BetterListViewItem item in items)
			{
				if (!item.IsInLayout)
				{
					continue;
				}

				IBetterListViewLayoutElementDisplayable displayable = item;
				IBetterListViewLayoutElementSelectable selectableElement = item;
				IBetterListViewStateElement stateElement = item;

				BetterListViewGroup resolvedGroup = ResolveItemGroup(item, false);
				BetterListViewGroup ownGroup = item.Group;

				if (!ReferenceEquals(resolvedGroup, group) || (ownGroup != null && !ReferenceEquals(ownGroup.ListView, this)))
				{
					continue;
				}

				// A new bounds object is made only when the sub-item count changes; otherwise the
				// existing bounds are kept. A count of 3 against 2 stored entries creates new
				// bounds for 3.
				int subItemCount = currentLayoutItems.GetSubItemCount(item, columnCount);

				if (((BetterListViewItemBounds)displayable.LayoutBounds).SubItemBounds.Count != subItemCount)
				{
					displayable.LayoutBounds = new BetterListViewItemBounds(subItemCount);
				}

				displayable.DisplayIndex = itemIndex++;
				stateElement.ChangeState(ElementStateChange.Activate);
				layoutItems.Add(item);

				if (selectable && item.IsSelectable)
				{
					selectableElement.SelectionIndex = selectionIndex++;
					layoutSelectableItems.Add(item);
				}
				else
				{
					selectableElement.SelectionIndex = -1;
				}

				if (item.ChildItems.Count == 0 || !detailsView)
				{
					continue;
				}

				// Set before the IsExpanded check, so an item with children counts even when those
				// children are not laid out.
				hasChildItems = true;

				if (item.IsExpanded)
				{
					// A child is selectable only when every ancestor was selectable and this
					// item's ChildItemsSelectable holds.
					LayoutItemsRecursive(group, item.ChildItems, true, selectable && item.ChildItemsSelectable, ref layoutItems, ref layoutSelectableItems, ref itemIndex, ref selectionIndex, ref hasChildItems);
				}
			}
		}

		public override void ResetCursor()
		{
			// Applies CursorKind.Default in place of the base cursor reset.
			ApplyCursor(CursorKind.Default);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			// Hit-test info is recomputed on entry, so hover state matches the pointer before any
			// mouse move.
			SetHitTestInfo(HitTest());
			RefreshView();

			base.OnMouseEnter(e);
		}

		protected override void OnMouseHover(EventArgs e)
		{
			// Reads the stored result of the last hit test rather than testing again. The item
			// hover event fires only when its Locations include the Item flag.
			BetterListViewHitTestInfo hitTestInfo = HitTestResult;

			if ((hitTestInfo.Locations & BetterListViewHitTestLocations.Item) == BetterListViewHitTestLocations.Item)
			{
				OnItemMouseHover(new BetterListViewItemMouseHoverEventArgs(hitTestInfo.ItemDisplay));
			}

			base.OnMouseHover(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Nothing is reset while the control is updating, but the base handler is called
			// either way.
			if (!IsUpdating)
			{
				SetInteractionState(InteractionState);
				SetHitTestInfo(BetterListViewHitTestInfo.Empty);
				ClearToolTip();
				RefreshView();
			}

			base.OnMouseLeave(e);
		}
	}
}
