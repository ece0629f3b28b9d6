/*
 * Connects the list view to a data source through a CurrencyManager, builds items (and optionally
 * columns) from its rows, and writes cell edits, row removals and sort order back to the source.
 * BindToDataSource works out the binding members from the columns, resolves the manager from the
 * BindingContext and subscribes to its ListChanged and PositionChanged events. Those events reach
 * OnDataListChanged, which rebuilds or patches items, and SyncPositionFromData, which moves the
 * selection. The isDataUpdating flag is shared by both directions so that a write to one side does
 * not echo back from the other. The rest turns pointer positions into drop locations and addresses
 * for drag and drop and handles DragEnter and DragOver.
 */
namespace ComponentOwl.BetterListView
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	
	/// <summary>
	/// Represents an enhanced <see cref="ListView"/>.
	/// </summary>
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
	{
		/// <summary>
		/// Writes newValue into the bound property of the row at index item and returns that cell's
		/// new text as GetCellText formats it, so the caller sees the value after any converter
		/// round trip.
		/// </summary>
		internal string SetCellValue(int item, int column, object newValue)
		{
			// Column 0 may be addressed even with no columns, because bindingMembers always holds
			// at least one entry; any other column needs the columns.
			Guard.Requires(Items.Count != 0, "Cannot update column data when virtual list size equals zero.");

			// Items and dataManager.List are indexed alike, so a valid item index is also taken as
			// the row index.
			Guard.InRange(item, 0, Items.Count - 1, "item");

			if (Columns.Count == 0)
				Guard.Requires(
					column == 0,
					"There must be at least one column in the virtual list view.");
			else
				Guard.InRange(
					column,
					0,
					Columns.Count - 1,
					"column");

			if (dataManager == null)
				throw new InvalidOperationException("Cannot update column data when currentDataManager == null.");

			object row = dataManager.List[item];
			PropertyDescriptorCollection propertyDescriptors = dataManager.GetItemProperties();
			BindingMemberInfo bindingMemberInfo = bindingMembers[column];
			// A column whose binding field is empty has no descriptor and throws below, so such a
			// column cannot be written through this method.
			PropertyDescriptor propertyDescriptor = !string.IsNullOrEmpty(bindingMemberInfo.BindingField)
				? propertyDescriptors.Find(bindingMemberInfo.BindingField, false)
				: null;
			if (propertyDescriptor == null)
				throw new InvalidOperationException(string.Format("Property \"{0}\" does not exist.", bindingMemberInfo.BindingField));

			propertyDescriptor.SetValue(row, newValue);
			return GetCellText(row, column, propertyDescriptor);
		}

		#region Data binding

		/// <summary>
		/// Creates a new item from the data manager and column bindings.
		/// </summary>
		protected virtual BetterListViewItem DataCreateItem(CurrencyManager currentDataManager, BindingMemberInfo[] currentDisplayMembers, int index)
		{
			object row = currentDataManager.List[index];
			PropertyDescriptorCollection propertyDescriptors = currentDataManager.GetItemProperties();
			// Entry i holds the text for column i, because bindingMembers is built in column order
			// by GetBindingMembers.
			string[] values = new string[currentDisplayMembers.Length];
			for (int i = 0; i < currentDisplayMembers.Length; i++)
			{
				BindingMemberInfo bindingMemberInfo = currentDisplayMembers[i];
				PropertyDescriptor propertyDescriptor = !string.IsNullOrEmpty(bindingMemberInfo.BindingField)
					? propertyDescriptors.Find(bindingMemberInfo.BindingField, false)
					: null;
				// With no binding field the descriptor is null; GetCellText then shows the whole
				// row for column 0 and empty text for other columns.
				values[i] = GetCellText(row, i, propertyDescriptor);
			}

			return new BetterListViewItem(values);
		}

		/// <summary>
		/// Updates a table sub item.
		/// </summary>
		protected virtual void DataUpdateSubItemToSource(CurrencyManager currentDataManager, BindingMemberInfo[] currentDisplayMembers, BetterListViewSubItem subItem)
		{
			try
			{
				// Set before writing so the ListChanged raised by SetValue or by the list
				// assignment is ignored by OnDataListChanged while the user's edit is stored; the
				// finally clears it even when conversion throws.
				isDataUpdating = true;

				string bindingMember = currentDisplayMembers[subItem.Index].BindingField;
				if (string.IsNullOrEmpty(bindingMember))
					bindingMember = null;
				object dataItem = null;
				PropertyDescriptor propertyDescriptor = null;
				Type propertyType = null;
				// Two paths: a bound field sets that property on the row, while an unbound column
				// replaces the whole row object in the list with a value converted from the text.
				bool usePropertyDescriptor = bindingMember != null;
				TypeConverter typeConverter = null;
				if (usePropertyDescriptor)
				{
					propertyDescriptor = currentDataManager.GetItemProperties().Find(
						bindingMember,
						false);
					if (propertyDescriptor == null)
						throw new InvalidOperationException(string.Format("Property \"{0}\" does not exist.", bindingMember));
					propertyType = propertyDescriptor.PropertyType;
					typeConverter = propertyDescriptor.Converter;
				}
				else
				{
					dataItem = currentDataManager.List[subItem.Item.Index];
					propertyType = dataItem.GetType();
					typeConverter = TypeDescriptor.GetConverter(dataItem);
				}
				if (typeConverter == null)
					throw new InvalidOperationException(string.Format("No type converter for type \"{0}\" was found.", propertyType.FullName));
				try
				{
					if (usePropertyDescriptor)
					{
						// When the converter cannot read strings nothing is written and no error
						// is raised, so the source keeps its old value.
						if (propertyDescriptor.Converter != null && propertyDescriptor.Converter.CanConvertFrom(typeof(string)))
							propertyDescriptor.SetValue(currentDataManager.List[subItem.Item.Index], propertyDescriptor.Converter.ConvertFromString(subItem.Text));
					}
					else
					{
						if (typeConverter.CanConvertFrom(typeof(string)))
							currentDataManager.List[subItem.Item.Index] = typeConverter.ConvertFromString(subItem.Text);
					}
				}
				catch (Exception ex)
				{
					// Any failure in conversion or assignment is wrapped, with the original kept
					// as the inner exception.
					throw new InvalidOperationException(string.Format("Cannot convert text \"{1}\" to type \"{0}\".", propertyType.FullName, subItem.Text), ex);
				}
			}
			finally
			{
				isDataUpdating = false;
			}
		}

		#endregion

		#region Data binding

		/// <summary>
		/// Raises the <see cref="System.Windows.Forms.Control.BindingContextChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnBindingContextChanged(EventArgs e)
		{
			// findDataManager is true so a new BindingContext resolves a fresh CurrencyManager
			// even when the source and display member are unchanged.
			BindToDataSource(this.dataSource, this.displayMember, true);
			base.OnBindingContextChanged(e);
		}

		/// <summary>
		/// Scan the specified data source and member looking for a currency manager.
		/// </summary>
		private void BindToDataSource(
			object dataSource,
			BindingMemberInfo displayMember,
			bool findDataManager
			)
		{
			// Reentrancy guard: calls made while a rebind is in progress, such as from change
			// event handlers, return at once.
			if (isBindingPending)
				return;

			// Reference comparison, so an equal but distinct source object still counts as a
			// change.
			bool dataSourceChanged = !object.ReferenceEquals(this.dataSource, dataSource);

			bool displayMemberChanged = false;
			// Members are recomputed from the current columns and compared element by element; a
			// different length alone counts as a change.
			BindingMemberInfo[] newBindingMembers = this.GetBindingMembers(displayMember);
			if (this.bindingMembers.Length != newBindingMembers.Length)
			{
				displayMemberChanged = true;
			}
			else
			{
				for (int i = 0; i < newBindingMembers.Length; i++)
				{
					if (this.bindingMembers[i] != newBindingMembers[i])
					{
						displayMemberChanged = true;
						break;
					}
				}
			}
			// Stored before the manager lookup because bindingMembers[0].BindingPath selects which
			// list the manager tracks.
			if (displayMemberChanged)
				this.bindingMembers = newBindingMembers;

			try
			{
				if (findDataManager || dataSourceChanged || displayMemberChanged)
				{
					this.isBindingPending = true;

					// The old list and the first-bind state are kept so a forced rebind can tell
					// whether it really produced different data.
					IList oldList = this.dataManager != null ? this.dataManager.List : null;
					bool isFirstBind = this.dataManager == null;

					// clean up old manager state
					this.UnhookDataSourceEvents();

					// next, set data source to new values
					this.dataSource = dataSource;
					this.displayMember = displayMember;

					// hook up the events
					this.HookDataSourceEvents();

					if (this.isColumnsDirty)
					{
						// There is no manager while the source is null or DBNull, or before a
						// BindingContext exists; the source and path must resolve to a list, since
						// the result is cast to CurrencyManager.
						CurrencyManager newCurrencyManager = this.dataSource != null &&
							this.BindingContext != null &&
							!object.ReferenceEquals(this.dataSource, DBNull.Value)
								? (CurrencyManager)this.BindingContext[
									this.dataSource,
									this.bindingMembers[0].BindingPath]
								: null;
						// Handlers move from the old manager to the new one, so only one manager
						// drives the view at a time.
						if (!object.ReferenceEquals(this.dataManager, newCurrencyManager))
						{
							if (this.dataManager != null)
							{
								this.dataManager.ListChanged -= new ListChangedEventHandler(OnDataListChangedEvent);
								this.dataManager.PositionChanged -= new EventHandler(OnDataPositionChanged);
							}
							this.dataManager = newCurrencyManager;
							if (this.dataManager != null)
							{
								this.dataManager.ListChanged += new ListChangedEventHandler(OnDataListChangedEvent);
								this.dataManager.PositionChanged += new EventHandler(OnDataPositionChanged);
							}
						}

						if (this.dataManager != null)
						{
							if (dataSourceChanged || displayMemberChanged || findDataManager)
							{
								// && binds tighter than ||, so a changed source or member always
								// refreshes, while a forced rebind alone refreshes only on the
								// first bind or when the list object differs.
								// PropertyDescriptorChanged reaches the default case of
								// OnDataListChanged, which rebuilds columns and items.
								if (dataSourceChanged || displayMemberChanged || findDataManager && (!object.ReferenceEquals(oldList, this.dataManager.List) || isFirstBind))
									this.OnDataListChanged(ListChangedType.PropertyDescriptorChanged, -1);
							}
						}
					}
				}

				// Raised after the binding is in place and while isBindingPending is still set, so
				// a handler that calls back into BindToDataSource returns at once.
				if (dataSourceChanged)
					this.OnDataSourceChanged(EventArgs.Empty);
				if (displayMemberChanged)
					this.OnDisplayMemberChanged(EventArgs.Empty);
			}
			finally
			{
				this.isBindingPending = false;
			}
		}

		/// <summary>
		/// Creates the current display members fixed array.
		/// </summary>
		private BindingMemberInfo[] GetBindingMembers(BindingMemberInfo displayMember)
		{
			// The array has at least one entry even with no columns, so index 0 always exists;
			// SetCellValue and the manager lookup rely on this.
			BindingMemberInfo[] bindingMemberInfos = new BindingMemberInfo[Math.Max(this.Columns.Count, 1)];
			// Column 0 uses its own display member when it has one and otherwise falls back to the
			// control-level member; other columns use only their own. Example: three columns with
			// an empty first member give [displayMember, col1, col2].
			bindingMemberInfos[0] = Columns.Count > 0
				? !string.IsNullOrEmpty(Columns[0].DisplayMemberInfo.BindingMember)
					? Columns[0].DisplayMemberInfo
					: displayMember
				: displayMember;
			for (int i = 1; i < Columns.Count; i++)
			{
				bindingMemberInfos[i] = Columns[i].DisplayMemberInfo;
			}
			return bindingMemberInfos;
		}

		/// <summary>
		/// Event notification handling.
		/// </summary>
		private void HookDataSourceEvents()
		{
			// When a component source is disposed, OnDataSourceDisposed rebinds to no source.
			IComponent currentDataSource = this.dataSource as IComponent;
			if (currentDataSource != null)
				currentDataSource.Disposed += new EventHandler(OnDataSourceDisposed);
			ISupportInitializeNotification currentDataSourceInitializationNotification = this.dataSource as ISupportInitializeNotification;
			if (currentDataSourceInitializationNotification != null)
			{
				// A source that is still initializing gets an Initialized handler, which rebinds
				// once it is ready; the flag records this so UnhookDataSourceEvents removes only a
				// handler that was added.
				if (!currentDataSourceInitializationNotification.IsInitialized)
				{
					currentDataSourceInitializationNotification.Initialized += new EventHandler(OnDataSourceInitialized);
					isDataSourceInitEventHooked = true;
					isColumnsDirty = true;
					return;
				}
			}

			isColumnsDirty = true;
		}

		/// <summary>
		/// Removes current data source events.
		/// </summary>
		private void UnhookDataSourceEvents()
		{
			IComponent currentDataSource = this.dataSource as IComponent;
			if (currentDataSource != null)
				currentDataSource.Disposed -= new EventHandler(OnDataSourceDisposed);
			ISupportInitializeNotification currentDataSourceInitializationNotification = this.dataSource as ISupportInitializeNotification;
			if (currentDataSourceInitializationNotification != null)
			{
				// Only a handler that HookDataSourceEvents actually added is removed.
				if (isDataSourceInitEventHooked)
				{
					currentDataSourceInitializationNotification.Initialized -= new EventHandler(OnDataSourceInitialized);
					isColumnsDirty = false;
				}
			}
		}

		/// <summary>
		/// Applies the data source to the view.
		/// </summary>
		private void OnDataListChanged(ListChangedType listChangedType, int index)
		{
			// Events raised while the control itself is writing to the source are ignored, and so
			// is everything when there is no manager.
			if (isDataUpdating) return;
			if (this.dataManager == null) return;

			switch (listChangedType)
			{
				// Resets and moves rebuild every item rather than patching one position.
				case ListChangedType.Reset:
				case ListChangedType.ItemMoved:
					{
						CreateItemsFromData();
						break;
					}
				case ListChangedType.ItemAdded:
					{
						try
						{
							Items.BeginSetInternal();
							// A fresh item is built from the row at the event's NewIndex and
							// inserted at that same index, keeping items and rows in step.
							Items.Insert(index, this.DataCreateItem(this.dataManager, this.bindingMembers, index));
						}
						finally
						{
							Items.EndSetInternal();
						}
						break;
					}
				case ListChangedType.ItemChanged:
					{
						try
						{
							Items.BeginSetInternal();
							// Events whose index lies outside the current items are dropped
							// instead of throwing.
							if (index >= 0 && index < Items.Count)
								Items[index] = this.DataCreateItem(this.dataManager, this.bindingMembers, index);
						}
						finally
						{
							Items.EndSetInternal();
						}
						break;
					}
				case ListChangedType.ItemDeleted:
					{
						try
						{
							Items.BeginSetInternal();
							if (index >= 0 && index < Items.Count)
								Items.RemoveAt(index);
						}
						finally
						{
							Items.EndSetInternal();
						}
						break;
					}
				// Covers the property-descriptor change types, including the one BindToDataSource
				// sends with index -1: columns are regenerated when DataBindColumns is set, then
				// all items.
				default:
					{
						try
						{
							this.BeginUpdate();

							if (DataBindColumns) CreateColumnsFromData();
							CreateItemsFromData();
						}
						finally
						{
							this.EndUpdate();
						}
						break;
					}
			}
			// After any change the selection follows the manager's Position when position binding
			// is on.
			if (DataBindPosition)
				SyncPositionFromData();
		}

		/// <summary>
		/// Applies the data source column binding.
		/// </summary>
		private void CreateColumnsFromData()
		{
			if (isDataUpdating || this.dataManager == null) return;

			try
			{
				isDataUpdating = true;
				this.BeginUpdate();
				Columns.BeginSetInternal();

				// One column per bound property, in descriptor order, with DisplayName as header
				// text and the property Name as both DisplayMember and Name.
				BetterListViewColumnHeaderCollection columns = new BetterListViewColumnHeaderCollection();
				foreach (PropertyDescriptor propertyDescriptor in this.dataManager.GetItemProperties())
				{
					BetterListViewColumnHeader column = new BetterListViewColumnHeader(propertyDescriptor.DisplayName);
					column.DisplayMember = propertyDescriptor.Name;
					column.Name = propertyDescriptor.Name;
					columns.Add(column);
				}
				// The old columns are replaced all at once by the prepared set.
				Columns.Clear();
				Columns.AddRange(columns);

				// Binding members are rebuilt from the new columns, passing the previous first
				// member as the fallback for a new first column that has no member.
				this.bindingMembers = this.GetBindingMembers(this.bindingMembers[0]);
			}
			finally
			{
				Columns.EndSetInternal();
				this.EndUpdate();
				isDataUpdating = false;
			}
		}

		/// <summary>
		/// Applies the data source.
		/// </summary>
		private void CreateItemsFromData()
		{
			if (isDataUpdating || this.dataManager == null) return;

			try
			{
				this.BeginUpdate();
				Items.BeginSetInternal();

				// All items are built first, then swapped in with a single Clear and AddRange
				// inside BeginUpdate/EndUpdate.
				int count = this.dataManager.Count;
				BetterListViewItem[] newItems = new BetterListViewItem[count];
				for (int i = 0; i < this.dataManager.Count; i++)
				{
					newItems[i] = this.DataCreateItem(this.dataManager, this.bindingMembers, i);
				}

				Items.Clear();
				Items.AddRange(newItems);
			}
			finally
			{
				Items.EndSetInternal();
				this.EndUpdate();
				isDataUpdating = false;
			}
		}

		/// <summary>
		/// Applies the specified element collection change to the data source.
		/// </summary>
		private void ApplyElementCollectionChange(BetterListViewElementCollectionChangeInfo changeInfo)
		{
			if (isDataUpdating) return;
			if (this.dataManager == null) return;

			BetterListViewElementCollectionChangeType type = changeInfo.ChangeType;
			switch (type)
			{
				// The view may only remove or reorder rows; adding or replacing items throws, so
				// the source stays the owner of row count and contents.
				case BetterListViewElementCollectionChangeType.Add:
					{
						throw new InvalidOperationException("View cannot change the collection size.");
					}
				case BetterListViewElementCollectionChangeType.Remove:
					{
						// Indices are sorted and removed from the highest down, so each removal
						// leaves the lower pending indices valid. Example: removing 1 and 3 from
						// five rows removes 3 first, then 1. The view has already removed its
						// items, so the flag makes OnDataListChanged ignore the deletions.
						List<int> removedIndices = new List<int>(changeInfo.Elements.Values);
						removedIndices.Sort();
						try
						{
							isDataUpdating = true;
							for (int i = removedIndices.Count - 1; i >= 0; i--)
							{
								this.dataManager.RemoveAt(removedIndices[i]);
							}
						}
						finally
						{
							isDataUpdating = false;
						}
						break;
					}
				case BetterListViewElementCollectionChangeType.Sort:
					{
						// Binding is suspended while the rows are permuted; the finally resumes it
						// even if a write fails.
						this.dataManager.SuspendBinding();
						try
						{
							int currentDataManagerPosition = this.dataManager.Position;
							// Maps each element's old index (the dictionary value) to its new
							// index after sorting (its current Index).
							Dictionary<int, int> oldIndexNewIndex = new Dictionary<int, int>();
							foreach (KeyValuePair<BetterListViewElementBase, int> pair in changeInfo.Elements)
							{
								oldIndexNewIndex.Add(pair.Value, pair.Key.Index);
							}
							
							IList list = this.dataManager.List;
							object[] valuesCopy = new object[list.Count];
							// A full copy is built before writing so no row is overwritten before
							// it has moved. Example: rows [A,B,C] with map {0→2, 2→0} give
							// [C,B,A], and unmapped B stays at index 1.
							for (int i = 0; i < list.Count; i++)
							{
								if (oldIndexNewIndex.ContainsKey(i))
									valuesCopy[oldIndexNewIndex[i]] = list[i];
								else
									valuesCopy[i] = list[i];
							}
							for (int i = 0; i < list.Count; i++)
							{
								list[i] = valuesCopy[i];
							}
							// The current row keeps being current: Position moves to that row's
							// new index when the row was part of the sort.
							if (currentDataManagerPosition != NoIndex)
							{
								if (oldIndexNewIndex.ContainsKey(currentDataManagerPosition))
								{
									this.dataManager.Position = oldIndexNewIndex[currentDataManagerPosition];
								}
							}
						}
						finally
						{
							this.dataManager.ResumeBinding();
						}

						break;
					}
				case BetterListViewElementCollectionChangeType.Set:
					{
						throw new InvalidOperationException("View cannot modify items collection.");
					}
			}
		}

		/// <summary>
		/// Sets the current position.
		/// </summary>
		private void SyncPositionFromData()
		{
			if (!DataBindPosition) return;
			if (isDataUpdating) return;
			if (this.dataManager == null) return;
			if (this.dataManager.Position == NoIndex) return;
			// The clamp below needs at least one item, so an empty view is left alone.
			if (Items.Count == 0) return;

			try
			{
				// Set so that SyncPositionToData or OnDataListChanged, if reached while the
				// selection changes, returns at once instead of writing back to the manager.
				isDataUpdating = true;

				// Clamped to the item range. Example: Position 7 with 5 items selects index 4.
				int currentDataManagerPosition = Math.Min(Math.Max(this.dataManager.Position, 0), Items.Count - 1);
				BetterListViewItem[] selectedItems = new BetterListViewItem[] { Items[currentDataManagerPosition] };

				// The selection becomes exactly that one item, which is also focused and scrolled
				// into view, tagged with the DataBinding change mode.
				SelectionSnapshot selectionSnapshot = new SelectionSnapshot(this.GetItemGroups(selectedItems), selectedItems, selectedItems[0]);
				SetFocusedElement(new BetterListViewNavigationState(selectedItems[0], 0), BetterListViewSelectionChangeMode.DataBinding);
				ApplySelectionSnapshot(selectionSnapshot, BetterListViewSelectionChangeMode.DataBinding);

				EnsureVisible(selectedItems[0].Index);
			}
			finally
			{
				isDataUpdating = false;
			}
		}

		#endregion

		#region Position synchronization

		/// <summary>
		/// Updates the position of the data source to reflect the selection.
		/// </summary>
		private void SyncPositionToData()
		{
			if (isDataUpdating || this.dataManager == null) return;

			try
			{
				isDataUpdating = true;
				// The first entry of selectedIndexCollection becomes the current row; it is
				// written only when it differs, avoiding a needless PositionChanged.
				if (
					DataBindPosition &&
					this.dataManager != null &&
					this.selectedIndexCollection.Count > 0 &&
					this.dataManager.Position != selectedIndexCollection[0]
					)
				{
					this.dataManager.Position = selectedIndexCollection[0];
				}
			}
			finally
			{
				isDataUpdating = false;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Returns the item value formatted with column converter.
		/// </summary>
		private string GetCellText(object listItem, int columnIndex, PropertyDescriptor propertyDescriptor)
		{
			// A property value is shown through the property's converter when it has one, else via
			// ToString.
			if (propertyDescriptor != null)
			{
				object value = propertyDescriptor.GetValue(listItem);
				if (value != null && propertyDescriptor.Converter != null)
					return propertyDescriptor.Converter.ConvertToString(value);
				else if (value != null)
					return value.ToString();
			}
			// A null value or missing descriptor falls through here, so column 0 shows the whole
			// row converted by its type converter and other columns show empty text. Example: a
			// list of strings with an empty display member shows each string in column 0.
			if (columnIndex == 0)
			{
				return TypeDescriptor.GetConverter(listItem).ConvertToString(listItem);
			}
			return string.Empty;
		}

		private void OnDataSourceInitialized(object sender, EventArgs e)
		{
			// Rebinds once initialization has finished, keeping the current first binding member.
			BindToDataSource(this.dataSource, this.bindingMembers[0], true);
		}

		private void OnDataSourceDisposed(object sender, EventArgs e)
		{
			// Rebinding to no source unhooks the old manager and raises the change events.
			BindToDataSource(null, new BindingMemberInfo(string.Empty), true);
		}

		private void OnDataListChangedEvent(object sender, ListChangedEventArgs e)
		{
			OnDataListChanged(e.ListChangedType, e.NewIndex);
		}

		private void OnDataPositionChanged(object sender, EventArgs e)
		{
			SyncPositionFromData();
		}

		#endregion

		#region Related to 'view'

		/// <summary>
		/// Gets an address from the specified insertion location.
		/// </summary>
		/// <param name="insertionLocation">An insertion location.</param>
		/// <returns>An address constructed from the specified insertion point.</returns>
		public BetterListViewAddress GetAddressFromLocation(BetterListViewInsertionLocation insertionLocation)
		{
			// An empty location yields null; so does a group address that resolves to no group,
			// through the final return.
			if (insertionLocation.IsEmpty) return null;

			if (insertionLocation.Address.IsGroup)
			{
				// A group target resolves to the first item in the group's display order, or to
				// the group itself when it has no items.
				BetterListViewGroup group = GetGroupForAddress(insertionLocation.Address, true);
				if (group != null)
				{
					ReadOnlyCollection<BetterListViewItem> items = group.GetItemsInOrder(this);
					return items.Count > 0 ? items[0].Address : group.Address;
				}
			}
			else
			{
				switch (insertionLocation.DropPart)
				{
					// Before and On keep the address as is; Inside builds index 0 under the
					// target, its first child position.
					case BetterListViewDropPart.Before:
						{
							return insertionLocation.Address;
						}
					case BetterListViewDropPart.After:
						{
							BetterListViewItem newInsertionItem = GetItemFromAddress(insertionLocation.Address);
							if (newInsertionItem != null)
							{
								// With a requested level, the target climbs to the ancestor at
								// that level first; -1 skips climbing. Example: an item at level 2
								// with Level 0 climbs twice and the result is the slot after its
								// top-level ancestor.
								if (insertionLocation.Level != -1)
								while (insertionLocation.Level < newInsertionItem.NestingLevel)
								{
									newInsertionItem = newInsertionItem.Parent;
								}
								if (newInsertionItem.Parent != null)
								{
									return new BetterListViewAddress(
										newInsertionItem.Index + 1,
										newInsertionItem.Parent.Address);
								}
								else
								{
									// Top-level items have their group as sibling container, or
									// none when the item has no group.
									return new BetterListViewAddress(
										newInsertionItem.Index + 1,
										newInsertionItem.Group != null ? newInsertionItem.Group.Address : null);
								}
							}
							else
							{
								return null;
							}
						}
					case BetterListViewDropPart.Inside:
						{
							return new BetterListViewAddress(0, insertionLocation.Address);
						}
					case BetterListViewDropPart.On:
						{
							return insertionLocation.Address;
						}
					default:
						{
							throw new ApplicationException(
								string.Format("Unknown insertion location drop part '{0}'.", insertionLocation.DropPart));
						}
				}
			}

			return null;
		}

		/// <summary>
		/// Retrieves the <see cref="BetterListViewGroup"/> that resides at the specified address.
		/// </summary>
		/// <returns>The <see cref="BetterListViewGroup"/> that resides at the specified address.</returns>
		public BetterListViewGroup GetGroupFromAddress(BetterListViewAddress address)
		{
			Guard.NotNull(address, "address");

			return GetGroupForAddress(address, false);
		}
 
		/// <summary>
		/// Retrieves the <see cref="BetterListViewItem"/> that resides at the specified address.
		/// </summary>
		/// <returns>The <see cref="BetterListViewItem"/> that resides at the specified address.</returns>
		public BetterListViewItem GetItemFromAddress(BetterListViewAddress address)
		{
			Guard.NotNull(address, "address");

			if (address.IsGroup) return null;

			int index;
			Stack<int> additionalIndices;
			// Explode yields the indices as a stack: the first pop is the top-level index, and
			// each further pop descends one child level. Any index out of range yields null rather
			// than throwing.
			address.Explode(out index, out additionalIndices);
			index = additionalIndices.Pop();
			if (index < 0 || index >= Items.Count)
				return null;
			BetterListViewItem item = Items[index];
			while (additionalIndices.Count > 0)
			{
				index = additionalIndices.Pop();
				if (index < 0 || index >= item.ChildItems.Count)
					return null;
				item = item.ChildItems[index];
			}
			return item;
		}

		/// <summary>
		/// Calculates an insertion location from the client coordinates.
		/// </summary>
		/// <param name="x">The x-coordinate in client space.</param>
		/// <param name="y">The y-coordinate in client space.</param>
		/// <param name="insertionEffect">
		/// A value indicating whether insertion location calculation algorithm should use insertion effect
		/// calculation clues.
		/// </param>
		/// <returns>An insertion location calculated from the client coordinates.</returns>
		public BetterListViewInsertionLocation GetDropInfo(int x, int y, bool insertionEffect)
		{
			// The coordinates pass through PointToClient, so callers supply screen coordinates, as
			// DragEventArgs does.
			Point pt = PointToClient(new Point(x, y));

			// Over an expanded group with items the drop goes before its first item at level 0;
			// otherwise it goes inside the group.
			BetterListViewGroup group = GetGroupAt(pt);
			if (group != null)
			{
				ReadOnlyCollection<BetterListViewItem> itemsInGroup = group.GetItemsInOrder(this);
				if (group.IsExpanded && itemsInGroup.Count > 0)
				{
					return new BetterListViewInsertionLocation(
						itemsInGroup[0].Address,
						BetterListViewDropPart.Before,
						0);
				}
				return new BetterListViewInsertionLocation(group.Address, BetterListViewDropPart.Inside);
			}

			bool directionVertical = CurrentLayoutItems.DirectionVertical;
			BetterListViewItem itemAt;
			BetterListViewHitPart hitLocationPart;

			// find item currently hit
			if (insertionEffect)
			{
				HitTestItem(pt, true, true, out itemAt, out hitLocationPart);
				if (itemAt != null)
				{

					// find level at point (and modify item if needed)
					if (View == BetterListViewView.Details)
					{
						Point scrollOffset = ContentOrigin;
						BetterListViewItemBounds itemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)itemAt).LayoutBounds.Clone();
						itemBounds.Offset(scrollOffset);
						// In Details view, a pointer near the bottom of the last child of its
						// parent and left of its outer bounds means dropping after it at a
						// shallower level.
						if (itemAt.Parent != null &&
							itemAt.Index == ((ICollection)itemAt.OwnerCollection).Count - 1 &&
							pt.X < itemBounds.BoundsOuterExtended.Left &&
							(hitLocationPart & BetterListViewHitPart.Bottom) == BetterListViewHitPart.Bottom)
						{
							// move up the tree to position supeior to deepest last item
							int newLevel = itemAt.NestingLevel;
							BetterListViewItem parentItem = itemAt;
							
							BetterListViewItemBounds parentItemBounds;
							do
							{
								// Climbs while the pointer is still left of the ancestor and the
								// level is above 0. Example: a level 2 child, with the pointer
								// left of its parent but right of the grandparent, stops at level
								// 0, so GetAddressFromLocation places the drop after the top-level
								// ancestor.
								newLevel--;
								parentItem = parentItem.Parent;
								parentItemBounds = (BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)parentItem).LayoutBounds.Clone();
								parentItemBounds.Offset(scrollOffset);
							}
							while (pt.X < parentItemBounds.BoundsOuterExtended.Left && newLevel > 0);

							// current item is on the corresponding level
							return new BetterListViewInsertionLocation(
								itemAt.Address,
								BetterListViewDropPart.After,
								newLevel);
						}
					}

					// Otherwise the drop part comes from which part of the item was hit and
					// whether the layout runs vertically.
					return new BetterListViewInsertionLocation(
						itemAt.Address,
						GetDropPart(directionVertical, hitLocationPart),
						itemAt.NestingLevel);
				}
			}
			else
			{
				// Without insertion hints only the item under the pointer matters, so any hit
				// becomes an On drop.
				GetItemAt(pt, out itemAt, out hitLocationPart);
			}

			if (itemAt != null)
			{
				return new BetterListViewInsertionLocation(
					itemAt.Address,
					BetterListViewDropPart.On,
					itemAt.NestingLevel);
			}

			// Nothing was hit, so there is no drop location.
			return BetterListViewInsertionLocation.Empty;
		}

		#endregion

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.DragEnter"/> event.
		/// </summary>
		/// <param name="drgevent">A <see cref="T:System.Windows.Forms.DragEventArgs"/> that contains the event data.</param>
		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			// Drags are ignored in design mode and in read-only views.
			if (DesignMode || ReadOnly) return;

			try
			{
				InteractionState interactionState = this.InteractionState;
				interactionState.State = BetterListViewState.ItemDrag;
				BetterListViewItemDragData itemDragData;
				// Item data is read only from a DataObject carrying BetterListViewItemDragData;
				// any other payload counts as foreign.
				if (drgevent.Data is DataObject && drgevent.Data.GetDataPresent(typeof(BetterListViewItemDragData)))
					itemDragData = (BetterListViewItemDragData)drgevent.Data.GetData(typeof(BetterListViewItemDragData));
				else
					itemDragData = null;
				// The drag is internal when its DragSourceID matches this control's, compared
				// ordinally.
				bool sameSource = itemDragData != null && itemDragData.DragSourceID.Equals(DragSourceID, StringComparison.Ordinal);
				BetterListViewDragMode dragMode;
				// Reordering needs reordering to be enabled and the items to come from this
				// control; other own drags are Internal, and foreign data or no payload is
				// External.
				if (ItemReorderMode != BetterListViewItemReorderMode.Disabled && itemDragData != null && sameSource)
					dragMode = BetterListViewDragMode.Reorder;
				else
					dragMode = sameSource
						? BetterListViewDragMode.Internal
						: BetterListViewDragMode.External;
				// A foreign drag carries an empty item collection, so later code always has a
				// non-null item list.
				interactionState.dragInfo = itemDragData != null
					? new BetterListViewDragSource(dragMode, itemDragData.Items)
					: new BetterListViewDragSource(dragMode, new BetterListViewItemCollection());
				// The new drag state is stored before hit testing and drop handling run.
				SetInteractionState(interactionState);
				SetHitTestInfo(HitTest());
				HandleDragOver(drgevent);
				RefreshView();

				base.OnDragEnter(drgevent);
			}
			catch (Exception ex)
			{
				// Exceptions go to the DragDropException event and the base handler is skipped; a
				// dialog appears only when the event arguments keep ShowExceptionDialog set.
				BetterListViewDragDropExceptionEventArgs args = new BetterListViewDragDropExceptionEventArgs(ex);
				OnDragDropException(args);
				if (args.ShowExceptionDialog) ShowExceptionMessage(ex);
			}
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.DragOver"/> event.
		/// </summary>
		/// <param name="drgevent">A <see cref="T:System.Windows.Forms.DragEventArgs"/> that contains the event data.</param>
		protected override void OnDragOver(DragEventArgs drgevent)
		{
			if (DesignMode || ReadOnly) return;

			try
			{
				HandleDragOver(drgevent);
				Point pt = PointToClient(new Point(drgevent.X, drgevent.Y));
				if (drgevent.Data is DataObject && drgevent.Data.GetDataPresent(typeof(BetterListViewItemDragData)))
				{
					BetterListViewItemDragData itemDragData = (BetterListViewItemDragData)drgevent.Data.GetData(typeof(BetterListViewItemDragData));
					// ItemDrag is raised on every move that carries item data, with the pointer in
					// client coordinates.
					OnItemDrag(new BetterListViewItemDragEventArgs(itemDragData, pt));
				}
				// The element under the pointer is an item, or the group when no item is hit.
				BetterListViewElementBase dragOverElement = GetItemAt(pt);
				if (dragOverElement == null)
					dragOverElement = GetGroupAt(pt);
				// Drag info is rebuilt and the auto-expand timer restarted only when the hovered
				// element changes, so staying over one element does not restart the timer.
				if (!object.ReferenceEquals(dragOverElement, this.InteractionState.dragInfo.DragOverElement))
				{
					InteractionState interactionState = this.InteractionState;
					interactionState.dragInfo = new BetterListViewDragSource(interactionState.dragInfo.Direction, interactionState.dragInfo.Items, dragOverElement);
					SetInteractionState(interactionState);
					StartAutoExpandTimer();
				}
				SetHitTestInfo(HitTest());
				RefreshView();

				base.OnDragOver(drgevent);
			}
			catch (Exception ex)
			{
				BetterListViewDragDropExceptionEventArgs args = new BetterListViewDragDropExceptionEventArgs(ex);
				OnDragDropException(args);
				if (args.ShowExceptionDialog) ShowExceptionMessage(ex);
			}
		}
	}
}
