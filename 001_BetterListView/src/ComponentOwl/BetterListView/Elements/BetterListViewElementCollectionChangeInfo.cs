using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Describes one change of an element collection.
    /// </summary>
    public class BetterListViewElementCollectionChangeInfo
    {
        private readonly BetterListViewElementCollectionChangeType changeType;
        private readonly Dictionary<BetterListViewElementBase, int> elements;

        /// <summary>
        /// Creates the description of a change.
        /// </summary>
        /// <param name="changeType">Kind of the change.</param>
        /// <param name="elements">
        /// Changed elements with an index: the new index for Add, the old index for Remove and
        /// Sort. For Set the replaced element comes first and its replacement second, both with
        /// the index they share.
        /// </param>
        public BetterListViewElementCollectionChangeInfo(BetterListViewElementCollectionChangeType changeType, Dictionary<BetterListViewElementBase, int> elements)
        {
            this.changeType = changeType;
            this.elements = elements;
        }

        /// <summary>
        /// Kind of the change.
        /// </summary>
        public BetterListViewElementCollectionChangeType ChangeType
        {
            get
            {
                return changeType;
            }
        }

        /// <summary>
        /// Changed elements with their index (see the constructor).
        /// </summary>
        public Dictionary<BetterListViewElementBase, int> Elements
        {
            get
            {
                return elements;
            }
        }
    }
}
