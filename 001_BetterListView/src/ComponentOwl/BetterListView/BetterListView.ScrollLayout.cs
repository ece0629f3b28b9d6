/*
 * Computes how the list's content fits the client area and configures the scroll bars to match. It
 * also sizes columns to their content, finds on-screen bounds for a sub-item and ends label
 * editing in response to editor events. UpdateScrollVisibility decides scroll bar visibility and
 * stores the usable content size in columnLayoutSettings. ApplyScrollLayout reads that field to
 * lay out groups or items, record contentExtent and set each visible bar's range and value, so it
 * depends on columnLayoutSettings being current. OnResize reruns invalidation and layout whenever
 * the inner client area is non-empty, and InitializeLayouts builds the per-view layout tables that
 * the other methods look up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;

namespace ComponentOwl.BetterListView
{
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>, IEnumerable
	{
		#region Methods
		/// <summary>
		/// Returns the sub-item's text and cell rectangles in control coordinates, or false with
		/// empty rectangles when the sub-item cannot be shown. Label editing ends on failure: with
		/// false when the sub-item has no item, and with true when the item is inactive or outside
		/// the visible range.
		/// </summary>
		private bool TryGetSubItemBounds(BetterListViewSubItem subItem, out Rectangle boundsText, out Rectangle boundsCell)
		{
			#region Preconditions
			if (subItem.Item == null)
			{
				EndLabelEdit(false);
				boundsText = Rectangle.Empty;
				boundsCell = Rectangle.Empty;
				return false;
			}

			BetterListViewItem item = subItem.Item;
			// The item must be active and its DisplayIndex must fall within visibleItemRange, with
			// both ends inclusive.
			if (!((IBetterListViewStateElement)item).IsActive || ((IBetterListViewLayoutElementDisplayable)item).DisplayIndex < visibleItemRange.First || ((IBetterListViewLayoutElementDisplayable)item).DisplayIndex > visibleItemRange.Last)
			{
				EndLabelEdit(true);
				boundsText = Rectangle.Empty;
				boundsCell = Rectangle.Empty;
				return false;
			}
			#endregion Preconditions

			Point displayOffset = ContentOrigin;
			// The cast requires the item's layout bounds to be BetterListViewItemBounds, and
			// subItem.Index must be a valid index into its SubItemBounds. Those stored bounds are
			// relative to the content, so ContentOrigin is added to both rectangles; for example,
			// text at (10,20) with origin (5,30) becomes (15,50).
			BetterListViewSubItemBounds subItemBounds = ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).SubItemBounds[subItem.Index];
			boundsText = new Rectangle(subItemBounds.BoundsText.Left + displayOffset.X, subItemBounds.BoundsText.Top + displayOffset.Y, subItemBounds.BoundsText.Width, subItemBounds.BoundsText.Height);
			boundsCell = new Rectangle(subItemBounds.BoundsCell.Left + displayOffset.X, subItemBounds.BoundsCell.Top + displayOffset.Y, subItemBounds.BoundsCell.Width, subItemBounds.BoundsCell.Height);
			return true;
		}

		private void OnEditorLeave(object sender, EventArgs e)
		{
			EndLabelEdit(false);
		}

		/// <summary>
		/// Unlike OnEditorLeave, this handler ends editing only while the control is still in the
		/// LabelEdit state.
		/// </summary>
		private void OnEditorLostFocus(object sender, EventArgs e)
		{
			if (InteractionState.State == BetterListViewState.LabelEdit)
			{
				EndLabelEdit(false);
			}
		}

		/// <summary>
		/// Accept and cancel both pass true as the first argument and differ only in the second.
		/// </summary>
		private void OnEditorRequestAccept(object sender, EventArgs e)
		{
			EndLabelEditCore(true, true);
		}

		private void OnEditorRequestCancel(object sender, EventArgs e)
		{
			EndLabelEditCore(true, false);
		}

		private void ApplyScrollLayout()
		{
			Size contentSize = BoundsContent.Size;

			Size maximumContentSize;
			BetterListViewColumnState itemsSize;
			int maximumContentWidth;
			int maximumContentHeight;
			Rectangle clientBounds;
			int hScrollBarValue;
			int hClientWidth;
			int vScrollBarValue;
			int vClientHeight;
			switch (View)
			{
				case BetterListViewView.Details:
					// In Details view the width is the larger of the last column header's right
					// edge and the content width, so columns wider than the view widen the group
					// layout. For example, columns ending at 900 in a 600-wide area give 900.
					maximumContentSize = new Size(columnHeaders.Count != 0 ? Math.Max(((IBetterListViewLayoutElementDisplayable)columnHeaders[columnHeaders.Count - 1]).LayoutBounds.BoundsOuter.Right, contentSize.Width) : contentSize.Width, contentSize.Height);
					break;
				default:
					maximumContentSize = contentSize;
					break;
			}

			// Group measurements are skipped when either dimension is zero.
			if (maximumContentSize.Width > 0 && maximumContentSize.Height > 0)
			{
				CurrentLayoutGroups.UpdateGroups(visibleGroups, maximumContentSize, CachedGraphics, ImageListGroups, ShowGroupExpandButtons, ShowDefaultGroupHeader ? null : defaultGroup);
			}

			// Groups are laid out only when grouping is on and groups exist; otherwise the items
			// are laid out directly. Every branch needs non-empty columnLayoutSettings.
			if (ShowGroups && visibleGroups.Count != 0 && !columnLayoutSettings.IsEmpty)
			{
				contentExtent = CurrentLayoutGroups.LayoutGroups(visibleGroups, 0, visibleGroups.Count - 1, columnLayoutSettings.SizeMaximumContent);
			}
			else if (visibleItems.Count != 0 && !columnLayoutSettings.IsEmpty)
			{
				((IBetterListViewLayoutElementDisplayable)visibleGroups[0]).LayoutBounds.Reset();
				// In the ungrouped branch, visibleGroups must hold at least one group whenever
				// visibleItems is non-empty. Index 0 takes the items' size as its cache and
				// spacing bounds.
				itemsSize = CurrentLayoutItems.LayoutItems(visibleItems, 0, visibleItems.Count - 1, columnLayoutSettings.SizeMaximumContent);
				contentExtent = new BetterListViewColumnState(1, itemsSize.Width, itemsSize.Height);
				BetterListViewGroup ungrouped = visibleGroups[0];
				ungrouped.BoundsCache = itemsSize;
				((IBetterListViewLayoutElementDisplayable)ungrouped).LayoutBounds.BoundsSpacing = new Rectangle(0, 0, itemsSize.Width, itemsSize.Height);
			}
			else
			{
				contentExtent = BetterListViewColumnState.Empty;
			}
			#region Preconditions
			// contentExtent has already been updated at this point. Both bars are hidden here, and
			// the method returns before their ranges are touched.
			if ((columnHeaders.Count == 0 && visibleItems.Count == 0 && visibleGroups.Count == 0) || columnLayoutSettings.SizeMaximumContent.Width <= 0 || columnLayoutSettings.SizeMaximumContent.Height <= 0)
			{
				HScrollBarVisible = false;
				VScrollBarVisible = false;

				return;
			}
			#endregion Preconditions

			// Each value is how far content overflows the viewport, floored at zero and taken over
			// both the column headers and the content. For example, content 1200 high in a
			// 500-high viewport gives 700.
			maximumContentWidth = 0;
			maximumContentHeight = 0;

			if (columnHeaders.Count != 0)
			{
				maximumContentWidth = Math.Max(maximumContentWidth, columnDisplayState.Width - columnLayoutSettings.SizeMaximumContent.Width);
				maximumContentHeight = Math.Max(maximumContentHeight, columnDisplayState.Height - columnLayoutSettings.SizeMaximumContent.Height);
			}
			if (visibleGroups.Count != 0)
			{
				maximumContentWidth = Math.Max(maximumContentWidth, contentExtent.Width - columnLayoutSettings.SizeMaximumContent.Width);
				maximumContentHeight = Math.Max(maximumContentHeight, contentExtent.Height - columnLayoutSettings.SizeMaximumContent.Height);
			}
			try
			{
				BeginUpdate();
				clientBounds = ClientRectangleInner;
				if (HScrollBarVisible)
				{
					// The horizontal bar runs along the bottom edge and is shortened by the
					// vertical bar's width when both are shown, so the two bars do not overlap in
					// the corner.
					HScrollBar.Bounds = new Rectangle(clientBounds.Left, clientBounds.Bottom - HScrollBarHeight, (VScrollBarVisible ? (clientBounds.Width - VScrollBarWidth) : clientBounds.Width), HScrollBarHeight);
					hScrollBarValue = HScrollBar.Value;
					hClientWidth = columnLayoutSettings.SizeMaximumContent.Width;
					// The page width is reduced only if it is larger than the vertical bar's
					// width, which keeps it positive.
					if (VScrollBarVisible && hClientWidth > VScrollBarWidth)
					{
						hClientWidth -= VScrollBarWidth;
					}
					// Maximum is the overflow plus the page size minus one. With LargeChange equal
					// to the page, the highest reachable value, Maximum - LargeChange + 1, equals
					// the overflow; for example, overflow 700 with page 480 gives Maximum 1179 and
					// a top value of 700.
					HScrollBar.Maximum = maximumContentWidth + hClientWidth - 1;
					// The small step uses minimumItemSize height when the item layout is vertical in
					// both direction and orientation, and its width otherwise.
					HScrollBar.SmallChange = CurrentLayoutItems.DirectionVertical && CurrentLayoutItems.OrientationVertical ? minimumItemSize.Height : minimumItemSize.Width;
					HScrollBar.LargeChange = hClientWidth;
					// The previous value is kept but clamped into the new range. For example, an
					// old value of 900 becomes 300 when the overflow shrinks to 300.
					HScrollBar.Value = Math.Min(Math.Max(hScrollBarValue, HScrollBar.Minimum), HScrollBar.Maximum - HScrollBar.LargeChange + 1);
					OnHScrollPropertiesChanged(new BetterListViewScrollPropertiesChangedEventArgs(HScrollProperties));
				}
				if (VScrollBarVisible)
				{
					// The vertical bar is placed along the right edge with the same corner rule,
					// and its range and value are computed the same way as the horizontal bar's.
					VScrollBar.Bounds = new Rectangle(clientBounds.Right - VScrollBarWidth, clientBounds.Top, VScrollBarWidth, (HScrollBarVisible ? (clientBounds.Height - HScrollBarHeight) : clientBounds.Height));
					vScrollBarValue = VScrollBar.Value;
					vClientHeight = columnLayoutSettings.SizeMaximumContent.Height;
					if (HScrollBarVisible && vClientHeight > HScrollBarHeight)
					{
						vClientHeight -= HScrollBarHeight;
					}
					VScrollBar.Maximum = maximumContentHeight + vClientHeight - 1;
					// The small step is the item width only when the item layout is horizontal in
					// both direction and orientation.
					VScrollBar.SmallChange = !CurrentLayoutItems.DirectionVertical && !CurrentLayoutItems.OrientationVertical ? minimumItemSize.Width : minimumItemSize.Height;
					VScrollBar.LargeChange = vClientHeight;
					VScrollBar.Value = Math.Min(Math.Max(vScrollBarValue, VScrollBar.Minimum), VScrollBar.Maximum - VScrollBar.LargeChange + 1);
					OnVScrollPropertiesChanged(new BetterListViewScrollPropertiesChangedEventArgs(VScrollProperties));
				}
			}
			finally
			{
				// EndUpdate runs in finally, so the update nesting begun above is closed even if
				// setting a scroll bar property throws.
				EndUpdate(true);
			}
		}

		/// <summary>
		/// Starts from the inner client rectangle and removes the column header band from the top.
		/// It then removes room for each scroll bar whose mode is ShowAlways, or ShowIfNeeded with
		/// the matching exceeded flag set. For example, a 400x300 area with a 24 px header and two
		/// 17 px bars gives a rectangle at y+24 of size 383x259, with negatives clamped to zero.
		/// </summary>
		protected override Rectangle GetContentBounds(bool widthExceeded, bool heightExceeded)
		{
			Rectangle boundsContentInner = ClientRectangleInner;

			int x = boundsContentInner.Left;
			int y = boundsContentInner.Top;
			int width = boundsContentInner.Width;
			int height = boundsContentInner.Height;
			if (columnHeaders.Count != 0)
			{
				y += columnDisplayState.Height;
				height -= columnDisplayState.Height;
			}
			if (HScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowAlways || (HScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded && widthExceeded))
			{
				height -= HScrollBarHeight;
			}
			if (VScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowAlways || (VScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded && heightExceeded))
			{
				width -= VScrollBarWidth;
			}
			return new Rectangle(x, y, Math.Max(width, 0), Math.Max(height, 0));
		}

		protected override void OnResize(EventArgs eventArgs)
		{
			BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
			// The layout is refreshed only when graphics are cached, the inner area is non-empty
			// and an item layout exists. base.OnResize is called in every case.
			if (CachedGraphics != null && ClientSizeInner.Width > 0 && ClientSizeInner.Height > 0 && layoutItems != null)
			{
				try
				{
					BeginUpdate();

					// Focus is recorded here because the relayout below may lose it; it is
					// restored afterwards.
					bool wasFocused = Focused;

					//
					//	Calculate InvalidationInfo
					//
					BetterListViewInvalidationInfo invalidationInfo = layoutItems.InvalidationInfo;
					BetterListViewInvalidationInfo invalidationInfoGroups = CurrentLayoutGroups.GetInvalidationInfo(invalidationInfo);
					// The level is the higher of the item and group levels but at least Layout, so
					// a resize always triggers relayout. ScrollOnly is cleared from both flag
					// sets.
					BetterListViewInvalidationLevel level = (BetterListViewInvalidationLevel)Math.Max(Math.Max((int)invalidationInfo.Level, (int)invalidationInfoGroups.Level), (int)BetterListViewInvalidationLevel.Layout);
					BetterListViewInvalidationFlags flags = (invalidationInfo.Flags & ~BetterListViewInvalidationFlags.ScrollOnly) | (invalidationInfoGroups.Flags & ~BetterListViewInvalidationFlags.ScrollOnly);
					// At LayoutCache level or higher, the default group, every group and every
					// item are marked Modified so that their cached layout is recomputed.
					if (level >= BetterListViewInvalidationLevel.LayoutCache)
					{
						((IBetterListViewStateElement)defaultGroup).ChangeState(ElementStateChange.Modified);
						foreach (BetterListViewGroup group in Groups)
						{
							((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Modified);
						}
						foreach (BetterListViewItem item in this)
						{
							((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Modified);
						}
					}
					Invalidate(level, flags);
					//
					//	Calculate InvalidationInfo - END
					//
					ProcessInvalidation();
					// After processing, the pending invalidation level is reset to None while its
					// flags are kept.
					InvalidationInfo = new BetterListViewInvalidationInfo(BetterListViewInvalidationLevel.None, InvalidationInfo.Flags, Rectangle.Empty);
					if (wasFocused)
					{
						Focus();
					}
				}
				finally
				{
					EndUpdate(true);
				}
			}
			base.OnResize(eventArgs);
		}

		/// <summary>
		/// Each internal view gets its own item layout. Each view then gets the vertical group
		/// layout if its item layout is vertically oriented, and the horizontal one otherwise. The
		/// loop reads layoutItemsByView for every BetterListViewViewInternal value, so each value
		/// needs an entry added above, or the indexer throws. The visible collections start empty.
		/// </summary>
		private void InitializeLayouts()
		{
			layoutsDetailsColumns = new BetterListViewLayoutColumns(this);
			layoutItemsByView = new SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutItems>();
			layoutItemsByView.Add(BetterListViewViewInternal.Details, new DetailsLayout(this));
			layoutItemsByView.Add(BetterListViewViewInternal.DetailsColumns, new DetailsColumnsLayout(this));
			layoutItemsByView.Add(BetterListViewViewInternal.SmallIcon, new BetterListViewLayoutItemsSmallIcon(this));
			layoutItemsByView.Add(BetterListViewViewInternal.LargeIcon, new BetterListViewLayoutItemsLargeIcon(this));
			layoutItemsByView.Add(BetterListViewViewInternal.List, new BetterListViewLayoutItemsList(this));
			layoutItemsByView.Add(BetterListViewViewInternal.Tile, new BetterListViewLayoutItemsTile(this));
			layoutGroupsHorizontal = new BetterListViewLayoutGroupsHorizontal(this);
			layoutGroupsVertical = new BetterListViewLayoutGroupsVertical(this);
			layoutGroupsByView = new SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutGroups>();
			foreach (BetterListViewViewInternal viewInternal in Enum.GetValues(typeof(BetterListViewViewInternal)))
			{
				layoutGroupsByView.Add(viewInternal, !layoutItemsByView[viewInternal].OrientationVertical ? (BetterListViewLayoutGroups)layoutGroupsHorizontal : layoutGroupsVertical);
			}
			columnHeaders = new ReadOnlyCollection<BetterListViewColumnHeader>(new BetterListViewColumnHeader[0]);
			visibleGroups = new ReadOnlyCollection<BetterListViewGroup>(new BetterListViewGroup[0]);
			visibleItems = new ReadOnlyCollection<BetterListViewItem>(new BetterListViewItem[0]);
			selectableItems = new ReadOnlyCollection<BetterListViewItem>(new BetterListViewItem[0]);
		}

		private void ApplyColumnAutoResize(Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> columns, int additionalSpace, bool fromEvent)
		{
			foreach (KeyValuePair<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> entry in columns)
			{
				BetterListViewColumnHeader columnHeader = entry.Key;
				BetterListViewColumnHeaderAutoResizeStyle style = entry.Value;
				AutoResizeColumnCore(columnHeader, style, additionalSpace, fromEvent);
			}
		}

		/// <summary>
		/// Returns without change for a column owned by another list, for style None, or for a
		/// column that is not Positioned or not displayed. Otherwise the new width is the larger of
		/// the header's own size (HeaderSize flag) and the widest cell (ColumnContent flag,
		/// DetailsColumns view only), plus additionalSpace.
		/// </summary>
		private void AutoResizeColumnCore(BetterListViewColumnHeader columnHeader, BetterListViewColumnHeaderAutoResizeStyle style, int additionalSpace, bool fromEvent)
		{
			#region Preconditions
			if (!object.ReferenceEquals(columnHeader.ListView, this))
			{
				return;
			}
			switch (style)
			{
				case BetterListViewColumnHeaderAutoResizeStyle.None:
					return;
			}
			if (((IBetterListViewStateElement)columnHeader).State != ElementState.Positioned)
			{
				return;
			}
			if (!columnHeader.IsDisplayed)
			{
				return;
			}
			#endregion Preconditions

			Graphics graphics = CachedGraphics;
			DetailsColumnsLayout detailsLayout = (DetailsColumnsLayout)layoutItemsByView[BetterListViewViewInternal.DetailsColumns];
			// The row height feeds OffsetItemX, which indents nested items. The group padding is
			// added only when groups are shown.
			int rowHeight = detailsLayout.MeasureRowHeight(graphics, ItemIndent);
			int groupOffset = detailsLayout.LayoutPadding.Left;
			if (visibleGroups.Count != 0 && ShowGroups)
			{
				groupOffset += CurrentLayoutGroups.LayoutPadding.Left;
			}
			int width = 0;
			if ((style & BetterListViewColumnHeaderAutoResizeStyle.HeaderSize) == BetterListViewColumnHeaderAutoResizeStyle.HeaderSize)
			{
				width = Math.Max(width, layoutsDetailsColumns.ColumnHeaderAutoSize(columnHeader, graphics, ImageListColumns, smoothScroll && sortList.Contains(columnHeader.Index)));
			}
			if ((style & BetterListViewColumnHeaderAutoResizeStyle.ColumnContent) == BetterListViewColumnHeaderAutoResizeStyle.ColumnContent && ViewInternal == BetterListViewViewInternal.DetailsColumns)
			{
				ImageList imageList = ImageListCurrent;
				foreach (BetterListViewItem item in visibleItems)
				{
					// Items with no sub-item at this column index are skipped.
					if (columnHeader.Index < item.SubItems.Count)
					{
						// Cell widths include the item's left offset, made of padding, group
						// padding and nesting indent, so a deeply nested item needs a wider
						// column.
						int offsetX = groupOffset + detailsLayout.OffsetItemX(item.NestingLevel, rowHeight);
						width = Math.Max(width, detailsLayout.ItemCellAutoSize(graphics, item, imageList, columnHeader.Index, ShowHiddenItems, CheckBoxesVisible, MaximumAutoSizeWidth) + offsetX);
					}
				}
			}
			// fromEvent selects whether the width change is recorded as RuntimeAcquired or as
			// Programmatically.
			columnHeader.UpdateWidth(width + additionalSpace, fromEvent ? BetterListViewColumnWidthChangeSource.RuntimeAcquired : BetterListViewColumnWidthChangeSource.Programmatically, true);
		}

		/// <summary>
		/// Recomputes the four overflow flags for the given size and writes them back through the
		/// ref parameters. It returns true only when a flag turns from false to true and the
		/// matching bar mode is ShowIfNeeded, meaning a new bar would take space and the caller
		/// must measure again. A flag turning false never asks for a recalculation.
		/// </summary>
		private bool UpdateOverflowState(Size maximumContentSize, ref bool widthHeaderExceeded, ref bool heightHeaderExceeded, ref bool widthExceeded, ref bool heightExceeded)
		{
			#region Reevaluate overflows
			bool widthHeaderExceededTmp = false;
			bool heightHeaderExceededTmp = false;
			if (columnHeaders.Count != 0)
			{
				LayoutColumns.CheckOverflows(columnHeaders, maximumContentSize, ref widthHeaderExceededTmp, ref heightHeaderExceededTmp);
			}
			bool widthExceededTmp = false;
			bool heightExceededTmp = false;
			if (ShowGroups)
			{
				CurrentLayoutGroups.CheckOverflows(visibleGroups, visibleItems, CurrentLayoutItems, maximumContentSize, ref widthExceededTmp, ref heightExceededTmp);
			}
			else if (visibleItems.Count != 0)
			{
				CurrentLayoutItems.CheckOverflows(visibleItems, 0, visibleItems.Count - 1, maximumContentSize, ref widthExceededTmp, ref heightExceededTmp);
			}
			// In Details view with columns, horizontal overflow is taken from the headers alone,
			// replacing the item result.
			if (View == BetterListViewView.Details && columnHeaders.Count != 0)
			{
				widthExceededTmp = widthHeaderExceededTmp;
			}
			#endregion Reevaluate overflows
			bool recalculate = false;
			if (widthHeaderExceededTmp != widthHeaderExceeded)
			{
				recalculate |= !widthHeaderExceeded && HScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded;
				widthHeaderExceeded = widthHeaderExceededTmp;
			}
			if (heightHeaderExceededTmp != heightHeaderExceeded)
			{
				recalculate |= !heightHeaderExceeded && VScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded;
				heightHeaderExceeded = heightHeaderExceededTmp;
			}
			if (widthExceededTmp != widthExceeded)
			{
				recalculate |= !widthExceeded && HScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded;
				widthExceeded = widthExceededTmp;
			}
			if (heightExceededTmp != heightExceeded)
			{
				recalculate |= !heightExceeded && VScrollBarDisplayMode == BetterListViewScrollBarDisplayMode.ShowIfNeeded;
				heightExceeded = heightExceededTmp;
			}
			return recalculate;
		}

		/// <summary>
		/// Any active label edit is ended first. Overflow is measured assuming no bars; if a bar
		/// would appear, the size is reduced and measured up to two more times. Reserving one bar
		/// can make the other dimension overflow: content that fits the width but not the height
		/// gets a vertical bar, which narrows the area and may then need a horizontal bar.
		/// </summary>
		private void UpdateScrollVisibility()
		{
			if (InteractionState.State == BetterListViewState.LabelEdit)
			{
				EndLabelEdit(true);
			}

			//
			//	Process layout
			//
			bool widthHeaderExceeded = false;
			bool heightHeaderExceeded = false;
			bool widthExceeded = false;
			bool heightExceeded = false;
			Size maximumContentSize = GetContentBounds(false, false).Size;
			if ((columnHeaders.Count != 0 || visibleItems.Count != 0 || visibleGroups.Count != 0) && maximumContentSize.Width > 0 && maximumContentSize.Height > 0)
			{
				if (UpdateOverflowState(maximumContentSize, ref widthHeaderExceeded, ref heightHeaderExceeded, ref widthExceeded, ref heightExceeded))
				{
					#region Reevaluate content
					maximumContentSize = GetContentBounds(widthHeaderExceeded || widthExceeded, heightHeaderExceeded || heightExceeded).Size;
					if (maximumContentSize.Width > 0 && maximumContentSize.Height > 0)
					{
						#region LayoutMainHeight optimizer fix
						// In Details view without columns and with AutoSizeItemsInDetailsView, the
						// items are marked Modified and laid out again before the next overflow
						// check. That check then measures items laid out with the reduced size.
						if (columnHeaders.Count == 0 && visibleItems.Count != 0 && View == BetterListViewView.Details && AutoSizeItemsInDetailsView)
						{
							foreach (BetterListViewItem item in visibleItems)
							{
								((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Modified);
							}
							UpdateLayout(false, heightHeaderExceeded || heightExceeded);
						}
						#endregion LayoutMainHeight optimizer fix
						UpdateOverflowState(maximumContentSize, ref widthHeaderExceeded, ref heightHeaderExceeded, ref widthExceeded, ref heightExceeded);
					}
					maximumContentSize = GetContentBounds(widthHeaderExceeded || widthExceeded, heightHeaderExceeded || heightExceeded).Size;
					if (maximumContentSize.Width > 0 && maximumContentSize.Height > 0)
					{
						UpdateOverflowState(maximumContentSize, ref widthHeaderExceeded, ref heightHeaderExceeded, ref widthExceeded, ref heightExceeded);
						maximumContentSize = GetContentBounds(widthHeaderExceeded || widthExceeded, heightHeaderExceeded || heightExceeded).Size;
					}
					else
					{
						// When the reserved bars leave no room, the content size is zero, and both
						// bars are later hidden.
						maximumContentSize = new Size(0, 0);
					}
					#endregion Reevaluate content
				}
				#region LayoutMainHeight optimizer fix
				else if (columnHeaders.Count == 0 && visibleItems.Count != 0 && View == BetterListViewView.Details && AutoSizeItemsInDetailsView)
				{
					foreach (BetterListViewItem item in visibleItems)
					{
						((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Modified);
					}
					UpdateLayout(false, heightHeaderExceeded || heightExceeded);
				}
				#endregion LayoutMainHeight optimizer fix
				// ApplyScrollLayout reads this result, so this method must run first.
				columnLayoutSettings = new BetterListViewColumnLayout(widthHeaderExceeded, heightHeaderExceeded, widthExceeded, heightExceeded, maximumContentSize);
			}
			else
			{
				// With nothing to show or no room, Empty settings make both bars hidden below.
				columnLayoutSettings = BetterListViewColumnLayout.Empty;
			}
			//
			//	Process layout - END
			//

			//
			//	Process scroll bars
			//
			if (columnLayoutSettings.SizeMaximumContent.Width > 0)
			{
				switch (HScrollBarDisplayMode)
				{
					case BetterListViewScrollBarDisplayMode.Hide:
						HScrollBarVisible = false;
						break;
					case BetterListViewScrollBarDisplayMode.ShowIfNeeded:
						// ShowIfNeeded shows the bar when either the header or the content
						// settings computed above allow it.
						HScrollBarVisible = (columnLayoutSettings.AllowHorizontalHeaderScrollBar | columnLayoutSettings.AllowHorizontalScrollBar);
						break;
					case BetterListViewScrollBarDisplayMode.ShowAlways:
						HScrollBarVisible = true;
						break;
					default:
						break;
				}
			}
			else
			{
				HScrollBarVisible = false;
			}

			// The vertical bar uses the same rules as the horizontal bar, based on the content
			// height.
			if (columnLayoutSettings.SizeMaximumContent.Height > 0)
			{
				switch (VScrollBarDisplayMode)
				{
					case BetterListViewScrollBarDisplayMode.Hide:
						VScrollBarVisible = false;
						break;
					case BetterListViewScrollBarDisplayMode.ShowIfNeeded:
						VScrollBarVisible = (columnLayoutSettings.AllowVerticalHeaderScrollBar | columnLayoutSettings.AllowVerticalScrollBar);
						break;
					case BetterListViewScrollBarDisplayMode.ShowAlways:
						VScrollBarVisible = true;
						break;
					default:
						break;
				}
			}
			else
			{
				VScrollBarVisible = false;
			}
			//
			//	Process scroll bars - END
			//
		}
		#endregion
	}
}
