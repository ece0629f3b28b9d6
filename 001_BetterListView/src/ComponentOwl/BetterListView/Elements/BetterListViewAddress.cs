using System.Collections.Generic;
using System.Text;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Hierarchical position of an item or a group. An item address holds the item's index and
    /// the address of its parent item; a top-level item's parent address is its group's address
    /// (or null). A group address holds the group's index, -1 for the default group.
    /// Addresses with the same content are equal.
    /// </summary>
    public sealed class BetterListViewAddress
    {
        private readonly int index;
        private readonly BetterListViewAddress parentAddress;
        private readonly bool isGroup;

        /// <summary>
        /// Creates the address of an item.
        /// </summary>
        /// <param name="index">Index of the item under its parent (or in the control's Items).</param>
        /// <param name="parentAddress">Address of the parent item or of the group, or null.</param>
        public BetterListViewAddress(int index, BetterListViewAddress parentAddress)
        {
            this.index = index;
            this.parentAddress = parentAddress;
        }

        /// <summary>
        /// Creates the address of a group.
        /// </summary>
        /// <param name="groupIndex">Index of the group in Groups, or -1 for the default group.</param>
        internal BetterListViewAddress(int groupIndex)
        {
            index = groupIndex;
            isGroup = true;
        }

        /// <summary>
        /// Index of the item under its parent, or of the group.
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// Address of the parent item or group, or null.
        /// </summary>
        public BetterListViewAddress ParentAddress
        {
            get
            {
                return parentAddress;
            }
        }

        /// <summary>
        /// Whether this is the address of a group.
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return isGroup;
            }
        }

        /// <summary>
        /// Index of the group that the address lies in, or -1 for the default group or none.
        /// </summary>
        public int IndexGroup
        {
            get
            {
                BetterListViewAddress address = this;
                while (!address.isGroup)
                {
                    address = address.parentAddress;
                    if (address == null)
                    {
                        return -1;
                    }
                }
                return address.index;
            }
        }

        /// <summary>
        /// Splits an item address into its group index and the item indices, pushed from the
        /// item up to the top level so that the top-level index is popped first.
        /// </summary>
        public void Explode(out int groupIndex, out Stack<int> indices)
        {
            indices = new Stack<int>();
            BetterListViewAddress address = this;
            while (address != null && !address.isGroup)
            {
                indices.Push(address.index);
                address = address.parentAddress;
            }
            groupIndex = address != null ? address.index : -1;
        }

        public override bool Equals(object obj)
        {
            BetterListViewAddress other = obj as BetterListViewAddress;
            if (other == null || other.index != index || other.isGroup != isGroup)
            {
                return false;
            }
            return object.Equals(parentAddress, other.parentAddress);
        }

        public override int GetHashCode()
        {
            int hash = isGroup ? 17 : 31;
            for (BetterListViewAddress address = this; address != null; address = address.parentAddress)
            {
                hash = hash * 397 ^ address.index;
            }
            return hash;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (BetterListViewAddress address = this; address != null; address = address.parentAddress)
            {
                builder.Insert(0, address.isGroup ? "G" + address.index : "/" + address.index);
            }
            return builder.ToString();
        }
    }
}
