using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// A tooltip of an element part: where it shows, its text and how it looks. Empty colours
    /// fall back to <see cref="DefaultToolTipBackColor" /> and <see cref="DefaultToolTipForeColor" />.
    /// </summary>
    public struct BetterListViewToolTipInfo
    {
        public static readonly BetterListViewToolTipInfo Empty = new BetterListViewToolTipInfo();

        public static readonly Color DefaultToolTipBackColor = SystemColors.Info;

        public static readonly Color DefaultToolTipForeColor = SystemColors.InfoText;

        private readonly bool isSet;

        public BetterListViewToolTipInfo(BetterListViewToolTipLocation location, string text, bool showOnPartialTextVisibility)
            : this()
        {
            isSet = true;
            Location = location;
            Text = text;
            ShowOnPartialTextVisibility = showOnPartialTextVisibility;
        }

        public bool IsEmpty
        {
            get { return !isSet; }
        }

        public BetterListViewToolTipLocation Location { get; }

        public string Text { get; }

        /// <summary>True to show the tooltip only when the element's text is cut off.</summary>
        public bool ShowOnPartialTextVisibility { get; }

        /// <summary>Area of a <see cref="BetterListViewToolTipLocation.Client" /> tooltip, relative to the element.</summary>
        public Rectangle Bounds { get; set; }

        public Color ToolTipBackColor { get; set; }

        public Color ToolTipForeColor { get; set; }

        public ToolTipIcon ToolTipIcon { get; set; }

        public bool ToolTipIsBalloon { get; set; }

        public bool ToolTipOwnerDraw { get; set; }

        public bool ToolTipStripAmpersands { get; set; }

        public string ToolTipTitle { get; set; }
    }
}
