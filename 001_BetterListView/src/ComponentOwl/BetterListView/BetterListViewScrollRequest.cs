using System.Collections.Generic;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// What to scroll into view: one element (a), a set of items (b) or an area (c).
    /// </summary>
    internal sealed class BetterListViewScrollRequest
    {
        public BetterListViewScrollRequest(BetterListViewElementBase element)
        {
            a = element;
        }

        public BetterListViewScrollRequest(ICollection<BetterListViewItem> items)
        {
            b = items;
        }

        public BetterListViewScrollRequest(Rectangle area)
        {
            c = area;
        }

        public BetterListViewElementBase a { get; }

        public ICollection<BetterListViewItem> b { get; }

        public Rectangle c { get; }
    }
}
