namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// The part of a sub-item's text that matched a search.
    /// </summary>
    public struct BetterListViewSearchHighlight
    {
        public static readonly BetterListViewSearchHighlight Empty = new BetterListViewSearchHighlight();

        public BetterListViewSearchHighlight(int subItemIndex, int index, int length)
        {
            SubItemIndex = subItemIndex;
            Index = index;
            Length = length;
        }

        public int SubItemIndex { get; }

        /// <summary>Start of the match in the text.</summary>
        public int Index { get; }

        /// <summary>Length of the match; zero for no match.</summary>
        public int Length { get; }

        public bool IsEmpty
        {
            get { return Length == 0; }
        }
    }
}
