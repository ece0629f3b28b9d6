using System;
using System.Collections.Generic;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// What the mouse or keyboard is doing with the control: the current state and the data of
    /// each kind of interaction. It is a value: a copy is changed and then set back as a whole.
    /// </summary>
    internal struct InteractionState
    {
        /// <summary>No interaction in progress.</summary>
        public static readonly InteractionState None = new InteractionState { State = BetterListViewState.Normal };

        /// <summary>Current interaction state.</summary>
        public BetterListViewState State;

        /// <summary>The press that started the interaction gave the control focus.</summary>
        public bool WasUnfocused;

        /// <summary>Column header pressed or being selected.</summary>
        public ColumnHeaderElement ColumnSelectionInfo;

        /// <summary>Column being resized.</summary>
        public ColumnResizeState ColumnResizeInfo;

        /// <summary>Column being dragged to another position.</summary>
        public ColumnDragState ColumnDragInfo;

        /// <summary>Check box being pressed.</summary>
        public CheckPressState CheckPressInfo;

        /// <summary>Items being dragged.</summary>
        public BetterListViewDragSource dragInfo;

        /// <summary>Drag selection (rubber band) in progress.</summary>
        public BetterListViewDragSelectionArgs DragSelectionInfo;

        /// <summary>Label being edited.</summary>
        public EditSession LabelEditInfo;

        public static bool operator ==(InteractionState left, InteractionState right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(InteractionState left, InteractionState right)
        {
            return !left.Equals(right);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is InteractionState))
            {
                return false;
            }

            InteractionState other = (InteractionState)obj;

            return State == other.State
                && WasUnfocused == other.WasUnfocused
                && ColumnSelectionInfo.Equals(other.ColumnSelectionInfo)
                && ColumnResizeInfo.Equals(other.ColumnResizeInfo)
                && ColumnDragInfo.Equals(other.ColumnDragInfo)
                && CheckPressInfo.Equals(other.CheckPressInfo)
                && EqualityComparer<BetterListViewDragSource>.Default.Equals(dragInfo, other.dragInfo)
                && EqualityComparer<BetterListViewDragSelectionArgs>.Default.Equals(DragSelectionInfo, other.DragSelectionInfo)
                && LabelEditInfo.Equals(other.LabelEditInfo);
        }

        public override int GetHashCode()
        {
            return State.GetHashCode();
        }
    }

    /// <summary>
    /// A column header pressed with the mouse, and where the press was.
    /// </summary>
    internal struct ColumnHeaderElement
    {
        public ColumnHeaderElement(Point startLocation, BetterListViewColumnHeader columnHeader)
        {
            StartLocation = startLocation;
            ColumnHeader = columnHeader;
        }

        /// <summary>Location of the press.</summary>
        public Point StartLocation;

        /// <summary>The pressed column header.</summary>
        public BetterListViewColumnHeader ColumnHeader;

        /// <summary>No column header is pressed.</summary>
        public bool IsEmpty
        {
            get
            {
                return ColumnHeader == null;
            }
        }
    }

    /// <summary>
    /// A column being resized with the mouse.
    /// </summary>
    internal struct ColumnResizeState
    {
        public ColumnResizeState(Point startLocation, BetterListViewColumnHeader columnHeader, int startWidth, int currentWidth, bool smoothResize)
        {
            StartLocation = startLocation;
            ColumnHeader = columnHeader;
            StartWidth = startWidth;
            CurrentWidth = currentWidth;
            SmoothResize = smoothResize;
            IsColumnHeaderAutoResized = false;
        }

        /// <summary>Location of the press on the column border.</summary>
        public Point StartLocation;

        /// <summary>The column being resized.</summary>
        public BetterListViewColumnHeader ColumnHeader;

        /// <summary>Width of the column when the resize started.</summary>
        public int StartWidth;

        /// <summary>Width the mouse has set so far.</summary>
        public int CurrentWidth;

        /// <summary>The width is applied while the mouse moves, not only when it is released.</summary>
        public bool SmoothResize;

        /// <summary>The column has been sized to fit, so the dragged width is not applied.</summary>
        public bool IsColumnHeaderAutoResized;

        /// <summary>No column is being resized.</summary>
        public bool IsEmpty
        {
            get
            {
                return ColumnHeader == null;
            }
        }
    }

    /// <summary>
    /// A column header being dragged to another position.
    /// </summary>
    internal struct ColumnDragState
    {
        /// <summary>No column is dragged.</summary>
        public static readonly ColumnDragState Empty = new ColumnDragState();

        public ColumnDragState(Point startLocation, int scrollPosition, BetterListViewColumnHeader column, Bitmap image)
        {
            StartLocation = startLocation;
            StartScrollPosition = scrollPosition;
            Column = column;
            Image = image;
        }

        /// <summary>Location where the drag started.</summary>
        public Point StartLocation;

        /// <summary>Horizontal scroll position when the drag started.</summary>
        public int StartScrollPosition;

        /// <summary>The dragged column.</summary>
        public BetterListViewColumnHeader Column;

        /// <summary>Image of the dragged column header.</summary>
        public Bitmap Image;

        /// <summary>No column is dragged.</summary>
        public bool IsEmpty
        {
            get
            {
                return Column == null;
            }
        }

        /// <summary>Releases the image of the dragged column header.</summary>
        public void Dispose()
        {
            if (Image != null)
            {
                Image.Dispose();
            }
        }
    }

    /// <summary>
    /// A check box pressed with the mouse or the keyboard, and the items whose check state it
    /// changes.
    /// </summary>
    internal struct CheckPressState
    {
        /// <summary>No check box is pressed.</summary>
        public static readonly CheckPressState Empty = new CheckPressState();

        public CheckPressState(BetterListViewSubItem subItem, BetterListViewReadOnlyItemSet items)
        {
            SubItem = subItem;
            Items = items;
        }

        /// <summary>Sub-item with the pressed check box.</summary>
        public BetterListViewSubItem SubItem;

        /// <summary>Items whose check state the press changes.</summary>
        public BetterListViewReadOnlyItemSet Items;

        /// <summary>No check box is pressed.</summary>
        public bool IsEmpty
        {
            get
            {
                return SubItem == null;
            }
        }
    }

    /// <summary>
    /// A label edit: the edited sub-item and its editor.
    /// </summary>
    internal struct EditSession
    {
        /// <summary>No label is edited.</summary>
        public static readonly EditSession Empty = new EditSession();

        /// <summary>The edited sub-item.</summary>
        public BetterListViewSubItem Target;

        /// <summary>The editor control.</summary>
        public IBetterListViewEmbeddedControl Editor;

        /// <summary>No label is edited.</summary>
        public bool IsEmpty
        {
            get
            {
                return Target == null;
            }
        }
    }
}
