using System;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Visual state of a column header.
    /// </summary>
    public struct BetterListViewColumnHeaderStateInfo : IEquatable<BetterListViewColumnHeaderStateInfo>
    {
        public static readonly BetterListViewColumnHeaderStateInfo Empty = new BetterListViewColumnHeaderStateInfo();

        private readonly bool notEmpty;

        public BetterListViewColumnHeaderStateInfo(BetterListViewColumnHeaderState columnHeaderState, BetterListViewSortOrder sortOrder)
            : this()
        {
            ColumnHeaderState = columnHeaderState;
            SortOrder = sortOrder;
            notEmpty = true;
        }

        public BetterListViewColumnHeaderState ColumnHeaderState { get; private set; }

        public BetterListViewSortOrder SortOrder { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }

        public bool Equals(BetterListViewColumnHeaderStateInfo other)
        {
            return notEmpty == other.notEmpty && ColumnHeaderState == other.ColumnHeaderState && SortOrder == other.SortOrder;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewColumnHeaderStateInfo && Equals((BetterListViewColumnHeaderStateInfo)obj);
        }

        public override int GetHashCode()
        {
            return ((int)ColumnHeaderState * 31) ^ (int)SortOrder;
        }

        public static bool operator ==(BetterListViewColumnHeaderStateInfo left, BetterListViewColumnHeaderStateInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewColumnHeaderStateInfo left, BetterListViewColumnHeaderStateInfo right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Visual state of a group and of its expand button.
    /// </summary>
    public struct BetterListViewGroupStateInfo : IEquatable<BetterListViewGroupStateInfo>
    {
        public static readonly BetterListViewGroupStateInfo Empty = new BetterListViewGroupStateInfo();

        private readonly bool notEmpty;

        public BetterListViewGroupStateInfo(BetterListViewGroupState groupState, BetterListViewGroupExpandButtonState expandButtonState)
            : this()
        {
            GroupState = groupState;
            ExpandButtonState = expandButtonState;
            notEmpty = true;
        }

        public BetterListViewGroupState GroupState { get; private set; }

        public BetterListViewGroupExpandButtonState ExpandButtonState { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }

        public bool Equals(BetterListViewGroupStateInfo other)
        {
            return notEmpty == other.notEmpty && GroupState == other.GroupState && ExpandButtonState == other.ExpandButtonState;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewGroupStateInfo && Equals((BetterListViewGroupStateInfo)obj);
        }

        public override int GetHashCode()
        {
            return ((int)GroupState * 31) ^ (int)ExpandButtonState;
        }

        public static bool operator ==(BetterListViewGroupStateInfo left, BetterListViewGroupStateInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewGroupStateInfo left, BetterListViewGroupStateInfo right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Visual state of an item, its expand button and the check box of each sub-item.
    /// </summary>
    public struct BetterListViewItemStateInfo : IEquatable<BetterListViewItemStateInfo>
    {
        public static readonly BetterListViewItemStateInfo Empty = new BetterListViewItemStateInfo();

        private readonly bool notEmpty;

        public BetterListViewItemStateInfo(BetterListViewItemState itemState, BetterListViewItemExpandButtonState expandButtonState, CheckBoxState[] checkBoxStates)
            : this()
        {
            ItemState = itemState;
            ExpandButtonState = expandButtonState;
            CheckBoxStates = checkBoxStates;
            notEmpty = true;
        }

        public BetterListViewItemState ItemState { get; private set; }

        public BetterListViewItemExpandButtonState ExpandButtonState { get; private set; }

        /// <summary>
        /// One check box state per sub-item.
        /// </summary>
        public CheckBoxState[] CheckBoxStates { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return !notEmpty;
            }
        }

        public bool Equals(BetterListViewItemStateInfo other)
        {
            if (notEmpty != other.notEmpty || ItemState != other.ItemState || ExpandButtonState != other.ExpandButtonState)
            {
                return false;
            }
            CheckBoxState[] states = CheckBoxStates ?? new CheckBoxState[0];
            CheckBoxState[] otherStates = other.CheckBoxStates ?? new CheckBoxState[0];
            if (states.Length != otherStates.Length)
            {
                return false;
            }
            for (int index = 0; index < states.Length; index++)
            {
                if (states[index] != otherStates[index])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewItemStateInfo && Equals((BetterListViewItemStateInfo)obj);
        }

        public override int GetHashCode()
        {
            return ((int)ItemState * 31) ^ (int)ExpandButtonState;
        }

        public static bool operator ==(BetterListViewItemStateInfo left, BetterListViewItemStateInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewItemStateInfo left, BetterListViewItemStateInfo right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// What lies under a point of the control: the locations hit, the elements hit with the part
    /// of each, and their visual states.
    /// </summary>
    public struct BetterListViewHitTestInfo : IEquatable<BetterListViewHitTestInfo>
    {
        public static readonly BetterListViewHitTestInfo Empty = new BetterListViewHitTestInfo();

        public BetterListViewHitTestInfo(Point location, BetterListViewHitTestLocations locations, BetterListViewColumnHeaderStateInfo columnHeaderStateInfo, BetterListViewItemStateInfo itemStateInfo, BetterListViewGroupStateInfo groupStateInfo, BetterListViewColumnHeader columnHeader, BetterListViewHitPart columnHeaderPart, BetterListViewItem itemDisplay, BetterListViewHitPart itemPartDisplay, BetterListViewItem itemSelection, BetterListViewHitPart itemPartSelection, BetterListViewSubItem subItem, BetterListViewHitPart subItemPart, BetterListViewGroup group, BetterListViewHitPart groupPart)
            : this()
        {
            Locations = locations;
            ColumnHeaderStateInfo = columnHeaderStateInfo;
            ItemStateInfo = itemStateInfo;
            GroupStateInfo = groupStateInfo;
            ColumnHeader = columnHeader;
            ColumnHeaderPart = columnHeaderPart;
            ItemDisplay = itemDisplay;
            ItemPartDisplay = itemPartDisplay;
            ItemSelection = itemSelection;
            ItemPartSelection = itemPartSelection;
            SubItem = subItem;
            SubItemPart = subItemPart;
            Group = group;
            GroupPart = groupPart;
        }

        public BetterListViewHitTestLocations Locations { get; private set; }

        public BetterListViewColumnHeaderStateInfo ColumnHeaderStateInfo { get; private set; }

        public BetterListViewItemStateInfo ItemStateInfo { get; private set; }

        public BetterListViewGroupStateInfo GroupStateInfo { get; private set; }

        public BetterListViewColumnHeader ColumnHeader { get; private set; }

        public BetterListViewHitPart ColumnHeaderPart { get; private set; }

        /// <summary>
        /// The item drawn under the point.
        /// </summary>
        public BetterListViewItem ItemDisplay { get; private set; }

        public BetterListViewHitPart ItemPartDisplay { get; private set; }

        /// <summary>
        /// The selectable item under the point.
        /// </summary>
        public BetterListViewItem ItemSelection { get; private set; }

        public BetterListViewHitPart ItemPartSelection { get; private set; }

        public BetterListViewSubItem SubItem { get; private set; }

        public BetterListViewHitPart SubItemPart { get; private set; }

        public BetterListViewGroup Group { get; private set; }

        public BetterListViewHitPart GroupPart { get; private set; }

        public bool IsEmpty
        {
            get
            {
                return Equals(Empty);
            }
        }

        public bool Equals(BetterListViewHitTestInfo other)
        {
            return Locations == other.Locations
                && ColumnHeaderStateInfo == other.ColumnHeaderStateInfo
                && ItemStateInfo == other.ItemStateInfo
                && GroupStateInfo == other.GroupStateInfo
                && ReferenceEquals(ColumnHeader, other.ColumnHeader)
                && ColumnHeaderPart == other.ColumnHeaderPart
                && ReferenceEquals(ItemDisplay, other.ItemDisplay)
                && ItemPartDisplay == other.ItemPartDisplay
                && ReferenceEquals(ItemSelection, other.ItemSelection)
                && ItemPartSelection == other.ItemPartSelection
                && ReferenceEquals(SubItem, other.SubItem)
                && SubItemPart == other.SubItemPart
                && ReferenceEquals(Group, other.Group)
                && GroupPart == other.GroupPart;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewHitTestInfo && Equals((BetterListViewHitTestInfo)obj);
        }

        public override int GetHashCode()
        {
            return (int)Locations;
        }

        public static bool operator ==(BetterListViewHitTestInfo left, BetterListViewHitTestInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewHitTestInfo left, BetterListViewHitTestInfo right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// Where dragged items would be dropped: next to (or on, or inside) the element at an address.
    /// </summary>
    public struct BetterListViewInsertionLocation : IEquatable<BetterListViewInsertionLocation>
    {
        public static readonly BetterListViewInsertionLocation Empty = new BetterListViewInsertionLocation();

        public BetterListViewInsertionLocation(BetterListViewAddress address, BetterListViewDropPart dropPart, int level)
            : this()
        {
            Address = address;
            DropPart = dropPart;
            Level = level;
        }

        public BetterListViewInsertionLocation(BetterListViewAddress address, BetterListViewDropPart dropPart)
            : this(address, dropPart, -1)
        {
        }

        public BetterListViewAddress Address { get; private set; }

        public BetterListViewDropPart DropPart { get; private set; }

        /// <summary>
        /// Nesting level of the drop, or -1 for the level of the element itself.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Shift of the mark along its length, in pixels.
        /// </summary>
        public int Offset
        {
            get
            {
                return 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return Address == null;
            }
        }

        public bool Equals(BetterListViewInsertionLocation other)
        {
            return Equals(Address, other.Address) && DropPart == other.DropPart && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewInsertionLocation && Equals((BetterListViewInsertionLocation)obj);
        }

        public override int GetHashCode()
        {
            return (Address != null ? Address.GetHashCode() : 0) ^ (int)DropPart ^ Level;
        }

        public static bool operator ==(BetterListViewInsertionLocation left, BetterListViewInsertionLocation right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewInsertionLocation left, BetterListViewInsertionLocation right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// The insertion mark shown while items are dragged.
    /// </summary>
    public struct BetterListViewInsertionMark : IEquatable<BetterListViewInsertionMark>
    {
        public static readonly BetterListViewInsertionMark Empty = new BetterListViewInsertionMark();

        public BetterListViewInsertionMark(BetterListViewInsertionLocation insertionLocation, Color color, bool enabled)
            : this()
        {
            InsertionLocation = insertionLocation;
            Color = color;
            Enabled = enabled;
        }

        /// <summary>
        /// Color used when neither the mark nor the control sets one.
        /// </summary>
        public static Color DefaultColor
        {
            get
            {
                return SystemColors.WindowText;
            }
        }

        public BetterListViewInsertionLocation InsertionLocation { get; private set; }

        /// <summary>
        /// Color of the mark; empty for the control's color.
        /// </summary>
        public Color Color { get; private set; }

        public bool Enabled { get; private set; }

        /// <summary>
        /// Whether the mark stands after the element rather than before it.
        /// </summary>
        public bool ShowAfterItem
        {
            get
            {
                return InsertionLocation.DropPart == BetterListViewDropPart.After || InsertionLocation.DropPart == BetterListViewDropPart.Inside;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return InsertionLocation.IsEmpty;
            }
        }

        public bool Equals(BetterListViewInsertionMark other)
        {
            return InsertionLocation == other.InsertionLocation && Color == other.Color && Enabled == other.Enabled;
        }

        public override bool Equals(object obj)
        {
            return obj is BetterListViewInsertionMark && Equals((BetterListViewInsertionMark)obj);
        }

        public override int GetHashCode()
        {
            return InsertionLocation.GetHashCode() ^ Color.GetHashCode();
        }

        public static bool operator ==(BetterListViewInsertionMark left, BetterListViewInsertionMark right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BetterListViewInsertionMark left, BetterListViewInsertionMark right)
        {
            return !left.Equals(right);
        }
    }
}
