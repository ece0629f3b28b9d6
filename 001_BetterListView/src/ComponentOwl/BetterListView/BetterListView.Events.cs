using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;

namespace ComponentOwl.BetterListView
{
	/// <summary>
	/// Better ListView control.
	/// </summary>
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		#region Drawing events

		/// <summary>
		/// Draw drag selection rectangle event.
		/// </summary>
		[ Description( "Occurs when drag selection is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawDragSelectionEventHandler DrawDragSelection
		{
			// Handlers are kept in a private delegate field, so each matching On method can skip
			// raising when nobody is subscribed.
			add { drawDragSelectionHandler += value; }
			remove { drawDragSelectionHandler -= value; }
		}

		/// <summary>
		/// Draw group event.
		/// </summary>
		[ Description( "Occurs when group is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawGroupEventHandler DrawGroup
		{
			add { drawGroupHandler += value; }
			remove { drawGroupHandler -= value; }
		}

		/// <summary>
		/// Draw group background event.
		/// </summary>
		[ Description( "Occurs when group background is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawGroupBackgroundEventHandler DrawGroupBackground
		{
			add { drawGroupBackgroundHandler += value; }
			remove { drawGroupBackgroundHandler -= value; }
		}

		/// <summary>
		/// Draw insertion mark event.
		/// </summary>
		[ Description( "Occurs when insertion mark is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawInsertionMarkEventHandler DrawInsertionMark
		{
			add { drawInsertionMarkHandler += value; }
			remove { drawInsertionMarkHandler -= value; }
		}

		/// <summary>
		/// Draw item event.
		/// </summary>
		[ Description( "Occurs when item is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawItemEventHandler DrawItem
		{
			add { drawItemHandler += value; }
			remove { drawItemHandler -= value; }
		}

		/// <summary>
		/// Draw item background event.
		/// </summary>
		[ Description( "Occurs when item background is drawn" ) ]
		[ Category( "Appearance" ) ]
		public event BetterListViewDrawItemBackgroundEventHandler DrawItemBackground
		{
			add { drawItemBackgroundHandler += value; }
			remove { drawItemBackgroundHandler -= value; }
		}

		#endregion

		#region OnDrawing methods

		/// <summary>
		/// Triggers DrawBackground event.
		/// </summary>
		/// <param name="eventArgs">Draw background event arguments.</param>
		protected virtual void OnDrawBackground( BetterListViewDrawBackgroundEventArgs eventArgs )
		{
			// Sorted-column shading is kept only in the details layout with columns; any other
			// view clears the flag on the arguments before painting, so handlers see the value
			// that was actually used.
			eventArgs.DrawSortedColumn = eventArgs.DrawSortedColumn && ViewInternal == BetterListViewViewInternal.DetailsColumns;

			// Default painting runs before the handlers, so anything they draw lands on top of the
			// default background.
			ListViewPainter.DrawBackground( eventArgs, BackgroundImage, BackgroundImageAlignment, BackgroundImageLayout, this.BackgroundImageOpacity, this.BackColor, this.ColorSortedColumn, this.Enabled );

			if ( this.drawBackgroundHandler != null )
				this.drawBackgroundHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawColumnHeader event.
		/// </summary>
		/// <param name="eventArgs">Draw column header event arguments.</param>
		protected virtual void OnDrawColumnHeader( BetterListViewDrawColumnHeaderEventArgs eventArgs )
		{
			BetterListViewColumnHeaderStyle style = eventArgs.ColumnHeader.GetStyle( this );

			// A header whose style is None skips default painting, yet handlers are still raised
			// and may draw it themselves.
			if( style != BetterListViewColumnHeaderStyle.None )
				ListViewPainter.DrawColumnHeader( eventArgs, this.ImageListColumns, this.Enabled ? eventArgs.ColumnHeaderStateInfo.SortOrder : BetterListViewSortOrder.None, this.Enabled, LayoutColumns.MaximumTextLines );

			if( this.drawColumnHeaderHandler != null )
				this.drawColumnHeaderHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawColumnHeaderBackground event.
		/// </summary>
		/// <param name="eventArgs">Draw column header background event arguments.</param>
		protected virtual void OnDrawColumnHeaderBackground( BetterListViewDrawColumnHeaderBackgroundEventArgs eventArgs )
		{
			int index = eventArgs.ColumnHeader.Index;
			BetterListViewColumnHeaderStateInfo stateInfo = eventArgs.ColumnHeaderStateInfo;
			ColumnHeaderImage headerImage;

			// The header image is chosen from the column index and its current state before the
			// outer bounds are filled.
			this.GetColumnHeaderImage( index, stateInfo, out headerImage );
			ListViewPainter.DrawColumnHeaderBackground( eventArgs.Graphics, eventArgs.ColumnHeaderBounds.BoundsOuter, headerImage );

			if( this.drawColumnHeaderBackgroundHandler != null )
				this.drawColumnHeaderBackgroundHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawDragSelection event.
		/// </summary>
		/// <param name="eventArgs">Draw drag selection event arguments.</param>
		protected virtual void OnDrawDragSelection( BetterListViewDrawDragSelectionEventArgs eventArgs )
		{
			Graphics graphics = eventArgs.Graphics;
			// The rectangle is rebuilt from the cursor at paint time, not read from the arguments,
			// so it follows the mouse even when painting lags behind mouse moves. MousePosition is
			// in screen coordinates, hence the conversion to client coordinates.
			Rectangle selectionCurrent = GetSelectionRectangle( this.PointToClient( MousePosition ) );

			ListViewPainter.DrawDragSelection( graphics, selectionCurrent );

			if( this.drawDragSelectionHandler != null )
				this.drawDragSelectionHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawGroup event.
		/// </summary>
		/// <param name="eventArgs">Draw group event arguments.</param>
		protected virtual void OnDrawGroup( BetterListViewDrawGroupEventArgs eventArgs )
		{
			BetterListViewGroup group = eventArgs.Group;
			BetterListViewGroupStateInfo stateInfo = eventArgs.GroupStateInfo;
			// The background style and expand-button image come from the group together with its
			// current state.
			GetGroupVisualStates( group, stateInfo, out GroupBackgroundStyle backgroundStyle, out GroupExpandButtonImage expandButtonImage );

			BetterListViewLayoutGroups layout = CurrentLayoutGroups;

			ListViewPainter.DrawGroup( eventArgs, this.ImageListGroups, layout.DefaultTextAlignmentHorizontal, layout.DefaultImageAlignmentHorizontal, backgroundStyle, expandButtonImage, this.BackColor, this.Enabled );

			if( this.drawGroupHandler != null )
				this.drawGroupHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawGroupBackground event.
		/// </summary>
		/// <param name="eventArgs">Draw group background event arguments.</param>
		protected virtual void OnDrawGroupBackground( BetterListViewDrawGroupBackgroundEventArgs eventArgs )
		{
			// Hit-test locations are passed only when the current hit test is on this same group
			// by reference; every other group gets None and is drawn without hover state.
			BetterListViewGroupStateInfo stateInfo = GetGroupState( eventArgs.Group, object.ReferenceEquals( HitTestResult.Group, eventArgs.Group ) ? HitTestResult.Locations : BetterListViewHitTestLocations.None );

			GetGroupVisualStates( eventArgs.Group, stateInfo, out GroupBackgroundStyle backgroundStyle, out GroupExpandButtonImage expandButtonImage );
			ListViewPainter.DrawGroupBackground( eventArgs.Graphics, eventArgs.Group, eventArgs.GroupBounds );

			if( this.drawGroupBackgroundHandler != null )
				this.drawGroupBackgroundHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawInsertionMark event.
		/// </summary>
		/// <param name="eventArgs">Draw insertion mark event arguments.</param>
		protected virtual void OnDrawInsertionMark( BetterListViewDrawInsertionMarkEventArgs eventArgs )
		{
			// The mark is drawn purely from the argument values, so whoever builds the arguments
			// decides position, length, direction, color and enabled look.
			BetterListViewImageUtil.DrawInsertionMark( eventArgs.Graphics, eventArgs.Location, eventArgs.Length, eventArgs.IsHorizontal, eventArgs.Color, eventArgs.IsEnabled );

			if ( this.drawInsertionMarkHandler != null )
				this.drawInsertionMarkHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawItem event.
		/// </summary>
		/// <param name="eventArgs">Draw item event arguments.</param>
		protected virtual void OnDrawItem( BetterListViewDrawItemEventArgs eventArgs )
		{
			bool enabled = eventArgs.DrawEnabled;
			bool focused = eventArgs.DrawFocused;
			BetterListViewItem item = eventArgs.Item;
			BetterListViewItemStateInfo itemState = eventArgs.ItemStateInfo;

			// Both values feed the selection box and the item drawing below, so they are worked
			// out once here.
			GetItemVisualStates( enabled, focused, item, itemState, out ItemDrawState drawState, out ItemDrawContext drawContext );
			bool itemSelected = eventArgs.DrawSelection;

			// The selection box is drawn only when the arguments ask for it and the visual state
			// is something other than None.
			if( itemSelected && drawState != ItemDrawState.None )
			{
				// Only an item that is its own SelectableItem paints a selection box; any other
				// item skips the highlight and still draws its content below.
				if( object.ReferenceEquals( eventArgs.Item, eventArgs.Item.SelectableItem ) )
				{
					ItemDrawFlags drawFlags = ItemDrawFlags.Default;

					if( FocusRectangleDisplayed )
						drawFlags |= ItemDrawFlags.FocusRectangle;

					// The single-boundary flag is dropped while the item carries the DropHighlight
					// state, so a drop target is drawn without it even in a single-boundary
					// layout.
					if( CurrentLayoutItems.SingleBoundary && ( eventArgs.ItemStateInfo.ItemState & BetterListViewItemState.DropHighlight ) != BetterListViewItemState.DropHighlight )
						drawFlags |= ItemDrawFlags.SingleBoundary;

					// -1 means no focused cell. A column index is passed only when the control has
					// input focus, keyboard navigation is not suspended and the navigated item is
					// this item by reference.
					int focusedArea = -1;
					if( this.Focused && !NavigationState.IsEmpty && object.ReferenceEquals( NavigationState.Element, eventArgs.Item ) )
						focusedArea = NavigationState.ColumnIndex;

					ListViewPainter.DrawItemSelection( eventArgs.Graphics, eventArgs.ItemBounds, drawState, this.BackColor, drawFlags, focusedArea );
				}
			}

			BetterListViewLayoutItems layoutItems = CurrentLayoutItems;

			// The sub-item count passed is the column count in details view (1 when headers are
			// hidden, so only the main label is drawn), and the item's own sub-item count in other
			// views. Full-row drawing is forced on outside details view. The label-edit index is
			// the edited sub-item only while label edit is running on this very item; otherwise
			// -1, so no cell is left blank for an editor.
			ListViewPainter.DrawItem( eventArgs, this.ImageListCurrent, layoutItems.ImageBorderType, layoutItems.ImageBorderThickness, layoutItems.ImageBorderColor, this.ColorSearchHighlight, this.ColorSearchHighlightBorder, this.ColorSearchHighlightText, layoutItems.DefaultTextAlignmentHorizontal, layoutItems.DefaultTextAlignmentVertical, drawState, drawContext, eventArgs.ItemStateInfo.CheckBoxStates, ( View == BetterListViewView.Details ? ( ColumnsVisible ? Columns.Count : 1 ) : eventArgs.Item.SubItems.Count ), this.Enabled, View != BetterListViewView.Details || FullRowSelect, ( InteractionState.State == BetterListViewState.LabelEdit && object.ReferenceEquals( eventArgs.Item, InteractionState.LabelEditInfo.Target.Item ) ) ? InteractionState.LabelEditInfo.Target.Index : -1, this.CacheImages );

			if( this.drawItemHandler != null )
				this.drawItemHandler( this, eventArgs );
		}

		/// <summary>
		/// Triggers DrawItemBackground event.
		/// </summary>
		/// <param name="eventArgs">Draw item background event arguments.</param>
		protected virtual void OnDrawItemBackground( BetterListViewDrawItemBackgroundEventArgs eventArgs )
		{
			// Default background painting happens only while the control is enabled; handlers are
			// raised in either state. The column count is 0 when headers are hidden.
			if( this.Enabled )
				ListViewPainter.DrawItemBackground( eventArgs.Graphics, eventArgs.Item, eventArgs.ItemBounds, this.ColumnsVisible ? this.Columns.Count : 0 );

			if( this.drawItemBackgroundHandler != null )
				this.drawItemBackgroundHandler( this, eventArgs );
		}
		#endregion

		#region Fired events

		/// <summary>
		/// After item sort event.
		/// </summary>
		[ Description( "Occurs when items has been sorted" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewAfterItemSortEventHandler AfterItemSort
		{
			add { afterItemSortHandler += value; }
			remove { afterItemSortHandler -= value; }
		}

		/// <summary>
		/// After label editting event.
		/// </summary>
		[ Description( "Occurs when the label for an item is edited by the user" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewLabelEditEventHandler AfterLabelEdit
		{
			add { afterLabelEditHandler += value; }
			remove { afterLabelEditHandler -= value; }
		}

		/// <summary>
		/// After label edit has been cancelled event.
		/// </summary>
		[ Description( "Occurs when the label for an item is edited by the user; label edit still can be cancelled" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewLabelEditCancelEventHandler AfterLabelEditCancel
		{
			add { afterLabelEditCancelHandler += value; }
			remove { afterLabelEditCancelHandler -= value; }
		}

		/// <summary>
		/// After label editting with embedded control event.
		/// </summary>
		[ Description( "Occurs after item/sub-item label is edited by the user with embedded control" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewAfterLabelEditEmbeddedControlEventHandler AfterLabelEditEmbeddedControl
		{
			add { afterLabelEditEmbeddedControlHandler += value; }
			remove { afterLabelEditEmbeddedControlHandler -= value; }
		}
		/// <summary>
		/// Before item sort event.
		/// </summary>
		[ Description( "Occurs before items are sorted" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewBeforeItemSortEventHandler BeforeItemSort
		{
			add { beforeItemSortHandler += value; }
			remove { beforeItemSortHandler -= value; }
		}

		/// <summary>
		/// Before label editting event.
		/// </summary>
		[ Description( "Occurs when the user starts editing the label of an item" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewLabelEditCancelEventHandler BeforeLabelEdit
		{
			add { beforeLabelEditHandler += value; }
			remove { beforeLabelEditHandler -= value; }
		}

		/// <summary>
		/// Checked items changed event.
		/// </summary>
		[ Description( "Occurs when the CheckedItems collection changes" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewCheckedItemsChangedEventHandler CheckedItemsChanged
		{
			add { checkedItemsChangedHandler += value; }
			remove { checkedItemsChangedHandler -= value; }
		}

		/// <summary>
		/// Selection focused item has been changed event.
		/// </summary>
		[ Description( "Occurs when selection focused element has been changed" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewFocusedItemChangedEventHandler FocusedItemChanged
		{
			add { focusedItemChangedHandler += value; }
			remove { focusedItemChangedHandler -= value; }
		}

		/// <summary>
		/// Item selection state has been changed event.
		/// </summary>
		[ Description( "Occurs when selection state of an item change" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewItemSelectionChangedEventHandler ItemSelectionChanged
		{
			add { itemSelectionChangedHandler += value; }
			remove { itemSelectionChangedHandler -= value; }
		}

		/// <summary>
		/// Selected item index has been changed event.
		/// </summary>
		[ Description( "Occurs when selected item index has changed" ) ]
		[ Category( "Behavior" ) ]
		public event EventHandler SelectedIndexChanged
		{
			add { selectedIndexChangedHandler += value; }
			remove { selectedIndexChangedHandler -= value; }
		}

		/// <summary>
		/// Selected items changed event.
		/// </summary>
		[ Description( "Occurs when Indices collection changes" ) ]
		[ Category( "Behavior" ) ]
		public event BetterListViewSelectedItemsChangedEventHandler SelectedItemsChanged
		{
			add { selectedItemsChangedHandler += value; }
			remove { selectedItemsChangedHandler -= value; }
		}
		#endregion

		#region OnFired methods

		/// <summary>
		/// Raises the AfterItemSort event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnAfterItemSort( BetterListViewAfterItemSortEventArgs eventArgs )
		{
			if( this.afterItemSortHandler != null )
				this.afterItemSortHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the AfterLabelEdit event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnAfterLabelEdit( BetterListViewLabelEditEventArgs eventArgs )
		{
			if( this.afterLabelEditHandler != null )
				this.afterLabelEditHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the AfterLabelEditCancel event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnAfterLabelEditCancel( BetterListViewLabelEditCancelEventArgs eventArgs )
		{
			if( this.afterLabelEditCancelHandler != null )
				this.afterLabelEditCancelHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the AfterLabelEditEmbeddedControl event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnAfterLabelEditEmbeddedControl( BetterListViewAfterLabelEditEmbeddedControlEventArgs eventArgs )
		{
			if( this.afterLabelEditEmbeddedControlHandler != null )
				this.afterLabelEditEmbeddedControlHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the BeforeItemSort event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnBeforeItemSort( BetterListViewBeforeItemSortEventArgs eventArgs )
		{
			if( this.beforeItemSortHandler != null )
				this.beforeItemSortHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the BeforeLabelEdit event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnBeforeLabelEdit( BetterListViewLabelEditCancelEventArgs eventArgs )
		{
			if( this.beforeLabelEditHandler != null )
				this.beforeLabelEditHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the CheckedItemsChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnCheckedItemsChanged( BetterListViewCheckedItemsChangedEventArgs eventArgs )
		{
			if( this.checkedItemsChangedHandler != null )
				this.checkedItemsChangedHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the FocusedItemChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnFocusedItemChanged( BetterListViewFocusedItemChangedEventArgs eventArgs )
		{
			if( this.focusedItemChangedHandler != null )
				this.focusedItemChangedHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the ItemSelectionChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnItemSelectionChanged( BetterListViewItemSelectionChangedEventArgs eventArgs )
		{
			if( this.itemSelectionChangedHandler != null )
				this.itemSelectionChangedHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the SelectedIndexChanged event.
		/// </summary>
		/// <param name="sender">Object that fires the event.</param>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnSelectedIndexChanged( object sender, EventArgs eventArgs )
		{
			// The sender given by the caller is passed on as is, rather than this control.
			if( this.selectedIndexChangedHandler != null )
				this.selectedIndexChangedHandler( sender, eventArgs );
		}

		/// <summary>
		/// Raises the SelectedItemsChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnSelectedItemsChanged( BetterListViewSelectedItemsChangedEventArgs eventArgs )
		{
			if( this.selectedItemsChangedHandler != null )
				this.selectedItemsChangedHandler( this, eventArgs );
		}
		#endregion

		#region Data binding events

		/// <summary>
		/// Data source changed event.
		/// </summary>
		[ Category( "Data" ) ]
		[ Description( "Occurs when DataSource property changes" ) ]
		public event EventHandler DataSourceChanged
		{
			add { dataSourceChangedHandler += value; }
			remove { dataSourceChangedHandler -= value; }
		}

		/// <summary>
		/// Display member changed event.
		/// </summary>
		[ Description( "Occurs when DisplayMember property changed" ) ]
		[ Category( "Data" ) ]
		public event EventHandler DisplayMemberChanged
		{
			add { displayMemberChangedHandler += value; }
			remove { displayMemberChangedHandler -= value; }
		}
		#endregion

		#region Data binding OnXXX

		/// <summary>
		/// Raises the DataSourceChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnDataSourceChanged( EventArgs eventArgs )
		{
			if( this.dataSourceChangedHandler != null )
				this.dataSourceChangedHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the DisplayMemberChanged event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnDisplayMemberChanged( EventArgs eventArgs )
		{
			if( this.displayMemberChangedHandler != null )
				this.displayMemberChangedHandler( this, eventArgs );
		}
		#endregion

		#region Drag and Drop events

		/// <summary>
		/// Before item dragging event.
		/// </summary>
		[ Description( "Occurs before Drag and Drop operation is initiated" ) ]
		[ Category( "Drag Drop" ) ]
		public event BetterListViewBeforeDragEventHandler BeforeDrag
		{
			add { beforeDragHandler += value; }
			remove { beforeDragHandler -= value; }
		}

		/// <summary>
		/// Drag drop effect setting event.
		/// </summary>
		[ Description( "Occurs when Drag and Drop effect is being set" ) ]
		[ Category( "Drag Drop" ) ]
		public event BetterListViewDragDropEffectSettingEventHandler DragDropEffectSetting
		{
			add { dragDropEffectSettingHandler += value; }
			remove { dragDropEffectSettingHandler -= value; }
		}

		/// <summary>
		/// Drag drop exception event.
		/// </summary>
		[ Description( "Occurs when an exception is thrown during Drag and Drop operation" ) ]
		[ Category( "Drag Drop" ) ]
		public event BetterListViewDragDropExceptionEventHandler DragDropException
		{
			add { dragDropExceptionHandler += value; }
			remove { dragDropExceptionHandler -= value; }
		}

		/// <summary>
		/// Item dragging event.
		/// </summary>
		[ Description( "Occurs when an item is being dragged" ) ]
		[ Category( "Drag Drop" ) ]
		public event BetterListViewItemDragEventHandler ItemDrag
		{
			add { itemDragHandler += value; }
			remove { itemDragHandler -= value; }
		}

		/// <summary>
		/// Item dropping event.
		/// </summary>
		[ Description( "Occurs when an item is dropped on the control" ) ]
		[ Category( "Drag Drop" ) ]
		public event BetterListViewItemDropEventHandler ItemDrop
		{
			add { itemDropHandler += value; }
			remove { itemDropHandler -= value; }
		}
		#endregion

		#region Drag and Drop OnXXXX

		/// <summary>
		/// Raises the BeforeDrag event.
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnBeforeDrag( BetterListViewBeforeDragEventArgs eventArgs )
		{
			if( this.beforeDragHandler != null )
				this.beforeDragHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the <see cref="DragDropEffectSetting" /> event.
		/// </summary>
		/// <param name="eventArgs">Event data.</param>
		protected virtual void OnDragDropEffectSetting( BetterListViewDragDropEffectSettingEventArgs eventArgs )
		{
			// The default effect is Move only for an item reorder whose source allows Move; every
			// other drag gets None. Example: AllowedEffect Copy|Move on a reorder gives Move, Copy
			// alone gives None. Handlers run afterwards and can set any effect.
			if( eventArgs.IsItemReorder && ( eventArgs.AllowedEffect & DragDropEffects.Move ) == DragDropEffects.Move )
				eventArgs.Effect = DragDropEffects.Move;
			else
				eventArgs.Effect = DragDropEffects.None;

			if( this.dragDropEffectSettingHandler != null )
				this.dragDropEffectSettingHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the <see cref="DragDropException" /> event.
		/// </summary>
		/// <param name="eventArgs">Event data.</param>
		protected virtual void OnDragDropException( BetterListViewDragDropExceptionEventArgs eventArgs )
		{
			if( this.dragDropExceptionHandler != null )
				this.dragDropExceptionHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the ItemDrag event. 
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnItemDrag( BetterListViewItemDragEventArgs eventArgs )
		{
			if( this.itemDragHandler != null )
				this.itemDragHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the ItemDrop event. 
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnItemDrop( BetterListViewItemDropEventArgs eventArgs )
		{
			if( this.itemDropHandler != null )
				this.itemDropHandler( this, eventArgs );
		}
		#endregion

		#region Mouse events

		/// <summary>
		/// Item mouse hover event.
		/// </summary>
		[ Description( "Occurs when mouse hovers over an item" ) ]
		[ Category( "Mouse" ) ]
		public event BetterListViewItemMouseHoverEventHandler ItemMouseHover
		{
			add { itemMouseHoverHandler += value; }
			remove { itemMouseHoverHandler -= value; }
		}
		#endregion

		#region Mouse OnXXXX

		/// <summary>
		/// Raises the ItemMouseHover event.
		/// </summary>
		/// <param name="eventArgs">Event data.</param>
		protected virtual void OnItemMouseHover( BetterListViewItemMouseHoverEventArgs eventArgs )
		{
			if( this.itemMouseHoverHandler != null )
				this.itemMouseHoverHandler( this, eventArgs );
		}
		#endregion

		#region Property changed events

		/// <summary>
		/// Column width changed event.
		/// </summary>
		[ Description( "Occurs when column header width has been changed" ) ]
		[ Category( "Property Changed" ) ]
		public event BetterListViewColumnWidthChangedEventHandler ColumnWidthChanged
		{
			add { columnWidthChangedHandler += value; }
			remove { columnWidthChangedHandler -= value; }
		}

		/// <summary>
		/// Column width changing event.
		/// </summary>
		[ Description( "Occurs when column header width is being changed" ) ]
		[ Category( "Property Changed" ) ]
		public event BetterListViewColumnWidthChangingEventHandler ColumnWidthChanging
		{
			add { columnWidthChangingHandler += value; }
			remove { columnWidthChangingHandler -= value; }
		}

		/// <summary>
		/// View changed event.
		/// </summary>
		[ Description( "Occurs when View property value has been changed" ) ]
		[ Category( "Property Changed" ) ]
		public event BetterListViewViewChangedEventHandler ViewChanged
		{
			add { viewChangedHandler += value; }
			remove { viewChangedHandler -= value; }
		}
		#endregion

		#region Property Changed OnXXXX

		/// <summary>
		/// Raises the ColumnWidthChanged event. 
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnColumnWidthChanged( BetterListViewColumnWidthChangedEventArgs eventArgs )
		{
			if( this.columnWidthChangedHandler != null )
				this.columnWidthChangedHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the ColumnWidthChanging event. 
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		protected virtual void OnColumnWidthChanging( BetterListViewColumnWidthChangingEventArgs eventArgs )
		{
			if( this.columnWidthChangingHandler != null )
				this.columnWidthChangingHandler( this, eventArgs );
		}

		/// <summary>
		/// Raises the ViewChanged event.
		/// </summary>
		/// <param name="eventArgs">Event data.</param>
		protected virtual void OnViewChanged( BetterListViewViewChangedEventArgs eventArgs )
		{
			if( this.viewChangedHandler != null )
				this.viewChangedHandler( this, eventArgs );
		}
		#endregion

		#region Functions

		/// <summary>
		/// Initialize predefined group.
		/// </summary>
		private void CreateDefaultGroup()
		{
			// The cast on null selects the constructor overload that takes a string as its first
			// argument; without it the call could be ambiguous between overloads.
			defaultGroup = new BetterListViewGroup( ( string )null, ResourceStrings.GetString( 7931 ), TextAlignmentHorizontal.Left, this );
			try
			{
				// The setting is changed inside an update block so it does not trigger layout and
				// redraw on its own.
				BeginUpdate();
				defaultGroup.AllowShowExpandButton = false;
			}
			finally
			{
				// Ending the update sits in finally so the control does not stay in update mode if
				// the setter throws.
				EndUpdate( true );
			}
		}

		/// <summary>
		/// Get the group in which an item is shown.
		/// </summary>
		/// <param name="item">Item for which group we will search for.</param>
		/// <param name="visibleOnly">If true then null is returned when the group is not displayed.</param>
		private BetterListViewGroup ResolveItemGroup( BetterListViewItem item, bool visibleOnly )
		{
			// Rules: with groups hidden every item belongs to the default group, and visibleOnly
			// then always yields null; with groups shown an item without its own group falls into
			// the default group. The item is read only when groups are shown, so with ShowGroups
			// false a null item still gets a result.
			BetterListViewGroup group;

			if( !ShowGroups )
			{
				if( visibleOnly )
					return null;

				group = defaultGroup;
			}
			else
			{
				group = item.Group;

				if( group == null )
					group = defaultGroup;
			}

			// The default group counts as hidden when its header is hidden, so with visibleOnly
			// set an item that falls back to it yields null even while groups are shown. Example:
			// ShowGroups true, item.Group null, ShowDefaultGroupHeader false and visibleOnly true
			// gives null; the same call with visibleOnly false gives the default group.
			if( visibleOnly && object.ReferenceEquals( group, defaultGroup ) && !ShowDefaultGroupHeader )
				return null;

			return group;
		}
		#endregion
	}
}
