using System;
using System.Collections;
using System.Collections.Generic;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// ToolTips of an element, at most one for each part of the element except the client area,
    /// which can hold several ToolTips with their own bounds.
    /// </summary>
    public class BetterListViewToolTipInfoCollection : IEnumerable<BetterListViewToolTipInfo>, ICloneable
    {
        private readonly List<BetterListViewToolTipInfo> toolTips = new List<BetterListViewToolTipInfo>();

        /// <summary>
        /// Adds a ToolTip. A ToolTip for a part other than the client area replaces the one
        /// already there.
        /// </summary>
        public void Add(BetterListViewToolTipInfo toolTipInfo)
        {
            if (toolTipInfo.Location != BetterListViewToolTipLocation.Client)
            {
                toolTips.RemoveAll(delegate(BetterListViewToolTipInfo existing)
                {
                    return existing.Location == toolTipInfo.Location;
                });
            }
            toolTips.Add(toolTipInfo);
        }

        /// <summary>
        /// Whether a ToolTip for the given part exists.
        /// </summary>
        public bool ContainsLocation(BetterListViewToolTipLocation location)
        {
            BetterListViewToolTipInfo toolTipInfo;
            return TryGetToolTipInfo(location, out toolTipInfo);
        }

        /// <summary>
        /// Gives the first ToolTip for the given part.
        /// </summary>
        public bool TryGetToolTipInfo(BetterListViewToolTipLocation location, out BetterListViewToolTipInfo toolTipInfo)
        {
            foreach (BetterListViewToolTipInfo existing in toolTips)
            {
                if (existing.Location == location)
                {
                    toolTipInfo = existing;
                    return true;
                }
            }
            toolTipInfo = BetterListViewToolTipInfo.Empty;
            return false;
        }

        /// <summary>
        /// Copies the collection.
        /// </summary>
        public object Clone()
        {
            BetterListViewToolTipInfoCollection copy = new BetterListViewToolTipInfoCollection();
            copy.toolTips.AddRange(toolTips);
            return copy;
        }

        /// <summary>
        /// Enumerates the ToolTips in the order they were added.
        /// </summary>
        public IEnumerator<BetterListViewToolTipInfo> GetEnumerator()
        {
            return toolTips.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
