using System;
using System.Drawing;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// What a refresh has to do: how much of the layout to redo, whether to position and draw,
    /// and the area to draw (empty for the whole client area).
    /// </summary>
    internal struct BetterListViewInvalidationInfo
    {
        private readonly BetterListViewInvalidationLevel level;
        private readonly BetterListViewInvalidationFlags flags;
        private readonly Rectangle region;

        public BetterListViewInvalidationInfo(BetterListViewInvalidationLevel level, BetterListViewInvalidationFlags flags, Rectangle region)
        {
            this.level = level;
            this.flags = flags;
            this.region = region;
        }

        public BetterListViewInvalidationLevel Level
        {
            get
            {
                return level;
            }
        }

        public BetterListViewInvalidationFlags Flags
        {
            get
            {
                return flags;
            }
        }

        public Rectangle Region
        {
            get
            {
                return region;
            }
        }
    }

    /// <summary>
    /// A call put off until the control can run it, with the earliest point of a refresh at
    /// which it may run.
    /// </summary>
    internal sealed class PostponedCall
    {
        public PostponedCall(Delegate method, object[] args, BetterListViewRedrawOptions options)
        {
            Method = method;
            Args = args;
            Options = options;
        }

        /// <summary>Method to call.</summary>
        public readonly Delegate Method;

        /// <summary>Arguments of the call.</summary>
        public readonly object[] Args;

        /// <summary>Point of a refresh from which the call may run.</summary>
        public readonly BetterListViewRedrawOptions Options;
    }

    /// <summary>
    /// A search match: the item, its highlight and whether it came after the result limit.
    /// </summary>
    internal sealed class SearchMatch
    {
        public SearchMatch(BetterListViewItem item, BetterListViewSearchHighlight highlight, bool limitReached)
        {
            Item = item;
            Highlight = highlight;
            LimitReached = limitReached;
        }

        /// <summary>The matching item.</summary>
        public readonly BetterListViewItem Item;

        /// <summary>The highlighted part of its text.</summary>
        public readonly BetterListViewSearchHighlight Highlight;

        /// <summary>The match came after the result limit, so it is only highlighted.</summary>
        public readonly bool LimitReached;
    }

    /// <summary>
    /// Identifies the tool tip shown: the element and the area it belongs to.
    /// </summary>
    internal struct ToolTipKey
    {
        /// <summary>No tool tip is shown.</summary>
        public static readonly ToolTipKey Default = new ToolTipKey();

        private readonly BetterListViewElementBase element;
        private readonly Rectangle bounds;

        public ToolTipKey(BetterListViewElementBase element, Rectangle bounds)
        {
            this.element = element;
            this.bounds = bounds;
        }

        /// <summary>Gets a value indicating whether the key stands for no tool tip.</summary>
        public bool IsEmpty
        {
            get
            {
                return element == null && bounds.IsEmpty;
            }
        }

        public static bool operator ==(ToolTipKey left, ToolTipKey right)
        {
            return ReferenceEquals(left.element, right.element) && left.bounds == right.bounds;
        }

        public static bool operator !=(ToolTipKey left, ToolTipKey right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is ToolTipKey && this == (ToolTipKey)obj;
        }

        public override int GetHashCode()
        {
            return (element != null ? element.GetHashCode() : 0) ^ bounds.GetHashCode();
        }
    }

    /// <summary>
    /// Overlay drawn over an item.
    /// </summary>
    internal enum ItemDrawContext
    {
        e
    }
}
