using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Base of the list control: update counting, the hosted scroll bars, the recorded
    /// invalidation, painting through a back buffer and auto-scroll while dragging.
    /// </summary>
    public abstract class BetterListViewBase : Control
    {
        /// <summary>Interval of the auto-scroll timer, in milliseconds.</summary>
        private const int AutoScrollInterval = 50;

        /// <summary>Width of the band along the content edges that scrolls in the Inside mode.</summary>
        private const int AutoScrollInsideMargin = 16;

        private readonly HScrollBar hScrollBar;
        private readonly VScrollBar vScrollBar;
        private bool hScrollBarVisible;
        private bool vScrollBarVisible;

        /// <summary>Holds the scroll properties that describe the hosted scroll bars.</summary>
        private readonly ScrollableControl scrollPropertiesHost;

        private readonly Timer autoScrollTimer;
        private BetterListViewAutoScrollMode autoScrollMode;

        private int updateCount;
        private BetterListViewInvalidationInfo invalidationInfo;
        private Graphics cachedGraphics;
        private Bitmap drawingBuffer;

        // Reached by name through reflection (ResetFontItems, ShouldSerializeFontItems).
        private Font fontItems;
        private bool cacheImages = true;

        protected BetterListViewBase()
        {
            // The whole client area comes from the back buffer, so the background is not erased.
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

            hScrollBar = new HScrollBar();
            hScrollBar.Visible = false;
            hScrollBar.Scroll += new ScrollEventHandler(HandleScrollBarScroll);
            hScrollBar.ValueChanged += new EventHandler(HandleScrollBarValueChanged);

            vScrollBar = new VScrollBar();
            vScrollBar.Visible = false;
            vScrollBar.Scroll += new ScrollEventHandler(HandleScrollBarScroll);
            vScrollBar.ValueChanged += new EventHandler(HandleScrollBarValueChanged);

            Controls.Add(hScrollBar);
            Controls.Add(vScrollBar);

            scrollPropertiesHost = new ScrollableControl();

            autoScrollTimer = new Timer();
            autoScrollTimer.Interval = AutoScrollInterval;
            autoScrollTimer.Tick += new EventHandler(HandleAutoScrollTick);

            AccessibilityInitialize();
        }

        /// <summary>
        /// Occurs when the properties of the horizontal scroll bar have changed.
        /// </summary>
        public event EventHandler<BetterListViewScrollPropertiesChangedEventArgs> HScrollPropertiesChanged;

        /// <summary>
        /// Occurs when the properties of the vertical scroll bar have changed.
        /// </summary>
        public event EventHandler<BetterListViewScrollPropertiesChangedEventArgs> VScrollPropertiesChanged;

        #region Overridable members

        /// <summary>
        /// Gets or sets a value indicating whether item images are cached.
        /// </summary>
        [Category("Performance")]
        [DefaultValue(true)]
        public virtual bool CacheImages
        {
            get
            {
                return cacheImages;
            }

            set
            {
                cacheImages = value;
            }
        }

        /// <summary>
        /// Gets or sets the font of item texts; the control font is used while none is set.
        /// </summary>
        public virtual Font FontItems
        {
            get
            {
                return fontItems ?? Font;
            }

            set
            {
                if (ReferenceEquals(fontItems, value))
                {
                    return;
                }

                fontItems = value;
                OnFontChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the accessibility properties of the control; called once by the constructor.
        /// </summary>
        protected virtual void AccessibilityInitialize()
        {
        }

        /// <summary>
        /// Draws the control content; the graphics draws into the back buffer.
        /// </summary>
        /// <param name="graphics">Graphics of the back buffer.</param>
        protected virtual void DrawingRedrawCore(Graphics graphics)
        {
        }

        /// <summary>
        /// Gets the area of the content when the scroll bars of the exceeded directions are shown.
        /// </summary>
        protected abstract Rectangle GetContentBounds(bool widthExceeded, bool heightExceeded);

        internal abstract void OnCollectionChanged(BetterListViewElementCollectionBase collection, BetterListViewElementCollectionChangeInfo changeInfo);

        internal abstract void OnElementPropertyChanged(BetterListViewElementCollectionBase collection, ElementPropertyKind elementPropertyType, BetterListViewElementBase element, object oldValue, EventArgs eventArgs);

        /// <summary>
        /// A layout property changed: the layout is set up again (Setup) or the elements are
        /// measured again, and the view is refreshed.
        /// </summary>
        internal virtual void OnLayoutPropertyChanged(BetterListViewLayoutBase layout, LayoutPropertyKind layoutPropertyType)
        {
            Invalidate(layoutPropertyType == LayoutPropertyKind.Setup ? BetterListViewInvalidationLevel.Setup : BetterListViewInvalidationLevel.MeasureElements, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
            RefreshView();
        }

        protected virtual void OnScrollBarScroll(object sender, ScrollEventArgs e)
        {
        }

        protected virtual void OnScrollBarValueChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Ends a refresh: the recorded level and region have been handled, so the level drops to
        /// None and the region is cleared. Flags that were not handled stay for a later pass.
        /// </summary>
        internal virtual void RefreshView()
        {
            invalidationInfo = new BetterListViewInvalidationInfo(BetterListViewInvalidationLevel.None, invalidationInfo.Flags, Rectangle.Empty);
        }

        #endregion

        #region Update counting

        /// <summary>
        /// Gets a value indicating whether an update is in progress (BeginUpdate without the
        /// matching EndUpdate). Refreshes are held back meanwhile.
        /// </summary>
        [Browsable(false)]
        public bool IsUpdating
        {
            get
            {
                return updateCount > 0;
            }
        }

        /// <summary>
        /// Holds back layout and painting until the matching EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            updateCount++;
        }

        /// <summary>
        /// Ends an update; the view is refreshed when the last update ends.
        /// </summary>
        public void EndUpdate()
        {
            EndUpdate(false);
        }

        /// <summary>
        /// Ends an update.
        /// </summary>
        /// <param name="suppressRefresh">true to leave the refresh to the caller.</param>
        public void EndUpdate(bool suppressRefresh)
        {
            if (updateCount > 0)
            {
                updateCount--;
            }

            if (updateCount == 0 && !suppressRefresh)
            {
                RefreshView();
            }
        }

        #endregion

        #region Invalidation

        /// <summary>
        /// Gets or sets the recorded invalidation: what the next refresh has to lay out and draw.
        /// </summary>
        internal BetterListViewInvalidationInfo InvalidationInfo
        {
            get
            {
                return invalidationInfo;
            }

            set
            {
                invalidationInfo = value;
            }
        }

        /// <summary>
        /// Records an invalidation for the next refresh. The highest level is kept, the flags are
        /// combined and the regions to draw are joined; an empty region stands for the whole
        /// client area.
        /// </summary>
        /// <param name="level">How much of the layout has to be redone.</param>
        /// <param name="flags">Whether items are to be positioned and the view drawn.</param>
        /// <param name="region">Area to draw, in client coordinates; empty for all of it.</param>
        internal void Invalidate(BetterListViewInvalidationLevel level, BetterListViewInvalidationFlags flags, Rectangle region = default(Rectangle))
        {
            BetterListViewInvalidationInfo info = invalidationInfo;
            BetterListViewInvalidationLevel newLevel = level > info.Level ? level : info.Level;
            Rectangle newRegion = info.Region;

            if ((flags & BetterListViewInvalidationFlags.Draw) == BetterListViewInvalidationFlags.Draw)
            {
                if ((info.Flags & BetterListViewInvalidationFlags.Draw) != BetterListViewInvalidationFlags.Draw)
                {
                    newRegion = region;
                }
                else if (info.Region.IsEmpty || region.IsEmpty)
                {
                    newRegion = Rectangle.Empty;
                }
                else
                {
                    newRegion = Rectangle.Union(info.Region, region);
                }
            }

            invalidationInfo = new BetterListViewInvalidationInfo(newLevel, info.Flags | flags, newRegion);
        }

        #endregion

        #region Geometry

        /// <summary>
        /// Gets the client area the control draws in.
        /// </summary>
        internal Rectangle ClientRectangleInner
        {
            get
            {
                return ClientRectangle;
            }
        }

        /// <summary>
        /// Gets the size of the client area the control draws in.
        /// </summary>
        internal Size ClientSizeInner
        {
            get
            {
                return ClientRectangleInner.Size;
            }
        }

        /// <summary>
        /// Gets the area of the content: the inner client area without the column headers and
        /// the shown scroll bars.
        /// </summary>
        internal Rectangle BoundsContent
        {
            get
            {
                return GetContentBounds(HScrollBarVisible, VScrollBarVisible);
            }
        }

        /// <summary>
        /// Gets the graphics used for measuring; it exists while the control has a handle.
        /// </summary>
        internal Graphics CachedGraphics
        {
            get
            {
                return cachedGraphics;
            }
        }

        #endregion

        #region Scroll bars

        internal HScrollBar HScrollBar
        {
            get
            {
                return hScrollBar;
            }
        }

        internal VScrollBar VScrollBar
        {
            get
            {
                return vScrollBar;
            }
        }

        internal bool HScrollBarVisible
        {
            get
            {
                return hScrollBarVisible;
            }

            set
            {
                hScrollBarVisible = value;
                hScrollBar.Visible = value;
            }
        }

        internal bool VScrollBarVisible
        {
            get
            {
                return vScrollBarVisible;
            }

            set
            {
                vScrollBarVisible = value;
                vScrollBar.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the horizontal scroll bar; 0 while the bar is hidden.
        /// </summary>
        internal int ScrollPositionHorizontal
        {
            get
            {
                return hScrollBarVisible ? hScrollBar.Value : 0;
            }

            set
            {
                hScrollBar.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the position of the vertical scroll bar; 0 while the bar is hidden.
        /// </summary>
        internal int ScrollPositionVertical
        {
            get
            {
                return vScrollBarVisible ? vScrollBar.Value : 0;
            }

            set
            {
                vScrollBar.Value = value;
            }
        }

        internal Point ScrollPosition
        {
            get
            {
                return new Point(ScrollPositionHorizontal, ScrollPositionVertical);
            }
        }

        /// <summary>
        /// Gets the properties of the horizontal scroll bar.
        /// </summary>
        internal HScrollProperties HScrollProperties
        {
            get
            {
                HScrollProperties properties = scrollPropertiesHost.HorizontalScroll;
                CopyScrollProperties(hScrollBar, properties);
                return properties;
            }
        }

        /// <summary>
        /// Gets the properties of the vertical scroll bar.
        /// </summary>
        internal VScrollProperties VScrollProperties
        {
            get
            {
                VScrollProperties properties = scrollPropertiesHost.VerticalScroll;
                CopyScrollProperties(vScrollBar, properties);
                return properties;
            }
        }

        protected virtual void OnHScrollPropertiesChanged(BetterListViewScrollPropertiesChangedEventArgs eventArgs)
        {
            EventHandler<BetterListViewScrollPropertiesChangedEventArgs> handler = HScrollPropertiesChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        protected virtual void OnVScrollPropertiesChanged(BetterListViewScrollPropertiesChangedEventArgs eventArgs)
        {
            EventHandler<BetterListViewScrollPropertiesChangedEventArgs> handler = VScrollPropertiesChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        private static void CopyScrollProperties(ScrollBar scrollBar, ScrollProperties properties)
        {
            // The range is set before the value, so the value is always within it.
            properties.Minimum = scrollBar.Minimum;
            properties.Maximum = scrollBar.Maximum;
            properties.LargeChange = scrollBar.LargeChange;
            properties.SmallChange = scrollBar.SmallChange;
            properties.Value = scrollBar.Value;
        }

        private void HandleScrollBarScroll(object sender, ScrollEventArgs e)
        {
            OnScrollBarScroll(sender, e);
        }

        private void HandleScrollBarValueChanged(object sender, EventArgs e)
        {
            OnScrollBarValueChanged(sender, e);
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Has the recorded region (all of the client area when it is empty) painted again.
        /// </summary>
        internal void DrawingRedraw()
        {
            Rectangle region = invalidationInfo.Region;
            if (region.IsEmpty)
            {
                Invalidate();
            }
            else
            {
                Invalidate(region);
            }
        }

        /// <summary>
        /// Paints through the back buffer: the area to paint is drawn into the buffer and the
        /// buffer is copied to the screen. While an update is in progress the buffer is only
        /// copied, so the last complete picture stays on screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!IsUpdating && cachedGraphics != null)
            {
                // A pending re-layout is done first, so the picture matches the current state.
                if (invalidationInfo.Level != BetterListViewInvalidationLevel.None || (invalidationInfo.Flags & BetterListViewInvalidationFlags.Draw) == BetterListViewInvalidationFlags.Draw)
                {
                    RefreshView();
                }

                DrawBuffer(e.ClipRectangle);
            }

            if (drawingBuffer != null)
            {
                e.Graphics.DrawImage(drawingBuffer, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(BackColor))
                {
                    e.Graphics.FillRectangle(brush, e.ClipRectangle);
                }
            }

            base.OnPaint(e);
        }

        private void DrawBuffer(Rectangle area)
        {
            Size size = ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            if (drawingBuffer == null || drawingBuffer.Size != size)
            {
                if (drawingBuffer != null)
                {
                    drawingBuffer.Dispose();
                }

                // A new buffer has nothing in it yet, so all of it is drawn.
                drawingBuffer = new Bitmap(size.Width, size.Height);
                area = ClientRectangle;
            }

            // DrawingRedrawCore draws the recorded region, which is the painted area meanwhile.
            Rectangle recordedRegion = invalidationInfo.Region;
            invalidationInfo = new BetterListViewInvalidationInfo(invalidationInfo.Level, invalidationInfo.Flags, area);

            try
            {
                using (Graphics graphics = Graphics.FromImage(drawingBuffer))
                {
                    graphics.SetClip(area);
                    graphics.Clear(BackColor);
                    graphics.ResetClip();

                    DrawingRedrawCore(graphics);
                }
            }
            finally
            {
                invalidationInfo = new BetterListViewInvalidationInfo(invalidationInfo.Level, invalidationInfo.Flags, recordedRegion);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            cachedGraphics = CreateGraphics();

            // Nothing could be measured without a handle, so the whole layout is set up now.
            Invalidate(BetterListViewInvalidationLevel.Setup, BetterListViewInvalidationFlags.Position | BetterListViewInvalidationFlags.Draw);
            RefreshView();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            AutoScrollStop();
            ReleaseGraphics();

            base.OnHandleDestroyed(e);
        }

        private void ReleaseGraphics()
        {
            if (cachedGraphics != null)
            {
                cachedGraphics.Dispose();
                cachedGraphics = null;
            }

            if (drawingBuffer != null)
            {
                drawingBuffer.Dispose();
                drawingBuffer = null;
            }
        }

        #endregion

        #region Auto-scroll

        /// <summary>
        /// Gets a value indicating whether auto-scroll is running.
        /// </summary>
        internal bool AutoScrollEnabled
        {
            get
            {
                return autoScrollTimer.Enabled;
            }
        }

        /// <summary>
        /// Starts scrolling the content on a timer while a mouse button is held: Outside scrolls
        /// while the pointer is beyond the content area, Horizontal does so only sideways, and
        /// Inside scrolls while the pointer is near the edges of the content area.
        /// </summary>
        internal void AutoScrollStart(BetterListViewAutoScrollMode mode)
        {
            autoScrollMode = mode;
            autoScrollTimer.Start();
        }

        /// <summary>
        /// Stops auto-scroll.
        /// </summary>
        internal void AutoScrollStop()
        {
            autoScrollTimer.Stop();
        }

        private void HandleAutoScrollTick(object sender, EventArgs e)
        {
            // Auto-scroll belongs to a drag, which ends when the buttons are released.
            if (Control.MouseButtons == MouseButtons.None || IsDisposed)
            {
                AutoScrollStop();
                return;
            }

            Point location = PointToClient(Control.MousePosition);
            Rectangle bounds = BoundsContent;
            int directionX = 0;
            int directionY = 0;

            switch (autoScrollMode)
            {
                case BetterListViewAutoScrollMode.Horizontal:
                    directionX = location.X < bounds.Left ? -1 : (location.X >= bounds.Right ? 1 : 0);
                    break;

                case BetterListViewAutoScrollMode.Outside:
                    directionX = location.X < bounds.Left ? -1 : (location.X >= bounds.Right ? 1 : 0);
                    directionY = location.Y < bounds.Top ? -1 : (location.Y >= bounds.Bottom ? 1 : 0);
                    break;

                case BetterListViewAutoScrollMode.Inside:
                    if (bounds.Contains(location))
                    {
                        directionX = location.X < bounds.Left + AutoScrollInsideMargin ? -1 : (location.X >= bounds.Right - AutoScrollInsideMargin ? 1 : 0);
                        directionY = location.Y < bounds.Top + AutoScrollInsideMargin ? -1 : (location.Y >= bounds.Bottom - AutoScrollInsideMargin ? 1 : 0);
                    }
                    break;
            }

            if (directionX != 0 && hScrollBarVisible)
            {
                ScrollPositionHorizontal = GetScrolledValue(hScrollBar, directionX);
            }

            if (directionY != 0 && vScrollBarVisible)
            {
                ScrollPositionVertical = GetScrolledValue(vScrollBar, directionY);
            }
        }

        private static int GetScrolledValue(ScrollBar scrollBar, int direction)
        {
            // One small step, kept within the reachable range of the bar.
            int value = scrollBar.Value + direction * scrollBar.SmallChange;
            return Math.Min(Math.Max(value, scrollBar.Minimum), Math.Max(scrollBar.Minimum, scrollBar.Maximum - scrollBar.LargeChange + 1));
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                autoScrollTimer.Dispose();
                scrollPropertiesHost.Dispose();
                ReleaseGraphics();
            }

            base.Dispose(disposing);
        }
    }
}
