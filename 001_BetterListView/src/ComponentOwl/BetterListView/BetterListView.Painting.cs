/*
 * Handles the painting and event side of the list control. It assigns image lists per view,
 * exposes user-input and drawing events through private handler fields, and reacts to appearance
 * changes. It also turns hit-test and selection state into the single visual states that drawing
 * uses. Changes that affect size (image list, font, theme or image remeasure) mark items for
 * remeasurement, call Invalidate with MeasureElements plus Position and Draw, then call
 * RefreshView; colour changes only request Draw at level None. The Paint helpers compute a state
 * or a position and pass it to the matching OnDraw method inside an event-args object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
	/// <summary>
	/// Implements a customizable ListView replacement
	/// </summary>
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		/// <summary>
		/// Sets image list for specified view.
		/// </summary>
		public void SetImageListItems(BetterListViewView view, ImageList imageList)
		{
			// A null list removes this view's entry if one exists; a null for a view with no entry
			// does nothing at all.
			if (imageList == null)
			{
				if (imageListsByView.ContainsKey(view))
				{
					imageListsByView.Remove(view);
					// Only the currently shown view triggers a remeasure, so setting or clearing a
					// list for another view just updates the dictionary.
					if (View == view)
					{
						foreach (var item in this)
						{
							// Items carrying their own Image, or with neither an index nor a key,
							// are skipped; only items that look up the list by index or key have
							// their cache reset and are flagged for remeasure.
							if (item.Image != null)
								continue;
							if (item.ImageIndex == NoIndex && item.ImageKey.Length == 0)
								continue;
							// The cache is reset before the Remeasure state change so the next
							// measuring pass does not reuse sizes taken with the previous list.
							item.ResetCache();
							((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
						}
						// MeasureElements with Position and Draw requests measuring, positioning
						// and repainting together; RefreshView follows every Invalidate call in
						// this class.
						Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
						RefreshView();
					}
				}
			}
			else if (imageListsByView.ContainsKey(view))
			{
				// Comparison is by reference, so passing the same instance again is a no-op, while
				// a different ImageList object with identical images still triggers the remeasure
				// pass.
				if (!object.ReferenceEquals(imageListsByView[view], imageList))
				{
					imageListsByView[view] = imageList;
					if (View == view)
					{
						foreach (var item in this)
						{
							if (item.Image != null)
								continue;
							if (item.ImageIndex == NoIndex && item.ImageKey.Length == 0)
								continue;
							item.ResetCache();
							((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
						}
						Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
						RefreshView();
					}
				}
			}
			else
			{
				// First list registered for this view; the same remeasure pass runs when it is the
				// active view.
				imageListsByView.Add(view, imageList);
				if (View == view)
				{
					foreach (var item in this)
					{
						if (item.Image != null)
							continue;
						if (item.ImageIndex == NoIndex && item.ImageKey.Length == 0)
							continue;
						item.ResetCache();
						((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
					}
					Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
					RefreshView();
				}
			}
		}

		#region User Input Events

		/// <summary>
		/// Occurs before a column header is clicked
		/// </summary>
		[Category("Action")]
		[Description("Occurs before a column header is clicked")]
		public event BetterListViewColumnClickEventHandler ColumnClick
		{
			// Each event stores its subscribers in a private delegate field, which the matching On
			// method below checks for null before invoking.
			add { columnClickHandler += value; }
			remove { columnClickHandler -= value; }
		}
		/// <summary>
		/// Occurs after a column is clicked
		/// </summary>
		[Category("Action")]
		[Description("Occurs after a column is clicked")]
		public event BetterListViewColumnClickedEventHandler ColumnClicked
		{
			add { columnClickedHandler += value; }
			remove { columnClickedHandler -= value; }
		}
		/// <summary>
		/// Occurs when a column header is being reordered
		/// </summary>
		[Category("Action")]
		[Description("Occurs when a column header is being reordered")]
		public event BetterListViewColumnReorderEventHandler ColumnReorder
		{
			add { columnReorderHandler += value; }
			remove { columnReorderHandler -= value; }
		}
		/// <summary>
		/// Occurs when a column header is being reordered
		/// </summary>
		[Category("Action")]
		[Description("Occurs when a column header is being reordered")]
		public event BetterListViewColumnReorderedEventHandler ColumnReordered
		{
			add { columnReorderedHandler += value; }
			remove { columnReorderedHandler -= value; }
		}
		/// <summary>
		/// Occurs when a group is collapsed
		/// </summary>
		[Category("Action")]
		[Description("Occurs when a group is collapsed")]
		public event BetterListViewGroupCollapseEventHandler GroupCollapse
		{
			add { groupCollapseHandler += value; }
			remove { groupCollapseHandler -= value; }
		}
		/// <summary>
		/// Occurs when a group is expanded
		/// </summary>
		[Category("Action")]
		[Description("Occurs when a group is expanded")]
		public event BetterListViewGroupExpandEventHandler GroupExpand
		{
			add { groupExpandHandler += value; }
			remove { groupExpandHandler -= value; }
		}
		/// <summary>
		/// Occurs when HitTest result has changed
		/// </summary>
		[Category("Action")]
		[Description("Occurs when HitTest result has changed")]
		public event BetterListViewHitTestChangedEventHandler HitTestChanged
		{
			add { hitTestChangedHandler += value; }
			remove { hitTestChangedHandler -= value; }
		}
		/// <summary>
		/// Occurs when an item has been activated
		/// </summary>
		[Category("Action")]
		[Description("Occurs when an item has been activated")]
		public event BetterListViewItemActivateEventHandler ItemActivate
		{
			add { itemActivateHandler += value; }
			remove { itemActivateHandler -= value; }
		}
		/// <summary>
		/// Occurs before items are checked
		/// </summary>
		[Category("Action")]
		[Description("Occurs before items are checked")]
		public event BetterListViewItemCheckEventHandler ItemCheck
		{
			add { itemCheckHandler += value; }
			remove { itemCheckHandler -= value; }
		}
		/// <summary>
		/// Occurs when an item check state has changed
		/// </summary>
		[Category("Action")]
		[Description("Occurs when an item check state has changed")]
		public event BetterListViewItemCheckedEventHandler ItemChecked
		{
			add { itemCheckedHandler += value; }
			remove { itemCheckedHandler -= value; }
		}
		/// <summary>
		/// Occurs when item searching has been performed
		/// </summary>
		[Category("Action")]
		[Description("Occurs when item searching has been performed")]
		public event BetterListViewItemSearchEventHandler ItemSearch
		{
			add { itemSearchHandler += value; }
			remove { itemSearchHandler -= value; }
		}
		/// <summary>
		/// Occurs when a custom editing control is requested
		/// </summary>
		[Category("Action")]
		[Description("Occurs when a custom editing control is requested")]
		public event BetterListViewRequestEmbeddedControlEventHandler RequestEmbeddedControl
		{
			add { requestEmbeddedControlHandler += value; }
			remove { requestEmbeddedControlHandler -= value; }
		}

		/// <summary>
		/// Raises the the ColumnClick event.
		/// </summary>
		protected virtual void OnColumnClick(BetterListViewColumnClickEventArgs eventArgs)
		{
			// Subscribers run synchronously in the caller's call; with none attached the method
			// does nothing.
			if (columnClickHandler != null)
				columnClickHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ColumnClicked event.
		/// </summary>
		protected virtual void OnColumnClicked(BetterListViewColumnClickedEventArgs eventArgs)
		{
			if (columnClickedHandler != null)
				columnClickedHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ColumnReorder event.
		/// </summary>
		protected virtual void OnColumnReorder(BetterListViewColumnReorderEventArgs eventArgs)
		{
			if (columnReorderHandler != null)
				columnReorderHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ColumnReordered event.
		/// </summary>
		protected virtual void OnColumnReordered(BetterListViewColumnReorderedEventArgs eventArgs)
		{
			if (columnReorderedHandler != null)
				columnReorderedHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the GroupCollapse event.
		/// </summary>
		protected virtual void OnGroupCollapse(BetterListViewGroupCollapseEventArgs eventArgs)
		{
			// Handlers run first, then accessibility clients get a StateChange notification with
			// child id 0, which is sent even when nobody is subscribed.
			if (groupCollapseHandler != null)
				groupCollapseHandler(this, eventArgs);
			AccessibilityNotifyClients(AccessibleEvents.StateChange, 0);
		}

		/// <summary>
		/// Raises the the GroupExpand event.
		/// </summary>
		protected virtual void OnGroupExpand(BetterListViewGroupExpandEventArgs eventArgs)
		{
			// Same order as collapse: handlers first, then the accessibility StateChange
			// notification.
			if (groupExpandHandler != null)
				groupExpandHandler(this, eventArgs);
			AccessibilityNotifyClients(AccessibleEvents.StateChange, 0);
		}

		/// <summary>
		/// Raises the the HitTestChanged event.
		/// </summary>
		protected virtual void OnHitTestChanged(BetterListViewHitTestChangedEventArgs eventArgs)
		{
			if (hitTestChangedHandler != null)
				hitTestChangedHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ItemActivate event.
		/// </summary>
		protected virtual void OnItemActivate(BetterListViewItemActivateEventArgs eventArgs)
		{
			if (itemActivateHandler != null)
				itemActivateHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ItemCheck event.
		/// </summary>
		protected virtual void OnItemCheck(BetterListViewItemCheckEventArgs eventArgs)
		{
			if (itemCheckHandler != null)
				itemCheckHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ItemChecked event.
		/// </summary>
		protected virtual void OnItemChecked(BetterListViewItemCheckedEventArgs eventArgs)
		{
			if (itemCheckedHandler != null)
				itemCheckedHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the ItemSearch event.
		/// </summary>
		protected virtual void OnItemSearch(BetterListViewItemSearchEventArgs eventArgs)
		{
			if (itemSearchHandler != null)
				itemSearchHandler(this, eventArgs);
		}

		/// <summary>
		/// Raises the the RequestEmbeddedControl event.
		/// </summary>
		protected virtual IBetterListViewEmbeddedControl OnRequestEmbeddedControl(BetterListViewRequestEmbeddedControlEventArgs eventArgs)
		{
			// Index 0 stands for the item's own label and is also used when no sub-item is given;
			// any higher index follows LabelEditModeSubItems instead of LabelEditModeItems.
			int subItemIndex = 0;
			if (eventArgs != null && eventArgs.SubItem != null)
				subItemIndex = eventArgs.SubItem.Index;
			// CustomControl mode leaves the editor to the subscriber, whose return value is passed
			// back; without a subscriber the result is null and no editor is created.
			if ((subItemIndex == 0 && LabelEditModeItems == BetterListViewLabelEditMode.CustomControl) || (subItemIndex > 0 && LabelEditModeSubItems == BetterListViewLabelEditMode.CustomControl))
			{
				if (requestEmbeddedControlHandler != null)
					return requestEmbeddedControlHandler(this, eventArgs);
				else
					return null;
			}
			else if ((subItemIndex == 0 && LabelEditModeItems == BetterListViewLabelEditMode.Text) || (subItemIndex > 0 && LabelEditModeSubItems == BetterListViewLabelEditMode.Text))
			{
				// Text mode uses the built-in text box, aligned to match the cell's horizontal
				// text alignment.
				ContentAlignment alignment;
				// With no sub-item the editor is aligned MiddleLeft.
				if (eventArgs.SubItem == null)
					alignment = ContentAlignment.MiddleLeft;
				else
				{
					// Default alignment falls back to the layout's item default. Center gives a
					// centred editor, Right a right-aligned one, and Left gives MiddleLeft.
					TextAlignmentHorizontal alignHorizontal = (eventArgs.SubItem.AlignHorizontal == TextAlignmentHorizontal.Default) ? CurrentLayoutItems.DefaultTextAlignmentHorizontal : eventArgs.SubItem.AlignHorizontal;
					if (alignHorizontal == TextAlignmentHorizontal.Center)
						alignment = ContentAlignment.MiddleCenter;
					else if (alignHorizontal == TextAlignmentHorizontal.Right)
						alignment = ContentAlignment.MiddleRight;
					else
						alignment = ContentAlignment.MiddleLeft;
				}

				// The placement is replaced with one keeping the same text and cell bounds,
				// passing false as the third argument and the computed alignment.
				eventArgs.ControlPlacement = new BetterListViewEmbeddedControlPlacement(eventArgs.ControlPlacement.BoundsText, eventArgs.ControlPlacement.BoundsCell, false, alignment);

				// A new text box is returned on each request; any other mode combination falls
				// through to null, meaning no editor.
				return new BetterListViewTextBoxEmbeddedControl();
			}
			else
				return null;
		}

		#endregion

		/// <summary>
		/// Occurs when background is drawn
		/// </summary>
		[Category("Appearance")]
		[Description("Occurs when background is drawn")]
		public event BetterListViewDrawBackgroundEventHandler DrawBackground
		{
			// Drawing events use the same delegate-field pattern as the input events above.
			add { drawBackgroundHandler += value; }
			remove { drawBackgroundHandler -= value; }
		}

		/// <summary>
		/// Occurs when column header is drawn
		/// </summary>
		[Category("Appearance")]
		[Description("Occurs when column header is drawn")]
		public event BetterListViewDrawColumnHeaderEventHandler DrawColumnHeader
		{
			add { drawColumnHeaderHandler += value; }
			remove { drawColumnHeaderHandler -= value; }
		}

		/// <summary>
		/// Occurs when column header background is drawn
		/// </summary>
		[Category("Appearance")]
		[Description("Occurs when column header background is drawn")]
		public event BetterListViewDrawColumnHeaderBackgroundEventHandler DrawColumnHeaderBackground
		{
			add { drawColumnHeaderBackgroundHandler += value; }
			remove { drawColumnHeaderBackgroundHandler -= value; }
		}

		/// <summary>
		/// A background colour change affects only painting, so no remeasure is requested.
		/// </summary>
		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
			RefreshView();
		}

		/// <summary>
		/// Any running label edit is ended before base raises EnabledChanged, so subscribers see
		/// the edit already closed and the repaint already requested.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e)
		{
			EndLabelEdit(true);
			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
			RefreshView();

			base.OnEnabledChanged(e);
		}

		/// <summary>
		/// Base runs first so the new Font is in effect before any cached measurements are cleared.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// Every text-bearing element's cache is reset: columns, items, the default group, the
			// groups in Groups and each item's sub-items.
			foreach (BetterListViewColumnHeader column in Columns)
				column.ResetCache();

			foreach (BetterListViewItem item in this)
				item.ResetCache();
			// The default group is reset explicitly alongside the groups in Groups.
			defaultGroup.ResetCache();

			foreach (BetterListViewGroup group in Groups)
				group.ResetCache();

			foreach (BetterListViewItem item in this)
			{
				foreach (BetterListViewSubItem subItem in item.SubItems)
					subItem.ResetCache();
			}

			// Items are flagged for remeasure only after all caches are cleared, so measuring uses
			// the new font throughout.
			foreach (BetterListViewItem item in this)
				((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
			Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);

			RefreshView();
		}

		/// <summary>
		/// Like the background colour, a foreground change only needs a repaint.
		/// </summary>
		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
			RefreshView();
		}

		protected override void OnPaint(PaintEventArgs eventArgs)
		{
			// A theme change or an image remeasure need makes sizes stale, so this paint is
			// abandoned: items are flagged, a full measure invalidation is queued, RefreshView is
			// called and base painting is skipped for this pass.
			if (ListViewPainter.IsThemeChanged() || BetterListViewImageUtil.ImagesNeedRemeasure())
			{
				// invalidate whole control
				foreach (BetterListViewItem item in this)
					((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);
				Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
				return;
			}

			base.OnPaint(eventArgs);
		}

		/// <summary>
		/// Hiding or showing the control ends any label edit before base raises VisibleChanged.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs eventArgs)
		{
			EndLabelEdit(true);
			base.OnVisibleChanged(eventArgs);
		}

		private void PaintGroupBackground(Graphics graphics, BetterListViewGroup group, BetterListViewGroupBounds bounds)
		{
			OnDrawGroupBackground(new BetterListViewDrawGroupBackgroundEventArgs(graphics, group, bounds));
		}

		private void PaintGroup(Graphics graphics, BetterListViewGroup group, BetterListViewGroupBounds bounds)
		{
			// Hit-test locations are passed only for the group under the hit test; every other
			// group gets None, so at most one group can show hover or pressed parts.
			BetterListViewGroupStateInfo stateData = GetGroupState(group, ReferenceEquals(HitTestResult.Group, group) ? HitTestResult.Locations : BetterListViewHitTestLocations.None);

			OnDrawGroup(new BetterListViewDrawGroupEventArgs(graphics, group, bounds, stateData));
		}

		/// <summary>
		/// Maps group state flags to one background style and one expand-button image. Later
		/// assignments override earlier ones, so the last matching test wins: for example an
		/// expanded, hot, selected, focused and enabled group passes through Focused and
		/// ExpandedHotFocused before ending at ExpandedSelectedHotFocused.
		/// </summary>
		private void GetGroupVisualStates(BetterListViewGroup group, BetterListViewGroupStateInfo stateInfo, out GroupBackgroundStyle backgroundStyle, out GroupExpandButtonImage expandButtonImage)
		{
			bool focused = (stateInfo.GroupState & BetterListViewGroupState.Focused) == BetterListViewGroupState.Focused;
			bool hot = (stateInfo.GroupState & BetterListViewGroupState.Hot) == BetterListViewGroupState.Hot;
			// When the layout does not allow expandable groups, every group is treated as
			// expanded.
			bool expanded = CurrentLayoutGroups.AllowsExpandableGroups ? group.IsExpanded : true;

			bool selected = SelectionSnapshot.Groups.Contains(group);
			bool enabled = Enabled;

			// Normal survives only when the group is neither focused, hot nor selected.
			backgroundStyle = GroupBackgroundStyle.Normal;
			if (focused)
			{
				backgroundStyle = GroupBackgroundStyle.Focused;
			}
			if (!expanded)
			{
				if (hot)
				{
					if (!focused)
						backgroundStyle = GroupBackgroundStyle.CollapsedHot;
					if (focused)
						backgroundStyle = GroupBackgroundStyle.CollapsedHotFocused;
				}
				// Selection overrides the hot styles; collapsed selected styles ignore focus, and
				// the disabled variants follow the control's Enabled, not the state flags.
				if (selected)
				{
					if (!enabled)
					{
						if (!hot)
							backgroundStyle = GroupBackgroundStyle.CollapsedSelectedDisabled;
						if (hot)
							backgroundStyle = GroupBackgroundStyle.CollapsedSelectedHotDisabled;
					}
					if (enabled)
					{
						if (!hot)
							backgroundStyle = GroupBackgroundStyle.CollapsedSelected;
						if (hot)
							backgroundStyle = GroupBackgroundStyle.CollapsedSelectedHot;
					}
				}
			}
			if (expanded)
			{
				if (hot)
				{
					if (!focused)
						backgroundStyle = GroupBackgroundStyle.ExpandedHot;
					if (focused)
						backgroundStyle = GroupBackgroundStyle.ExpandedHotFocused;
				}
				// Expanded selected styles add focus variants only while enabled; a disabled
				// selected group drops the focus distinction.
				if (selected)
				{
					if (!enabled)
					{
						if (!hot)
							backgroundStyle = GroupBackgroundStyle.ExpandedSelectedDisabled;
						if (hot)
							backgroundStyle = GroupBackgroundStyle.ExpandedSelectedHotDisabled;
					}
					if (enabled)
					{
						if (!hot)
						{
							if (!focused)
								backgroundStyle = GroupBackgroundStyle.ExpandedSelected;
							if (focused)
								backgroundStyle = GroupBackgroundStyle.ExpandedSelectedFocused;
						}
						if (hot)
						{
							if (!focused)
								backgroundStyle = GroupBackgroundStyle.ExpandedSelectedHot;
							if (focused)
								backgroundStyle = GroupBackgroundStyle.ExpandedSelectedHotFocused;
						}
					}
				}
			}

			expandButtonImage = GroupExpandButtonImage.None;
			// Only collapsed button images have selected variants; expanded images are the same
			// whether or not the group is selected. A state not listed throws an
			// ApplicationException with a formatted resource message.
			switch (stateInfo.ExpandButtonState)
			{
				case BetterListViewGroupExpandButtonState.CollapsedNormal:
					expandButtonImage = selected ? GroupExpandButtonImage.CollapsedNormalSelected : GroupExpandButtonImage.CollapsedNormal;
					break;
				case BetterListViewGroupExpandButtonState.CollapsedHot:
					expandButtonImage = selected ? GroupExpandButtonImage.CollapsedHotSelected : GroupExpandButtonImage.CollapsedHot;
					break;
				case BetterListViewGroupExpandButtonState.CollapsedPressed:
					expandButtonImage = selected ? GroupExpandButtonImage.CollapsedPressedSelected : GroupExpandButtonImage.CollapsedPressed;
					break;
				case BetterListViewGroupExpandButtonState.ExpandedNormal:
					expandButtonImage = GroupExpandButtonImage.ExpandedNormal;
					break;
				case BetterListViewGroupExpandButtonState.ExpandedHot:
					expandButtonImage = GroupExpandButtonImage.ExpandedHot;
					break;
				case BetterListViewGroupExpandButtonState.ExpandedPressed:
					expandButtonImage = GroupExpandButtonImage.ExpandedPressed;
					break;
				default:
					throw new ApplicationException(string.Format(ResourceStrings.GetString(894), stateInfo.ExpandButtonState));
			}
		}

		/// <summary>
		/// Works out where the insertion line goes and how long it is, then hands it to
		/// OnDrawInsertionMark. Nothing is drawn when the control is disabled, the mark or its
		/// location is empty, or the drop targets the element itself (DropPart.On).
		/// </summary>
		private void PaintInsertionMark(Graphics graphics, BetterListViewInsertionMark insertionMark)
		{
			if (!Enabled)
				return;

			if (insertionMark.IsEmpty)
				return;

			if (insertionMark.InsertionLocation.IsEmpty || insertionMark.InsertionLocation.DropPart == BetterListViewDropPart.On)
				return;

			Point location;
			int width;
			bool directionY;

			// A group target gets a horizontal line along the bottom of the group's selection
			// bounds, shifted right by the group's horizontal padding and shortened by the same
			// amount.
			if (insertionMark.InsertionLocation.Address.IsGroup)
			{
				BetterListViewGroup group = GetGroupForAddress(insertionMark.InsertionLocation.Address, true);

				BetterListViewGroupBounds groupBounds = (BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)group).LayoutBounds.Clone();
				groupBounds.Offset(ContentOrigin);
				int offset = CurrentLayoutGroups.HorizontalPadding(group);
				groupBounds.Offset(new Point(offset, 0));

				// Rectangle.Bottom lies one pixel past the last row, so Bottom - 1 keeps the line
				// inside the selection bounds.
				location = new Point(groupBounds.BoundsSelection.Left, groupBounds.BoundsSelection.Bottom - 1);
				width = groupBounds.BoundsSelection.Width - offset;
				directionY = true;
			}
			else
			{
				BetterListViewItem item = GetItemFromAddress(insertionMark.InsertionLocation.Address);

				// Items that are not displayed get no mark.
				if (((IBetterListViewStateElement)item).State != ElementState.Displayed)
					return;

				// Layout bounds are offset by ContentOrigin to place them in display coordinates.
				Point scrollPosition = ContentOrigin;
				BetterListViewItemBounds itemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.Clone();
				itemBounds.Offset(scrollPosition);

				bool detailsView = View == BetterListViewView.Details;

				// In Details view, a target level shallower than the item's nesting level means
				// the drop lands at an ancestor's level. The loop climbs parents until the level
				// matches, e.g. an item at nesting 2 with level 0 climbs two parents. The line
				// starts at that ancestor's left edge and spans its width, while its vertical
				// position still comes from the item.
				if (detailsView && insertionMark.InsertionLocation.Level != -1 && insertionMark.InsertionLocation.Level < item.NestingLevel)
				{
					BetterListViewItem extendedItem = item;
					if (insertionMark.InsertionLocation.Level != -1)
						while (extendedItem.Parent != null && insertionMark.InsertionLocation.Level < extendedItem.NestingLevel)
							extendedItem = extendedItem.Parent;

					BetterListViewItemBounds extendedItemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)extendedItem).LayoutBounds.Clone();
					extendedItemBounds.Offset(scrollPosition);

					location = new Point(extendedItemBounds.BoundsOuterExtended.Left, insertionMark.ShowAfterItem ? itemBounds.BoundsSpacing.Bottom : itemBounds.BoundsOuterExtended.Top);
					width = extendedItemBounds.BoundsOuterExtended.Width;
				}
				else if (detailsView && insertionMark.InsertionLocation.DropPart == BetterListViewDropPart.Inside)
				{
					// Dropping inside a Details item draws the line under it, indented to where a
					// child one level deeper would start; Math.Max keeps the width at zero when
					// the indent exceeds the item width, e.g. width 200 with x 240 gives 0.
					int x = CurrentLayoutItems.GetChildItemOffset(graphics, ItemIndent, item.NestingLevel + 1);
					location = new Point(x, itemBounds.BoundsSpacing.Bottom);
					width = Math.Max(itemBounds.BoundsOuterExtended.Width - x, 0);
				}
				else if (CurrentLayoutItems.DirectionVertical)
				{
					// Vertical layouts draw a horizontal line at the item's top, or below its
					// spacing bounds when shown after the item. Horizontal layouts draw a vertical
					// line at the left edge or right of the spacing bounds, with the item's height
					// as the length.
					location = (insertionMark.ShowAfterItem) ? new Point(itemBounds.BoundsOuterExtended.Left, itemBounds.BoundsSpacing.Bottom) : itemBounds.BoundsOuterExtended.Location;
					width = itemBounds.BoundsOuterExtended.Width;
				}
				else
				{
					location = (insertionMark.ShowAfterItem) ? new Point(itemBounds.BoundsSpacing.Right, itemBounds.BoundsOuterExtended.Top) : itemBounds.BoundsOuterExtended.Location;
					width = itemBounds.BoundsOuterExtended.Height;
				}

				// For items the line direction follows the layout direction; the group branch
				// always sets it to true.
				directionY = CurrentLayoutItems.DirectionVertical;
			}

			// The location's offset is capped at the line length and applied along the line,
			// shifting X when directionY is set and Y otherwise. Width 120 with offset 30 gives a
			// line starting 30 pixels further along and 90 long; an offset of 500 is capped to
			// 120, leaving length 0.
			int layoutOffset = Math.Min(insertionMark.InsertionLocation.Offset, width);
			if (layoutOffset != 0)
			{
				if (directionY)
					location = new Point(location.X + layoutOffset, location.Y);
				else
					location = new Point(location.X, location.Y + layoutOffset);
				width -= layoutOffset;
			}

			// The colour is the first non-empty value among the mark's own colour,
			// ColorInsertionMark and the default colour.
			Color color = insertionMark.Color;
			if (color.IsEmpty)
				color = ColorInsertionMark;
			if (color.IsEmpty)
				color = BetterListViewInsertionMark.DefaultColor;

			// The mark's own Enabled flag is passed along; the control's Enabled was already
			// checked at the top.
			BetterListViewDrawInsertionMarkEventArgs eventArgs = new BetterListViewDrawInsertionMarkEventArgs(graphics, insertionMark.InsertionLocation, location, width, directionY, color, insertionMark.Enabled);
			OnDrawInsertionMark(eventArgs);
		}

		void PaintItemBackground(Graphics graphics, BetterListViewItem item, BetterListViewItemBounds itemBounds)
		{
			OnDrawItemBackground(new BetterListViewDrawItemBackgroundEventArgs(graphics, item, itemBounds));
		}

		void PaintItem(Graphics graphics, BetterListViewItem item, BetterListViewItemBounds itemBounds)
		{
			BetterListViewSubItem subItem;
			BetterListViewHitTestLocations locations;
			// Only the item under the display hit test gets the full hit locations. An item whose
			// SelectableItem matches the selection hit gets just ItemSelection with the sub-item, or Custom
			// when the hit lies outside selection. All other items get Custom with no sub-item.
			if (!ReferenceEquals(HitTestResult.ItemDisplay, item))
			{
				if (HitTestResult.ItemSelection != null)
				{
					if (ReferenceEquals(HitTestResult.ItemSelection, item.SelectableItem))
					{
						if ((HitTestResult.Locations & BetterListViewHitTestLocations.ItemSelection) == BetterListViewHitTestLocations.ItemSelection)
						{
							subItem = HitTestResult.SubItem;
							locations = BetterListViewHitTestLocations.ItemSelection;
						}
						else
						{
							subItem = null;
							locations = BetterListViewHitTestLocations.Custom;
						}
					}
					else
					{
						subItem = null;
						locations = BetterListViewHitTestLocations.Custom;
					}
				}
				else
				{
					subItem = null;
					locations = BetterListViewHitTestLocations.Custom;
				}
			}
			else
			{
				subItem = HitTestResult.SubItem;
				locations = HitTestResult.Locations;
			}

			BetterListViewItemStateInfo stateData = GetItemState(item, subItem, locations);

			// The control's Enabled and Focused values travel with the state so drawing can choose
			// active or inactive styles.
			OnDrawItem(new BetterListViewDrawItemEventArgs(graphics, Enabled, Focused, item, itemBounds, stateData));
		}

		/// <summary>
		/// Turns item state flags into one draw state. activeState chooses between the interactive
		/// styles and the other branch, where only SelectedDisabled is possible. controlFocused
		/// separates the focused looks from the inactive ones.
		/// </summary>
		void GetItemVisualStates(bool activeState, bool controlFocused, BetterListViewItem item, BetterListViewItemStateInfo itemState, out ItemDrawState drawState, out ItemDrawContext drawContext)
		{
			BetterListViewItemState state = itemState.ItemState;
			// With HideSelectionMode.Hide and no focus, Selected and Focused are cleared, so the
			// item draws as unselected apart from hot.
			bool hideSelection = (HideSelectionMode == BetterListViewHideSelectionMode.Hide) ? !controlFocused : false;
			if (hideSelection)
				state &= ~(BetterListViewItemState.Selected | BetterListViewItemState.Focused);
			// During an item drag, DropHighlight is kept only on items whose drop display is
			// Highlight; outside a drag, dropHighlighted is false whatever the flag says.
			if (InteractionState.State == BetterListViewState.ItemDrag)
			{
				if (GetDropDisplay(item) != BetterListViewDragDropDisplay.Highlight)
					state &= ~(BetterListViewItemState.DropHighlight);
			}

			drawState = ItemDrawState.Normal;

			bool selected = (state & BetterListViewItemState.Selected) == BetterListViewItemState.Selected;
			bool hot = (state & BetterListViewItemState.Hot) == BetterListViewItemState.Hot;
			bool focused = (state & BetterListViewItemState.Focused) == BetterListViewItemState.Focused;
			bool dropHighlighted = InteractionState.State == BetterListViewState.ItemDrag && (state & BetterListViewItemState.DropHighlight) == BetterListViewItemState.DropHighlight;

			if (activeState)
			{
				// A drop highlight borrows the selection looks, giving SelectedFocused when also
				// selected and Selected otherwise, and ignores hot and focus.
				if (dropHighlighted)
				{
					drawState = (selected) ? ItemDrawState.SelectedFocused : ItemDrawState.Selected;
				}
				else
				{
					if (selected)
					{
						if (hot)
						{
							// Without control focus, KeepSelection keeps the active look; every
							// other mode uses the Inactive variant.
							if (controlFocused)
								drawState = (focused) ? ItemDrawState.SelectedHotFocused : ItemDrawState.SelectedHot;
							else
								drawState = (HideSelectionMode == BetterListViewHideSelectionMode.KeepSelection) ? ItemDrawState.SelectedHot : ItemDrawState.SelectedHotInactive;
						}
						else
						{
							if (controlFocused)
								drawState = (focused) ? ItemDrawState.SelectedFocused : ItemDrawState.Selected;
							else
								drawState = (HideSelectionMode == BetterListViewHideSelectionMode.KeepSelection) ? ItemDrawState.Selected : ItemDrawState.SelectedInactive;
						}
					}
					else
					{
						// For unselected items hot and focused combine; with neither set the state
						// stays Normal.
						if (hot)
							drawState = (focused) ? ItemDrawState.HotFocused : ItemDrawState.Hot;
						else if (focused)
							drawState = ItemDrawState.Focused;
					}
				}
			}
			else
			{
				// In the non-active branch only selection shows; hot, focus and drop highlight are
				// ignored.
				if (selected)
					drawState = ItemDrawState.SelectedDisabled;
			}

			// drawContext gets the same value for every item.
			drawContext = ItemDrawContext.e;
		}
	}
}
