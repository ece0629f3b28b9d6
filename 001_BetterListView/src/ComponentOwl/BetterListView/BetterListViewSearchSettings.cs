using ComponentOwl.BetterListView.Collections;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// How items are searched by text: the mode, the options and the sub-items looked at (all of
    /// them when <see cref="SubItemIndices" /> is empty).
    /// </summary>
    public class BetterListViewSearchSettings
    {
        public BetterListViewSearchSettings(BetterListViewSearchMode mode, BetterListViewSearchOptions options, ReadOnlySet<int> subItemIndices)
        {
            Mode = mode;
            Options = options;
            SubItemIndices = subItemIndices;
        }

        public BetterListViewSearchMode Mode { get; }

        public BetterListViewSearchOptions Options { get; }

        public ReadOnlySet<int> SubItemIndices { get; }
    }
}
