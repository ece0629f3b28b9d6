using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
   public partial class BetterListView : BetterListViewBase, IEnumerable<BetterListViewItem>
   {
      #region Layout

      /// <summary>
      /// Layouts the visible parts of the control.
      /// </summary>
      /// <param name="widthExceeded">Specifies whether the content area leaves room for a horizontal scroll bar.</param>
      /// <param name="heightExceeded">Specifies whether the content area leaves room for a vertical scroll bar.</param>
      private void UpdateLayout(bool widthExceeded, bool heightExceeded)
      {
         Graphics graphics = CachedGraphics;
         BetterListViewLayoutColumns layoutColumns = LayoutColumns;
         BetterListViewLayoutItems layoutItems = CurrentLayoutItems;
         BetterListViewLayoutGroups layoutGroups = CurrentLayoutGroups;
         ImageList imageListColumns = ImageListColumns;
         ImageList imageListCurrent = ImageListCurrent;
         ImageList imageListGroups = ImageListGroups;
         // Text heights are cached by font hash code and shared by headers, groups and items in
         // this pass. The same dictionary is also handed to MeasureItem, so one font is measured
         // at most once per layout.
         Dictionary<int, int> textHeights = new Dictionary<int, int>();
         try {
            BeginUpdate();

            #region Layout column headers.

            if (Columns.Count != 0) {
               if (layoutColumns.AutoSizeImages) {
                  int maximumImageWidth = 0;
                  int maximumImageHeight = 0;
                  foreach (BetterListViewColumnHeader columnHeader in Columns) {
                     Image image = BetterListViewImageUtil.GetElementImage(columnHeader, imageListColumns);
                     if (image != null) {
                        maximumImageWidth = Math.Max(maximumImageWidth, image.Width);
                        maximumImageHeight = Math.Max(maximumImageHeight, image.Height);
                     }
                  }
                  layoutColumns.ImageSize = new BetterListViewImageSize(Size.Empty, new Size(maximumImageWidth, maximumImageHeight));
               }
               if (layoutColumns.AutoSizeText) {
                  int maximumTextHeight = 0;
                  foreach (BetterListViewColumnHeader columnHeader in Columns) {
                     Font font = columnHeader.Font;
                     int fontKey = font.GetHashCode();
                     int textHeight;
                     if (!textHeights.TryGetValue(fontKey, out textHeight)) {
                        textHeight = BetterListViewTextMeasure.GetTextHeight(graphics, font, 1);
                        textHeights.Add(fontKey, textHeight);
                     }
                     maximumTextHeight = Math.Max(maximumTextHeight, textHeight);
                  }
                  layoutColumns.MinimumTextHeight = maximumTextHeight;
               }
               // ignoreWidth stays true only while no column has a sort order other than None. One
               // sorted column is enough to clear it for every column.
               bool ignoreWidth = true;
               foreach (BetterListViewColumnHeader columnHeader in columnHeaders) {
                  if (columnHeader.SortOrder != BetterListViewSortOrder.None) {
                     ignoreWidth = false;
                     break;
                  }
               }
               BetterListViewColumnLayoutResult layoutColumnsResult = layoutColumns.MeasureColumns(columnHeaders, graphics, sortList, columnImageList, ignoreWidth);
               // An empty column result resets every header and clears the column state, so no
               // stale positions stay in use.
               if (!layoutColumnsResult.IsEmpty) {
                  foreach (BetterListViewColumnHeader columnHeader in columnHeaders) {
                     layoutColumns.MeasureColumn(columnHeader, graphics, imageListColumns, sortList, layoutColumnsResult);
                     ((IBetterListViewStateElement)columnHeader).ChangeState(ElementStateChange.Position);
                  }
                  // The column state covers the full index range 0 to Count - 1, read at the
                  // current scroll index.
                  columnDisplayState = LayoutColumns.GetColumnState(columnHeaders, 0, columnHeaders.Count - 1, columnLayoutSettings.ScrollIndex);
               }
               else {
                  foreach (BetterListViewColumnHeader columnHeader in columnHeaders)
                     ((IBetterListViewStateElement)columnHeader).ChangeState(ElementStateChange.Reset);
                  columnDisplayState = BetterListViewColumnState.Empty;
               }
            }

            #endregion

            #region Layout groups.

            if (Groups.Count != 0) {
               if (layoutGroups.AutoSizeImages) {
                  int maximumImageWidth = 0;
                  int maximumImageHeight = 0;
                  foreach (BetterListViewGroup group in Groups) {
                     Image image = BetterListViewImageUtil.GetElementImage(group, imageListGroups);
                     if (image != null) {
                        maximumImageWidth = Math.Max(maximumImageWidth, image.Width);
                        maximumImageHeight = Math.Max(maximumImageHeight, image.Height);
                     }
                  }
                  layoutGroups.ImageSize = new BetterListViewImageSize(Size.Empty, new Size(maximumImageWidth, maximumImageHeight));
               }
               if (layoutGroups.AutoSizeText) {
                  int maximumTextHeight = 0;
                  foreach (BetterListViewGroup group in Groups) {
                     Font font = group.Font;
                     int fontKey = font.GetHashCode();
                     int textHeight;
                     if (!textHeights.TryGetValue(fontKey, out textHeight)) {
                        textHeight = BetterListViewTextMeasure.GetTextHeight(graphics, font, 1);
                        textHeights.Add(fontKey, textHeight);
                     }
                     maximumTextHeight = Math.Max(maximumTextHeight, textHeight);
                  }
                  layoutGroups.MinimumTextHeight = maximumTextHeight;
               }
            }
            // The viewport is taken after column headers are laid out. Groups are measured against
            // it, and items are measured against groupLayoutSize, which is the groups' content
            // size only when groups are shown and their result is non-empty. In every other case
            // it is the viewport.
            Size viewportSize = GetContentBounds( widthExceeded, heightExceeded ).Size;
            Size groupLayoutSize;
            if (ShowGroups) {
               BetterListViewGroupLayoutResult layoutGroupsResult = layoutGroups.MeasureGroups(visibleGroups, graphics, viewportSize, ShowGroupExpandButtons);
               if (!layoutGroupsResult.IsEmpty) {
                  foreach (BetterListViewGroup group in visibleGroups) {
                     // Only groups still in the Measured state are laid out again. Groups already
                     // past that state keep their current bounds.
                     if (((IBetterListViewStateElement)group).State == ElementState.Measured) {
                        // The header flag is always true for non-default groups. The default group
                        // gets a header only when ShowDefaultGroupHeader is set.
                        layoutGroups.MeasureGroup(group, graphics, layoutGroupsResult, imageListGroups, !ReferenceEquals(group, defaultGroup) || ShowDefaultGroupHeader);
                        ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Position);
                     }
                  }
                  groupLayoutSize = layoutGroupsResult.ContentSize;
               }
               else {
                  foreach (BetterListViewGroup group in visibleGroups)
                     ((IBetterListViewStateElement)group).ChangeState(ElementStateChange.Reset);
                  groupLayoutSize = viewportSize;
               }
            }
            else
               groupLayoutSize = viewportSize;

            #endregion

            #region Layout items.

            if (Items.Count != 0) {
               // With columns hidden, only the first sub-item of each item is considered. For 3
               // visible columns, an item with 5 sub-items contributes slots 0 to 2. An item with
               // 1 sub-item fills only slot 0, and the other slots stay Size.Empty. With visible
               // columns but none defined, the arrays have length 0.
               int subItemCount = ColumnsVisible ? Columns.Count : 1;
               if (layoutItems.AutoSizeImages) {
                  Size[] maximumImageSubItemSizes = new Size[subItemCount];
                  for (int i = 0; i < maximumImageSubItemSizes.Length; i++)
                     maximumImageSubItemSizes[i] = Size.Empty;
                  foreach (BetterListViewItem item in this) {
                     for (int i = 0; i < Math.Min(item.SubItems.Count, subItemCount); i++) {
                        Image image = BetterListViewImageUtil.GetElementImage(item.SubItems[i], imageListCurrent);
                        if (image != null) {
                           Size size = maximumImageSubItemSizes[i];
                           maximumImageSubItemSizes[i] = new Size(Math.Max(size.Width, image.Width), Math.Max(size.Height, image.Height));
                        }
                     }
                  }
                  BetterListViewImageSize[] sizes = new BetterListViewImageSize[subItemCount];
                  for (int i = 0; i < subItemCount; i++)
                     sizes[i] = new BetterListViewImageSize(Size.Empty, maximumImageSubItemSizes[i]);
                  layoutItems.SubItemImageSizes = sizes;
               }
               if (layoutItems.AutoSizeText) {
                  int maximumSubItemTextHeight = 0;
                  foreach (BetterListViewItem item in this)
                     for (int i = 0, count = Math.Min(item.SubItems.Count, subItemCount); i < count; i++) {
                        Font font = item.SubItems[i].Font;
                        int fontKey = font.GetHashCode();
                        int textHeight;
                        if (!textHeights.TryGetValue(fontKey, out textHeight)) {
                           textHeight = BetterListViewTextMeasure.GetTextHeight(graphics, font, 1);
                           textHeights.Add(fontKey, textHeight);
                        }
                        maximumSubItemTextHeight = Math.Max(maximumSubItemTextHeight, textHeight);
                     }
                  // Vertical orientation reserves one text line. Otherwise the height is
                  // multiplied by MaximumTextLines, so a 15 px line with 2 lines gives 30 px. The
                  // width is kept as it was.
                  if (layoutItems.OrientationVertical)
                     layoutItems.EmptyTextSize = new Size(layoutItems.EmptyTextSize.Width, maximumSubItemTextHeight);
                  else
                     layoutItems.EmptyTextSize = new Size(layoutItems.EmptyTextSize.Width, maximumSubItemTextHeight * layoutItems.MaximumTextLines);
               }
               ImageList imageListItems = ImageListCurrent;
               List<BetterListViewItem> itemsToLayout = new List<BetterListViewItem>();
               // Only items still in the Measured state take part. Items already laid out keep
               // their bounds, and they are also left out of MeasureItems.
               foreach (BetterListViewItem item in visibleItems)
                  if (((IBetterListViewStateElement)item).State == ElementState.Measured)
                     itemsToLayout.Add(item);
               BetterListViewItemLayoutResult layoutItemsResult = layoutItems.MeasureItems(itemsToLayout, graphics, groupLayoutSize, columnHeaders, this.hasChildItems, CheckBoxesVisible, ItemIndent);
               if (!layoutItemsResult.IsEmpty) {
                  itemLayoutResult = layoutItemsResult;
                  // During a column resize, the index of the header being dragged is passed on. In
                  // every other state it is -1.
                  int mouseTrackingColumnHeader = InteractionState.State == BetterListViewState.ColumnResize ? InteractionState.ColumnResizeInfo.ColumnHeader.Index : -1;
                  foreach (BetterListViewItem item in itemsToLayout) {
                     bool checkBoxShown = item.EffectiveCheckBoxAppearance != BetterListViewCheckBoxAppearance.Hide;
                     // The hidden-items flags need ShowHiddenItems. The expand flag also needs the
                     // item to be expanded and to have child items. The first check box flag
                     // reserves space for every item when CheckBoxesAlign is set, and otherwise
                     // only for items whose check box is not hidden.
                     layoutItems.MeasureItem(item, graphics, imageListItems, columnHeaders, FullRowSelect, this.hasChildItems && ShowHiddenItems, ShowHiddenItems && item.IsExpanded && item.ChildItems.Count != 0, CheckBoxesVisible && (CheckBoxesAlign || checkBoxShown), CheckBoxesVisible && checkBoxShown, GroupPaddingSize, itemLayoutResult, checkedIndices, textHeights, mouseTrackingColumnHeader);
                     ((IBetterListViewStateElement)item).ChangeState(ElementStateChange.Layout);
                  }
                  // The minimum item size is refreshed only after a non-empty item layout. An
                  // empty result leaves the previous value in place.
                  UpdateMinimumItemSize();
               }
            }

            #endregion
         }
         finally {
            // EndUpdate runs in finally so the BeginUpdate above is always balanced, even when
            // measuring throws.
            EndUpdate( true );
         }
      }

      #endregion


      #region Empty size

      /// <summary>
      /// Computes the size of the smallest laid out item, at least the size of the empty text.
      /// </summary>
      private void UpdateMinimumItemSize()
      {
         // Width and height minima are taken independently and may come from different items. For
         // items of 100x20 and 80x24 the result is 80x20. If no visible item is Layouted,
         // Positioned or Displayed, both stay int.MaxValue and so does the stored size.
         int width = int.MaxValue;
         int height = int.MaxValue;
         foreach (BetterListViewItem item in visibleItems) {
            ElementState state = ((IBetterListViewStateElement)item).State;
            if (state == ElementState.Layouted || state == ElementState.Positioned || state == ElementState.Displayed) {
               Rectangle boundsOuter = ((IBetterListViewLayoutElementDisplayable)item).LayoutBounds.BoundsOuter;
               width = Math.Min(width, boundsOuter.Width);
               height = Math.Min(height, boundsOuter.Height);
            }
         }
         // Each dimension is raised to at least the empty text size. With a minimum of 80x20 and
         // an empty text size of 0x18, the stored size is 80x20.
         minimumItemSize = new Size(Math.Max(width, CurrentLayoutItems.EmptyTextSize.Width), Math.Max(height, CurrentLayoutItems.EmptyTextSize.Height));
      }

      #endregion


      #region Methods

      /// <summary>
      /// Adjusts the width of the specified <see cref="Columns"/> according to the contents of all its sub items.
      /// </summary>
      /// <param name="columnIndex">The zero-based index of the column to resize.</param>
      /// <param name="columnHeaderAutoResizeStyle">A  <see cref="BetterListViewColumnHeaderAutoResizeStyle"/> that indicates how column is to be resized.</param>
      public void AutoResizeColumn( int columnIndex, BetterListViewColumnHeaderAutoResizeStyle columnHeaderAutoResizeStyle )
      {
         AutoResizeColumn( columnIndex, columnHeaderAutoResizeStyle, 0 );
      }

      /// <summary>
      /// Adjusts the width of the specified <see cref="Columns"/> according to the contents of all its sub items.
      /// </summary>
      /// <param name="columnIndex">The zero-based index of the column to resize.</param>
      /// <param name="columnHeaderAutoResizeStyle">A  <see cref="BetterListViewColumnHeaderAutoResizeStyle"/> that indicates how column is to be resized.</param>
      /// <param name="extraPadding">The extra padding to add.</param>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="columnIndex"/> is out or range <c>[0; Columns.Count-1]</c>.</exception>
      /// <exception cref="ArgumentException"><paramref name="extraPadding"/> is negative.</exception>
      public void AutoResizeColumn( int columnIndex, BetterListViewColumnHeaderAutoResizeStyle columnHeaderAutoResizeStyle, int extraPadding )
      {
         // Validation runs before the None check, so an empty column list or a bad index is
         // rejected even when nothing would be resized.
         Guard.Requires( Columns.Count != 0, "Columns is empty." );
         const string error = "Specified columnIndex is out of range.";
         Guard.InRange( columnIndex, 0, Columns.Count - 1, error );
         Guard.Requires( extraPadding >= 0, "extraPadding is negative." );
         if ( columnHeaderAutoResizeStyle == BetterListViewColumnHeaderAutoResizeStyle.None )
            return;
         Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> columnsAutoResizeStyles = new Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>();
         columnsAutoResizeStyles.Add( Columns[ columnIndex ], columnHeaderAutoResizeStyle );
         // While an update is in progress, the resize is queued with the same three arguments the
         // direct call uses. Their order must match the ApplyColumnAutoResize delegate.
         if ( IsUpdating )
            PostponeCall(
               BetterListViewPostponedCallType.AutoResizeColumns, new AutoResizeColumnsDelegate( ApplyColumnAutoResize ),
               new object[] { columnsAutoResizeStyles, extraPadding, true }, BetterListViewRedrawOptions.Early );
         else {
            try {
               // Outside an update, the resize is wrapped in its own update so the new widths are
               // laid out once, in EndUpdate.
               BeginUpdate();
               ApplyColumnAutoResize( columnsAutoResizeStyles, extraPadding, true );
            }
            finally {
               EndUpdate();
            }
         }
      }

      /// <summary>
      /// Adjusts the width of specified <see cref="Columns"/> according to the contents of all its sub items.
      /// </summary>
      /// <param name="columnHeaderAutoResizeStyle">A  <see cref="BetterListViewColumnHeaderAutoResizeStyle"/> that indicates how columns are to be resized.</param>
      public void AutoResizeColumns( BetterListViewColumnHeaderAutoResizeStyle columnHeaderAutoResizeStyle )
      {
         AutoResizeColumns( columnHeaderAutoResizeStyle, 0 );
      }

      /// <summary>
      /// Adjusts the width of specified <see cref="Columns"/> according to the contents of all its sub items.
      /// </summary>
      /// <param name="columnHeaderAutoResizeStyle">A  <see cref="BetterListViewColumnHeaderAutoResizeStyle"/> that indicates how columns are to be resized.</param>
      /// <param name="extraPadding">The extra padding to add.</param>
      /// <exception cref="ArgumentException"><paramref name="extraPadding"/> is negative.</exception>
      public void AutoResizeColumns( BetterListViewColumnHeaderAutoResizeStyle columnHeaderAutoResizeStyle, int extraPadding )
      {
         // Unlike the single-column overload, an empty column list is not rejected. The style
         // dictionary is then empty.
         Guard.Requires( ( extraPadding >= 0 ), "extraPadding is negative." );
         if ( columnHeaderAutoResizeStyle == BetterListViewColumnHeaderAutoResizeStyle.None )
            return;
         Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle> columnsAutoResizeStyles = new Dictionary<BetterListViewColumnHeader, BetterListViewColumnHeaderAutoResizeStyle>();
         // Each header becomes a textHeights key. The same header instance appearing twice would
         // make Add throw.
         foreach (BetterListViewColumnHeader columnHeader in Columns)
            columnsAutoResizeStyles.Add( columnHeader, columnHeaderAutoResizeStyle );
         if ( IsUpdating )
            PostponeCall(
               BetterListViewPostponedCallType.AutoResizeColumns, new AutoResizeColumnsDelegate( ApplyColumnAutoResize ),
               new object[] { columnsAutoResizeStyles, extraPadding, true }, BetterListViewRedrawOptions.Early );
         else {
            try {
               BeginUpdate();
               ApplyColumnAutoResize( columnsAutoResizeStyles, extraPadding, true );
            }
            finally {
               EndUpdate();
            }
         }
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewColumnHeader"/> at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="x">The x-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <param name="y">The y-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewColumnHeader"/> at the specified point, or <b>null</b> if no column header is found at the specified location.</returns>
      public BetterListViewColumnHeader GetColumnHeaderAt( int x, int y )
      {
         return GetColumnHeaderAt( new Point( x, y ) );
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewColumnHeader"/> at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewColumnHeader"/> at the specified point, or <b>null</b> if no column header is found at the specified location.</returns>
      public BetterListViewColumnHeader GetColumnHeaderAt( Point location )
      {
         BetterListViewColumnHeader columnHeader;
         BetterListViewHitPart columnHeaderPart;
         GetColumnHeaderAt( location, out columnHeader, out columnHeaderPart );
         return columnHeader;
      }

      /// <summary>
      /// Retrieves the <see cref="BetterListViewColumnHeader"/> and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point.
      /// </summary>
      /// <param name="location">The location to get the item from.</param>
      /// <param name="columnHeader"><see cref="BetterListViewColumnHeader"/> located at the specified point, if any; otherwise <b>null</b>.</param>
      /// <param name="columnHeaderPart">A <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if <b>columnHeaderAt</b> is found; otherwise, <see cref="BetterListViewHitPart.Undefined"/>.</param>
      /// <remarks>
      /// This is same as calling <see cref="GetColumnHeaderAt(Point,bool,out BetterListViewColumnHeader,out BetterListViewHitPart)"/>
      /// method with <b>false</b> for <b>includeBorders</b>.
      /// </remarks>
      public void GetColumnHeaderAt( Point location, out BetterListViewColumnHeader columnHeader, out BetterListViewHitPart columnHeaderPart )
      {
         GetColumnHeaderAt( location, false, out columnHeader, out columnHeaderPart );
      }

      /// <summary>
      /// Retrieves the <see cref="BetterListViewColumnHeader"/> and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point.
      /// </summary>
      /// <param name="location">The location to get the item from.</param>
      /// <param name="includeBorders">Specifies whether hit testing should take borders between column headers into account.
      /// If <b>true</b>, then hit test succeeds also if the <paramref name="location"/> is on border between column headers.</param>
      /// <param name="columnHeader"><see cref="BetterListViewColumnHeader"/> located at the specified point, if any; otherwise <b>null</b>.</param>
      /// <param name="columnHeaderPart">A <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if <b>columnHeaderAt</b> is found; otherwise, <see cref="BetterListViewHitPart.Undefined"/>.</param>
      public void GetColumnHeaderAt( Point location, bool includeBorders, out BetterListViewColumnHeader columnHeader, out BetterListViewHitPart columnHeaderPart )
      {
         columnHeader = null;
         columnHeaderPart = BetterListViewHitPart.Undefined;
         Rectangle bounds = HeaderBounds;
         // Only the Y band of the header area is checked up front. X is left to the per-header
         // bounds, so points left or right of all headers fall through with null.
         if ( !ShowColumnHeaders || bounds.Height == 0 || location.Y < bounds.Top || location.Y >= bounds.Bottom )
            return;
         // Headers are scanned from visibleColumnRange.Last down to 0. Once one header is hit, each
         // later hit overwrites the result, and the first miss after that ends the scan. So within
         // a run of overlapping (border-widened) headers, the lowest index wins unless a
         // zero-width header stops the scan first.
         bool passed = false;
         for ( int i = visibleColumnRange.Last; i >= 0; i-- ) {
            BetterListViewColumnHeader candidate = columnHeaders[ i ];
            BetterListViewColumnHeaderBounds boundsState = (BetterListViewColumnHeaderBounds)( (IBetterListViewLayoutElementDisplayable)candidate ).LayoutBounds;
            // Headers that are not displayed are skipped without ending a run of hits, so a hidden
            // header between two overlapping ones does not split them.
            if ( !candidate.IsDisplayed )
               continue;
            Rectangle boundsOuter = boundsState.BoundsOuter;
            Rectangle outerBoundsBorder = boundsState.BoundsBorder;
            // When borders count, only resizable headers widen to the right edge of their border
            // strip. A non-resizable header's border stays outside its hit area.
            if ( includeBorders && candidate.AllowResize )
               boundsOuter = new Rectangle( boundsOuter.Left, boundsOuter.Top, outerBoundsBorder.Right - boundsOuter.Left, boundsOuter.Height );
            // Header bounds are shifted by ContentOffset, while items, sub-items and groups use
            // ContentOrigin.
            Point offset = ContentOffset;
            boundsOuter.Offset( offset );
            outerBoundsBorder.Offset( offset );
            if ( boundsOuter.Contains( location ) ) {
               columnHeader = candidate;
               columnHeaderPart = BetterListViewHitPart.Other;
               //
               if ( location.Y >= ( boundsOuter.Top + boundsOuter.Bottom ) >> 1 )
                  columnHeaderPart |= BetterListViewHitPart.Bottom;
               if ( location.X >= ( boundsOuter.Left + boundsOuter.Right ) >> 1 )
                  columnHeaderPart |= BetterListViewHitPart.Right;
               // VCenter and HCenter mark the middle third using integer division. For Top 0 and
               // Height 30 that is 10 <= Y < 20. For Height 2 the third is 0 and 2*2/3 is 1, so
               // only the first row counts.
               if ( location.Y >= boundsOuter.Top + ( boundsOuter.Height / 3 ) && location.Y < boundsOuter.Top + ( boundsOuter.Height * 2 / 3 ) )
                  columnHeaderPart |= BetterListViewHitPart.VCenter;
               if ( location.X >= boundsOuter.Left + ( boundsOuter.Width / 3 ) && location.X < boundsOuter.Left + ( boundsOuter.Width * 2 / 3 ) )
                  columnHeaderPart |= BetterListViewHitPart.HCenter;
               //
               // Check if header has zero width.
               //
               boundsOuter = boundsState.BoundsOuter;
               // Only the zero-width case ends the scan on a hit. The original bounds are checked
               // here, not the border-widened ones, so a header that is only its resize border
               // keeps the result at once.
               if ( boundsOuter.Width == 0 )
                  return;
               //
               passed = true;
            }
            else
               if ( passed )
                  return;
         }
      }

      /// <summary>
      /// Returns the item at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="x">The x-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <param name="y">The y-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewItem"/> at the specified point, or <b>null</b> if no item is found at the specified location.</returns>
      public BetterListViewItem GetItemAt( int x, int y )
      {
         return GetItemAt( new Point( x, y ) );
      }

      /// <summary>
      /// Returns the item at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewItem"/> at the specified point, or <b>null</b> if no item is found at the specified location.</returns>
      public BetterListViewItem GetItemAt( Point location )
      {
         BetterListViewItem item;
         BetterListViewHitPart itemPart;
         GetItemAt( location, out item, out itemPart );
         return item;
      }

      /// <summary>
      /// Retrieves the <see cref="BetterListViewItem"/> and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point.
      /// </summary>
      /// <param name="location">The location to get the item from.</param>
      /// <param name="item"><see cref="BetterListViewItem"/> located at the specified point, if any; otherwise <b>null</b>.</param>
      /// <param name="itemPart">a <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if item is found; otherwise, <see cref="BetterListViewHitPart.Other"/>.</param>
      public void GetItemAt( Point location, out BetterListViewItem item, out BetterListViewHitPart itemPart )
      {
         HitTestItem(location, false, false, out item, out itemPart);
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewItem"/> at specified point in the control's client coordinates.
      /// If item is not found at specified point, method searches for nearest item to the point in specified direction.
      /// </summary>
      /// <param name="x">The x-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <param name="y">The y-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewItem"/> at the specified point, or the nearest item next to that point
      /// if no item is found at the specified location, or <b>null</b> if no item can be found at all.</returns>
      public BetterListViewItem GetItemAtNearest( int x, int y )
      {
         return GetItemAtNearest(new Point(x, y));
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewItem"/> at specified point in the control's client coordinates.
      /// If item is not found at specified point, method searches for nearest item to the point in specified direction.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewItem"/> at the specified point, or the nearest item next to that point
      /// if no item is found at the specified location, or <b>null</b> if no item can be found at all.</returns>
      public BetterListViewItem GetItemAtNearest( Point location )
      {
         BetterListViewItem item;
         BetterListViewHitPart itemPart;
         GetItemAtNearest(location, out item, out itemPart);
         return item;
      }

      /// <summary>
      /// Retrieves the <see cref="BetterListViewItem"/> and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point. If item is not found at specified point, method searches for nearest item
      /// to the point in specified direction.
      /// </summary>
      /// <param name="location">The location to get the item from.</param>
      /// <param name="item"><see cref="BetterListViewItem"/> located at the specified point, or nearest item located in specified direction
      /// if item is not directly at that specified point, or <b>null</b> if no item can be found.</param>
      /// <param name="itemPart">A <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if <b>item</b> is found; otherwise, <see cref="BetterListViewHitPart.Undefined"/>.</param>
      public void GetItemAtNearest( Point location, out BetterListViewItem item, out BetterListViewHitPart itemPart )
      {
         HitTestItem(location, false, true, out item, out itemPart);
      }

      /// <summary>
      /// Returns the subitem at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="x">The x-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <param name="y">The y-coordinate, in pixels, of the location to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewSubItem"/> at the specified point, or <b>null</b> if no subitem is found at the specified location.</returns>
      public BetterListViewSubItem GetSubItemAt( int x, int y )
      {
         return GetSubItemAt( new Point( x, y ) );
      }

      /// <summary>
      /// Returns the subitem at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewSubItem"/> at the specified point, or <b>null</b> if no subitem is found at the specified location.</returns>
      public BetterListViewSubItem GetSubItemAt( Point location )
      {
         BetterListViewSubItem subItem;
         BetterListViewHitPart subItemPart;
         GetSubItemAt( location, out subItem, out subItemPart );
         return subItem;
      }

      /// <summary>
      /// Retrieves the <see cref="BetterListViewSubItem"/> and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point.
      /// </summary>
      /// <param name="location">The location to get the subitem from.</param>
      /// <param name="subItem"><see cref="BetterListViewSubItem"/> located at the specified point, if any; otherwise <b>null</b>.</param>
      /// <param name="subItemPart">a <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if <b>subItem</b> is found; otherwise, <see cref="BetterListViewHitPart.Undefined"/>.</param>
      public void GetSubItemAt(Point location, out BetterListViewSubItem subItem, out BetterListViewHitPart subItemPart)
      {
         // Any early exit sets both out values to null and Undefined before returning.
         if (!ShowItems) {
            subItem = null;
            subItemPart = BetterListViewHitPart.Undefined;
            return;
         }
         if (!BoundsContent.Contains(location)) {
            subItem = null;
            subItemPart = BetterListViewHitPart.Undefined;
            return;
         }
         BetterListViewItem item;
         BetterListViewHitPart itemPart;
         // The sub-item search runs only inside the item that is hit, so sub-item bounds outside
         // that item's hit area are never found.
         GetItemAt(location, out item, out itemPart);
         if (item == null) {
            subItem = null;
            subItemPart = BetterListViewHitPart.Undefined;
            return;
         }
         // SubItemBounds is used index by index with item.SubItems, so the two lists must stay
         // aligned. The first matching rectangle wins.
         ReadOnlyCollection<BetterListViewSubItemBounds> bounds = ((BetterListViewItemBounds)((IBetterListViewLayoutElementDisplayable)item).LayoutBounds).SubItemBounds;
         Point offset = ContentOrigin;
         for (int i = 0; i < bounds.Count; i++) {
            Rectangle boundsSubItem = new Rectangle(bounds[i].BoundsOuter.Left + offset.X,
               bounds[i].BoundsOuter.Top + offset.Y,
               bounds[i].BoundsOuter.Width,
               bounds[i].BoundsOuter.Height);
            if (boundsSubItem.Contains(location)) {
               subItem = item.SubItems[i];
               subItemPart = BetterListViewHitPart.Other;
               //
               if (location.Y >= (boundsSubItem.Top + boundsSubItem.Bottom) >> 1)
                  subItemPart |= BetterListViewHitPart.Bottom;
               if (location.X >= (boundsSubItem.Left + boundsSubItem.Right) >> 1)
                  subItemPart |= BetterListViewHitPart.Right;
               if (location.Y >= boundsSubItem.Top + (boundsSubItem.Height / 3) && location.Y < boundsSubItem.Top + (boundsSubItem.Height * 2 / 3))
                  subItemPart |= BetterListViewHitPart.VCenter;
               if (location.X >= boundsSubItem.Left + (boundsSubItem.Width / 3) && location.X < boundsSubItem.Left + (boundsSubItem.Width * 2 / 3))
                  subItemPart |= BetterListViewHitPart.HCenter;
               return;
            }
         }
         subItem = null;
         subItemPart = BetterListViewHitPart.Undefined;
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewGroup"/> at specified point in the control's client coordinates.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <returns>A <see cref="BetterListViewGroup"/> at the specified point, or <b>null</b> if no group is found at the specified location.</returns>
      public BetterListViewGroup GetGroupAt( Point location )
      {
         BetterListViewGroup group;
         BetterListViewHitPart groupPart;
         GetGroupAt( location, out group, out groupPart );
         return group;
      }

      /// <summary>
      /// Returns the <see cref="BetterListViewGroup"/>, and a <see cref="BetterListViewHitPart"/> that represents the
      /// upper-left corner of the specified point, if any.
      /// </summary>
      /// <param name="location">The point to perform the hit test.</param>
      /// <param name="group"><see cref="BetterListViewGroup"/> located at the specified point, if any; otherwise <b>null</b>.</param>
      /// <param name="groupPart">a <see cref="BetterListViewHitPart"/> that represents the upper-left corner of the specified point,
      /// if <b>group</b> is found; otherwise, <see cref="BetterListViewHitPart.Undefined"/>.</param>
      public void GetGroupAt( Point location, out BetterListViewGroup group, out BetterListViewHitPart groupPart )
      {
         if (!ShowGroupHeaders) {
            group = null;
            groupPart = BetterListViewHitPart.Undefined;
            return;
         }
         if (!BoundsContent.Contains(location)) {
            group = null;
            groupPart = BetterListViewHitPart.Undefined;
            return;
         }
         BetterListViewLayoutGroups groupLayout = CurrentLayoutGroups;
         Point hitOffset = HitOffset;
         BetterListViewGroup foundGroup;
         // With an empty visibleGroupRange, no group lookup is made and the result is null.
         if (visibleGroupRange.IsEmpty)
            foundGroup = null;
         else
            foundGroup = groupLayout.FindGroup(visibleGroups, new Point(location.X + hitOffset.X, location.Y + hitOffset.Y), visibleGroupRange.First, visibleGroupRange.Last, true);
         if (foundGroup != null) {
            group = foundGroup;
            Point offset = ContentOrigin;
            BetterListViewGroupBounds bounds = (BetterListViewGroupBounds)((IBetterListViewLayoutElementDisplayable)foundGroup).LayoutBounds;
            Rectangle boundsSelection = new Rectangle(
               bounds.BoundsSelection.Left + offset.X,
               bounds.BoundsSelection.Top + offset.Y,
               bounds.BoundsSelection.Width,
               bounds.BoundsSelection.Height);
            // A group found by the lookup is kept only if the point also lies in its selection
            // bounds. Otherwise both out values are reset.
            if (boundsSelection.Contains(location)) {
               // Groups report only Other for the upper half and Bottom for the lower half. No
               // Right or center flags are set.
               groupPart = (location.Y < (boundsSelection.Top + boundsSelection.Bottom) >> 1)
                  ? BetterListViewHitPart.Other
                  : BetterListViewHitPart.Bottom;
               return;
            }
         }
         group = null;
         groupPart = BetterListViewHitPart.Undefined;
      }

      /// <summary>
      /// Returns the bounds of specified <b>columnHeader</b> in the control's client coordinates.
      /// </summary>
      /// <param name="columnHeader">Column header to get bounds of.</param>
      /// <returns>A <see cref="BetterListViewColumnHeaderBounds"/> representing the bounds of the specified column header,
      /// or <b>null</b> if column header does not exist in the control.</returns>
      /// <exception cref="ArgumentNullException"><paramref name="columnHeader"/> is <b>null</b>.</exception>
      /// <remarks>
      /// This method always return <b>null</b> during update, so use it only when control is not updating.
      /// </remarks>
      public BetterListViewColumnHeaderBounds GetColumnHeaderBounds( BetterListViewColumnHeader columnHeader )
      {
         Guard.NotNull( columnHeader, "Columns" );
         if ( IsUpdating )
            return null;
         if ( !ShowColumnHeaders )
            return null;
         BetterListView parent = columnHeader.ListView;
         if ( parent == null )
            return null;
         // Elements owned by another list view are answered by that list view, with its own update
         // state and offsets.
         if ( !ReferenceEquals( parent, this ) )
            return parent.GetColumnHeaderBounds( columnHeader );
         // Only Positioned headers have usable bounds. Every other state gives null.
         if ( ( (IBetterListViewStateElement)columnHeader ).State != ElementState.Positioned )
            return null;
         // The offset is applied to the clone, not to the element's stored layout bounds.
         BetterListViewColumnHeaderBounds bounds = (BetterListViewColumnHeaderBounds)( (IBetterListViewLayoutElementDisplayable)columnHeader ).LayoutBounds.Clone();
         bounds.Offset( ContentOffset );
         return bounds;
      }

      /// <summary>
      /// Returns the bounding rectangle, in virtual (client) coordinates, for the specified column header.
      /// </summary>
      /// <param name="indexColumn">An <see cref="int"/> at a specified column header in the <see cref="Columns"/>.</param>
      /// <returns>A <see cref="Rectangle"/> that represents the virtual (client) bounds of the specified column header,
      /// or <see cref="Rectangle.Empty"/> if column header is not found.</returns>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="indexColumn"/> is outside the range of valid columns since the BetterlistView does not contain any columns.</exception> 
      public Rectangle GetColumnHeaderRect( int indexColumn )
      {
         // The empty check comes first, so the range check never sees the range 0 to -1.
         Guard.Requires( Columns.Count != 0, "Columns is empty" );
         const string error = "Specified value is outside the range of valid Columns.";
         Guard.InRange( indexColumn, 0, Columns.Count - 1, error );
         // Any null from GetColumnHeaderBounds, for example during an update or with headers
         // hidden, becomes Rectangle.Empty.
         BetterListViewColumnHeaderBounds bounds = GetColumnHeaderBounds( Columns[ indexColumn ] );
         if ( bounds == null )
            return Rectangle.Empty;
         return bounds.BoundsOuter;
      }

      /// <summary>
      /// Returns the bounds of specified <b>group</b> in the control's client coordinates.
      /// </summary>
      /// <param name="group">Group to get bounds of.</param>
      /// <returns>A <see cref="BetterListViewGroupBounds"/> representing the bounds of the specified group,
      /// or <b>null</b> if group does not exist in the control.</returns>
      /// <exception cref="ArgumentNullException"><paramref name="group"/> is <b>null</b>.</exception>
      /// <remarks>
      /// This method always return <b>null</b> during update, so use it only when control is not updating.
      /// </remarks>
      public BetterListViewGroupBounds GetGroupBounds( BetterListViewGroup group )
      {
         Guard.NotNull( group, "Group" );
         if ( IsUpdating )
            return null;
         if ( !ShowGroupHeaders )
            return null;
         BetterListView parent = group.ListView;
         if ( parent == null )
            return null;
         if ( !ReferenceEquals( parent, this ) )
            return parent.GetGroupBounds( group );
         // Groups need the Positioned state. Items below also accept Displayed.
         if ( ( (IBetterListViewStateElement)group ).State != ElementState.Positioned )
            return null;
         BetterListViewGroupBounds bounds = (BetterListViewGroupBounds)( (IBetterListViewLayoutElementDisplayable)group ).LayoutBounds.Clone();
         bounds.Offset( ContentOrigin );
         return bounds;
      }

      /// <summary>
      /// Returns the bounding rectangle, in virtual (client) coordinates, for the specified group.
      /// </summary>
      /// <param name="indexGroup">An <see cref="int"/> at a specified item group in the <see cref="Groups"/>.</param>
      /// <returns>A <see cref="Rectangle"/> that represents the virtual (client) bounds of the specified group,
      /// or <see cref="Rectangle.Empty"/> if group is not found.</returns>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="indexGroup"/> is outside the range of valid groups since the BetterlistView does not contain any groups.</exception> 
      public Rectangle GetGroupRect( int indexGroup )
      {
         Guard.Requires( Groups.Count != 0, "Groups is empty" );
         const string error = "Specified value is outside the range of valid Groups.";
         Guard.InRange( indexGroup, 0, Groups.Count - 1, error );
         BetterListViewGroupBounds bounds = GetGroupBounds( Groups[ indexGroup ] );
         if ( bounds == null )
            return Rectangle.Empty;
         return bounds.BoundsOuter;
      }

      /// <summary>
      /// Returns the bounds of specified <b>item</b> in the control's client coordinates.
      /// </summary>
      /// <param name="item">Item to get bounds of.</param>
      /// <returns>A <see cref="BetterListViewItemBounds"/> representing the bounds of the specified item,
      /// or <b>null</b> if item does not exist in the control or is not visible.</returns>
      /// <exception cref="ArgumentNullException"><paramref name="item"/> is <b>null</b>.</exception>
      /// <remarks>
      /// This method always return <b>null</b> during update, so use it only when control is not updating.
      /// </remarks>
      public BetterListViewItemBounds GetItemBounds( BetterListViewItem item )
      {
         Guard.NotNull( item, "Items" );
         if ( IsUpdating )
            return null;
         if ( !ShowItems )
            return null;
         BetterListView parent = item.ListView;
         if ( parent == null )
            return null;
         if ( !ReferenceEquals( parent, this ) )
            return parent.GetItemBounds( item );
         // Items in any state other than Positioned or Displayed give null.
         switch ( ( (IBetterListViewStateElement)item ).State ) {
         default:
            return null;
         case ElementState.Positioned: case ElementState.Displayed:
            BetterListViewItemBounds bounds = (BetterListViewItemBounds)( (IBetterListViewLayoutElementDisplayable)item ).LayoutBounds.Clone();
            bounds.Offset( ContentOrigin );
            return bounds;
         }
      }

      /// <summary>
      /// Returns the bounding rectangle, in virtual (client) coordinates, for the specified item.
      /// </summary>
      /// <param name="indexItem">An <see cref="int"/> at a specified item in the <see cref="Items"/>.</param>
      /// <returns>A <see cref="Rectangle"/> that represents the virtual (client) bounds of the specified item,
      /// or <see cref="Rectangle.Empty"/> if item is not found.</returns>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="indexItem"/> is outside the range of valid items since the BetterlistView does not contain any items.</exception> 
      public Rectangle GetItemRect( int indexItem )
      {
         Guard.Requires( Items.Count != 0, "Items is empty" );
         const string error = "Specified value is outside the range of valid Items.";
         Guard.InRange( indexItem, 0, Items.Count - 1, error );
         BetterListViewItemBounds bounds = GetItemBounds( Items[ indexItem ] );
         if ( bounds == null )
            return Rectangle.Empty;
         // Items report the extended outer bounds. Headers and groups report BoundsOuter.
         return bounds.BoundsOuterExtended;
      }

      #endregion
   }
}
