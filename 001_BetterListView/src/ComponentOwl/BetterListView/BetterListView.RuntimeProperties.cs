using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ComponentOwl.BetterListView.Collections;
using System.Collections.ObjectModel;
using System.Collections;

namespace ComponentOwl.BetterListView
{
	/// <summary>
	/// Control providing alternative to the <see cref="ListView"/> control.
	/// </summary>
	public partial class BetterListView: BetterListViewBase, IEnumerable<BetterListViewItem>, System.Collections.IEnumerable
	{
		/// <summary>
		/// Gets <see cref="BetterListViewSubItem"/> element which has a focus or null if nothing is selected or focused.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewSubItem FocusedSubItem
		{
			get
			{
				var navigationState = NavigationState;
				if (navigationState.IsEmpty)
					return null;
				// When the focused element is not a BetterListViewItem, the cast yields null and
				// so does the property.
				var focusedItem = NavigationState.Element as BetterListViewItem;
				if (focusedItem == null)
					return null;
				return focusedItem.SubItems[NavigationState.ColumnIndex];
			}

			set
			{
				// Any label edit in progress is ended before focus moves, including when the focus
				// turns out unchanged and the setter returns early.
				EndLabelEdit(true);

				// if the same don't change
				if (ReferenceEquals(FocusedSubItem, value))
					return;

				// A sub-item that is detached or owned by another control is treated the same as
				// null and gets the empty navigation state.
				BetterListViewNavigationState requested;
				if (value != null && value.OwnerCollection != null && value.OwnerCollection.OwnerControl != null && ReferenceEquals(value.OwnerCollection.OwnerControl, this))
					requested = new BetterListViewNavigationState(value.Item, value.Index);
				else
					requested = BetterListViewNavigationState.Empty;
				SetFocusedElement(requested, BetterListViewSelectionChangeMode.UserCode);

				RefreshView();
			}
		}

		/// <summary>
		/// Gets or sets <see cref="ImageList"/> responsible for drawing images inside items.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ImageList ImageListCurrent
		{
			get
			{
				ImageList result;
				// Image lists are kept per view. The getter returns null when the current View has
				// none, and the setter affects only the current View.
				return imageListsByView.TryGetValue(View, out result) ? result : null;
			}

			set { SetImageListItems(View, value); }
		}

		/// <summary>
		/// Gets or sets <see cref="BetterListViewInsertionMark"/> which indicates where the new item will be inserted if the
		/// dragging operation is finished now.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewInsertionMark InsertionMark
		{
			get
			{
				return insertionMark;
			}

			set
			{
				EndLabelEdit(true);
				// Redrawing happens only when SetInsertionMark returns true.
				if (!SetInsertionMark(value))
					return;
				RefreshView();
			}
		}

		/// <summary>
		/// Determines if anything is selected in this <see cref="BetterListView"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsAnythingSelected
		{
			get
			{
				return SelectionSnapshot.HitTestItemMap.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether selection change notifications are currently suspended. 
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool IsSelectionChangedSuspended
		{
			// This is a counter, so notifications stay suspended until every pending update has
			// ended.
			get { return selectionChangedSuspendCount != 0; }
		}

		/// <summary>
		/// Gets a value indicating whether sorting in this control is suspended.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsSortSuspended
		{
			get { return sortSuspendCount != 0; }
		}

		/// <summary>
		/// Gets or sets comparer class used for sorting <see cref="Items"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewItemComparer ItemComparer
		{
			get { return itemComparer; }

			set
			{
				// Null is replaced by a default comparer, so the getter never returns null after a
				// set.
				value = value ?? new BetterListViewItemComparer();

				if (ReferenceEquals(itemComparer, value))
					return;
				itemComparer = value;

				// While sorting is suspended the comparer is only stored, and items keep their
				// current order.
				if (IsSortSuspended)
					return;

				Sort();
			}
		}

		internal BetterListViewLayoutColumns LayoutColumns
		{
			get
			{
				return layoutsDetailsColumns;
			}
		}

		internal BetterListViewLayoutGroups CurrentLayoutGroups
		{
			get
			{
				BetterListViewLayoutGroups result;
				return layoutGroupsByView.TryGetValue(ViewInternal, out result) ? result : null;
			}
		}

		internal BetterListViewLayoutItems CurrentLayoutItems
		{
			get
			{
				// This is an indexer lookup, unlike CurrentLayoutGroups, which returns null when
				// the current ViewInternal has no entry.
				return layoutItemsByView[ViewInternal];
			}
		}

		/// <summary>
		/// Gets <see cref="BetterListViewSelectedIndexCollection"/> which
		/// contains indexes of selected items in this <see cref="BetterListView"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewSelectedIndexCollection SelectedIndices
		{
			get
			{
				return selectedIndexCollection;
			}
		}

		/// <summary>
		/// Gets <see cref="BetterListViewSelectedItemCollection"/> which
		/// contains currently selected items in this <see cref="BetterListView"/>.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewSelectedItemCollection SelectedItems
		{
			get
			{
				return selectedItemCollection;
			}
		}

		/// <summary>
		/// Gets the item <see cref="BetterListViewItem.Value"/> of selected item or null if nothing is selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SelectedValue
		{
			get
			{
				// Returns the first non-null value in selection order. Null is returned both when
				// nothing is selected and when every selected item has a null Value.
				foreach (var item in SelectedItemKeys)
				{
					var itemValue = item.Value;
					if (itemValue == null)
						continue;
					return itemValue;
				}

				return null;
			}

			set
			{
				foreach (var item in Items)
				{
					var itemValue = item.Value;
					if (itemValue == null)
						continue;
					if (!Equals(value, itemValue))
						continue;
					// Only the first item in Items order whose value equals the given one is
					// selected, even if several match. Items with a null Value are skipped, so
					// setting null, or a value no item holds, clears the selection.
					SelectedItemKeys = new BetterListViewItem[] { item };
					return;
				}

				SelectedItemKeys = new BetterListViewItem[] { };
			}
		}

		/// <summary>
		/// Gets read-only collection of <see cref="BetterListViewItem.Value"/> of selected items or 
		/// an empty collection if nothing is selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ReadOnlyCollection<object> SelectedValues
		{
			get
			{
				var result = new List<object>();
				// Selected items with a null Value are left out, so this can hold fewer entries
				// than SelectedItems.
				foreach (var item in SelectedItemKeys)
				{
					var itemValue = item.Value;
					if (itemValue == null)
						continue;
					result.Add(itemValue);
				}

				return result.AsReadOnly();
			}

			set
			{
				var valueSet = new Set<object>(value);
				var itemSet = new BetterListViewItemSet();
				// Every item whose non-null Value is in the given set is selected, not just the
				// first. Items with a null Value are never selected here.
				foreach (var item in Items)
				{
					var itemValue = item.Value;
					if (itemValue == null)
						continue;
					if (!valueSet.Contains(itemValue))
						continue;
					itemSet.Add(item);
				}

				SelectedItemKeys = itemSet;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="BetterListViewSortList"/> value describing the sorting methods used to sort 
		/// two <see cref="BetterListViewColumnHeader"/> objects.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewSortList SortList
		{
			// A clone is returned, so editing the result changes nothing until it is assigned
			// back.
			get { return (BetterListViewSortList)sortList.Clone(); }

			set
			{
				if (value != null)
				{
					// perform sorting
					sortList = (BetterListViewSortList)value.Clone();
					sortList.RemoveMissingColumns(Columns);
					ApplySort(false, false);
					RefreshView();
				}
				else
					// remove sorting
					Unsort();
			}
		}

		/// <summary>
		/// Gets or sets the text associated with this control.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public override string Text
		{
			get
			{
				return base.Text;
			}

			// This override only delegates to the base property. Its effect is the attributes,
			// which hide Text from the designer and from serialization.
			set
			{
				base.Text = value;
			}
		}

		/// <summary>
		/// Gets visible <see cref="BetterListViewColumnHeader"/> which is at the top-most and left-most in the currently visible range or 
		/// null if there's no columns or no columns are visible.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public BetterListViewColumnHeader TopColumn
		{
			get
			{
				if (visibleColumnRange.IsEmpty)
					return null;
				return columnHeaders[visibleColumnRange.First];
			}
		}

		/// <summary>
		/// Gets index in <see cref="Columns"/> collection of a column which is at the top-most and left-most in the currently visible range or 
		/// -1 if there's no columns or no columns are visible.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TopColumnIndex
		{
			get
			{
				var topColumn = TopColumn;
				return topColumn == null ? NoIndex : topColumn.Index;
			}
		}

		/// <summary>
		/// Gets visible <see cref="BetterListViewGroup"/> which is at the top-most and left-most in the currently visible range or 
		/// null if there's no groups or nothing is visible.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public BetterListViewGroup TopGroup
		{
			get
			{
				if (visibleGroupRange.IsEmpty)
					return null;

				var group = visibleGroups[visibleGroupRange.First];
				// The default group is reported as no group, so TopGroupIndex is -1 even when the
				// default group is at the top.
				if (ReferenceEquals(group, defaultGroup))
					return null;

				return group;
			}
		}

		/// <summary>
		/// Gets index in <see cref="Groups"/> collection of a group which is at the top-most and left-most in the currently visible range or 
		/// -1 if there's no groups or no groups are visible.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TopGroupIndex
		{
			get
			{
				var topGroup = TopGroup;
				return topGroup == null ? NoIndex : topGroup.Index;
			}
		}

		/// <summary>
		/// Gets visible <see cref="BetterListViewItem"/> which is at the top-most and left-most in the currently visible range of items.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewItem TopItem
		{
			get
			{
				if (visibleItemRange.IsEmpty)
					return null;
				return visibleItems[visibleItemRange.First];
			}
		}

		/// <summary>
		/// Gets index in <see cref="Items"/> collection of a item which is at the top-most and left-most in the currently visible range or 
		/// -1 if there's no items or no items are visible.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int TopItemIndex
		{
			get
			{
				var topItem = TopItem;
				return topItem == null ? NoIndex : topItem.Index;
			}
		}

		/// <summary>
		/// Gets collection of currently visible <see cref="BetterListViewColumnHeader"/> columns.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public ReadOnlyCollection<BetterListViewColumnHeader> VisibleColumns
		{
			get
			{
				var range = visibleColumnRange;
				// The cached collection is returned as is, so a new range shows up only after
				// cachedColumns is cleared.
				if (cachedColumns != null)
					return cachedColumns;
				if (range.IsEmpty)
				{
					return cachedColumns = new ReadOnlyCollection<BetterListViewColumnHeader>(new BetterListViewColumnHeader[] { });
				}

				// The range is inclusive: First = 2 and Last = 5 give room for 4 columns.
				var result = new List<BetterListViewColumnHeader>(range.Last - range.First + 1);

				for (int i = range.First; i <= range.Last; i++)
				{
					var column = columnHeaders[i];
					// Columns that are not displayed are skipped, so the result can be shorter than the
					// range. Groups and items below take every element in their range.
					if (!column.IsDisplayed)
						continue;
					result.Add(column);
				}

				return cachedColumns = result.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets collection of currently visible <see cref="BetterListViewGroup"/> groups.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ReadOnlyCollection<BetterListViewGroup> VisibleGroups
		{
			get
			{
				var range = visibleGroupRange;
				// The cached collection is returned as is, so a new range shows up only after
				// cachedGroups is cleared.
				if (cachedGroups != null)
					return cachedGroups;
				if (range.IsEmpty)
				{
					return cachedGroups = new ReadOnlyCollection<BetterListViewGroup>(new BetterListViewGroup[] { });
				}

				var result = new List<BetterListViewGroup>(range.Last - range.First + 1);

				for (int i = range.First; i <= range.Last; i++)
				{
					var group = visibleGroups[i];
					result.Add(group);
				}

				return cachedGroups = result.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets collection of currently visible <see cref="BetterListViewItem"/> items.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ReadOnlyCollection<BetterListViewItem> VisibleItems
		{
			get
			{
				var range = visibleItemRange;
				// The cached collection is returned as is, so a new range shows up only after
				// cachedItems is cleared.
				if (cachedItems != null)
					return cachedItems;
				if (range.IsEmpty)
				{
					return cachedItems = new ReadOnlyCollection<BetterListViewItem>(new BetterListViewItem[] { });
				}

				var result = new List<BetterListViewItem>(range.Last - range.First + 1);

				for (int i = range.First; i <= range.Last; i++)
				{
					var item = visibleItems[i];
					result.Add(item);
				}

				return cachedItems = result.AsReadOnly();
			}
		}

		internal ICollection<BetterListViewItem> SelectedItemKeys
		{
			get
			{
				return SelectionSnapshot.HitTestItemMap.Keys;
			}

			set
			{
				Guard.NotNull(value, ResourceStrings.GetString(13878));
				// A new snapshot is filled first and then applied, and the view is refreshed last.
				SelectionSnapshot snapshot = new SelectionSnapshot(GetItemGroups(value), value, SelectionSnapshot.Anchor);
				ApplySelectionSnapshot(snapshot, BetterListViewSelectionChangeMode.UserCode);
				RefreshView();
			}
		}


		private void ResetForeColor()
		{
			ForeColor = SystemColors.ControlText;
		}

		/// <summary>
		/// Follows the designer's Reset/ShouldSerialize convention: ForeColor is written to
		/// designer code only when it differs from SystemColors.ControlText.
		/// </summary>
		private bool ShouldSerializeForeColor()
		{
			return ForeColor != SystemColors.ControlText;
		}

		/// <summary>
		/// Gets current <see cref="BetterListViewViewInternal"/> based on current value of <see cref="View"/> and
		/// <see cref="ColumnsVisible"/>.
		/// </summary>
		protected internal BetterListViewViewInternal ViewInternal
		{
			get
			{
				switch (currentView)
				{
					case BetterListViewView.Details:
						// Details view without visible column headers is laid out as List.
						return ColumnsVisible ? BetterListViewViewInternal.DetailsColumns : BetterListViewViewInternal.List;
					case BetterListViewView.SmallIcon:
						return BetterListViewViewInternal.SmallIcon;
					case BetterListViewView.LargeIcon:
						return BetterListViewViewInternal.LargeIcon;
					case BetterListViewView.List:
						return BetterListViewViewInternal.List;
					case BetterListViewView.Tile:
						return BetterListViewViewInternal.Tile;
					default:
						// Any value outside the five handled views throws.
						throw new ApplicationException(string.Format(ResourceStrings.GetString(32021), currentView));
				}
			}
		}

		/// <summary>
		/// Определяет размер по умолчанию для данного контрола.
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				return new Size(256, 256);
			}
		}

		#region Data binding

		/// <summary>
		/// Gets or sets a value indicating whether column options will be managed based on bound data structure.
		/// </summary>
		[DefaultValue(false)]
		[Category("Data")]
		[Description("Synchronize columns with the bound data structure")]
		public bool DataBindColumns
		{
			get
			{
				return dataBindColumnsEnabled;
			}
			set
			{
				if (dataBindColumnsEnabled == value)
					return;
				dataBindColumnsEnabled = value;

				// Data is rebound only when the flag is turned on and a data source exists.
				// Turning it off leaves the current columns as they are.
				if ((dataSource != null) && (value))
					BindToDataSource(dataSource, this.displayMember, true);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether <see cref="BetterListView"/> <c>current</c> position is synchronized with the bound data structure.
		/// </summary>
		[DefaultValue(true)]
		[Category("Data")]
		[Description("Synchronize selected item with the current position in bound data structure")]
		public bool DataBindPosition
		{
			get
			{
				return dataBindPositionEnabled;
			}
			set
			{
				if (dataBindPositionEnabled == value)
					return;
				dataBindPositionEnabled = value;

				// Turning synchronization on copies the current position from the data
				// immediately. Turning it off leaves the selection untouched.
				if (value)
					if (dataManager != null)
						SyncPositionFromData();
			}
		}

		/// <summary>
		/// Gets or sets the data source for this <see cref="BetterListView"/>.
		/// </summary>
		[DefaultValue(null)]
		[Category("Data")]
		[Description("Data source for this control")]
		[TypeConverter("System.Windows.Forms.Design.DataSourceConverter, System.Design")]
		public object DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				// The type is checked only for non-null values. Null is allowed and unbinds the
				// control.
				if (value != null)
					Guard.InstanceOfAny(value, new[] { typeof(IList), typeof(IListSource) }, ResourceStrings.GetString(13878));

				// Assigning the same reference again does not rebind.
				if (ReferenceEquals(dataSource, value))
					return;

				try
				{
					BindToDataSource(value, this.displayMember, false);
					if (value == null)
						DisplayMember = string.Empty;
				}
				catch
				{
					// An exception thrown while binding is not passed on. DisplayMember is cleared
					// instead, and that setter binds again with an empty member.
					DisplayMember = string.Empty;
				}
			}
		}

		/// <summary>Gets or sets the name of the property or column in the data source to display in the <see cref="BetterListView"/> control.</summary>
		[DefaultValue("")]
		[Category("Data")]
		[Description("Property to display on list items")]
		[Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string DisplayMember
		{
			get
			{
				return this.displayMember.BindingMember ?? string.Empty;
			}

			set
			{
				// displayMember is not assigned here. The getter reflects whatever BindToDataSource
				// stores.
				BindToDataSource(this.dataSource, new BindingMemberInfo(value), false);
			}
		}

		/// <summary>Gets or sets the name of the data source property whose contents are associated with the items in a <see cref="BetterListView"/> control.</summary>
		[DefaultValue("")]
		[Category("Data")]
		[Description("Property to use as a list item value")]
		[Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string ValueMember
		{
			get
			{
				return valueMember.BindingMember ?? string.Empty;
			}
			set
			{
				// The value is kept in valueMember, and null is stored as an empty string.
				valueMember = new BindingMemberInfo(value ?? string.Empty);
				BindToDataSource(this.dataSource, this.displayMember, false);
			}
		}

		#endregion

		#region Performance related properties

		/// <summary>
		/// Gets or sets a value indicating whether to automatically resize item width to client width in Details view without columns.
		/// </summary>
		[DefaultValue(false)]
		[Category("Performance")]
		[Description("Automatically resize items to client width in Details view without columns")]
		public bool AutoSizeItemsInDetailsView
		{
			get
			{
				return autoSizeItems;
			}

			set
			{
				if (autoSizeItems == value)
					return;

				autoSizeItems = value;
				foreach (var item in this)
					((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);

				// Changing item width needs measuring again, not just a redraw, so layout is
				// invalidated at MeasureElements level.
				Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether item images are cached. 
		/// Caches are not shared between <see cref="BetterListViewItem"/> instances.
		/// </summary>
		[Category("Performance")]
		[DefaultValue(true)]
		[Description("Cache resized images for faster redrawing of the control")]
		public override bool CacheImages
		{
			get
			{
				return base.CacheImages;
			}

			set
			{
				base.CacheImages = value;
				// Turning caching on only sets the base flag. Turning it off also visits every
				// item.
				if (value)
					return;

				foreach (var item in this)
					item.ResetCache();
			}
		}

		/// <summary>
		/// Gets or sets a flag describing how elements under the mouse cursor are displayed.
		/// </summary>
		[Category("Performance")]
		[Description("Specifies display behavior of elements with mouse cursor hovering over them")]
		[Editor(typeof(EnumFlagEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public BetterListViewHotTracking HotTracking
		{
			get
			{
				return hotTracking;
			}

			set
			{
				if (value == hotTracking)
					return;
				hotTracking = value;

				// Hot tracking affects drawing only, so nothing is measured again.
				Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw, Rectangle.Empty);
				RefreshView();
			}
		}

		/// <summary>
		/// Gets or sets the maximum allowed length of the text shown in automatic tooltips.
		/// </summary>
		[Category("Performance")]
		[Description("Maximum allowed text length to be shown in automatic tooltip")]
		[DefaultValue(1000)]
		public int MaximumToolTipTextLength
		{
			get
			{
				return maximumToolTipTextLength;
			}

			set
			{
				// Values of 1 or less are rejected, so the smallest allowed length is 2.
				Guard.Requires((value > 1), ResourceStrings.GetString(32104));
				maximumToolTipTextLength = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether <see cref="BetterListView"/> invalidates only regions of the client area when requested.
		/// Changing this property to false will cause <see cref="BetterListView"/> to behave differently and significantly increase CPU usage. 
		/// This flag is mainly useful for debugging. Hotspots visible on screen are usually areas with are not properly invalidated.
		/// </summary>
		[DefaultValue(true)]
		[Category("Performance")]
		[Description("Invalidate only regions of client area where changes were made")]
		public bool OptimizedInvalidation
		{
			get
			{
				return optimizedInvalidation;
			}

			set
			{
				// The setter only stores the flag. Nothing is invalidated or redrawn here.
				optimizedInvalidation = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether <see cref="BetterListView"/> invalidates the client area during scrolling.
		/// </summary>
		[Category("Performance")]
		[DefaultValue(true)]
		[Description("Refresh the control during scrolling")]
		public bool SmoothScroll
		{
			get
			{
				return this.smoothScroll;
			}

			set
			{
				// The setter only stores the flag. Nothing is invalidated or redrawn here.
				this.smoothScroll = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether <see cref="Items"/> and <see cref="Groups"/> should be auto-sorted
		/// when collection is changed.
		/// </summary>
		[Category("Performance")]
		[Description("Automatically sort items when collection is changed")]
		[DefaultValue(true)]
		public bool SortOnCollectionChange
		{
			get
			{
				return sortOnCollectionChange;
			}

			set
			{
				// The setter only stores the flag. Existing items are not sorted again when it is
				// turned on.
				sortOnCollectionChange = value;
			}
		}

		private void ResetHotTracking()
		{
			HotTracking = BetterListViewHotTracking.AllHot;
		}

		private bool ShouldSerializeHotTracking()
		{
			// ForeColor-style designer convention: the value is serialized only when it differs
			// from AllHot, the value ResetHotTracking restores.
			return HotTracking != BetterListViewHotTracking.AllHot;
		}
		#endregion

		#region Item Searching

		/// <summary>
		/// Gets the first item that begins with the specified text.
		/// </summary>
		/// <param name="queryString">The text to search for.</param>
		/// <returns>
		/// The first item whose text property begins with the text specified by the <paramref name="queryString" /> parameter or null if no such item is found.
		/// </returns>
		public BetterListViewItem FindItemWithText(string queryString)
		{
			// Uses the control's SearchSettings and starts at index 0.
			var result = FindItemsWithText(queryString, SearchSettings);
			if (result.Count == 0)
				return null;
			return result[0];
		}

		/// <summary>
		/// Gets the first item which matches given <paramref name="queryString"/> and <paramref name="searchSettings"/>.
		/// </summary>
		/// <param name="queryString">The text to search for.</param>
		/// <param name="searchSettings"><see cref="BetterListViewSearchSettings"/> to use for search.</param>
		/// <returns>
		/// The first item whose text property begins with the text specified by the <paramref name="queryString" /> parameter 
		/// or null if no such item is found.
		/// </returns>
		public BetterListViewItem FindItemWithText(string queryString, BetterListViewSearchSettings searchSettings)
		{
			var result = FindItemsWithText(queryString, 0, searchSettings);
			if (result.Count == 0)
				return null;
			return result[0];
		}

		/// <summary>
		/// Gets all items that begin with the specified text.
		/// Search can be performed in all items in <see cref="Items"/> or can start at the specified index in the list.
		/// </summary>
		/// <param name="queryString">The text to search for.</param>
		/// <returns>
		/// A collection of <see cref="BetterListViewItem"/> objects matching the search criteria.
		/// </returns>
		public BetterListViewItemCollection FindItemsWithText(string queryString)
		{
			return FindItemsWithText(queryString, SearchSettings);
		}

		/// <summary>
		/// Gets a collection of items that begin with the text and begins
		/// at the specified index of the list.
		/// </summary>
		/// <param name="queryString">The text to search for.</param>
		/// <param name="searchSettings"><see cref="BetterListViewSearchSettings"/> to use for search.</param>
		/// <returns>
		/// A collection of <see cref="BetterListViewItem"/> objects beginning at the spcified index and
		/// matching the search criteria.
		/// </returns>
		public BetterListViewItemCollection FindItemsWithText(string queryString, BetterListViewSearchSettings searchSettings)
		{
			return FindItemsWithText(queryString, 0, searchSettings);
		}

		/// <summary>
		/// Gets a collection of items that begin with the text and begins
		/// at the specified index of the list.
		/// </summary>
		/// <param name="queryString">The search text.</param>
		/// <param name="startIndex">The zero-based index to start the search. When the end of the collection is reached,
		/// the search continues at the beginning of the collection, until the search returns to the item at startIndex.</param>
		/// <param name="searchSettings"><see cref="BetterListViewSearchSettings"/> to use for search.</param>
		/// <returns>
		/// A collection of <see cref="BetterListViewItem"/> objects beginning at the spcified index and
		/// matching the search criteria.
		/// </returns>
		public BetterListViewItemCollection FindItemsWithText(string queryString, int startIndex, BetterListViewSearchSettings searchSettings)
		{
			// With FilterResults the search runs over selectableItems, otherwise over
			// visibleItems. startIndex is checked against the list that is chosen.
			var filtered = (searchSettings.Options & BetterListViewSearchOptions.FilterResults) == BetterListViewSearchOptions.FilterResults;
			ReadOnlyCollection<BetterListViewItem> allItems;

			if (!filtered)
				allItems = visibleItems;
			else
				allItems = selectableItems;

			#region Validate parameters

			Guard.NotNull(queryString, ResourceStrings.GetString(32118));

			// With an empty list, the range 0 to Count - 1 would be 0 to -1, so startIndex is
			// checked against 0 alone.
			if (allItems.Count == 0)
				Guard.AtLeast<int>(startIndex, 0, ResourceStrings.GetString(8364), ResourceStrings.GetString(13666));
			else
				Guard.InRange<int>(startIndex, 0, allItems.Count - 1, ResourceStrings.GetString(8364));

			#endregion

			// startIndex moves forward past items that are not active. If this runs off the end,
			// the result is empty.
			while ((startIndex < allItems.Count) && !((IBetterListViewStateElement)allItems[startIndex]).IsActive)
				++startIndex;

			BetterListViewItemCollection result;
			if (startIndex < allItems.Count)
			{
				// find all
				result = SearchItems(queryString, startIndex, searchSettings, 0);
			}
			else
			{
				result = new BetterListViewItemCollection();
			}

			// generate event
			var args = new BetterListViewItemSearchEventArgs(result, queryString, false, BetterListViewItemSearchSource.User);
			// The event is raised even when nothing matched.
			OnItemSearch(args);

			return result;
		}

		/// <summary>
		/// Removes <see cref="BetterListViewItem.SearchHighlight"/> from all items in this collection, keeping other highlights intact.
		/// </summary>
		public void RemoveSearchHighlight()
		{
			try
			{
				// Updates are batched so the view is redrawn once. EndUpdate in finally keeps the
				// update count balanced if setting a highlight throws.
				BeginUpdate();
				foreach (var item in this)
					item.SearchHighlight = BetterListViewSearchHighlight.Empty;
			}
			finally
			{
				EndUpdate();
			}
		}

		#endregion
	}
}
