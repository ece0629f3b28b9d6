/*
 * Defines a list control that keeps its columns, groups and items in three collections it owns,
 * along with default settings, event delegates, layout caches and interaction state. The
 * constructor sets these fields, creates the collections and runs the initializers inside one
 * BeginUpdate/EndUpdate block. Public operations change the shared state inside such a block too.
 * ReorderColumns moves a column, the matching subitems of every item, and the entries of the sort
 * list. DoDefaultAction turns a header click into a sort or unsort according to the header style
 * and the Ctrl and Shift keys. The class also sets up accessibility, places context menus and
 * checks whether an element belongs to this control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Text;
using System.Collections.ObjectModel;
using System.Management;
using ComponentOwl.BetterListView;

namespace ComponentOwl.BetterListView
{
[System.Drawing.ToolboxBitmap(typeof(BetterListView), "Resources.BetterListView.bmp")]
[Docking(DockingBehavior.Ask)]
[ToolboxItem(true)]
[ToolboxItemFilter("System.Windows.Forms")]
[Description("Ultimate ListView control replacement")]
[DefaultProperty("Items")]
[DefaultBindingProperty("SelectedValue")]
[DefaultEvent("SelectedIndexChanged")]
[LookupBindingProperties("DataSource", "DisplayMember", "ValueMember", "SelectedValue")]
[Designer(typeof(BetterListViewDesigner))]
public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
{
	/// <summary>
	/// Default values for the control's settings. The constructor copies many of them into the
	/// matching instance fields, so changing a constant here changes the starting state of every
	/// new control.
	/// </summary>
	private const string DefaultName = "Default";
	private const int DefaultColumnWidth = 120;
	/// <summary>
	/// Marks the absence of an index; as the initial itemIndent, it has the indent follow the row height.
	/// </summary>
	internal const int NoIndex = -1;
	private const ContentAlignment DefaultBackgroundImageAlignment = ContentAlignment.BottomRight;
	private const byte DefaultBackgroundImageOpacity = 255;
	private const BetterListViewCheckBoxes DefaultCheckBoxes = BetterListViewCheckBoxes.Hide;
	private const bool DefaultShowHeaderFlag = true;
	private const BetterListViewColumnHeaderDisplayMode DefaultColumnHeaderMode = BetterListViewColumnHeaderDisplayMode.ShowDetails;
	private const bool DefaultAllowColumnResize = true;
	private const BetterListViewGridLines DefaultGridLines = BetterListViewGridLines.Vertical;
	private const BetterListViewScrollBarDisplayMode DefaultScrollBarMode = BetterListViewScrollBarDisplayMode.ShowIfNeeded;
	private const BetterListViewSortedColumnsRowsHighlight DefaultSortedHighlight = BetterListViewSortedColumnsRowsHighlight.ShowMultiColumnOnly;
	private const BetterListViewView DefaultView = BetterListViewView.Details;
	private const ItemActivation DefaultItemActivation = ItemActivation.Standard;
	private const bool DefaultAllowAutoScroll = true;
	private const bool DefaultAllowAutoToolTips = true;
	private const bool DefaultShowFocusRect = true;
	private const bool DefaultShowGroups = true;
	private const bool DefaultAllowDrop = true;
	private const DragDropEffects DefaultDragDropEffects = DragDropEffects.Move | DragDropEffects.Scroll;
	private const bool DefaultAllowLabelWrap = false;
	private const bool DefaultAllowHeaderDrag = false;
	private const int DefaultAutoExpandDelay = 1000;
	private const bool DefaultHideSelectionEnabled = false;
	private const BetterListViewUnselectionBehavior DefaultUnselectionBehavior = BetterListViewUnselectionBehavior.SelectParent;
	private const BetterListViewColumnReorderMode DefaultColumnReorderMode = BetterListViewColumnReorderMode.Disabled;
	private const bool DefaultShowItemToolTips = false;
	private const BetterListViewGroupHeaderBehavior DefaultGroupHeaderBehavior = BetterListViewGroupHeaderBehavior.All;
	private const bool DefaultVirtualMode = true;
	private const BetterListViewHeaderStyle DefaultHeaderStyle = BetterListViewHeaderStyle.Clickable;
	private const bool DefaultShowColumnHeaders = true;
	private const BetterListViewHideSelectionMode DefaultHideSelectionMode = BetterListViewHideSelectionMode.Hide;
	private const BetterListViewDragDropDisplay DefaultDragDropDisplay = BetterListViewDragDropDisplay.Highlight;
	private const BetterListViewDragDropDisplay DefaultDragInsertDisplay = BetterListViewDragDropDisplay.InsertionMark;
	private const BetterListViewItemReorderMode DefaultItemReorderMode = BetterListViewItemReorderMode.Disabled;
	private const BetterListViewItemReorderOptions DefaultItemReorderOptions = BetterListViewItemReorderOptions.None;
	private const bool DefaultLabelEditDefaultAccept = true;
	private const BetterListViewLabelEditMode DefaultLabelEditModeItems = BetterListViewLabelEditMode.None;
	private const BetterListViewLabelEditMode DefaultLabelEditModeSubItems = BetterListViewLabelEditMode.None;
	private const int DefaultMaximumAutoSizeWidth = 1024;
	/// <summary>
	/// The constructor uses this value as the initial mouseWheelScrollExtent.
	/// </summary>
	private const float DefaultScaleFactor = 2f;
	private const bool DefaultMultiSelect = true;
	private const bool DefaultFullRowSelect = false;
	private const int DefaultSearchTimeout = 1000;
	private const bool DefaultShowScrollBars = true;
	private const bool DefaultAllowColumnHide = false;
	private const bool DefaultShowGroupExpandButtons = true;
	private const bool DefaultMultiLine = false;
	private const bool DefaultShowHiddenItems = true;
	private const bool DefaultShowNodeLines = false;
	private const bool DefaultAllowDoubleClick = false;
	private const bool DefaultShowCheckAll = false;
	private const bool DefaultDoubleBuffered = false;
	private const bool DefaultRightToLeftLayout = false;
	private const BetterListViewSubItemFocusBehavior DefaultSubItemFocusBehavior = BetterListViewSubItemFocusBehavior.Auto;
	private const bool DefaultCollapsibleGroups = false;
	private const bool DefaultShowGroupFooter = true;
	private const bool DefaultAllowOwnerDraw = false;
	private const BetterListViewHotTracking DefaultHotTracking = BetterListViewHotTracking.AllHot;
	private const int DefaultPostponeDelay = 1000;
	private const bool DefaultAllowSortByHeader = true;
	private const bool DefaultShowSortArrows = true;
	private const bool DefaultAllowReorderColumns = true;

	private CurrencyManager dataManager;
	/// <summary>
	/// The constructor starts this with a single empty member.
	/// </summary>
	private BindingMemberInfo[] bindingMembers;
	private bool isBindingPending;
	private bool isColumnsDirty;
	private bool isDataSourceInitEventHooked;
	private bool isDataUpdating;
	private System.Windows.Forms.Timer autoExpandTimer;
	/// <summary>
	/// One image list per view, so each view can show its own images.
	/// </summary>
	private readonly Dictionary<BetterListViewView, ImageList> imageListsByView;
	private bool focusRectangleDisplayed;
	/// <summary>
	/// Backing delegates for the control's events, one field per event type.
	/// </summary>
	private BetterListViewColumnClickEventHandler columnClickHandler;
	private BetterListViewColumnClickedEventHandler columnClickedHandler;
	private BetterListViewColumnReorderEventHandler columnReorderHandler;
	private BetterListViewColumnReorderedEventHandler columnReorderedHandler;
	private BetterListViewGroupCollapseEventHandler groupCollapseHandler;
	private BetterListViewGroupExpandEventHandler groupExpandHandler;
	private BetterListViewHitTestChangedEventHandler hitTestChangedHandler;
	private BetterListViewItemActivateEventHandler itemActivateHandler;
	private BetterListViewItemCheckEventHandler itemCheckHandler;
	private BetterListViewItemCheckedEventHandler itemCheckedHandler;
	private BetterListViewItemSearchEventHandler itemSearchHandler;
	private BetterListViewRequestEmbeddedControlEventHandler requestEmbeddedControlHandler;
	private BetterListViewDrawBackgroundEventHandler drawBackgroundHandler;
	private BetterListViewDrawColumnHeaderEventHandler drawColumnHeaderHandler;
	private BetterListViewDrawColumnHeaderBackgroundEventHandler drawColumnHeaderBackgroundHandler;
	private BetterListViewDrawDragSelectionEventHandler drawDragSelectionHandler;
	private BetterListViewDrawGroupEventHandler drawGroupHandler;
	private BetterListViewDrawGroupBackgroundEventHandler drawGroupBackgroundHandler;
	private BetterListViewDrawInsertionMarkEventHandler drawInsertionMarkHandler;
	private BetterListViewDrawItemEventHandler drawItemHandler;
	private BetterListViewDrawItemBackgroundEventHandler drawItemBackgroundHandler;
	private BetterListViewAfterItemSortEventHandler afterItemSortHandler;
	private BetterListViewLabelEditEventHandler afterLabelEditHandler;
	private BetterListViewLabelEditCancelEventHandler afterLabelEditCancelHandler;
	private BetterListViewAfterLabelEditEmbeddedControlEventHandler afterLabelEditEmbeddedControlHandler;
	private BetterListViewBeforeItemSortEventHandler beforeItemSortHandler;
	private BetterListViewLabelEditCancelEventHandler beforeLabelEditHandler;
	private BetterListViewCheckedItemsChangedEventHandler checkedItemsChangedHandler;
	private BetterListViewFocusedItemChangedEventHandler focusedItemChangedHandler;
	private BetterListViewItemSelectionChangedEventHandler itemSelectionChangedHandler;
	private EventHandler selectedIndexChangedHandler;
	private BetterListViewSelectedItemsChangedEventHandler selectedItemsChangedHandler;
	private EventHandler dataSourceChangedHandler;
	private EventHandler displayMemberChangedHandler;
	private BetterListViewBeforeDragEventHandler beforeDragHandler;
	private BetterListViewDragDropEffectSettingEventHandler dragDropEffectSettingHandler;
	private BetterListViewDragDropExceptionEventHandler dragDropExceptionHandler;
	private BetterListViewItemDragEventHandler itemDragHandler;
	private BetterListViewItemDropEventHandler itemDropHandler;
	private BetterListViewItemMouseHoverEventHandler itemMouseHoverHandler;
	private BetterListViewColumnWidthChangedEventHandler columnWidthChangedHandler;
	private BetterListViewColumnWidthChangingEventHandler columnWidthChangingHandler;
	private BetterListViewViewChangedEventHandler viewChangedHandler;
	private BetterListViewGroup defaultGroup;
	private System.Windows.Forms.Timer labelEditTimer;
	private EventHandler editLeaveHandler;
	private EventHandler editLostFocusHandler;
	private EventHandler editAcceptHandler;
	private EventHandler editCancelHandler;
	/// <summary>
	/// Layout objects kept per internal view. The sorted dictionaries keep them in the order of the
	/// view key.
	/// </summary>
	private SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutGroups> layoutGroupsByView;
	private SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutItems> layoutItemsByView;
	/// <summary>
	/// The headers in the order they are displayed. ReorderColumns reads each entry's Index to turn
	/// a display position into a position in Columns.
	/// </summary>
	private ReadOnlyCollection<BetterListViewColumnHeader> columnHeaders;
	private ReadOnlyCollection<BetterListViewGroup> visibleGroups;
	private ReadOnlyCollection<BetterListViewItem> visibleItems;
	private ReadOnlyCollection<BetterListViewItem> selectableItems;
	private BetterListViewItemLayoutResult itemLayoutResult;
	private ReadOnlyCollection<int> checkedIndices;
	private BetterListViewColumnLayout columnLayoutSettings;
	private BetterListViewColumnState columnDisplayState;
	private BetterListViewColumnState contentExtent;
	private bool hasChildItems;
	private Size minimumItemSize;
	/// <summary>
	/// Visible ranges start as VisibleRange.Empty in the constructor.
	/// </summary>
	private VisibleRange visibleColumnRange;
	private VisibleRange visibleGroupRange;
	private VisibleRange visibleItemRange;
	private VisibleRange visibleSelectableItemRange;
	private ReadOnlyCollection<BetterListViewColumnHeader> cachedColumns;
	private ReadOnlyCollection<BetterListViewGroup> cachedGroups;
	private ReadOnlyCollection<BetterListViewItem> cachedItems;
	private bool isThumbTracking;
	private BetterListViewHitTestInfo lastHitTest;
	private DateTime lastClickTime;
	private bool isDoubleClickPending;
	private static readonly Color DefaultColorColumnResizeLine;
	private static readonly Color DefaultColorGridLines;
	private static readonly Color DefaultColorSearchHighlight;
	private static readonly Color DefaultColorSearchHighlightBorder;
	private static readonly Color DefaultColorSearchHighlightText;
	private static readonly Color DefaultColorSortedColumn;
	private ContentAlignment backgroundImageAlignment;
	private byte backgroundImageOpacity;
	private BetterListViewCheckBoxes checkBoxMode;
	private bool checkBoxesAlign;
	private Color colorColumnResizeLine;
	private Color colorGridLines;
	private Color insertionMarkColor;
	private Color colorSearchHighlight;
	private Color colorSearchHighlightBorder;
	private Color colorSearchHighlightText;
	private Color colorSortedColumn;
	private BetterListViewColumnHeaderDisplayMode columnHeaderMode;
	private Font fontColumns;
	private Font fontGroups;
	private Color foreColorColumns;
	private Color foreColorGroups;
	private bool fullRowSelect;
	private BetterListViewGridLines gridLines;
	private BetterListViewScrollBarDisplayMode hScrollBarDisplayMode;
	private int horizontalScrollHeight;
	private int itemIndent;
	private BetterListViewSortedColumnsRowsHighlight sortedHighlight;
	private BetterListViewScrollBarDisplayMode vScrollBarDisplayMode;
	private BetterListViewView currentView;
	private int verticalScrollWidth;
	private static readonly BetterListViewSearchSettings DefaultSearchSettings;
	private ItemActivation itemActivation;
	private bool allowAutoScroll;
	private bool allowAutoToolTips;
	private bool allowDrag;
	private bool allowDropOverride;
	private DragDropEffects dragDropEffects;
	private int autoExpandDelay;
	private bool circularSelection;
	private BetterListViewUnselectionBehavior unselectionBehavior;
	private BetterListViewColumnReorderMode columnReorderMode;
	private readonly BetterListViewColumnHeaderCollection columnCollection;
	private ContextMenuStrip contextMenu;
	private BetterListViewContextMenuPlacement contextMenuPlacement;
	private bool dragSelectionInversion;
	private BetterListViewGroupHeaderBehavior groupHeaderBehavior;
	private bool groupItemCheck;
	private readonly BetterListViewGroupCollection groupCollection;
	private BetterListViewHeaderStyle headerStyle;
	private BetterListViewHideSelectionMode hideSelectionMode;
	private ImageList columnImageList;
	private ImageList groupImageList;
	private BetterListViewDragDropDisplay dragDropDisplay;
	private BetterListViewDragDropDisplay dragInsertDisplay;
	private BetterListViewItemReorderMode itemReorderMode;
	private BetterListViewItemReorderOptions itemReorderOptions;
	private readonly BetterListViewItemCollection items;
	private BetterListViewLabelEditActivation labelEditActivation;
	private bool labelEditDefaultAccept;
	private BetterListViewLabelEditMode labelEditModeItems;
	private BetterListViewLabelEditMode labelEditModeSubItems;
	private int maximumAutoSizeWidth;
	private float mouseWheelScrollExtent;
	private bool multiSelect;
	private bool readOnly;
	private BetterListViewSearchSettings searchSettings;
	private int searchTimeout;
	private bool showDefaultGroupHeader;
	private bool showEmptyGroups;
	private bool showGroupExpandButtons;
	private bool showGroups;
	private bool showHiddenItems;
	private bool showToolTips;
	private bool showToolTipsColumns;
	private bool showToolTipsGroups;
	private bool showToolTipsSubItems;
	private bool sortVirtual;
	private BetterListViewSubItemFocusBehavior subItemFocusBehavior;
	private BetterListViewToolTipOptions toolTipOptions;
	private Cursor cursor;
	private BetterListViewInsertionMark insertionMark;
	private BetterListViewItemComparer itemComparer;
	/// <summary>
	/// Sort state as pairs of column index and ascending flag. ReorderColumns rebuilds it after a
	/// column moves, so that each entry still points at the same header.
	/// </summary>
	private BetterListViewSortList sortList;
	private bool dataBindColumnsEnabled;
	private bool dataBindPositionEnabled;
	private object dataSource;
	private BindingMemberInfo displayMember;
	private BindingMemberInfo valueMember;
	private bool autoSizeItems;
	private BetterListViewHotTracking hotTracking;
	private int maximumToolTipTextLength;
	private bool optimizedInvalidation;
	private bool smoothScroll;
	private bool sortOnCollectionChange;
	private string typedSearchText;
	private DateTime lastKeyTime;
	private BetterListViewSelectedIndexCollection selectedIndexCollection;
	private BetterListViewSelectedItemCollection selectedItemCollection;
	private BetterListViewCheckedIndexCollection checkedIndexCollection;
	private BetterListViewCheckedItemCollection checkedItems;
	private InteractionState interactionState;
	private SelectionSnapshot selectionSnapshot;
	private BetterListViewNavigationState focusedElement;
	private BetterListViewHitTestInfo hitTestInfo;
	private int selectionChangedSuspendCount;
	private int sortSuspendCount;
	/// <summary>
	/// The capacity is the number of names in BetterListViewPostponedCallType, so the dictionary
	/// can hold one entry per call type without growing.
	/// </summary>
	private readonly Dictionary<BetterListViewPostponedCallType, PostponedCall> postponedCalls;
	private ToolTip toolTip;

	/// <summary>
	/// Calls the base setup first and then overrides its values. The control reports itself as a
	/// List, with name and description taken from the resource string table.
	/// </summary>
	protected override void AccessibilityInitialize()
	{
		base.AccessibilityInitialize();
		AccessibleDefaultActionDescription = string.Empty;
		AccessibleDescription = ResourceStrings.GetString(8415);
		AccessibleName = ResourceStrings.GetString(8234);
		AccessibleRole = AccessibleRole.List;
	}

	protected override AccessibleObject CreateAccessibilityInstance()
	{
		return new BetterListViewAccessibility(this);
	}

	/// <summary>
	/// Treats the object id as a child index of this control's accessibility object and returns
	/// that child.
	/// </summary>
	protected override AccessibleObject GetAccessibilityObjectById(int objectId)
	{
		return AccessibilityObject.GetChild(objectId);
	}

	/// <summary>
	/// Moves subitems along with the column (ReorderItems) and reads both indices as positions in
	/// Columns, not as display positions.
	/// </summary>
	public void ReorderColumns(int indexSource, int indexTarget)
	{
		ReorderColumns(indexSource, indexTarget, BetterListViewColumnReorderOptions.ReorderItems);
	}

	/// <summary>
	/// indexTarget is an insertion point: the column ends up before the column now at indexTarget,
	/// and Columns.Count means the end. VisibleIndices reads both indices as display positions, and
	/// ReorderItems also moves each item's subitems and remaps the sort list. Reordering is refused
	/// while DataBindColumns is set.
	/// </summary>
	public void ReorderColumns(int indexSource, int indexTarget, BetterListViewColumnReorderOptions columnReorderOptions)
	{
		bool useVisibleIndices = (columnReorderOptions & BetterListViewColumnReorderOptions.VisibleIndices) == BetterListViewColumnReorderOptions.VisibleIndices;
		bool reorderItems = (columnReorderOptions & BetterListViewColumnReorderOptions.ReorderItems) == BetterListViewColumnReorderOptions.ReorderItems;
		Guard.RequiresNot(DataBindColumns, ResourceStrings.GetString(125), ResourceStrings.GetString(77));

		if (useVisibleIndices)
		{
			Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(432));
			Guard.Requires(this.columnHeaders.Count != 0, ResourceStrings.GetString(389));
			// The source must be an existing display position. The target may also equal the
			// count, which means after the last displayed column.
			Guard.InRange<int>(indexSource, 0, this.columnHeaders.Count - 1, ResourceStrings.GetString(495));
			Guard.InRange<int>(indexTarget, 0, this.columnHeaders.Count, ResourceStrings.GetString(507));
			indexSource = this.columnHeaders[indexSource].Index;
			// A target one past the last displayed column maps to Columns.Count, so the column is
			// appended at the end of the full collection.
			indexTarget = indexTarget == this.columnHeaders.Count ? Columns.Count : this.columnHeaders[indexTarget].Index;
		}
		Guard.Requires(Columns.Count != 0, ResourceStrings.GetString(432));
		Guard.InRange<int>(indexSource, 0, Columns.Count - 1, ResourceStrings.GetString(495));
		Guard.InRange<int>(indexTarget, 0, Columns.Count, ResourceStrings.GetString(507));
		// Moving a column to its own position or just before its right neighbour changes nothing,
		// so the method returns before BeginUpdate. Nothing is left unbalanced.
		if (indexSource == indexTarget || indexSource == indexTarget - 1) return;
		// Each item needs at least this many subitems for the RemoveAt/Insert below to stay in
		// range. For example, source 1 and target 3 need 4 subitems.
		int requiredSubItems = Math.Max(indexSource, indexTarget) + 1;
		try
		{
			BeginUpdate();
			// Sort entries are captured by header object, not by index, because the move below
			// shifts indices. After the move each header's new Index is read back.
			List<KeyValuePair<BetterListViewColumnHeader, bool>> columnSortDirections = null;
			if (reorderItems)
			{
				columnSortDirections = new List<KeyValuePair<BetterListViewColumnHeader, bool>>();
				foreach (BetterListViewSortInfo info in this.sortList)
					columnSortDirections.Add(new KeyValuePair<BetterListViewColumnHeader, bool>(Columns[info.ColumnIndex], info.OrderAscending));
			}
			BetterListViewColumnHeader column = Columns[indexSource];
			Columns.RemoveAt(indexSource);
			// Removing the source first shifts every later column down by one, so a target to the
			// right is decreased. Example: A,B,C,D with source 1 and target 3 gives A,C,D after
			// removal and insertion at 2, so A,C,B,D. Source 3 and target 1 inserts at 1, so
			// A,D,B,C.
			int insertionIndex = indexTarget < indexSource ? indexTarget : indexTarget - 1;
			Columns.Insert(insertionIndex, column);
			if (reorderItems)
			{
				if (this.dataSource != null)
				{
					// A data-bound list rebuilds its items from the data source instead of moving
					// subitems by hand.
					this.BindToDataSource(this.dataSource, this.displayMember, true);
				}
				else
				{
					foreach (BetterListViewItem item in Items)
					{
						// The list starts with the item itself. UpdateLinkedVirtualItems gets it
						// by ref and may extend or replace it with linked items, and each item in
						// the result gets the same subitem move.
						List<BetterListViewItem> targetItems = new List<BetterListViewItem>(new BetterListViewItem[] { item });
						item.UpdateLinkedVirtualItems(true, ref targetItems);
						foreach (BetterListViewItem targetItem in targetItems)
						{
							// Short items are padded with empty subitems so that every item keeps
							// its values aligned with the moved column.
							while (targetItem.SubItems.Count < requiredSubItems)
								targetItem.SubItems.Add(new BetterListViewSubItem());
							BetterListViewSubItem subItem = targetItem.SubItems[indexSource];
							targetItem.SubItems.RemoveAt(indexSource);
							targetItem.SubItems.Insert(insertionIndex, subItem);
						}
					}
				}
				List<BetterListViewSortInfo> sortInfos = new List<BetterListViewSortInfo>();
				foreach (KeyValuePair<BetterListViewColumnHeader, bool> columnSortDirection in columnSortDirections)
				{
					sortInfos.Add(new BetterListViewSortInfo(columnSortDirection.Key.Index, columnSortDirection.Value));
				}
				// Rebuilt from the captured pairs, so each sort entry follows its header to the
				// header's new index and keeps its direction.
				this.sortList = new BetterListViewSortList(sortInfos);
			}
		}
		finally
		{
			// Runs even if a guard or collection call inside the try throws, so the BeginUpdate
			// above is always matched.
			EndUpdate();
		}
	}

	/// <summary>
	/// Runs the click behaviour of a column header belonging to this control. It raises
	/// ColumnClick, which handlers can cancel. For Sortable and Unsortable headers it then sorts or
	/// unsorts, and it finally raises ColumnClicked. A cancelled click returns early: ColumnClicked
	/// is not raised, but EndUpdate in finally still runs.
	/// </summary>
	protected internal virtual void DoDefaultAction(BetterListViewColumnHeader columnHeader)
	{
		Guard.NotNull(columnHeader, ResourceStrings.GetString(8251));
		Guard.Requires(object.ReferenceEquals(columnHeader.ListView, this), ResourceStrings.GetString(455));
		try
		{
			BeginUpdate();
			BetterListViewColumnClickEventArgs args = new BetterListViewColumnClickEventArgs(columnHeader);
			OnColumnClick(args);
			if (args.Cancel)
			{
				return;
			}
			BetterListViewColumnHeaderStyle headerStyle = columnHeader.GetEffectiveStyle(this);
			if (headerStyle == BetterListViewColumnHeaderStyle.Sortable || headerStyle == BetterListViewColumnHeaderStyle.Unsortable)
			{
				BetterListViewSortOptions sortOptions = BetterListViewSortOptions.ColumnClicked;
				// True only for an Unsortable header whose column is already sorted descending. A
				// plain click then removes the sorting, so clicks go ascending, descending,
				// unsorted.
				bool removeDistinctSorting = headerStyle == BetterListViewColumnHeaderStyle.Unsortable && this.sortList.Contains(columnHeader.Index) && this.sortList.GetSortOrder(columnHeader.Index) == BetterListViewSortOrder.Descending;
				bool modKeyCtrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
				bool modKeyShift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
				bool sortElements;
				// Ctrl and Shift only act as modifiers when MultiColumnSortEnabled is true. Otherwise
				// they are ignored and the click sorts as a plain one.
				if (MultiColumnSortEnabled && (modKeyCtrl || modKeyShift))
				{
					// Ctrl reverses a column that is already in the sort list and adds any other
					// column. Shift reverses only in the descending-Unsortable case and adds
					// otherwise.
					if (modKeyCtrl)
						sortOptions |= this.sortList.Contains(columnHeader.Index) ? BetterListViewSortOptions.Reverse : BetterListViewSortOptions.Add;
					else
						sortOptions |= removeDistinctSorting ? BetterListViewSortOptions.Reverse : BetterListViewSortOptions.Add;
					sortElements = true;
				}
				else if (removeDistinctSorting)
				{
					// Clears the sorting instead of sorting again, so no sort call follows.
					Unsort();
					sortElements = false;
				}
				else
				{
					sortElements = true;
				}
				if (sortElements)
				{
					// A column already in the sort list is re-sorted with the built options. A new
					// column goes through UpdateSortList, which also gets the header's preferred
					// direction.
					if (this.sortList.Contains(columnHeader.Index))
						SortByColumn(columnHeader.Index, sortOptions);
					else
						UpdateSortList(columnHeader.Index, sortOptions, columnHeader.PreferredSortOrderAscending);
				}
			}
			OnColumnClicked(new BetterListViewColumnClickedEventArgs(columnHeader));
		}
		finally
		{
			EndUpdate(true);
		}
	}

	/// <summary>
	/// Only Top placement picks a direction itself; every other placement lets the menu strip
	/// choose.
	/// </summary>
	private void ShowContextMenu(ContextMenuStrip contextMenuStrip, Point location, BetterListViewContextMenuPlacement placement)
	{
		switch (placement)
		{
			case BetterListViewContextMenuPlacement.Top:		
				// Opens upward when the menu would reach the bottom of the primary screen's
				// working area. For example, with the bottom at 1040, Y 900 and height 200, 1100 ≥
				// 1040 gives AboveLeft; with Y 700 it gives BelowLeft.
				contextMenuStrip.Show(location, location.Y + contextMenuStrip.Height >= SystemInformation.WorkingArea.Bottom ? ToolStripDropDownDirection.AboveLeft : ToolStripDropDownDirection.BelowLeft);
				break;
			default:
				contextMenuStrip.Show(location, ToolStripDropDownDirection.Default);
				break;
		}
	}

	/// <summary>
	/// Plain fields are set first, and the collections and the initializers then run inside one
	/// BeginUpdate/EndUpdate(true) block. The finally ends the update even if an initializer
	/// throws.
	/// </summary>
	public BetterListView()
	{
		this.bindingMembers = new BindingMemberInfo[] { new BindingMemberInfo(string.Empty) };
		imageListsByView = new Dictionary<BetterListViewView, ImageList>();
		layoutGroupsByView = new SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutGroups>();
		layoutItemsByView = new SortedDictionary<BetterListViewViewInternal, BetterListViewLayoutItems>();
		columnHeaders = new ReadOnlyCollection<BetterListViewColumnHeader>(new BetterListViewColumnHeader[0]);
		visibleGroups = new ReadOnlyCollection<BetterListViewGroup>(new BetterListViewGroup[0]);
		visibleItems = new ReadOnlyCollection<BetterListViewItem>(new BetterListViewItem[0]);
		selectableItems = new ReadOnlyCollection<BetterListViewItem>(new BetterListViewItem[0]);
		itemLayoutResult = BetterListViewItemLayoutResult.Empty;
		checkedIndices = new ReadOnlyCollection<int>(new int[0]);
		visibleColumnRange = VisibleRange.Empty;
		visibleGroupRange = VisibleRange.Empty;
		visibleItemRange = VisibleRange.Empty;
		visibleSelectableItemRange = VisibleRange.Empty;
		lastHitTest = BetterListViewHitTestInfo.Empty;
		lastClickTime = DateTime.MinValue;
		backgroundImageAlignment = DefaultBackgroundImageAlignment;
		backgroundImageOpacity = DefaultBackgroundImageOpacity;
		checkBoxesAlign = true;
		colorColumnResizeLine = DefaultColorColumnResizeLine;
		colorGridLines = DefaultColorGridLines;
		insertionMarkColor = BetterListViewInsertionMark.Empty.Color;
		colorSearchHighlight = DefaultColorSearchHighlight;
		colorSearchHighlightBorder = DefaultColorSearchHighlightBorder;
		colorSearchHighlightText = DefaultColorSearchHighlightText;
		colorSortedColumn = DefaultColorSortedColumn;
		columnHeaderMode = DefaultColumnHeaderMode;
		foreColorColumns = Color.Empty;
		foreColorGroups = Color.Empty;
		fullRowSelect = DefaultShowHeaderFlag;
		gridLines = DefaultGridLines;
		hScrollBarDisplayMode = DefaultScrollBarMode;
		horizontalScrollHeight = SystemInformation.HorizontalScrollBarHeight;
		// A negative indent follows the row height.
		itemIndent = NoIndex;
		sortedHighlight = DefaultSortedHighlight;
		vScrollBarDisplayMode = DefaultScrollBarMode;
		currentView = DefaultView;
		verticalScrollWidth = SystemInformation.VerticalScrollBarWidth;
		allowAutoScroll = DefaultAllowAutoScroll;
		allowAutoToolTips = DefaultAllowAutoToolTips;
		dragDropEffects = DefaultDragDropEffects;
		autoExpandDelay = DefaultAutoExpandDelay;
		unselectionBehavior = BetterListViewUnselectionBehavior.SelectParent;
		groupHeaderBehavior = BetterListViewGroupHeaderBehavior.All;
		groupItemCheck = true;
		headerStyle = DefaultHeaderStyle;
		dragDropDisplay = DefaultDragDropDisplay;
		dragInsertDisplay = DefaultDragInsertDisplay;
		labelEditDefaultAccept = DefaultLabelEditDefaultAccept;
		maximumAutoSizeWidth = DefaultMaximumAutoSizeWidth;
		mouseWheelScrollExtent = DefaultScaleFactor;
		multiSelect = DefaultMultiSelect;
		searchSettings = DefaultSearchSettings;
		searchTimeout = DefaultSearchTimeout;
		showDefaultGroupHeader = true;
		showGroupExpandButtons = DefaultShowGroupExpandButtons;
		showHiddenItems = DefaultShowHiddenItems;
		subItemFocusBehavior = BetterListViewSubItemFocusBehavior.Auto;
		toolTipOptions = BetterListViewToolTipOptions.Default;
		cursor = Cursors.Default;
		insertionMark = BetterListViewInsertionMark.Empty;
		itemComparer = new BetterListViewItemComparer();
		sortList = new BetterListViewSortList();
		dataBindPositionEnabled = true;
		this.displayMember = new BindingMemberInfo(string.Empty);
		valueMember = new BindingMemberInfo(string.Empty);
		hotTracking = BetterListViewHotTracking.AllHot;
		this.maximumToolTipTextLength = 1000;
		optimizedInvalidation = true;
		smoothScroll = true;
		sortOnCollectionChange = true;
		typedSearchText = string.Empty;
		lastKeyTime = DateTime.MinValue;
		interactionState = InteractionState.None;
		this.selectionSnapshot = SelectionSnapshot.Empty;
		focusedElement = BetterListViewNavigationState.Empty;
		hitTestInfo = BetterListViewHitTestInfo.Empty;
		// Sized from the enum's name count, one slot per postponed call type.
		postponedCalls = new Dictionary<BetterListViewPostponedCallType, PostponedCall>(Enum.GetNames(typeof(BetterListViewPostponedCallType)).Length);

		try
		{
			this.BeginUpdate();
			this.columnCollection = new BetterListViewColumnHeaderCollection(true);
			this.groupCollection = new BetterListViewGroupCollection(true);
			this.items = new BetterListViewItemCollection(true);
			// Setting OwnerControl ties each collection to this control. Contains depends on this
			// link to recognise elements held in these collections.
			this.columnCollection.OwnerControl = this;
			this.groupCollection.OwnerControl = this;
			this.items.OwnerControl = this;
			CausesValidation = false;
			this.InitializeAutoExpandTimer();
			this.CreateDefaultGroup();
			this.InitializeLayouts();
			this.InitializeEditComponents();
			this.InitializeCollections();
			this.InitializeDefaults();
			// One handler object is attached to both scroll bars, so both GotFocus events go to
			// HandleScrollBarGotFocus.
			EventHandler focusEventHandler = new EventHandler(this.HandleScrollBarGotFocus);
			this.HScrollBar.GotFocus += focusEventHandler;
			this.VScrollBar.GotFocus += focusEventHandler;
		}
		finally
		{
			this.EndUpdate(true);
		}
	}

	/// <summary>
	/// Returns true only when the element sits in a collection whose OwnerControl is this control,
	/// such as the columns, groups and items set up in the constructor. A null element or one with
	/// no owner collection gives false, and so does an element held by another control.
	/// </summary>
	public bool Contains(BetterListViewElementBase element)
	{
		if (element == null || element.OwnerCollection == null)
		{
			return false;
		}
		return object.ReferenceEquals(element.OwnerCollection.OwnerControl, this);
	}
}
}
