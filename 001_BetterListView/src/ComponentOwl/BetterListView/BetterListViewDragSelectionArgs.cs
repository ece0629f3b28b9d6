using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// State of a rubber-band selection: where the mouse was pressed, the scroll position then,
    /// the groups and items selected before the band, and the Control (e) and Shift (f) keys.
    /// The default value is the empty state.
    /// </summary>
    internal struct BetterListViewDragSelectionArgs
    {
        public BetterListViewDragSelectionArgs(Point mouseDownLocation, Point scrollPosition, BetterListViewReadOnlyGroupSet groups, BetterListViewReadOnlyItemSet selectedItems, bool controlKey, bool shiftKey)
        {
            MouseDownLocation = mouseDownLocation;
            ScrollPosition = scrollPosition;
            Groups = groups;
            SelectedItems = selectedItems;
            InvertSelection = controlKey;
            ExtendSelection = shiftKey;
        }

        public Point MouseDownLocation { get; set; }

        public Point ScrollPosition { get; set; }

        /// <summary>Groups of the items selected before the band.</summary>
        public BetterListViewReadOnlyGroupSet Groups { get; }

        /// <summary>Items selected before the band; the band adds to or inverts them.</summary>
        public BetterListViewReadOnlyItemSet SelectedItems { get; set; }

        /// <summary>Control was held: the band inverts the selection.</summary>
        public bool InvertSelection { get; }

        /// <summary>Shift was held: the band extends the selection.</summary>
        public bool ExtendSelection { get; }

        /// <summary>True when no band selection is held.</summary>
        public bool IsEmpty
        {
            get { return SelectedItems == null; }
        }
    }
}
