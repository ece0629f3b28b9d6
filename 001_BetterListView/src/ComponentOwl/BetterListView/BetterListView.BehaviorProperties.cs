/*
 * Defines the control's behavior-related designer properties, along with read-only accessors for
 * the visible range and read/write accessors for the focused element. Most setters return early
 * when the value is unchanged, then store the field. They then call Invalidate with a level and
 * flags that say how much layout work is needed, and call RefreshView to apply it. Label-editing
 * setters first end any running edit through EndLabelEdit(true), and mode changes notify
 * accessibility clients. The Reset/ShouldSerialize pairs give the Windows Forms designer each
 * property's default so it can reset it and skip serializing unchanged values. The focus
 * properties read NavigationState and write it through SetFocusedElement, accepting only elements
 * owned by this control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Design;

namespace ComponentOwl.BetterListView {
	public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem> {
		/// <summary>
		/// Compared by reference, so assigning the same ImageList instance again does nothing. A
		/// redraw is requested only while ShowColumnHeaders is true; otherwise the new list is just
		/// stored.
		/// </summary>
		[Category("Behavior"), DefaultValue((string)null)]
		[Description("Images to be displayed on column headers")]
		public ImageList ImageListColumns {
			get { return columnImageList; }
			set {
				if (object.ReferenceEquals(columnImageList, value)) return;
				columnImageList = value;
				if (ShowColumnHeaders)
				{
					Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
					RefreshView();
				}
			}
		}

		/// <summary>
		/// Same pattern as ImageListColumns, gated on ShowGroupHeaders instead of column headers.
		/// </summary>
		[Category("Behavior"), DefaultValue((string)null)]
		[Description("Images to be displayed on groups")]
		public ImageList ImageListGroups {
			get { return groupImageList; }
			set {
				if (object.ReferenceEquals(groupImageList, value)) return;
				groupImageList = value;
				if (ShowGroupHeaders)
				{
					Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
					RefreshView();
				}
			}
		}

		/// <summary>
		/// Default is never stored: it is resolved to Highlight first. The early return compares
		/// the raw value, so with Highlight stored, setting Default still runs the body, stores
		/// Highlight again, clears the insertion mark and redraws.
		/// </summary>
		[Category("Behavior")]
		[Description("Item Drag and Drop display mode when dragging data from another control")]
		public BetterListViewDragDropDisplay ItemDropDisplayExternal {
			get { return dragDropDisplay; }
			set {
				BetterListViewDragDropDisplay display;
				
				if (value == dragDropDisplay) return;
				if (value != BetterListViewDragDropDisplay.Default) display = value;
				else display = BetterListViewDragDropDisplay.Highlight;
				
				dragDropDisplay = display;
				// Clears any insertion mark so that nothing computed under the previous display
				// mode stays on screen.
				insertionMark = BetterListViewInsertionMark.Empty;
				Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Counterpart of ItemDropDisplayExternal for drags inside the control. Here Default
		/// resolves to InsertionMark, which is also the value the reset/serialize pair treats as
		/// default.
		/// </summary>
		[Category("Behavior")]
		[Description("Item Drag and Drop display mode when dragging data within control")]
		public BetterListViewDragDropDisplay ItemDropDisplayInternal {
			get { return dragInsertDisplay; }
			set {
				BetterListViewDragDropDisplay display;
				
				if (value == dragInsertDisplay) return;
				if (value != BetterListViewDragDropDisplay.Default) display = value;
				else display = BetterListViewDragDropDisplay.InsertionMark;
				
				dragInsertDisplay = display;
				insertionMark = BetterListViewInsertionMark.Empty;
				Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Read-only inside the assembly; RefreshAllowDrop reads ItemReorderMode to decide whether
		/// the base control accepts drops.
		/// </summary>
		internal BetterListViewItemReorderMode ItemReorderMode {
			get { return itemReorderMode; }
		}

		internal BetterListViewItemReorderOptions ItemReorderOptions {
			get { return itemReorderOptions; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("Behavior")]
		[MergableProperty(false)]
		[Localizable(true)]
		[Description("Collection of BetterListView items")]
		public BetterListViewItemCollection Items { get { return items; } }

		/// <summary>
		/// Derived from the two mode fields: true when either the item or the sub-item edit mode is
		/// not None. RefreshProperties.All makes the property grid re-read the other properties,
		/// since this one and the two mode properties change each other.
		/// </summary>
		[Category("Behavior"), RefreshProperties(RefreshProperties.All), DefaultValue(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Enable in-place item label editing")]
		public bool LabelEdit {
			get { return labelEditModeItems != BetterListViewLabelEditMode.None || labelEditModeSubItems != BetterListViewLabelEditMode.None; }
			set {
				// Ends any edit in progress before the modes change, even if the call then returns
				// early.
				EndLabelEdit(true);
				
				BetterListViewLabelEditMode itemMode = (value ? BetterListViewLabelEditMode.Text : BetterListViewLabelEditMode.None);
				
				// Example: value true with items already Text returns without touching the
				// sub-item mode. Value false with items None but sub-items Text does not return,
				// so the sub-item mode gets cleared.
				if (labelEditModeItems == itemMode && (value || labelEditModeSubItems == BetterListViewLabelEditMode.None)) return;
				labelEditModeItems = itemMode;
				// Turning LabelEdit off clears both modes; turning it on sets only the item mode
				// to Text and leaves the sub-item mode as it was.
				if (!value) labelEditModeSubItems = BetterListViewLabelEditMode.None;
				AccessibilityNotifyClients(AccessibleEvents.StateChange, 0);
			}
		}

		/// <summary>
		/// Stored without an equality check, so every assignment ends the current edit.
		/// </summary>
		[Editor(typeof(EnumFlagEditor), typeof(UITypeEditor))]
		[Category("Behavior")]
		[Description("Label editing activation method")]
		public BetterListViewLabelEditActivation LabelEditActivation {
			get { return labelEditActivation; }
			set {
				EndLabelEdit(true);
				labelEditActivation = value;
			}
		}
		/// <summary>
		/// Plain stored flag with no side effects when set.
		/// </summary>
		[DefaultValue(true), Description("Gets or sets default label editing action when label editing is ended by the control"), Category("Behavior")]
		public bool LabelEditDefaultAccept { get { return labelEditDefaultAccept; } set { labelEditDefaultAccept = value; } }

		/// <summary>
		/// No equality check: every assignment ends the current edit and raises an accessibility
		/// StateChange, even when the value is the same.
		/// </summary>
		[Category("Behavior")]
		[RefreshProperties(RefreshProperties.All)]
		[Description("Label editing mode for items")]
		public BetterListViewLabelEditMode LabelEditModeItems {
			get { return labelEditModeItems; }
			set {
				EndLabelEdit(true);
				labelEditModeItems = value;
				AccessibilityNotifyClients(AccessibleEvents.StateChange, 0);
			}
		}
		/// <summary>
		/// Same as LabelEditModeItems, but for sub-items; LabelEdit reads both modes.
		/// </summary>
		[Category("Behavior")]
		[Description("Label editing mode for sub-items")]
		public BetterListViewLabelEditMode LabelEditModeSubItems {
			get { return labelEditModeSubItems; }
			set {
				EndLabelEdit(true);
				labelEditModeSubItems = value;
				AccessibilityNotifyClients(AccessibleEvents.StateChange, 0);
			}
		}

		/// <summary>
		/// Negative widths fail the Guard.Requires check, while zero passes; no redraw or
		/// re-measure is triggered here.
		/// </summary>
		[Category("Behavior"), DefaultValue(1024)]
		[Description("Maximum allowed automatic size of the column")]
		public int MaximumAutoSizeWidth {
			get { return maximumAutoSizeWidth; }
			set {
				Guard.Requires(value >= 0, ResourceStrings.GetString(11156));
				maximumAutoSizeWidth = value;
			}
		}

		/// <summary>
		/// The value must be above zero for the Guard.Requires check, so 0 and negatives are
		/// rejected while fractions such as 0.5 pass.
		/// </summary>
		[DefaultValue(2f), Description("Relative number of items to scroll for a single mouse wheel detent"), Category("Behavior")]
		public float MouseWheelScrollExtent {
			get { return mouseWheelScrollExtent; }
			set {
				Guard.Positive(value, ResourceStrings.GetString(13878));
				Guard.Requires(value > 0f, ResourceStrings.GetString(32010));
				mouseWheelScrollExtent = value;
			}
		}

		/// <summary>
		/// Turning the flag on leaves the selection as it is. Turning it off with two or more
		/// selected items replaces the selection.
		/// </summary>
		[DefaultValue(true), Description("Allow multiple items to be selected"), Category("Behavior")]
		public bool MultiSelect {
			get { return multiSelect; }
			set {
				if (multiSelect == value) return;
				multiSelect = value;
				
				// Example: with three items selected, setting false assigns a one-element array
				// holding selectedItemCollection[0], so only that item stays selected.
				if (!value && SelectedItemKeys.Count > 1)
				{
					BetterListViewItem[] firstItemOnly = new BetterListViewItem[1];
					firstItemOnly[0] = selectedItemCollection[0];
					
					SelectedItemKeys = firstItemOnly; //Select only the first item
				}
			}
		}

		/// <summary>
		/// Only stores the flag and requests a redraw; input handling reads readOnly elsewhere in
		/// the control.
		/// </summary>
		[DefaultValue(false), Category("Behavior"), Description("The control does not accept keyboard and mouse input")]
		public bool ReadOnly {
			get { return readOnly; }
			set {
				if (readOnly == value) return;
				readOnly = value;
				Invalidate(BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Stored without validation; ShouldSerializeSearchSettings compares it with
		/// DefaultSearchSettings using the != operator.
		/// </summary>
		[Category("Behavior")]
		[Description("Keyboard searching options")]
		public BetterListViewSearchSettings SearchSettings { get { return searchSettings; } set { searchSettings = value; } }

		/// <summary>
		/// Measured in milliseconds. Negative values fail the Guard.Requires check; zero is
		/// accepted.
		/// </summary>
		[DefaultValue(1000), Category("Behavior")]
		[Description("Period between searches after the user stopped typing (in milliseconds)")]
		public int SearchTimeoutDelay {
			get { return searchTimeout; }
			set {
				Guard.Requires(value >= 0, ResourceStrings.GetString(11156));
				searchTimeout = value;
			}
		}

		/// <summary>
		/// Hiding the header changes group heights, so the default group and every group in Groups
		/// are marked for remeasure. Invalidation then runs at MeasureElements level with position
		/// and draw flags.
		/// </summary>
		[Category("Behavior"), DefaultValue(true)]
		[Description("Show header of a default group")]
		public bool ShowDefaultGroupHeader {
			get { return showDefaultGroupHeader; }
			set {
				if (showDefaultGroupHeader == value) return;
				showDefaultGroupHeader = value;
				

				// When the header is being hidden and focus sits on the default group, focus is
				// cleared through SetFocusedElement so it is not left on a header that disappears.
				if (!value)
				{
					if (object.ReferenceEquals(NavigationState.Element, defaultGroup)) SetFocusedElement(BetterListViewNavigationState.Empty, BetterListViewSelectionChangeMode.UserCode);
				}
				((IBetterListViewStateElement)defaultGroup).ChangeState(ElementStateChange.Remeasure);

				foreach (BetterListViewGroup group in Groups) ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Remeasure);
				
				Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}
		/// <summary>
		/// Toggling invalidates at Setup level rather than MeasureElements, with position and draw
		/// flags, since the set of displayed groups changes.
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("Show all groups (including the groups without items)")]
		public bool ShowEmptyGroups {
			get { return showEmptyGroups; }
			set {
				if (showEmptyGroups == value) return;
				showEmptyGroups = value;
				Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Expand buttons change header measurements, so this invalidates at MeasureElements level
		/// without marking elements individually.
		/// </summary>
		[Category("Behavior"), DefaultValue(true)]
		[Description("Show expand buttons on groups")]
		public bool ShowGroupExpandButtons {
			get { return showGroupExpandButtons; }
			set {
				if (showGroupExpandButtons == value) return;
				showGroupExpandButtons = value;
				Invalidate(BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}
		/// <summary>
		/// Each item reached by enumerating the control itself is marked for remeasure before a
		/// Setup-level invalidation rebuilds the layout with or without groups.
		/// </summary>
		[DefaultValue(false)]
		[Description("Show groups containing items")]
		[Category("Behavior")]
		public bool ShowGroups {
			get { return showGroups; }
			set {
				if (showGroups == value) return;
				showGroups = value;

				foreach (BetterListViewItem item in this) ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Remeasure);

				Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
				RefreshView();
			}
		}

		/// <summary>
		/// Read-only inside the assembly; no setter is defined in this part of the class.
		/// </summary>
		internal bool ShowHiddenItems {
			get { return showHiddenItems; }
		}

		/// <summary>
		/// The ToolTip flags below only store their value; no redraw or state change is triggered.
		/// </summary>
		[Category("Behavior"), DefaultValue(false)]
		[Description("Show ToolTips on items")]
		public bool ShowToolTips {
			get { return showToolTips; }
			set { showToolTips = value; }
		}
		[DefaultValue(false), Category("Behavior")]
		[Description("Show ToolTips on column headers")]
		public bool ShowToolTipsColumns {
			get { return showToolTipsColumns; }
			set { showToolTipsColumns = value; }
		}

		[Category("Behavior"), DefaultValue(false)]
		[Description("Show ToolTips on groups")]
		public bool ShowToolTipsGroups {
			get { return showToolTipsGroups; }
			set { showToolTipsGroups = value; }
		}
		[Category("Behavior"), DefaultValue(false)]
		[Description("Show ToolTips on sub-items")]
		public bool ShowToolTipsSubItems {
			get { return showToolTipsSubItems; }
			set { showToolTipsSubItems = value; }
		}

		/// <summary>
		/// Turning SortVirtual off while sortList holds sort columns calls ApplySort(false, false),
		/// so items are arranged by the current sort. Turning it on performs no sort.
		/// </summary>
		[Description("Show sorted state, but do not physically sort items"), DefaultValue(false), Category("Behavior")]
		public bool SortVirtual {
			get { return sortVirtual; }
			set {
				if (sortVirtual == value) return;
				sortVirtual = value;
				
				if (sortList.Count > 0 && !value) ApplySort(false, false);
			}
		}

		[Category("Behavior")]
		[Description("Sub-item focus rectangle behavior")]
		public BetterListViewSubItemFocusBehavior SubItemFocusBehavior {
			get { return subItemFocusBehavior; }
			set {
				if (subItemFocusBehavior == value) return;
				subItemFocusBehavior = value;
				

				// Focus is only re-checked when NavigationState.ColumnIndex is positive. None always resets
				// the column, All never does, and Auto resets it when the item's ChildItemsSelectable flag is
				// false.
				if (NavigationState.ColumnIndex > 0)
				{
					bool resetColumn;
					
					switch (SubItemFocusBehavior)
					{
						case BetterListViewSubItemFocusBehavior.None:
							resetColumn = true;
							break;
							
						case BetterListViewSubItemFocusBehavior.All:
							resetColumn = false;
							break;
							
						case BetterListViewSubItemFocusBehavior.Auto:
							resetColumn = !((BetterListViewItem)NavigationState.Element).ChildItemsSelectable;
							break;
							
						// Any value outside the three handled cases throws ApplicationException
						// with the value formatted into the message.
						default:
							throw new ApplicationException(string.Format(ResourceStrings.GetString(31901), SubItemFocusBehavior));
					}
					if (resetColumn)
					{
						// Keeps focus on the same item but moves it to column 0, reporting the
						// change as PropertyChanged rather than UserCode.
						SetFocusedElement(new BetterListViewNavigationState((BetterListViewItem)NavigationState.Element, 0), BetterListViewSelectionChangeMode.PropertyChanged);
						RefreshView();
					}
				}
			}
		}

		/// <summary>
		/// Stored without validation; compared with BetterListViewToolTipOptions.Default when
		/// deciding whether to serialize.
		/// </summary>
		[Category("Behavior")]
		[Description("ToolTip appearance and behavior options")]
		public BetterListViewToolTipOptions ToolTipOptions {
			get { return toolTipOptions; }
			set { toolTipOptions = value; }
		}

		/// <summary>
		/// Designer hooks for AllowDrop: resetting assigns false, and serialization depends only on
		/// allowDropOverride.
		/// </summary>
		internal void ResetAllowDrop() { AllowDrop = false; }
		internal bool ShouldSerializeAllowDrop() { return allowDropOverride; }
		/// <summary>
		/// The base control accepts drops when the override flag is set or item reordering is
		/// enabled. Example: allowDropOverride false with a reorder mode other than Disabled still
		/// gives base.AllowDrop true.
		/// </summary>
		private void RefreshAllowDrop() { base.AllowDrop = allowDropOverride || ItemReorderMode != BetterListViewItemReorderMode.Disabled; }
		/// <summary>
		/// Reset and ShouldSerialize methods follow the Windows Forms naming convention the
		/// designer uses. Each pair below agrees on the same default value.
		/// </summary>
		private void ResetActivation() { Activation = ItemActivation.Standard; }
		private void ResetAllowedDragEffects() { AllowedDragEffects = DragDropEffects.Move | DragDropEffects.Scroll; }
		private void ResetColumnReorderMode() { ColumnReorderMode = BetterListViewColumnReorderMode.Disabled; }
		/// <summary>
		/// Collections reset by clearing and are serialized only when they hold at least one
		/// element.
		/// </summary>
		private void ResetColumns() { Columns.Clear(); }
		private void ResetGroupHeaderBehavior() { GroupHeaderBehavior = BetterListViewGroupHeaderBehavior.All; }
		private void ResetGroups() { Groups.Clear(); }
		private void ResetHideSelectionMode() { HideSelectionMode = BetterListViewHideSelectionMode.Hide; }
		private void ResetItemDropDisplayExternal() { this.ItemDropDisplayExternal = BetterListViewDragDropDisplay.Highlight; }
		private void ResetItemDropDisplayInternal() { ItemDropDisplayInternal = BetterListViewDragDropDisplay.InsertionMark; }
		private void ResetItems() { Items.Clear(); }
		private void ResetLabelEditActivation() { LabelEditActivation = BetterListViewLabelEditActivation.Default; }
		private void ResetLabelEditModeItems() { LabelEditModeItems = BetterListViewLabelEditMode.None; }
		private void ResetLabelEditModeSubItems() { LabelEditModeSubItems = BetterListViewLabelEditMode.None; }
		private void ResetSearchSettings() { SearchSettings = DefaultSearchSettings; }
		private void ResetSubItemFocusBehavior() { SubItemFocusBehavior = BetterListViewSubItemFocusBehavior.Auto; }
		private void ResetToolTipOptions() { ToolTipOptions = BetterListViewToolTipOptions.Default; }
		private bool ShouldSerializeActivation() { return Activation != ItemActivation.Standard; }
		private bool ShouldSerializeAllowedDragEffects() { return AllowedDragEffects != (DragDropEffects.Move | DragDropEffects.Scroll); }
		private bool ShouldSerializeColumnReorderMode() { return ColumnReorderMode != BetterListViewColumnReorderMode.Disabled; }
		private bool ShouldSerializeColumns() { return Columns.Count > 0; }
		private bool ShouldSerializeGroupHeaderBehavior() { return GroupHeaderBehavior != BetterListViewGroupHeaderBehavior.All; }
		private bool ShouldSerializeGroups() { return Groups.Count > 0; }
		private bool ShouldSerializeHideSelectionMode() { return HideSelectionMode != BetterListViewHideSelectionMode.Hide; }
		private bool ShouldSerializeItemDropDisplayExternal() { return this.ItemDropDisplayExternal != BetterListViewDragDropDisplay.Highlight; }
		private bool ShouldSerializeItemDropDisplayInternal() { return ItemDropDisplayInternal != BetterListViewDragDropDisplay.InsertionMark; }
		private bool ShouldSerializeItems() { return Items.Count > 0; }
		private bool ShouldSerializeLabelEditActivation() { return LabelEditActivation != BetterListViewLabelEditActivation.Default; }
		private bool ShouldSerializeLabelEditModeItems() { return LabelEditModeItems != BetterListViewLabelEditMode.None; }
		private bool ShouldSerializeLabelEditModeSubItems() { return LabelEditModeSubItems != BetterListViewLabelEditMode.None; }
		private bool ShouldSerializeSearchSettings() { return SearchSettings != DefaultSearchSettings; }
		private bool ShouldSerializeSubItemFocusBehavior() { return SubItemFocusBehavior != BetterListViewSubItemFocusBehavior.Auto; }
		private bool ShouldSerializeToolTipOptions() { return ToolTipOptions != BetterListViewToolTipOptions.Default; }

		/// <summary>
		/// Returns the header at the last index of visibleColumnRange, or null when that range is
		/// empty.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public BetterListViewColumnHeader BottomColumn {
			get {
				if (visibleColumnRange.IsEmpty) //ColumnHeader list is empty
				{
					return null;
				}
				
				return columnHeaders[visibleColumnRange.Last];
			}
		}
		/// <summary>
		/// Index of BottomColumn, or -1 when no column is visible.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BottomColumnIndex {
			get {
				BetterListViewColumnHeader bottomColumn = BottomColumn;
				
				if (bottomColumn != null) //Null if column header list is empty
				{
					return bottomColumn.Index;
				}
				return -1;
			}
		}

		/// <summary>
		/// Returns the last group in visibleGroupRange, except that the default group is reported
		/// as null. The result is therefore always a real group from Groups or null.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewGroup BottomGroup {
			get {
				if (visibleGroupRange.IsEmpty) //Group list is empty
				{
					return null;
				}
				
				BetterListViewGroup group = visibleGroups[visibleGroupRange.Last];
				
				if (object.ReferenceEquals(group, defaultGroup))
				{
					return null;
				}
				
				return group;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int BottomGroupIndex {
			get {
				// bottomGroup is also null when the last visible group is the default group, so
				// the result is -1 then too.
				BetterListViewGroup bottomGroup = BottomGroup;
				
				if (bottomGroup != null) //Null if Group list is empty
				{
					return bottomGroup.Index;
				}
				return -1;
			}
		}
		/// <summary>
		/// Returns the element of visibleItems at the last index of visibleItemRange, or null when
		/// the range is empty.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewItem BottomItem {
			get {
				if (visibleItemRange.IsEmpty) //Items list is empty
				{
					return null;
				}
				
				return visibleItems[visibleItemRange.Last];
			}
		}
		/// <summary>
		/// Index of BottomItem, or -1 when no item is visible.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BottomItemIndex {
			get {
				BetterListViewItem bottomItem = BottomItem;
				
				if (bottomItem != null) //Null if Items list is empty
				{
					return bottomItem.Index;
				}
				return -1;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool CheckBoxesVisible {
			// True for every CheckBoxes value except Hide.
			get { return CheckBoxes != BetterListViewCheckBoxes.Hide; }
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public BetterListViewCheckedIndexCollection CheckedIndices {
			get { return checkedIndexCollection; }
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public BetterListViewCheckedItemCollection CheckedItems { get { return checkedItems; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public bool ColumnsVisible {
			// Trace: Hide gives false, and zero columns give false in any mode. ShowDetails gives
			// true only in Details view. Any other mode with columns gives true.
			get {
				if (ColumnHeaderDisplayMode != BetterListViewColumnHeaderDisplayMode.Hide)
				{
					if (Columns.Count != 0 && ((ColumnHeaderDisplayMode != BetterListViewColumnHeaderDisplayMode.ShowDetails) || (View == BetterListViewView.Details)))
					{
						return true;
					}
				}
				
				return false;
			}
			// Setting true selects ShowAll, so reading back true also needs at least one column.
			// Setting false selects Hide.
			set { ColumnHeaderDisplayMode = value ? BetterListViewColumnHeaderDisplayMode.ShowAll : BetterListViewColumnHeaderDisplayMode.Hide; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override Cursor Cursor {
			get { return base.Cursor; }
			// The value is kept in the cursor field as well as passed to the base control.
			set {
				cursor = value;
				base.Cursor = value;
			}
		}
		/// <summary>
		/// The getter yields null when the focused element is an item instead of a group.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewGroup FocusedGroup {
			get {
				// Returns null whenever NavigationState.IsEmpty is set, even if an element is stored.
				if (NavigationState.IsEmpty)
				{
					return null;
				}
				
				return NavigationState.Element as BetterListViewGroup;
			}
			set {
				// Any running edit is ended before the equality check, so even assigning the
				// current group ends the edit.
				EndLabelEdit(true);
				
				if (object.ReferenceEquals(FocusedGroup, value))
				{
					return;
				}
				
				BetterListViewNavigationState newFocus = BetterListViewNavigationState.Empty;
				
				// Focus moves to the group only when its owner collection belongs to this control.
				// A null group, or one owned by another control, clears focus instead.
				if (value != null && value.OwnerCollection != null)
				{
					BetterListViewBase owner = value.OwnerCollection.OwnerControl;
					
					if (owner != null && object.ReferenceEquals(owner, this))
					{
						newFocus = new BetterListViewNavigationState(value);
					}
				}
				
				SetFocusedElement(newFocus, BetterListViewSelectionChangeMode.UserCode);
				RefreshView();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BetterListViewItem FocusedItem {
			// Yields null when focus is on a group, since the element is cast with as.
			get {
				if (NavigationState.IsEmpty)
				{
					return null;
				}
				
				return NavigationState.Element as BetterListViewItem;
			}
			set {
				// Any running edit ends before the equality check, as in FocusedGroup.
				EndLabelEdit(true);
				
				if (object.ReferenceEquals(FocusedItem, value))
				{
					return;
				}
				
				BetterListViewNavigationState newFocus = BetterListViewNavigationState.Empty;
				
				// The item also needs its IsSelectable flag set. Otherwise, or when it belongs to another
				// control, focus is cleared. A new focus always starts at column 0.
				if (value != null && value.OwnerCollection != null && value.IsSelectable)
				{
					BetterListViewBase owner = value.OwnerCollection.OwnerControl;
					
					if (owner != null && object.ReferenceEquals(owner, this))
					{
						newFocus = new BetterListViewNavigationState(value, 0);
					}
				}
				
				// Applies the new state, or the empty state when the item was rejected, as
				// user-code focus change, then refreshes.
				SetFocusedElement(newFocus, BetterListViewSelectionChangeMode.UserCode);
				RefreshView();
			}
		}
	}
}
