/*
 * Appearance and behavior properties of the list control, mostly as Windows Forms designer
 * properties. Most appearance setters return early when the value is unchanged, then store it.
 * Layout-affecting setters mark items, columns or groups Invalid through
 * IBetterListViewStateElement.ChangeState, then call Invalidate with a level and flags, then
 * RefreshView. Some properties keep a null or Color.Empty field so the getter can fall back to
 * another value. Each private ResetX and ShouldSerializeX pair uses the same default, and the
 * designer finds these methods by name. The behavior region mostly stores plain fields, and
 * several internal members return constants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView {
    /// <summary>
    /// List view control replacement
    /// </summary>
    public partial class BetterListView: BetterListViewBase, IEnumerable<BetterListViewItem> {

        #region DefaultSerialized

        /// <summary>
        /// Color of the label text within highlight rectangle.
        /// </summary>
        [Category("Appearance"), Description("Color of the label text within highlight rectangle.")]
        public Color ColorSearchHighlightText {
            get {
                return colorSearchHighlightText;
            }

            // The equality test runs before the Color.Empty substitution. So assigning Color.Empty
            // while the default is already stored still passes the test, stores the default again,
            // and requests a redraw.
            set {
                if ( colorSearchHighlightText == value ) {
                    return;
                }

                // Assigning Color.Empty stores DefaultColorSearchHighlightText instead. This is the same
                // default that ResetColorSearchHighlightText assigns and that
                // ShouldSerializeColorSearchHighlightText compares against.
                colorSearchHighlightText = value.IsEmpty ? DefaultColorSearchHighlightText : value;

                // Level None with only the Draw flag is the lightest request in this file. It is
                // used for colors, grid lines, the sorted-column highlight and hide-selection
                // changes, none of which marks any element Invalid.
                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// Color of the sorted column background
        /// </summary>
        [Category("Appearance"), Description("Color of the sorted column background")]
        public Color ColorSortedColumn {
            get {
                return colorSortedColumn;
            }

            // Same pattern as ColorSearchHighlightText: the comparison uses the raw value, and the
            // substitution happens afterwards.
            set {
                if ( colorSortedColumn == value ) {
                    return;
                }

                // Color.Empty is replaced by DefaultColorSortedColumn, matching
                // ResetColorSortedColumn and its ShouldSerialize check.
                colorSortedColumn = value.IsEmpty ? DefaultColorSortedColumn : value;

                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// Internal setting. It uses the Setup level, the same level the View setter and a
        /// HeaderStyle change to or from None use.
        /// </summary>
        internal BetterListViewColumnHeaderDisplayMode ColumnHeaderDisplayMode {
            get {
                return columnHeaderMode;
            }

            set {
                if ( columnHeaderMode == value ) {
                    return;
                }

                columnHeaderMode = value;

                // Every item is marked Invalid before the control-wide Invalidate is queued, and
                // RefreshView is called only after both steps.
                foreach ( var item in this ) {
                    ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                }

                Invalidate( BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );

                RefreshView();
            }
        }

        /// <summary>
        /// Font of column headers texts
        /// </summary>
        [Category("Appearance"), Description("Font of column headers texts")]
        public Font FontColumns {
            get {
                // A null fontColumns makes this follow the control Font. ShouldSerializeFontColumns
                // tests the field rather than this getter, so an inherited font is never written
                // by the designer.
                return fontColumns ?? Font;
            }

            // The comparison is by reference, so a distinct Font instance with equal values is
            // still stored and still raises OnFontChanged. Assigning null makes the getter follow
            // Font again.
            set {
                if ( object.ReferenceEquals( fontColumns, value ) ) {
                    return;
                }

                fontColumns = value;
                // A column font change goes through the control's OnFontChanged path, the same
                // path a change of the control Font takes. No invalidation is requested directly
                // here.
                OnFontChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Font of group texts
        /// </summary>
        [Category("Appearance"), Description("Font of group texts")]
        public Font FontGroups {
            // A null field falls back to BetterListViewGroup.DefaultFont, not to the control Font
            // as FontColumns does.
            get {
                return fontGroups ?? BetterListViewGroup.DefaultFont;
            }

            // Reference comparison, as in FontColumns. Assigning null returns the getter to
            // BetterListViewGroup.DefaultFont.
            set {
                if ( object.ReferenceEquals( fontGroups, value ) ) {
                    return;
                }

                fontGroups = value;
                OnFontChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Font of item texts
        /// </summary>
        [Category("Appearance"), Description("Font of item texts")]
        public override Font FontItems {
            // Storage and fallback belong to BetterListViewBase. ResetFontItems and
            // ShouldSerializeFontItems reach its private fontItems field by reflection.
            get {
                return base.FontItems;
            }

            // There is no early return here. The base setter runs, then ResetCache is called on
            // every sub-item of every item, even when the same font is assigned again.
            set {
                base.FontItems = value;

                foreach ( var item in this ) {
                    foreach ( var subitem in item.SubItems ) {
                        subitem.ResetCache();
                    }
                }
            }
        }

        /// <summary>
        /// Foreground color of column headers texts
        /// </summary>
        [Category("Appearance"), Description("Foreground color of column headers texts")]
        public Color ForeColorColumns {
            get {
                // An empty foreColorColumns means this follows the control ForeColor;
                // ResetForeColorColumns restores that by clearing the field.
                return foreColorColumns.IsEmpty ? ForeColor : foreColorColumns;
            }

            // Assigning Color.Empty clears the field so the getter follows ForeColor, with the
            // same stored result as ResetForeColorColumns. This setter also raises
            // OnForeColorChanged, while the reset method only writes the field.
            set {
                if ( foreColorColumns == value ) {
                    return;
                }

                foreColorColumns = value;
                OnForeColorChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Foreground color of group texts
        /// </summary>
        [Category("Appearance"), Description("Foreground color of group texts")]
        public Color ForeColorGroups {
            get {
                // An empty foreColorGroups falls back to BetterListViewGroup.DefaultForeColor.
                return foreColorGroups.IsEmpty ? BetterListViewGroup.DefaultForeColor : foreColorGroups;
            }

            // Assigning Color.Empty returns the getter to BetterListViewGroup.DefaultForeColor. A
            // change is announced through the control's OnForeColorChanged path.
            set {
                if ( foreColorGroups == value ) {
                    return;
                }

                foreColorGroups = value;
                OnForeColorChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// Allow selection across all columns (Details view)
        /// </summary>
        [Category("Appearance"), DefaultValue(true), Description("Allow selection across all columns (Details view)")]
        public bool FullRowSelect {
            get {
                return fullRowSelect;
            }

            // The new value is always stored. Items are invalidated and re-measured only when View
            // is Details and ColumnsVisible is true; in any other state there is no Invalidate or
            // RefreshView call.
            set {
                if ( fullRowSelect == value ) {
                    return;
                }

                fullRowSelect = value;

                if ( View == BetterListViewView.Details && ColumnsVisible ) {
                    foreach ( var item in this ) {
                        ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                    }

                    // MeasureElements with Position and Draw follows the per-item ChangeState
                    // loop, and the refresh comes last.
                    Invalidate( BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Show grid lines (Details view)
        /// </summary>
        [Category("Appearance"), Description("Show grid lines (Details view)")]
        public BetterListViewGridLines GridLines {
            get {
                return gridLines;
            }

            // Changing the grid line mode only requests a redraw. No element state is touched.
            set {
                if ( gridLines == value ) {
                    return;
                }

                gridLines = value;

                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// Display of the horizontal scroll bar
        /// </summary>
        [Category("Appearance"), Description("Display of the horizontal scroll bar")]
        public BetterListViewScrollBarDisplayMode HScrollBarDisplayMode {
            get {
                return hScrollBarDisplayMode;
            }

            // The branch depends on both View and autoSizeItems.
            set {
                if ( hScrollBarDisplayMode == value ) {
                    return;
                }

                hScrollBarDisplayMode = value;

                // Only Details view with autoSizeItems set marks every item Invalid and asks for
                // MeasureElements. Every other case asks for MeasureContent and leaves items
                // alone. Example: View Tile with autoSizeItems true takes the outer else branch.
                if ( View == BetterListViewView.Details ) {
                    if ( autoSizeItems ) {
                        foreach ( var item in this ) {
                            ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                        }
                        Invalidate( BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                    } else {
                        Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                    }
                } else {
                    Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                }

                RefreshView();
            }
        }

        /// <summary>
        /// Horizontal scroll bar height. 
        /// </summary>
        [Category("Appearance"), Description("Horizontal scroll bar height.")]
        public int HScrollBarHeight {
            get {
                return horizontalScrollHeight;
            }

            // The guard runs before the equality check, so it is checked even when the current
            // value is reassigned. Example: 0 or -5 fails the guard, while 17 when already 17
            // passes the guard and then returns early.
            set {
                Guard.Requires( value > 0, ResourceStrings.GetString( 11233 ) );

                if ( horizontalScrollHeight == value ) {
                    return;
                }

                horizontalScrollHeight = value;

                // Scroll bar size changes use MeasureContent with Position and Draw, and no item
                // is marked Invalid.
                Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        internal int ItemIndent {
            get {
                return itemIndent;
            }

            // Minus one is the only negative value that passes the guard. Example: -1 and 0 pass,
            // -2 fails.
            set {
                Guard.Requires( value >= 0 || value == -1, ResourceStrings.GetString( 32039 ) );

                if ( itemIndent == value ) {
                    return;
                }

                itemIndent = value;

                // Outside Details view the new indent is stored with no invalidation or refresh.
                if ( View == BetterListViewView.Details ) {

                    foreach ( var item in this ) {
                        ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                    }

                    Invalidate( BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );

                    RefreshView();
                }
            }
        }

        /// <summary>
        /// Display mode of a sorted column; highlight color is specified by ColorSortedColumn property
        /// </summary>
        [Category("Appearance"), Description("Display mode of a sorted column; highlight color is specified by ColorSortedColumn property")]
        public BetterListViewSortedColumnsRowsHighlight SortedColumnsRowsHighlight {
            get {
                return sortedHighlight;
            }

            // A change of the highlight mode only redraws. ColorSortedColumn supplies the color
            // that goes with it.
            set {
                if ( sortedHighlight == value ) {
                    return;
                }

                sortedHighlight = value;

                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// Size of the tiles shown in Tile view
        /// </summary>
        [Category("Appearance"), Description("Size of the tiles shown in Tile view")]
        public Size TileSize {
            // TileSize has no field of its own. It reads and writes ItemWidth and ItemHeight of
            // the layout stored in layoutItemsByView under BetterListViewViewInternal.Tile.
            get {
                var tileLayout = layoutItemsByView[BetterListViewViewInternal.Tile];
                return new Size( tileLayout.ItemWidth, tileLayout.ItemHeight );
            }

            // The early return needs both dimensions to match. Example: the current 216 by 48 and
            // a new 216 by 60 go on to the update.
            set {
                var tileLayout = layoutItemsByView[BetterListViewViewInternal.Tile];

                if ( tileLayout.ItemWidth == value.Width && tileLayout.ItemHeight == value.Height ) {
                    return;
                }

                // Both dimensions are written inside one BeginUpdate and EndUpdate pair. Because
                // EndUpdate sits in finally, an exception from either assignment still ends the
                // update.
                try {
                    BeginUpdate();
                    tileLayout.ItemWidth = value.Width;
                    tileLayout.ItemHeight = value.Height;
                } finally {
                    EndUpdate();
                }
            }
        }

        /// <summary>
        /// Always returns the shared BetterListViewToolTipInfo.Empty value.
        /// </summary>
        internal BetterListViewToolTipInfo EmptyToolTipInfo {
            get {
                return BetterListViewToolTipInfo.Empty;
            }
        }

        /// <summary>
        /// Way of displaying BetterListView items
        /// </summary>
        [Category("Appearance"), Description("Way of displaying BetterListView items")]
        public BetterListViewView View {
            get {
                return currentView;
            }

            set {
                if ( currentView == value ) {
                    return;
                }

                // The previous view is captured before the field changes so the ViewChanged event
                // arguments can carry both views.
                var oldView = currentView;

                currentView = value;

                // Every item first has ResetLayout called. This pass is separate from the
                // ChangeState loop over items further down.
                foreach ( var item in this ) {
                    item.ResetLayout();
                }

                // Columns, items, the default group and every group in Groups are each marked
                // Invalid, then the Setup level is requested once.
                foreach ( var column in Columns ) {
                    ( (IBetterListViewStateElement)column ).ChangeState( ElementStateChange.Invalid );
                }

                foreach ( var item in this ) {
                    ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                }

                ( (IBetterListViewStateElement)defaultGroup ).ChangeState( ElementStateChange.Invalid );

                foreach ( var group in Groups ) {
                    ( (IBetterListViewStateElement)group ).ChangeState( ElementStateChange.Invalid );
                }

                Invalidate( BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );

                // The selection is captured, the focus rectangle hidden, and the same snapshot
                // reapplied with the UserCode change mode. All of this happens after the
                // invalidation above and before RefreshView.
                var snapshot = SelectionSnapshot;
                FocusRectangleDisplayed = false;
                this.ApplySelectionSnapshot( snapshot, BetterListViewSelectionChangeMode.UserCode );

                RefreshView();

                // OnViewChanged is raised last, after RefreshView has been called, with the saved
                // old view and the new value.
                OnViewChanged( new BetterListViewViewChangedEventArgs( oldView, value ) );
            }
        }

        /// <summary>
        /// Display of the vertical scroll bar
        /// </summary>
        [Category("Appearance"), Description("Display of the vertical scroll bar")]
        public BetterListViewScrollBarDisplayMode VScrollBarDisplayMode {
            get {
                return vScrollBarDisplayMode;
            }

            // Mirrors HScrollBarDisplayMode: the item-level path applies only in Details view with
            // autoSizeItems set.
            set {
                if ( vScrollBarDisplayMode == value ) {
                    return;
                }

                vScrollBarDisplayMode = value;

                // Example: View Details with autoSizeItems false asks for MeasureContent without
                // marking items Invalid.
                if ( View == BetterListViewView.Details ) {
                    if ( autoSizeItems ) {
                        foreach ( var item in this ) {
                            ( (IBetterListViewStateElement)item ).ChangeState( ElementStateChange.Invalid );
                        }
                        Invalidate( BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                    } else {
                        Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                    }
                } else {
                    Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                }

                RefreshView();
            }
        }

        /// <summary>
        /// Vertical scroll bar width.
        /// </summary>
        [Category("Appearance"), Description("Vertical scroll bar width.")]
        public int VScrollBarWidth {
            get {
                return verticalScrollWidth;
            }

            set {
                // The guard is the same as in HScrollBarHeight, with the same message key: zero
                // and negative widths fail before the equality check.
                Guard.Requires( value > 0, ResourceStrings.GetString( 11233 ) );

                if ( verticalScrollWidth == value ) {
                    return;
                }

                verticalScrollWidth = value;

                Invalidate( BetterListViewInvalidationLevel.MeasureContent, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// The designer finds each private ResetX and ShouldSerializeX method by name. It calls
        /// ShouldSerializeX to decide whether X is written, and ResetX for the property's Reset
        /// command. Each pair must use the same default.
        /// </summary>
        private void ResetBackgroundImageAlignment () {
            // BottomRight must match the value tested in ShouldSerializeBackgroundImageAlignment.
            BackgroundImageAlignment = ContentAlignment.BottomRight;
        }

        private void ResetCheckBoxes () {
            CheckBoxes = BetterListViewCheckBoxes.Hide;
        }

        private void ResetColorColumnResizeLine () {
            ColorColumnResizeLine = DefaultColorColumnResizeLine;
        }

        private void ResetColorGridLines () {
            ColorGridLines = DefaultColorGridLines;
        }

        /// <summary>
        /// The default color is taken from BetterListViewInsertionMark.Empty.
        /// ShouldSerializeColorInsertionMark compares against the same value.
        /// </summary>
        private void ResetColorInsertionMark () {
            ColorInsertionMark = BetterListViewInsertionMark.Empty.Color;
        }

        private void ResetColorSearchHighlight () {
            ColorSearchHighlight = DefaultColorSearchHighlight;
        }

        private void ResetColorSearchHighlightBorder () {
            ColorSearchHighlightBorder = DefaultColorSearchHighlightBorder;
        }

        /// <summary>
        /// Assigns through the property, so the setter's early return, Draw invalidation and
        /// RefreshView all apply.
        /// </summary>
        private void ResetColorSearchHighlightText () {
            ColorSearchHighlightText = DefaultColorSearchHighlightText;
        }

        private void ResetColorSortedColumn () {
            ColorSortedColumn = DefaultColorSortedColumn;
        }

        /// <summary>
        /// Only the field is cleared, so OnFontChanged is not raised. Afterwards the getter returns
        /// the control Font again.
        /// </summary>
        private void ResetFontColumns () {
            fontColumns = null;
        }

        /// <summary>
        /// Clearing the field makes FontGroups return BetterListViewGroup.DefaultFont. No setter or
        /// event is involved.
        /// </summary>
        private void ResetFontGroups () {
            fontGroups = null;
        }

        /// <summary>
        /// The field is found by its name string in BetterListViewBase, so that string must match
        /// the field. If GetField finds nothing it returns null, and the SetValue call then fails.
        /// Writing null this way bypasses the FontItems setter, so sub-item caches are not reset
        /// here.
        /// </summary>
        private void ResetFontItems () {
            var fontItemsField = typeof( BetterListViewBase ).GetField( "fontItems", BindingFlags.Instance | BindingFlags.NonPublic );
            fontItemsField.SetValue( this, null );
        }

        /// <summary>
        /// Writing Color.Empty to the field makes ForeColorColumns follow ForeColor again without
        /// raising OnForeColorChanged.
        /// </summary>
        private void ResetForeColorColumns () {
            foreColorColumns = Color.Empty;
        }

        /// <summary>
        /// Writing Color.Empty to the field makes ForeColorGroups return
        /// BetterListViewGroup.DefaultForeColor.
        /// </summary>
        private void ResetForeColorGroups () {
            foreColorGroups = Color.Empty;
        }

        /// <summary>
        /// Vertical is the default, matching ShouldSerializeGridLines.
        /// </summary>
        private void ResetGridLines () {
            GridLines = BetterListViewGridLines.Vertical;
        }

        private void ResetHScrollBarDisplayMode () {
            HScrollBarDisplayMode = BetterListViewScrollBarDisplayMode.ShowIfNeeded;
        }

        /// <summary>
        /// The default is read from SystemInformation on each call, so it reflects the system
        /// metric at the moment of reset. ShouldSerializeHScrollBarHeight compares against the same
        /// live value.
        /// </summary>
        private void ResetHScrollBarHeight () {
            HScrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
        }

        private void ResetSortedColumnsRowsHighlight () {
            SortedColumnsRowsHighlight = BetterListViewSortedColumnsRowsHighlight.ShowMultiColumnOnly;
        }

        /// <summary>
        /// 216 by 48 is the default pair, also checked in ShouldSerializeTileSize. It goes through
        /// the TileSize setter and its BeginUpdate and EndUpdate pair.
        /// </summary>
        private void ResetTileSize () {
            TileSize = new Size( 216, 48 );
        }

        /// <summary>
        /// Details is the default view. Resetting goes through the full View setter, including the
        /// ViewChanged event.
        /// </summary>
        private void ResetView () {
            View = BetterListViewView.Details;
        }

        private void ResetVScrollBarDisplayMode () {
            VScrollBarDisplayMode = BetterListViewScrollBarDisplayMode.ShowIfNeeded;
        }

        private void ResetVScrollBarWidth () {
            // Like the horizontal height, the default is the live system scroll bar width.
            VScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
        }

        /// <summary>
        /// True whenever the alignment differs from BottomRight, the value
        /// ResetBackgroundImageAlignment assigns.
        /// </summary>
        private bool ShouldSerializeBackgroundImageAlignment () {
            return BackgroundImageAlignment != ContentAlignment.BottomRight;
        }

        /// <summary>
        /// This property has a ShouldSerialize method here but no matching Reset method.
        /// </summary>
        private bool ShouldSerializeBackgroundImageOpacity () {
            return BackgroundImageOpacity != DefaultBackgroundImageOpacity;
        }

        private bool ShouldSerializeCheckBoxes () {
            return CheckBoxes != BetterListViewCheckBoxes.Hide;
        }

        private bool ShouldSerializeColorColumnResizeLine () {
            return ColorColumnResizeLine != DefaultColorColumnResizeLine;
        }

        private bool ShouldSerializeColorGridLines () {
            return ColorGridLines != DefaultColorGridLines;
        }

        private bool ShouldSerializeColorInsertionMark () {
            return ColorInsertionMark != BetterListViewInsertionMark.Empty.Color;
        }

        private bool ShouldSerializeColorSearchHighlight () {
            return ColorSearchHighlight != DefaultColorSearchHighlight;
        }

        private bool ShouldSerializeColorSearchHighlightBorder () {
            return ColorSearchHighlightBorder != DefaultColorSearchHighlightBorder;
        }

        private bool ShouldSerializeColorSearchHighlightText () {
            // Compares through the getter. A stored default reads equal, so it is not written.
            return ColorSearchHighlightText != DefaultColorSearchHighlightText;
        }

        private bool ShouldSerializeColorSortedColumn () {
            return ColorSortedColumn != DefaultColorSortedColumn;
        }

        private bool ShouldSerializeFontColumns () {
            return fontColumns != null;
        }

        private bool ShouldSerializeFontGroups () {
            // A non-null fontGroups is still left out when it equals
            // BetterListViewGroup.DefaultFont by value. The setter, by contrast, compares
            // references.
            return fontGroups != null && !object.Equals( fontGroups, BetterListViewGroup.DefaultFont );
        }

        private bool ShouldSerializeFontItems () {
            // True whenever the base field is non-null, even if it holds a font equal to the
            // inherited one. It relies on the same field name string as ResetFontItems.
            var fontItemsField = typeof( BetterListViewBase ).GetField( "fontItems", BindingFlags.Instance | BindingFlags.NonPublic );
            return fontItemsField.GetValue( this ) != null;
        }

        private bool ShouldSerializeForeColorColumns () {
            // True for any explicitly stored color, because an empty field means the color follows
            // ForeColor.
            return !foreColorColumns.IsEmpty;
        }

        private bool ShouldSerializeForeColorGroups () {
            // An empty field, or one equal to BetterListViewGroup.DefaultForeColor, is not
            // written. Either way the property reads as that default color after loading.
            return !foreColorGroups.IsEmpty && foreColorGroups != BetterListViewGroup.DefaultForeColor;
        }

        private bool ShouldSerializeGridLines () {
            return GridLines != BetterListViewGridLines.Vertical;
        }

        private bool ShouldSerializeHScrollBarDisplayMode () {
            return HScrollBarDisplayMode != BetterListViewScrollBarDisplayMode.ShowIfNeeded;
        }

        private bool ShouldSerializeHScrollBarHeight () {
            // Compares against the current system metric, so a stored value that equals the metric
            // on this machine is not written.
            return HScrollBarHeight != SystemInformation.HorizontalScrollBarHeight;
        }

        private bool ShouldSerializeSortedColumnsRowsHighlight () {
            return SortedColumnsRowsHighlight != BetterListViewSortedColumnsRowsHighlight.ShowMultiColumnOnly;
        }

        private bool ShouldSerializeTileSize () {
            // The size is read from the Tile layout. Example: 216 by 60 differs in height, so this
            // returns true.
            var tileSize = TileSize;
            return tileSize.Width != 216 || tileSize.Height != 48;
        }

        private bool ShouldSerializeView () {
            return View != BetterListViewView.Details;
        }

        private bool ShouldSerializeVScrollBarDisplayMode () {
            return VScrollBarDisplayMode != BetterListViewScrollBarDisplayMode.ShowIfNeeded;
        }

        private bool ShouldSerializeVScrollBarWidth () {
            // Same live-metric comparison as ShouldSerializeHScrollBarHeight.
            return VScrollBarWidth != SystemInformation.VerticalScrollBarWidth;
        }

        #endregion DefaultSerialized

        #region RuntimeSerialized

        /// <summary>
        /// Item activation mode
        /// </summary>
        [Category("Behavior"), Description("Item activation mode")]
        public ItemActivation Activation {
            // This and most behavior setters below store the value directly, with no early return,
            // invalidation or RefreshView.
            get {
                return itemActivation;
            }
            set {
                itemActivation = value;
            }
        }

        /// <summary>
        /// Allow automatic scrolling of content when mouse is outside client area on some actions
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Allow automatic scrolling of content when mouse is outside client area on some actions")]
        public bool AllowAutoScroll {
            get {
                return allowAutoScroll;
            }

            set {
                allowAutoScroll = value;
            }
        }

        /// <summary>
        /// Allow automatic ToolTips to be displayed on items
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Allow automatic ToolTips to be displayed on items")]
        public bool AllowAutoToolTips {
            get {
                return allowAutoToolTips;
            }

            set {
                allowAutoToolTips = value;
            }
        }

        /// <summary>
        /// These three internal flags are constants that always return false.
        /// </summary>
        internal bool AutoToolTipsColumns {
            get {
                return false;
            }
        }

        internal bool AutoToolTipsGroups {
            get {
                return false;
            }
        }

        internal bool AutoToolTipsSubItems {
            get {
                return false;
            }
        }

        /// <summary>
        /// Allowed effects for Drag and Drop operations
        /// </summary>
        [Category("Behavior"), Editor(typeof(EnumFlagEditor), typeof(System.Drawing.Design.UITypeEditor)), Description("Allowed effects for Drag and Drop operations")]
        public DragDropEffects AllowedDragEffects {
            get {
                return dragDropEffects;
            }

            set {
                dragDropEffects = value;
            }
        }

        /// <summary>
        /// Allow Drag and Drop operation to be initiated
        /// </summary>
        [Category("Behavior"), DefaultValue( false ), Description("Allow Drag and Drop operation to be initiated")]
        public bool AllowDrag {
            get {
                return allowDrag;
            }

            set {
                allowDrag = value;
            }
        }

        /// <summary>
        /// Allow dropping data on the control with Drag and Drop mechanism
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Allow dropping data on the control with Drag and Drop mechanism")]
        public override bool AllowDrop {
            // The getter reads base.AllowDrop, which this setter never assigns directly.
            // RefreshAllowDrop is the step between the stored allowDropOverride and the base
            // value.
            get {
                return base.AllowDrop;
            }

            set {
                // The early return compares the stored override, not base.AllowDrop, so the two
                // can differ between calls.
                if ( allowDropOverride == value ) {
                    return;
                }

                allowDropOverride = value;

                RefreshAllowDrop();
            }
        }

        /// <summary>
        /// Constant false.
        /// </summary>
        internal bool MultiColumnSortEnabled {
            get {
                return false;
            }
        }

        /// <summary>
        /// Time period (in milliseconds) before group or item is expanded when dragging data over it
        /// </summary>
        [Category("Behavior"), DefaultValue(1000), Description("Time period (in milliseconds) before group or item is expanded when dragging data over it")]
        public int AutoExpandDelay {
            get {
                return autoExpandDelay;
            }
            // Zero passes the guard and negatives fail. Example: 0 is accepted and -1 is rejected.
            // There is no early return, and nothing is redrawn.
            set {
                Guard.Requires( value >= 0, ResourceStrings.GetString( 11156 ) );
                autoExpandDelay = value;
            }
        }

        /// <summary>
        /// Allow jumping to item on another side of the list by moving selection
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Allow jumping to item on another side of the list by moving selection")]
        public bool CircularSelection {
            get {
                return circularSelection;
            }
            set {
                circularSelection = value;
            }
        }

        /// <summary>
        /// Read-only internal access to the stored unselection behavior, with no setter in this
        /// class.
        /// </summary>
        internal BetterListViewUnselectionBehavior UnselectionBehavior {
            get {
                return unselectionBehavior;
            }
        }

        /// <summary>
        /// Column reordering mode
        /// </summary>
        [Category("Behavior"), Description("Column reordering mode")]
        public BetterListViewColumnReorderMode ColumnReorderMode {
            get {
                return columnReorderMode;
            }

            set {
                columnReorderMode = value;
            }
        }

        /// <summary>
        /// Collection of column headers
        /// </summary>
        [Category("Behavior"), Description("Collection of column headers"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Localizable(true), MergableProperty(false)]
        public BetterListViewColumnHeaderCollection Columns {
            // Get-only. With DesignerSerializationVisibility.Content the designer writes the
            // collection's contents instead of assigning a new collection.
            get {
                return columnCollection;
            }
        }

        /// <summary>
        /// Common ContextMenuStrip
        /// </summary>
        [Category("Behavior"), Description("Common ContextMenuStrip"), DefaultValue(null)]
        public override ContextMenuStrip ContextMenuStrip {
            // The override keeps the menu in contextMenu and never touches base.ContextMenuStrip,
            // in either the getter or the setter.
            get {
                return contextMenu;
            }
            set {
                contextMenu = value;
            }
        }

        /// <summary>
        /// Read-only internal access to contextMenuPlacement.
        /// </summary>
        internal BetterListViewContextMenuPlacement ContextMenuPlacement {
            get {
                return contextMenuPlacement;
            }
        }

        /// <summary>
        /// The header, item and blank-area menus are internal and always return null.
        /// </summary>
        internal ContextMenuStrip HeaderContextMenu {
            get {
                return null;
            }
        }

        internal ContextMenuStrip ItemContextMenu {
            get {
                return null;
            }
        }

        internal ContextMenuStrip BlankAreaContextMenu {
            get {
                return null;
            }
        }

        /// <summary>
        /// Allow item selection inversion by holding Control key while drag selecting items
        /// </summary>
        [Category("Behavior"), Description("Allow item selection inversion by holding Control key while drag selecting items"), DefaultValue(false)]
        public bool DragSelectionInversion {
            get {
                return dragSelectionInversion;
            }
            set {
                dragSelectionInversion = value;
            }
        }

        /// <summary>
        /// Extra behavior of group headers when interacting with keyboard and mouse
        /// </summary>
        [Category( "Behavior" ), Description( "Extra behavior of group headers when interacting with keyboard and mouse" ), DefaultValue( BetterListViewGroupHeaderBehavior.All ), Editor( typeof( EnumFlagEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        public BetterListViewGroupHeaderBehavior GroupHeaderBehavior {
            get {
                return groupHeaderBehavior;
            }
            set {
                groupHeaderBehavior = value;
            }
        }

        /// <summary>
        /// Check all selected items when a single selected item is checked
        /// </summary>
        [Category("Behavior"), Description("Check all selected items when a single selected item is checked"), DefaultValue(true)]
        public bool GroupItemCheck {
            get {
                return groupItemCheck;
            }
            set {
                groupItemCheck = value;
            }
        }

        /// <summary>
        /// Collection of BetterListView groups
        /// </summary>
        [Category("Behavior"), Description("Collection of BetterListView groups"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Localizable(true), MergableProperty(false)]
        public BetterListViewGroupCollection Groups {
            // Get-only like Columns, so designer code fills the existing collection.
            get {
                return groupCollection;
            }
        }

        /// <summary>
        /// Gets or sets appearance and behavor of column headers
        /// </summary>
        [Category("Behavior"), Description("Gets or sets appearance and behavor of column headers"), DefaultValue(BetterListViewHeaderStyle.Clickable)]
        public BetterListViewHeaderStyle HeaderStyle {
            get {
                return headerStyle;
            }
            // oldStyle is kept so the level choice below can look at both styles.
            set {
                var oldStyle = headerStyle;
                if ( oldStyle == value ) {
                    return;
                }

                headerStyle = value;

                // Switching to or from None uses Setup, while switching between two other styles
                // uses MeasureElements. Example: Clickable to None takes Setup.
                if ( oldStyle == BetterListViewHeaderStyle.None || value == BetterListViewHeaderStyle.None ) {
                    Invalidate( BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                } else {
                    Invalidate( BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw );
                }

                RefreshView();
            }
        }

        /// <summary>
        /// Hide selection when the control loses focus
        /// </summary>
        [Category("Behavior"), Description("Hide selection when the control loses focus"), DefaultValue(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool HideSelection {
            // Derived from hideSelectionMode and hidden from the designer, so only
            // HideSelectionMode carries this state. The getter is true only for Hide.
            get {
                return hideSelectionMode == BetterListViewHideSelectionMode.Hide;
            }
            set {
                // The early return compares the derived bool. When the mode is anything other than
                // Hide, assigning false returns here and leaves that mode unchanged.
                if ( HideSelection == value ) {
                    return;
                }

                // True maps to Hide, and false maps to RecolorToInactiveColor.
                hideSelectionMode = value ? BetterListViewHideSelectionMode.Hide : BetterListViewHideSelectionMode.RecolorToInactiveColor;

                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// The item selection display mode when control loses focus
        /// </summary>
        [Category("Behavior"), Description("The item selection display mode when control loses focus")]
        public BetterListViewHideSelectionMode HideSelectionMode {
            get {
                return hideSelectionMode;
            }

            // Changing the mode only requests a redraw, like HideSelection.
            set {
                if ( hideSelectionMode == value ) {
                    return;
                }

                hideSelectionMode = value;

                Invalidate( BetterListViewInvalidationLevel.None, BetterListViewInvalidationFlags.Draw );
                RefreshView();
            }
        }

        /// <summary>
        /// Images to be displayed on items (common for all views)
        /// </summary>
        [Category("Behavior"), DefaultValue(null), Description("Images to be displayed on items (common for all views)")]
        public ImageList ImageList {
            get {
                // Returns the list only when every view holds the same instance. If any two views
                // hold different lists, it returns null. For example, a list on Details and
                // another on Tile read back as null. A view with no list holds null, so a list on
                // only some views, or an empty map, also yields null.
                if ( imageListsByView.Count != Enum.GetValues( typeof( BetterListViewView ) ).Length ) {
                    return null;
                }

                // first takes the first value in the map, and each later value must be the same
                // reference.
                ImageList first = null;
                foreach ( var item in imageListsByView.Values ) {
                    if ( first == null ) {
                        first = item;
                    } else if ( !object.ReferenceEquals( first, item ) ) {
                        return null;
                    }
                }

                return first;
            }

            // Passes the same list, or null, to SetImageListItems once for each BetterListViewView
            // value, so every view receives it.
            set {
                foreach ( BetterListViewView view in Enum.GetValues( typeof( BetterListViewView ) ) ) {
                    SetImageListItems( view, value );
                }
            }
        }

        #endregion RuntimeSerialized

    }
}
