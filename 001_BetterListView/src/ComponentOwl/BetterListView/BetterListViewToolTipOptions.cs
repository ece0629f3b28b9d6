namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Timing and effects of the control's tooltips, as on <see cref="System.Windows.Forms.ToolTip" />.
    /// </summary>
    public class BetterListViewToolTipOptions
    {
        /// <summary>The values of a new <see cref="System.Windows.Forms.ToolTip" />.</summary>
        public static readonly BetterListViewToolTipOptions Default = new BetterListViewToolTipOptions();

        public int AutomaticDelay { get; set; } = 500;

        public int AutoPopDelay { get; set; } = 5000;

        public int InitialDelay { get; set; } = 500;

        public int ReshowDelay { get; set; } = 100;

        public bool ShowAlways { get; set; }

        public bool UseAnimation { get; set; } = true;

        public bool UseFading { get; set; } = true;
    }
}
