using System.Collections.Generic;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// What to scroll into view: one element (Element), a set of items (Items) or an area (Area).
    /// </summary>
    internal sealed class BetterListViewScrollRequest
    {
        public BetterListViewScrollRequest(BetterListViewElementBase element)
        {
            Element = element;
        }

        public BetterListViewScrollRequest(ICollection<BetterListViewItem> items)
        {
            Items = items;
        }

        public BetterListViewScrollRequest(Rectangle area)
        {
            Area = area;
        }

        public BetterListViewElementBase Element { get; }

        public ICollection<BetterListViewItem> Items { get; }

        public Rectangle Area { get; }
    }
}
