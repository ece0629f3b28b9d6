/*
 * Handles the receiving side of drag and drop for the list view and paints its content.
 * OnDragDrop, OnDragLeave and OnQueryContinueDrag each return the interaction state to Normal.
 * They clear the insertion mark when the drop display is InsertionMark and route exceptions to
 * OnDragDropException, with an optional message box. HandleDragOver lets handlers choose the drop
 * effect, then places the insertion mark and starts or stops auto scrolling, while a WinForms
 * timer expands the group under the pointer after AutoExpandDelay. DrawingRedrawCore paints in
 * fixed layers clipped to the invalidated region, and two recursive helpers fill a dictionary from
 * source item addresses to target addresses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
	/// <summary>
	/// Ultimate ListView control replacement
	/// </summary>
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		/// <summary>
		/// Event raiser
		/// </summary>
		/// <param name="drgevent"><see cref="DragEventArgs"/></param>
		protected override void OnDragDrop( DragEventArgs drgevent )
		{
			// Design mode and read-only controls ignore the drop entirely; base.OnDragDrop is not
			// called either, so DragDrop subscribers get nothing in these cases.
			if ( DesignMode || ReadOnly )
				return;

			try
			{
				// Read before OnItemDrop runs, so the selection held before the drop is the one
				// reapplied at the end, whatever the drop handlers change.
				SelectionSnapshot selectionSnapshot = SelectionSnapshot;
				// The first lookup, with the flag false, only finds the item under the pointer.
				// The drop display depends on that item, so the second lookup passes whether its
				// display is InsertionMark, as HandleDragOver does with true.
				BetterListViewInsertionLocation location = GetDropInfo( drgevent.X, drgevent.Y, false );
				BetterListViewItem dropItem = !location.IsEmpty ? GetItemFromAddress( location.Address ) : null;
				location = GetDropInfo( drgevent.X, drgevent.Y, this.GetDropDisplay( dropItem ) == BetterListViewDragDropDisplay.InsertionMark );

				// Stopping the timer here means no pending tick can expand a group after the drop
				// has been handled.
				this.StopAutoExpandTimer();

				try
				{
					// Paired with ResumeSelectionChanged and EndUpdate in the finally block, so an
					// exception from a drop handler still resumes updates and selection events.
					BeginUpdate();
					SuppressSelectionChanged();

					// An empty location means nothing under the pointer accepts the drop;
					// OnItemDrop is skipped, but the state reset and selection restore below still
					// run.
					if ( !location.IsEmpty )
					{
						// The item is looked up again from the second-pass address, which can
						// differ from dropItem found on the first pass.
						BetterListViewItemDropEventArgs itemDropEventArgs = new BetterListViewItemDropEventArgs( drgevent.Data, drgevent.KeyState, drgevent.X, drgevent.Y, drgevent.AllowedEffect, drgevent.Effect, GetItemFromAddress( location.Address ), location.DropPart );
						OnItemDrop( itemDropEventArgs );
					}

					// This check runs before the interaction state is reset below; GetDropDisplay
					// returns None outside ItemDrag, so moving it later would leave the mark
					// drawn.
					if ( this.GetDropDisplay( dropItem ) == BetterListViewDragDropDisplay.InsertionMark )
					{
						insertionMark = BetterListViewInsertionMark.Empty;
						this.Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
					}

					// The state is read, changed to Normal and written back through
					// SetInteractionState, the same pattern as the other drag handlers.
					InteractionState interactionState = InteractionState;
					interactionState.State = BetterListViewState.Normal;

					BetterListViewItem firstSnapshotItem = null;

					// The first key enumerated from selectionSnapshot.HitTestItemMap becomes the focused item. With an
					// empty snapshot, focus uses BetterListViewNavigationState.Empty.
					if ( selectionSnapshot.HitTestItemMap.Count != 0 )
					{
						foreach ( BetterListViewItem item in selectionSnapshot.HitTestItemMap.Keys )
						{
							firstSnapshotItem = item;
							break;
						}
					}

					BetterListViewNavigationState navigationState = firstSnapshotItem != null
						? new BetterListViewNavigationState( firstSnapshotItem, 0 )
						: BetterListViewNavigationState.Empty;

					// Order matters: the state returns to Normal first, then focus is set, then
					// the snapshot is applied, both with DragDrop as the change mode while
					// selection events are suppressed.
					this.SetInteractionState( interactionState );
					this.SetFocusedElement( navigationState, BetterListViewSelectionChangeMode.DragDrop );
					this.ApplySelectionSnapshot( selectionSnapshot, BetterListViewSelectionChangeMode.DragDrop );
				}
				finally
				{
					ResumeSelectionChanged();
					EndUpdate();
				}

				// The DragDrop event is raised only after the control's own state is restored, and
				// only when nothing above threw.
				base.OnDragDrop( drgevent );
			}
			catch ( Exception ex )
			{
				// The exception is wrapped in an ApplicationException whose message is the text
				// from AppendDiagnostics, with the original as the inner exception. The message
				// box still shows the original ex, not the wrapper.
				StringBuilder stringBuilder = new StringBuilder();
				this.AppendDiagnostics( ref stringBuilder );

				BetterListViewDragDropExceptionEventArgs eventArgs = new BetterListViewDragDropExceptionEventArgs( new ApplicationException( stringBuilder.ToString(), ex ) );
				// A handler can turn off ShowExceptionDialog to suppress the message box; in
				// either case the exception is swallowed, not rethrown.
				OnDragDropException( eventArgs );

				if ( eventArgs.ShowExceptionDialog )
					ShowExceptionMessage( ex );
			}
		}

		/// <summary>
		/// Event raiser
		/// </summary>
		/// <param name="e"><see cref="EventArgs"/></param>
		protected override void OnDragLeave( EventArgs e )
		{
			if ( DesignMode || ReadOnly )
				return;

			try
			{
				this.StopAutoExpandTimer();

				// With no item under the pointer to consult, the control-wide setting for the
				// current drag direction decides whether the mark is cleared.
				if ( this.GetDefaultDropDisplay() == BetterListViewDragDropDisplay.InsertionMark )
				{
					insertionMark = BetterListViewInsertionMark.Empty;
					this.Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
				}

				InteractionState interactionState = InteractionState;

				interactionState.State = BetterListViewState.Normal;

				this.SetInteractionState( interactionState );
				// Clearing the hit test info drops hot tracking left from the last pointer
				// position before RefreshView repaints.
				this.SetHitTestInfo( BetterListViewHitTestInfo.Empty );
				RefreshView();

				base.OnDragLeave( e );
			}
			catch ( Exception ex )
			{
				// Unlike OnDragDrop, the exception is passed on without the diagnostics wrapper.
				BetterListViewDragDropExceptionEventArgs eventArgs = new BetterListViewDragDropExceptionEventArgs( ex );
				OnDragDropException( eventArgs );

				if ( eventArgs.ShowExceptionDialog )
					ShowExceptionMessage( ex );
			}
		}

		/// <summary>
		/// Event raiser
		/// </summary>
		/// <param name="qcdevent"><see cref="QueryContinueDragEventArgs"/></param>
		protected override void OnQueryContinueDrag( QueryContinueDragEventArgs qcdevent )
		{
			if ( DesignMode || ReadOnly )
				return;

			try
			{
				// With AllowDrop false the control gets no DragDrop or DragLeave for its own drag.
				// Escape, or any mouse button state other than left alone, therefore resets the
				// state here instead.
				if ( !AllowDrop )
				{
					if ( qcdevent.EscapePressed || MouseButtons != MouseButtons.Left )
					{
						InteractionState interactionState = InteractionState;
						interactionState.State = BetterListViewState.Normal;

						this.SetInteractionState( interactionState );
						RefreshView();
					}
				}

				// qcdevent.Action is left untouched here; the base call still raises
				// QueryContinueDrag for subscribers.
				base.OnQueryContinueDrag( qcdevent );
			}
			catch ( Exception ex )
			{
				BetterListViewDragDropExceptionEventArgs eventArgs = new BetterListViewDragDropExceptionEventArgs( ex );
				OnDragDropException( eventArgs );

				if ( eventArgs.ShowExceptionDialog )
					ShowExceptionMessage( ex );
			}
		}

		private static void ShowExceptionMessage( Exception ex )
		{
			// Shows the exception's full ToString text, including the stack trace, in a modal box
			// whose caption is read from the resource strings.
			MessageBox.Show( ex.ToString(), ResourceStrings.GetString( 804 ), MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		/// <summary>
		/// Flattens a subtree onto one level under sourceParentAddress.ParentAddress, depth-first:
		/// each unmapped address gets index sourceParentAddress.Index + recordIndex, and
		/// recordIndex counts across the whole recursion. Example: parent index 5, items A
		/// (children A1, A2) and B, recordIndex 0, so A→5, A1→6, A2→7, B→8. Addresses already in
		/// map are skipped with their children and do not advance recordIndex.
		/// </summary>
		private static void MapItemAddresses( BetterListViewAddress sourceParentAddress, BetterListViewAddress[] subitemsAddresses, BetterListViewItemCollection targetCollection, Dictionary<BetterListViewAddress, BetterListViewAddress> map, ref int recordIndex )
		{
			for ( var i = 0; i < subitemsAddresses.Length; i++ )
			{
				BetterListViewAddress sourceItemAddress = subitemsAddresses[ i ];

				if ( !map.ContainsKey( sourceItemAddress ) )
				{
					BetterListViewAddress targetItemAddress = new BetterListViewAddress( sourceParentAddress.Index + recordIndex, sourceParentAddress.ParentAddress );
					map.Add( sourceItemAddress, targetItemAddress );

					recordIndex++;

					// Items are read from targetCollection at the same position i as their
					// address, so the two must line up and targetCollection needs at least
					// subitemsAddresses.Length items.
					BetterListViewItem sourceItem = targetCollection[ i ];
					BetterListViewItemCollection sourceSubitemCollection = sourceItem.ChildItems;
					int sourceSubitemCollectionCount = sourceSubitemCollection.Count;

					if ( sourceSubitemCollectionCount != 0 )
					{
						BetterListViewAddress[] sourceSubitemAddressList = new BetterListViewAddress[ sourceSubitemCollectionCount ];

						for ( var j = 0; j < sourceSubitemCollectionCount; j++ )
							sourceSubitemAddressList[ j ] = new BetterListViewAddress( j, sourceItemAddress );

						MapItemAddresses( sourceParentAddress, sourceSubitemAddressList, sourceSubitemCollection, map, ref recordIndex );
					}
				}
			}
		}

		/// <summary>
		/// Keeps the hierarchy: item i maps to index sourceParentAddress.Index + i under
		/// sourceParentAddress.ParentAddress, and children restart at index 0 under their parent's
		/// new target address. Example: parent (5, P), items A (children A1, A2) and B: A→(5,P),
		/// B→(6,P), A1→(0,(5,P)), A2→(1,(5,P)).
		/// </summary>
		private static void MapItemAddressesFlat( BetterListViewAddress sourceParentAddress, BetterListViewAddress[] subitemsAddresses, BetterListViewItemCollection targetCollection, Dictionary<BetterListViewAddress, BetterListViewAddress> map )
		{
			for ( var i = 0; i < subitemsAddresses.Length; i++ )
			{
				BetterListViewAddress sourceItemAddress = subitemsAddresses[ i ];
				BetterListViewAddress targetItemAddress = new BetterListViewAddress( sourceParentAddress.Index + i, sourceParentAddress.ParentAddress );

				// Unlike MapItemAddresses there is no ContainsKey check, so a source address
				// already in map makes Dictionary.Add throw ArgumentException.
				map.Add( sourceItemAddress, targetItemAddress );

				BetterListViewItem sourceItem = targetCollection[ i ];
				BetterListViewItemCollection sourceSubitemCollection = sourceItem.ChildItems;
				int sourceSubitemCollectionCount = sourceSubitemCollection.Count;

				if ( sourceSubitemCollectionCount != 0 )
				{
					BetterListViewAddress sourceSubitemParentAddress = new BetterListViewAddress( 0, targetItemAddress );
					BetterListViewAddress[] sourceSubitemAddressList = new BetterListViewAddress[ sourceSubitemCollectionCount ];

					for ( var j = 0; j < sourceSubitemCollectionCount; j++ )
						sourceSubitemAddressList[ j ] = new BetterListViewAddress( j, sourceItemAddress );

					MapItemAddressesFlat( sourceSubitemParentAddress, sourceSubitemAddressList, sourceSubitemCollection, map );
				}
			}
		}

		private void InitializeAutoExpandTimer()
		{
			// A System.Windows.Forms.Timer, so Tick runs on the UI thread. This must run before
			// StartAutoExpandTimer or StopAutoExpandTimer, which dereference autoExpandTimer.
			autoExpandTimer = new Timer();
			autoExpandTimer.Tick += this.OnAutoExpandTick;
		}

		private BetterListViewDragDropDisplay GetDefaultDropDisplay()
		{
			// A null item makes GetDropDisplay skip per-item overrides and return the control-wide
			// setting for the drag direction.
			return this.GetDropDisplay( null );
		}

		/// <summary>
		/// Outside an item drag the result is always None. An item's own setting wins unless it is
		/// Default. External drags use the external settings, Internal and Reorder drags the
		/// internal ones, and any other mode throws.
		/// </summary>
		private BetterListViewDragDropDisplay GetDropDisplay( BetterListViewItem dropItem )
		{
			InteractionState currentControlState = InteractionState;

			switch ( currentControlState.State )
			{
			case BetterListViewState.ItemDrag:
			{
				BetterListViewDragSource dragInfo = InteractionState.dragInfo;

				switch ( dragInfo.Direction )
				{
				case BetterListViewDragMode.External:
					return dropItem == null || dropItem.CustomDropDisplayExternal == BetterListViewDragDropDisplay.Default
						? ItemDropDisplayExternal
						: dropItem.CustomDropDisplayExternal;

				case BetterListViewDragMode.Internal:
				case BetterListViewDragMode.Reorder:
					return dropItem == null || dropItem.CustomDropDisplayInternal == BetterListViewDragDropDisplay.Default
						? ItemDropDisplayInternal
						: dropItem.CustomDropDisplayInternal;

				default:
					// Any drag direction other than External, Internal or Reorder throws; the
					// message is formatted from a resource string with the direction value.
					throw new ApplicationException( string.Format( ResourceStrings.GetString( 788 ), InteractionState.dragInfo.Direction ) );
				}
			}

			default:
				return BetterListViewDragDropDisplay.None;
			}
		}

		/// <summary>
		/// Returns true only when the mark changed. Comparing with == first lets repeated DragOver
		/// events at the same spot skip the invalidation and repaint.
		/// </summary>
		private bool SetInsertionMark( BetterListViewInsertionMark newInsertionMark )
		{
			if ( newInsertionMark == insertionMark )
				return false;

			insertionMark = newInsertionMark;
			this.Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );

			return true;
		}

		private void HandleDragOver( DragEventArgs e )
		{
			InteractionState currentControlState = InteractionState;

			// Only a Reorder drag falls back to Move, and only when the handler leaves the effect at
			// None and item reordering is enabled.
			bool allowCopyModifier = ( currentControlState.dragInfo.Direction == BetterListViewDragMode.Reorder );
			BetterListViewDragDropEffectSettingEventArgs effectSettingArgs = new BetterListViewDragDropEffectSettingEventArgs( e.Data, e.KeyState, e.X, e.Y, e.AllowedEffect, e.Effect, allowCopyModifier, true );

			// Handlers may change Effect and UpdateInsertionMark on effectSettingArgs; both are
			// read back below.
			OnDragDropEffectSetting( effectSettingArgs );

			if ( effectSettingArgs.Effect == DragDropEffects.None && allowCopyModifier && ItemReorderMode == BetterListViewItemReorderMode.Enabled )
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = effectSettingArgs.Effect;

			// Here the insertion-mark flag is always true, unlike the two-pass lookup in
			// OnDragDrop.
			BetterListViewInsertionLocation location = GetDropInfo( e.X, e.Y, true );
			BetterListViewItem dropItem = !location.IsEmpty ? GetItemFromAddress( location.Address ) : null;

			// A mark is shown only when the drop is allowed, the item's display is InsertionMark
			// and a location exists. Otherwise it is cleared only if the handler left
			// UpdateInsertionMark true, so a handler can keep the current mark.
			if ( e.Effect != DragDropEffects.None && this.GetDropDisplay( dropItem ) == BetterListViewDragDropDisplay.InsertionMark && !location.IsEmpty )
			{
				this.SetInsertionMark( new BetterListViewInsertionMark( location, Color.Empty, true ) );
			}
			else if ( effectSettingArgs.UpdateInsertionMark )
			{
				this.SetInsertionMark( BetterListViewInsertionMark.Empty );
			}

			// Auto scrolling starts once, when the source allows Scroll, AllowAutoScroll is set
			// and scrolling is not already running, and Scroll is then added to the effect. If the
			// source disallows Scroll, any running auto scroll stops.
			if ( ( e.AllowedEffect & DragDropEffects.Scroll ) == DragDropEffects.Scroll )
			{
				if ( AllowAutoScroll && !AutoScrollEnabled )
				{
					AutoScrollStart( BetterListViewAutoScrollMode.Inside );

					e.Effect |= DragDropEffects.Scroll;
				}
			}
			else if ( AutoScrollEnabled )
			{
				AutoScrollStop();
			}
		}

		/// <summary>
		/// The hit parts are tested as flags, so any part containing Right (horizontal) or Bottom
		/// (vertical) gives After. Example: a vertical direction with a part containing Top but not
		/// Bottom gives Before.
		/// </summary>
		private BetterListViewDropPart GetDropPart( bool directionVertical, BetterListViewHitPart visibleHitPart )
		{
			if ( !directionVertical )
			{
				return ( visibleHitPart & BetterListViewHitPart.Right ) == BetterListViewHitPart.Right ? BetterListViewDropPart.After : BetterListViewDropPart.Before;
			}
			else
			{
				return ( visibleHitPart & BetterListViewHitPart.Bottom ) == BetterListViewHitPart.Bottom ? BetterListViewDropPart.After : BetterListViewDropPart.Before;
			}
		}

		private void StartAutoExpandTimer()
		{
			// Stopping first makes every call restart the full delay rather than continue a
			// running countdown.
			autoExpandTimer.Stop();

			// A zero delay expands at once; the timer is not used, since a WinForms Timer rejects
			// an Interval of 0.
			if ( AutoExpandDelay == 0 )
			{
				this.ExpandGroupUnderMouse();
				return;
			}

			autoExpandTimer.Interval = AutoExpandDelay;
			autoExpandTimer.Start();
		}

		private void StopAutoExpandTimer()
		{
			autoExpandTimer.Stop();
		}

		/// <summary>
		/// The handler does not stop the timer, so it fires every AutoExpandDelay milliseconds
		/// until StopAutoExpandTimer or StartAutoExpandTimer is called.
		/// </summary>
		private void OnAutoExpandTick( object sender, EventArgs e )
		{
			this.ExpandGroupUnderMouse();
		}

		private void ExpandGroupUnderMouse()
		{
			InteractionState currentControlState = InteractionState;

			// After a drop or a leave the state is Normal, so a late tick does nothing.
			if ( currentControlState.State != BetterListViewState.ItemDrag )
				return;

			// Uses the current pointer position, not the coordinates of the last DragOver event.
			Point mousePosition = PointToClient( MousePosition );
			BetterListViewGroup group = GetGroupAt( mousePosition );

			// Expands only when the group under the pointer is the same instance held in
			// InteractionState.dragInfo.DragOverElement.
			if ( group != null && ReferenceEquals( group, InteractionState.dragInfo.DragOverElement ) )
				group.IsExpanded = true;
		}

		private BetterListViewGroup GetGroupForAddress( BetterListViewAddress address, bool displayDefaultGroup )
		{
			int groupIndex = address.IndexGroup;

			// An IndexGroup of -1 gives the default group only when displayDefaultGroup is true.
			// Any other index outside 0..Groups.Count-1 gives null; for example, index 3 with
			// three groups.
			if ( groupIndex == -1 )
			{
				if ( !displayDefaultGroup )
					return null;

				return defaultGroup;
			}

			if ( groupIndex >= 0 && groupIndex < Groups.Count )
				return Groups[ groupIndex ];

			return null;
		}

		#region Drawing

		private void RaiseDrawColumnHeaderBackground( Graphics graphics, BetterListViewColumnHeader element, BetterListViewColumnHeaderBounds bounds )
		{
			// Only the header currently under the pointer receives the hit-test locations; every
			// other header is given None when its state is computed.
			BetterListViewHitTestLocations hitTestLocations = ReferenceEquals( HitTestResult.ColumnHeader, element ) ? HitTestResult.Locations : BetterListViewHitTestLocations.None;
			BetterListViewColumnHeaderStateInfo stateInfo = this.GetColumnHeaderState( element, hitTestLocations );
			OnDrawColumnHeaderBackground( new BetterListViewDrawColumnHeaderBackgroundEventArgs( graphics, element, bounds, stateInfo ) );
		}

		private void RaiseDrawColumnHeader( Graphics graphics, BetterListViewColumnHeader element, BetterListViewColumnHeaderBounds bounds )
		{
			BetterListViewHitTestLocations hitTestLocations = ReferenceEquals( HitTestResult.ColumnHeader, element ) ? HitTestResult.Locations : BetterListViewHitTestLocations.None;
			BetterListViewColumnHeaderStateInfo stateInfo = this.GetColumnHeaderState( element, hitTestLocations );
			OnDrawColumnHeader( new BetterListViewDrawColumnHeaderEventArgs( graphics, element, bounds, stateInfo ) );
		}

		/// <summary>
		/// The first, last and middle columns use separate image sets, and a single column counts
		/// as the first. A disabled control gets the Normal image, and an unknown state leaves
		/// ColumnHeaderImage.None.
		/// </summary>
		private void GetColumnHeaderImage( int columnIndex, BetterListViewColumnHeaderStateInfo stateInfo, out ColumnHeaderImage headerImage )
		{
			// Starts as None, so an unrecognized state in the enabled branches returns with None.
			headerImage = ColumnHeaderImage.None;

			if ( columnIndex == 0 )
			{
				if ( Enabled )
				{
					switch ( stateInfo.ColumnHeaderState )
					{
					case BetterListViewColumnHeaderState.Hot:
						headerImage = ColumnHeaderImage.FirstHot;
						break;

					case BetterListViewColumnHeaderState.Normal:
						headerImage = ColumnHeaderImage.FirstNormal;
						break;

					case BetterListViewColumnHeaderState.Pressed:
						headerImage = ColumnHeaderImage.FirstPressed;
						break;

					case BetterListViewColumnHeaderState.Sorted:
						headerImage = ColumnHeaderImage.FirstSorted;
						break;

					default:
						return;
					}
				}
				else
				{
					headerImage = ColumnHeaderImage.FirstNormal;
				}
			}
			else if ( columnIndex != Columns.Count - 1 )
			{
				if ( Enabled )
				{
					switch ( stateInfo.ColumnHeaderState )
					{
					case BetterListViewColumnHeaderState.Hot:
						headerImage = ColumnHeaderImage.MiddleHot;
						break;

					case BetterListViewColumnHeaderState.Normal:
						headerImage = ColumnHeaderImage.MiddleNormal;
						break;

					case BetterListViewColumnHeaderState.Pressed:
						headerImage = ColumnHeaderImage.MiddlePressed;
						break;

					case BetterListViewColumnHeaderState.Sorted:
						headerImage = ColumnHeaderImage.MiddleSorted;
						break;

					default:
						return;
					}
				}
				else
				{
					headerImage = ColumnHeaderImage.MiddleNormal;
				}
			}
			else
			{
				if ( Enabled )
				{
					switch ( stateInfo.ColumnHeaderState )
					{
					case BetterListViewColumnHeaderState.Hot:
						headerImage = ColumnHeaderImage.LastHot;
						break;

					case BetterListViewColumnHeaderState.Normal:
						headerImage = ColumnHeaderImage.LastNormal;
						break;

					case BetterListViewColumnHeaderState.Pressed:
						headerImage = ColumnHeaderImage.LastPressed;
						break;

					case BetterListViewColumnHeaderState.Sorted:
						headerImage = ColumnHeaderImage.LastSorted;
						break;

					default:
						return;
					}
				}
				else
				{
					headerImage = ColumnHeaderImage.LastNormal;
				}
			}
		}

		/// <summary>
		/// Draw control content
		/// </summary>
		/// <param name="graphics"><see cref="Graphics"/></param>
		protected override void DrawingRedrawCore( Graphics graphics )
		{
			Rectangle clientRectangle = ClientRectangleInner;

			// A zero-size client area paints nothing, and base.DrawingRedrawCore is not called
			// either.
			if ( clientRectangle.Width <= 0 || clientRectangle.Height <= 0 )
				return;

			Point contentOffset = ContentOffset;
			Point contentOrigin = ContentOrigin;

			Rectangle redrawRectangle = InvalidationInfo.Region;

			// An empty invalidation region is treated as a full repaint of the inner client area.
			if ( redrawRectangle.IsEmpty )
				redrawRectangle = ClientRectangleInner;

			graphics.SetClip( redrawRectangle );

			BetterListViewColumnHeaderBounds sortedColumnBounds = null;

			// Only the first sort key's column is highlighted: ShowAlways needs at least one key
			// and ShowMultiColumnOnly at least two. Example: sorting by column 2 then column 0
			// under ShowMultiColumnOnly highlights column 2.
			switch ( SortedColumnsRowsHighlight )
			{
			case BetterListViewSortedColumnsRowsHighlight.ShowAlways:
			{
				if ( sortList.Count != 0 )
				{
					BetterListViewColumnHeader sortedColumn = Columns[ sortList[ 0 ].ColumnIndex ];

					if ( sortedColumn != null )
						sortedColumnBounds = ( BetterListViewColumnHeaderBounds ) ( ( IBetterListViewLayoutElementDisplayable ) sortedColumn ).LayoutBounds;
				}

				break;
			}

			case BetterListViewSortedColumnsRowsHighlight.ShowMultiColumnOnly:
			{
				if ( sortList.Count > 1 )
				{
					BetterListViewColumnHeader sortedColumn = Columns[ sortList[ 0 ].ColumnIndex ];

					if ( sortedColumn != null )
						sortedColumnBounds = ( BetterListViewColumnHeaderBounds ) ( ( IBetterListViewLayoutElementDisplayable ) sortedColumn ).LayoutBounds;
				}

				break;
			}

			case BetterListViewSortedColumnsRowsHighlight.Hide:
				break;
			}

			if ( sortedColumnBounds != null )
			{
				sortedColumnBounds = ( BetterListViewColumnHeaderBounds ) sortedColumnBounds.Clone();
				// Column bounds are shifted by ContentOffset, while group and item bounds below
				// are shifted by ContentOrigin.
				sortedColumnBounds.Offset( contentOffset );
			}

			Rectangle backgroundBounds = GetContentBounds( HScrollBarVisible, VScrollBarVisible );

			if ( backgroundBounds.Width > 0 && backgroundBounds.Height > 0 )
				OnDrawBackground( new BetterListViewDrawBackgroundEventArgs( graphics, backgroundBounds, sortedColumnBounds ) );

			graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

			Point mousePosition = PointToClient( MousePosition );
			Rectangle headerBounds = HeaderBounds;
			Rectangle contentBounds = BoundsContent;

			// From here the body layers are clipped to the content bounds intersected with the
			// redraw rectangle, so they cannot paint over the header.
			graphics.SetClip( contentBounds );
			graphics.IntersectClip( redrawRectangle );

			// Group backgrounds are painted only when the control is enabled. The default group is
			// included only with ShowDefaultGroupHeader.
			if ( ShowGroupHeaders && Enabled )
			{
				for ( int groupIndex = visibleGroupRange.First; groupIndex <= visibleGroupRange.Last; groupIndex++ )
				{
					BetterListViewGroup group = visibleGroups[ groupIndex ];

					if ( !ReferenceEquals( group, defaultGroup ) || ShowDefaultGroupHeader )
					{
						BetterListViewGroupBounds groupBounds = ( BetterListViewGroupBounds ) ( ( IBetterListViewLayoutElementDisplayable ) group ).LayoutBounds.Clone();
						groupBounds.Offset( contentOrigin );

						if ( redrawRectangle.IntersectsWith( groupBounds.BoundsSpacing ) )
							this.PaintGroupBackground( graphics, group, groupBounds );
					}
				}
			}

			// All item backgrounds are painted before any item content, with grid lines drawn in
			// between, so the lines sit above backgrounds and below item content.
			if ( ShowItems )
			{
				if ( Enabled )
				{
					for ( int itemIndex = visibleItemRange.First; itemIndex <= visibleItemRange.Last; itemIndex++ )
					{
						BetterListViewItem item = visibleItems[ itemIndex ];
						BetterListViewItemBounds itemBounds = ( BetterListViewItemBounds ) ( ( IBetterListViewLayoutElementDisplayable ) item ).LayoutBounds.Clone();
						itemBounds.Offset( contentOrigin );

						if ( redrawRectangle.IntersectsWith( itemBounds.BoundsOuterExtended ) )
							this.PaintItemBackground( graphics, item, itemBounds );
					}
				}

				// Grid lines are drawn only in Details view with a non-empty content area.
				if ( GridLines != BetterListViewGridLines.None && View == BetterListViewView.Details && contentBounds.Width > 0 && contentBounds.Height > 0 )
					ListViewPainter.DrawColumnGridLines( graphics, GridLines, columnHeaders, visibleColumnRange, selectableItems, visibleSelectableItemRange, contentBounds, ContentOrigin, ColorGridLines );

				for ( int itemIndex = visibleItemRange.First; itemIndex <= visibleItemRange.Last; itemIndex++ )
				{
					BetterListViewItem item = visibleItems[ itemIndex ];

					// This pass paints only items whose ListView is this control.
					if ( ReferenceEquals( item.ListView, this ) )
					{
						BetterListViewItemBounds itemBounds = ( BetterListViewItemBounds ) ( ( IBetterListViewLayoutElementDisplayable ) item ).LayoutBounds.Clone();
						itemBounds.Offset( contentOrigin );

						if ( redrawRectangle.IntersectsWith( itemBounds.BoundsOuterExtended ) )
							this.PaintItem( graphics, item, itemBounds );
					}
				}
			}

			// Group headers come after items so they paint on top of them. This loop has no
			// redraw-rectangle test and relies on the clip instead.
			if ( ShowGroupHeaders )
			{
				for ( int groupIndex = visibleGroupRange.First; groupIndex <= visibleGroupRange.Last; groupIndex++ )
				{
					BetterListViewGroup group = visibleGroups[ groupIndex ];

					if ( !ReferenceEquals( group, defaultGroup ) || ShowDefaultGroupHeader )
					{
						BetterListViewGroupBounds groupBounds = ( BetterListViewGroupBounds ) ( ( IBetterListViewLayoutElementDisplayable ) group ).LayoutBounds.Clone();
						groupBounds.Offset( contentOrigin );

						this.PaintGroup( graphics, group, groupBounds );
					}
				}
			}

			// The insertion mark is drawn after items and groups so it stays on top.
			if ( ShowItems || ShowGroupHeaders )
				this.PaintInsertionMark( graphics, InsertionMark );

			// The drag-selection rectangle is built from the current pointer position on every
			// redraw.
			if ( InteractionState.State == BetterListViewState.ItemSelection )
				OnDrawDragSelection( new BetterListViewDrawDragSelectionEventArgs( graphics, this.GetSelectionRectangle( PointToClient( MousePosition ) ) ) );

			// The header layer is clipped to the header bounds intersected with the redraw
			// rectangle.
			graphics.SetClip( headerBounds );
			graphics.IntersectClip( redrawRectangle );

			if ( ShowColumnHeaders && headerBounds.Height > 0 )
			{
				// The header strip is filled with BackColor before the columns are drawn; the
				// brush is disposed at once.
				Brush backgroundBrush = new SolidBrush( BackColor );
				graphics.FillRectangle( backgroundBrush, headerBounds );
				backgroundBrush.Dispose();

				for ( int columnIndex = visibleColumnRange.First; columnIndex <= visibleColumnRange.Last; columnIndex++ )
				{
					BetterListViewColumnHeader column = columnHeaders[ columnIndex ];
					BetterListViewColumnHeaderBounds columnBounds = ( BetterListViewColumnHeaderBounds ) ( ( IBetterListViewLayoutElementDisplayable ) column ).LayoutBounds.Clone();
					columnBounds.Offset( contentOffset );

					if ( redrawRectangle.IntersectsWith( columnBounds.BoundsOuter ) )
					{
						this.RaiseDrawColumnHeaderBackground( graphics, column, columnBounds );
						this.RaiseDrawColumnHeader( graphics, column, columnBounds );
					}
				}

				// When the column range is empty, the filler starts at 0. The filler covers
				// the header right of the last column, widened by 2 pixels.
				int columnsRight = visibleColumnRange.IsEmpty ? 0 : ( ( IBetterListViewLayoutElementDisplayable ) columnHeaders[ visibleColumnRange.Last ] ).LayoutBounds.BoundsOuter.Right;
				columnsRight += contentOffset.X;

				if ( columnsRight < headerBounds.Right )
				{
					// The width comes from headerBounds.Width rather than Right. Example: header
					// Left 0, Width 500, columnsRight 420 gives a filler at x 420, 82 wide.
					Rectangle remainingBounds = new Rectangle( columnsRight, headerBounds.Top, headerBounds.Width - columnsRight + 2, headerBounds.Height );

					if ( redrawRectangle.IntersectsWith( remainingBounds ) )
						ListViewPainter.DrawColumnHeaderBackground( graphics, remainingBounds, ColumnHeaderImage.MiddleNormal );
				}
			}

			if ( InteractionState.State == BetterListViewState.ColumnReorder )
			{
				ColumnDragState columnDragState = InteractionState.ColumnDragInfo;
				BetterListViewColumnHeaderBounds dragColumnBounds = ( BetterListViewColumnHeaderBounds ) ( ( IBetterListViewLayoutElementDisplayable ) columnDragState.Column ).LayoutBounds.Clone();
				dragColumnBounds.Offset( contentOffset );

				// The drag image follows the pointer and ignores scrolling. Its left edge is the
				// column's left, plus the scroll change since the drag began (columnDragState.StartScrollPosition),
				// plus the pointer's move from columnDragState.b. Example: left 100, scroll 10
				// then 30, pointer 200 then 250, so the image left is 100 + 20 + 50 = 170.
				Rectangle dragImageBounds = new Rectangle(
					dragColumnBounds.BoundsOuter.Left + ( ScrollPositionHorizontal - columnDragState.StartScrollPosition ) + ( mousePosition.X - columnDragState.StartLocation.X ),
					dragColumnBounds.BoundsOuter.Top,
					dragColumnBounds.BoundsOuter.Width,
					dragColumnBounds.BoundsOuter.Height );

				Bitmap dragImage = InteractionState.ColumnDragInfo.Image;
				graphics.DrawImage( dragImage, dragImageBounds, 0, 0, dragImage.Width, dragImage.Height, GraphicsUnit.Pixel );

				BetterListViewColumnHeader targetColumn;
				BetterListViewHitPart targetHitPart;

				// The probe point is clamped into the header, from its left edge to Left +
				// columnDisplayState.Width - 1, and kept on its top row, so a pointer outside the
				// header still finds a column.
				GetColumnHeaderAt( new Point( Math.Min( Math.Max( mousePosition.X, headerBounds.Left ), headerBounds.Left + columnDisplayState.Width - 1 ), headerBounds.Top ), out targetColumn, out targetHitPart );

				if ( targetColumn == null )
				{
					// A probe that hits no column is treated as the right side of the last column,
					// so the mark goes after it.
					targetColumn = Columns[ Columns.Count - 1 ];
					targetHitPart = BetterListViewHitPart.Right;
				}

				dragColumnBounds = ( BetterListViewColumnHeaderBounds ) ( ( IBetterListViewLayoutElementDisplayable ) targetColumn ).LayoutBounds.Clone();

				// -1 means no mark. On the right side of the last column, the mark goes at its
				// right edge minus 1. On any left side, it goes at the column's left edge. On the
				// right side of another column, it goes at the next column's left edge, but only
				// if that column IsActive.
				int markPosition = -1;

				if ( targetColumn.Index == Columns.Count - 1 && ( targetHitPart & BetterListViewHitPart.Right ) == BetterListViewHitPart.Right )
				{
					markPosition = dragColumnBounds.BoundsOuter.Right - 1 + contentOffset.X;
				}
				else if ( ( targetHitPart & BetterListViewHitPart.Right ) != BetterListViewHitPart.Right )
				{
					markPosition = dragColumnBounds.BoundsOuter.Left + contentOffset.X;
				}
				else if ( targetColumn.Index < Columns.Count - 1 && ( ( IBetterListViewStateElement ) Columns[ targetColumn.Index + 1 ] ).IsActive )
				{
					markPosition = ( ( IBetterListViewLayoutElementDisplayable ) Columns[ targetColumn.Index + 1 ] ).LayoutBounds.BoundsOuter.Left + contentOffset.X;
				}

				if ( markPosition != -1 )
					BetterListViewImageUtil.DrawInsertionMark( graphics, new Point( markPosition, dragColumnBounds.BoundsOuter.Top ), dragColumnBounds.BoundsOuter.Height + contentOffset.Y, false, ColorInsertionMark.IsEmpty ? ForeColor : ColorInsertionMark, true );
			}

			// Later overlays are clipped only to the client rectangle, so the resize line can span
			// both the header and the content.
			graphics.SetClip( clientRectangle );

			if ( InteractionState.State == BetterListViewState.ColumnResize )
			{
				ColumnResizeState columnResizeState = InteractionState.ColumnResizeInfo;

				if ( !columnResizeState.SmoothResize )
				{
					// The line sits one pixel inside the width columnResizeState.CurrentWidth, measured from
					// the column's left edge.
					int linePosition = ( ( IBetterListViewLayoutElementDisplayable ) columnResizeState.ColumnHeader ).LayoutBounds.BoundsOuter.Left + contentOffset.X + columnResizeState.CurrentWidth - 1;
					Pen linePen = new Pen( ColorColumnResizeLine );

					// In Details view the line runs down to the content bottom; in other views it
					// stops at the header's bottom edge.
					if ( View == BetterListViewView.Details )
						graphics.DrawLine( linePen, linePosition, clientRectangle.Top, linePosition, contentBounds.Bottom - 1 );
					else
						graphics.DrawLine( linePen, linePosition, clientRectangle.Top, linePosition, ( ( IBetterListViewLayoutElementDisplayable ) columnResizeState.ColumnHeader ).LayoutBounds.BoundsOuter.Bottom - 1 );

					linePen.Dispose();
				}
			}

			// Fills the corner square between the two scroll bars with the system control color.
			if ( HScrollBarVisible && VScrollBarVisible && clientRectangle.Width > 0 && clientRectangle.Height > 0 )
				graphics.FillRectangle( SystemBrushes.Control, clientRectangle.Right - VScrollBarWidth, clientRectangle.Bottom - HScrollBarHeight, VScrollBarWidth, HScrollBarHeight );

			graphics.ResetClip();

			// The clip is reset before the base class draws its own layers.
			base.DrawingRedrawCore( graphics );
		}

		#endregion

		/// <summary>
		/// Redraw items
		/// </summary>
		public void RedrawItems()
		{
			// With no items and no groups, neither the invalidation nor RefreshView happens.
			if ( Items.Count == 0 && Groups.Count == 0 )
				return;

			this.Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );

			RefreshView();
		}

		/// <summary>
		/// Resets focus rectangle display
		/// </summary>
		public void ResetFocusRectangleDisplay()
		{
			// Going through the property invalidates only if the flag was set; RefreshView runs
			// either way.
			FocusRectangleDisplayed = false;
			RefreshView();
		}


		private bool FocusRectangleDisplayed
		{
			get { return focusRectangleDisplayed; }
			set
			{
				// Only a real change invalidates, so repeated assignments of the same value cost
				// nothing.
				if ( focusRectangleDisplayed != value )
				{
					focusRectangleDisplayed = value;
					this.Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
				}
			}
		}

		private bool ShowColumnHeaders
		{
			// False with no columns or when the column range is empty. HasRows and ShowItems
			// follow the same rule.
			get { return columnHeaders.Count != 0 && !visibleColumnRange.IsEmpty; }
		}

		private bool HasRows
		{
			get { return selectableItems.Count != 0 && !visibleSelectableItemRange.IsEmpty; }
		}

		private bool ShowItems
		{
			get { return visibleItems.Count != 0 && !visibleItemRange.IsEmpty; }
		}

		private bool ShowGroupHeaders
		{
			get
			{
				// ShowGroups is consulted only when at least one visible group exists and the
				// visible range is not empty.
				if ( visibleGroups.Count == 0 )
					return false;

				if ( visibleGroupRange.IsEmpty )
					return false;

				return ShowGroups;
			}
		}
	}
}
