using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Default painting of the control's parts, each where its bounds say, with what Windows
    /// Forms offers (plain fills, ControlPaint, TextRenderer and the check box and header
    /// renderers where visual styles are supported).
    /// </summary>
    internal static class ListViewPainter
    {
        private const TextFormatFlags TextFlags = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter;
        private const int HotAlpha = 48;

        /// <summary>
        /// Whether the system theme changed so that everything must be measured again; the plain
        /// painting does not depend on it.
        /// </summary>
        public static bool IsThemeChanged()
        {
            return false;
        }

        /// <summary>
        /// Fills the content background, shades the sorted column and draws the background image
        /// with its layout, alignment and opacity.
        /// </summary>
        public static void DrawBackground(BetterListViewDrawBackgroundEventArgs eventArgs, Image image, ContentAlignment imageAlignment, ImageLayout imageLayout, byte imageOpacity, Color backColor, Color sortedColumnColor, bool enabled)
        {
            Graphics graphics = eventArgs.Graphics;
            Rectangle bounds = eventArgs.Bounds;
            using (SolidBrush brush = new SolidBrush(enabled ? backColor : SystemColors.Control))
            {
                graphics.FillRectangle(brush, bounds);
            }
            if (eventArgs.DrawSortedColumn && eventArgs.SortedColumnBounds != null && !sortedColumnColor.IsEmpty)
            {
                Rectangle column = eventArgs.SortedColumnBounds.BoundsOuter;
                Rectangle shade = Rectangle.Intersect(new Rectangle(column.Left, bounds.Top, column.Width, bounds.Height), bounds);
                if (shade.Width > 0 && shade.Height > 0)
                {
                    using (SolidBrush brush = new SolidBrush(sortedColumnColor))
                    {
                        graphics.FillRectangle(brush, shade);
                    }
                }
            }
            if (image == null || imageOpacity == 0 || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            using (ImageAttributes attributes = new ImageAttributes())
            {
                if (imageOpacity != byte.MaxValue)
                {
                    ColorMatrix matrix = new ColorMatrix();
                    matrix.Matrix33 = imageOpacity / 255f;
                    attributes.SetColorMatrix(matrix);
                }
                Region clip = graphics.Clip;
                graphics.IntersectClip(bounds);
                switch (imageLayout)
                {
                    case ImageLayout.Tile:
                        for (int y = bounds.Top; y < bounds.Bottom; y += image.Height)
                        {
                            for (int x = bounds.Left; x < bounds.Right; x += image.Width)
                            {
                                DrawImage(graphics, image, new Rectangle(x, y, image.Width, image.Height), attributes);
                            }
                        }
                        break;
                    case ImageLayout.Stretch:
                        DrawImage(graphics, image, bounds, attributes);
                        break;
                    case ImageLayout.Zoom:
                        double scale = Math.Min((double)bounds.Width / image.Width, (double)bounds.Height / image.Height);
                        Size zoomed = new Size(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                        DrawImage(graphics, image, new Rectangle(bounds.Left + (bounds.Width - zoomed.Width) / 2, bounds.Top + (bounds.Height - zoomed.Height) / 2, zoomed.Width, zoomed.Height), attributes);
                        break;
                    case ImageLayout.Center:
                        DrawImage(graphics, image, Align(bounds, image.Size, ContentAlignment.MiddleCenter), attributes);
                        break;
                    default:
                        DrawImage(graphics, image, Align(bounds, image.Size, imageAlignment), attributes);
                        break;
                }
                graphics.Clip = clip;
            }
        }

        /// <summary>
        /// Draws a column header's background: normal, hot or pressed.
        /// </summary>
        public static void DrawColumnHeaderBackground(Graphics graphics, Rectangle bounds, ColumnHeaderImage headerImage)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            bool hot = headerImage == ColumnHeaderImage.FirstHot || headerImage == ColumnHeaderImage.MiddleHot || headerImage == ColumnHeaderImage.LastHot;
            bool pressed = headerImage == ColumnHeaderImage.FirstPressed || headerImage == ColumnHeaderImage.MiddlePressed || headerImage == ColumnHeaderImage.LastPressed;
            if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsSupported)
            {
                VisualStyleElement element = pressed ? VisualStyleElement.Header.Item.Pressed : (hot ? VisualStyleElement.Header.Item.Hot : VisualStyleElement.Header.Item.Normal);
                if (VisualStyleRenderer.IsElementDefined(element))
                {
                    new VisualStyleRenderer(element).DrawBackground(graphics, bounds);
                    return;
                }
            }
            ControlPaint.DrawButton(graphics, bounds, pressed ? ButtonState.Pushed : ButtonState.Normal);
            if (hot && bounds.Width > 4 && bounds.Height > 4)
            {
                graphics.FillRectangle(SystemBrushes.ControlLightLight, Rectangle.Inflate(bounds, -2, -2));
            }
        }

        /// <summary>
        /// Draws a column header's image, text and sort glyph.
        /// </summary>
        public static void DrawColumnHeader(BetterListViewDrawColumnHeaderEventArgs eventArgs, ImageList imageList, BetterListViewSortOrder sortOrder, bool enabled, int maximumTextLines)
        {
            DrawColumnHeaderContent(eventArgs.Graphics, eventArgs.ColumnHeader, eventArgs.ColumnHeaderBounds, imageList, sortOrder, enabled);
        }

        /// <summary>
        /// Paints a column header into a bitmap of its size, as dragged while columns are
        /// reordered.
        /// </summary>
        public static Bitmap CreateColumnHeaderImage(ImageList imageList, BetterListViewColumnHeader columnHeader, BetterListViewColumnHeaderBounds bounds, BetterListViewSortOrder sortOrder, int maximumTextLines, int columnCount)
        {
            Rectangle outer = bounds.BoundsOuter;
            Bitmap bitmap = new Bitmap(Math.Max(outer.Width, 1), Math.Max(outer.Height, 1));
            BetterListViewColumnHeaderBounds local = (BetterListViewColumnHeaderBounds)bounds.Clone();
            local.Offset(new Point(-outer.Left, -outer.Top));
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                DrawColumnHeaderBackground(graphics, new Rectangle(Point.Empty, bitmap.Size), ColumnHeaderImage.MiddleNormal);
                DrawColumnHeaderContent(graphics, columnHeader, local, imageList, sortOrder, true);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws the drag-selection rectangle: a translucent fill within a border.
        /// </summary>
        public static void DrawDragSelection(Graphics graphics, Rectangle bounds)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(HotAlpha, SystemColors.Highlight)))
            {
                graphics.FillRectangle(brush, bounds);
            }
            using (Pen pen = new Pen(SystemColors.Highlight))
            {
                graphics.DrawRectangle(pen, bounds.Left, bounds.Top, bounds.Width - 1, bounds.Height - 1);
            }
        }

        /// <summary>
        /// Draws a group header: its background by state, a line under it, the expand button,
        /// the image and the text.
        /// </summary>
        public static void DrawGroup(BetterListViewDrawGroupEventArgs eventArgs, ImageList imageList, TextAlignmentHorizontal textAlignment, TextAlignmentHorizontal imageAlignment, GroupBackgroundStyle backgroundStyle, GroupExpandButtonImage expandButtonImage, Color backColor, bool enabled)
        {
            Graphics graphics = eventArgs.Graphics;
            BetterListViewGroup group = eventArgs.Group;
            BetterListViewGroupBounds bounds = eventArgs.GroupBounds;
            Rectangle header = bounds.BoundsSelection;
            if (header.Width <= 0 || header.Height <= 0)
            {
                return;
            }
            bool selected = backgroundStyle >= GroupBackgroundStyle.CollapsedSelectedDisabled && backgroundStyle <= GroupBackgroundStyle.CollapsedSelectedHot || backgroundStyle >= GroupBackgroundStyle.ExpandedSelectedDisabled && backgroundStyle <= GroupBackgroundStyle.ExpandedSelectedHotFocused;
            bool selectedActive = backgroundStyle == GroupBackgroundStyle.CollapsedSelected || backgroundStyle == GroupBackgroundStyle.CollapsedSelectedHot || backgroundStyle >= GroupBackgroundStyle.ExpandedSelected && backgroundStyle <= GroupBackgroundStyle.ExpandedSelectedHotFocused;
            bool hot = backgroundStyle == GroupBackgroundStyle.CollapsedHot || backgroundStyle == GroupBackgroundStyle.CollapsedHotFocused || backgroundStyle == GroupBackgroundStyle.CollapsedSelectedHotDisabled || backgroundStyle == GroupBackgroundStyle.CollapsedSelectedHot || backgroundStyle == GroupBackgroundStyle.ExpandedHot || backgroundStyle == GroupBackgroundStyle.ExpandedHotFocused || backgroundStyle == GroupBackgroundStyle.ExpandedSelectedHotDisabled || backgroundStyle == GroupBackgroundStyle.ExpandedSelectedHot || backgroundStyle == GroupBackgroundStyle.ExpandedSelectedHotFocused;
            bool focused = backgroundStyle == GroupBackgroundStyle.Focused || backgroundStyle == GroupBackgroundStyle.CollapsedHotFocused || backgroundStyle == GroupBackgroundStyle.ExpandedHotFocused || backgroundStyle == GroupBackgroundStyle.ExpandedSelectedFocused || backgroundStyle == GroupBackgroundStyle.ExpandedSelectedHotFocused;
            if (selected)
            {
                graphics.FillRectangle(selectedActive ? SystemBrushes.Highlight : SystemBrushes.Control, header);
            }
            else if (hot)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(HotAlpha, SystemColors.Highlight)))
                {
                    graphics.FillRectangle(brush, header);
                }
            }
            Color textColor = !enabled ? SystemColors.GrayText : (selectedActive ? SystemColors.HighlightText : group.ForeColor);
            using (Pen pen = new Pen(selectedActive ? SystemColors.HighlightText : SystemColors.ControlDark))
            {
                graphics.DrawLine(pen, bounds.BoundsInner.Left, header.Bottom - 1, bounds.BoundsInner.Right - 1, header.Bottom - 1);
            }
            if (!bounds.BoundsExpandButton.IsEmpty && expandButtonImage != GroupExpandButtonImage.None)
            {
                bool collapsed = expandButtonImage <= GroupExpandButtonImage.CollapsedPressed || expandButtonImage >= GroupExpandButtonImage.CollapsedNormalSelected;
                bool buttonHot = expandButtonImage == GroupExpandButtonImage.CollapsedHot || expandButtonImage == GroupExpandButtonImage.ExpandedHot || expandButtonImage == GroupExpandButtonImage.CollapsedHotSelected;
                bool buttonPressed = expandButtonImage == GroupExpandButtonImage.CollapsedPressed || expandButtonImage == GroupExpandButtonImage.ExpandedPressed || expandButtonImage == GroupExpandButtonImage.CollapsedPressedSelected;
                DrawExpandButton(graphics, bounds.BoundsExpandButton, collapsed, buttonHot || buttonPressed, enabled);
            }
            Image image = BetterListViewImageUtil.GetElementImage(group, imageList);
            if (image != null && !bounds.BoundsImage.Size.IsEmpty)
            {
                DrawElementImage(graphics, image, bounds.BoundsImage, enabled);
            }
            if (bounds.BoundsText.Width > 0)
            {
                TextRenderer.DrawText(graphics, group.Header, group.Font, bounds.BoundsText, textColor, TextFlags | TextFormatFlags.SingleLine);
            }
            if (focused)
            {
                ControlPaint.DrawFocusRectangle(graphics, header);
            }
        }

        /// <summary>
        /// Fills the area of a group with its back color, if it has one.
        /// </summary>
        public static void DrawGroupBackground(Graphics graphics, BetterListViewGroup group, BetterListViewGroupBounds bounds)
        {
            Color backColor = group.BackColor;
            if (backColor.IsEmpty || backColor.A == 0 || bounds.BoundsSpacing.Width <= 0 || bounds.BoundsSpacing.Height <= 0)
            {
                return;
            }
            using (SolidBrush brush = new SolidBrush(backColor))
            {
                graphics.FillRectangle(brush, bounds.BoundsSpacing);
            }
        }

        /// <summary>
        /// Fills the item's row (and the cells of sub-items with their own back colors).
        /// </summary>
        public static void DrawItemBackground(Graphics graphics, BetterListViewItem item, BetterListViewItemBounds bounds, int columnCount)
        {
            FillIfColored(graphics, item.BackColor, bounds.BoundsOuterExtended);
            int count = Math.Min(Math.Min(columnCount, bounds.SubItemBounds.Count), item.SubItems.Count);
            for (int index = 1; index < count; index++)
            {
                FillIfColored(graphics, item.SubItems[index].BackColor, bounds.SubItemBounds[index].BoundsCell);
            }
        }

        /// <summary>
        /// Fills the item's selection area for its state and draws the focus rectangle.
        /// </summary>
        public static void DrawItemSelection(Graphics graphics, BetterListViewItemBounds bounds, ItemDrawState drawState, Color backColor, ItemDrawFlags flags, int focusedColumn)
        {
            Rectangle selection = bounds.BoundsSelection;
            if (selection.Width <= 0 || selection.Height <= 0)
            {
                return;
            }
            switch (drawState)
            {
                case ItemDrawState.Selected:
                case ItemDrawState.SelectedFocused:
                case ItemDrawState.SelectedHot:
                case ItemDrawState.SelectedHotFocused:
                    graphics.FillRectangle(SystemBrushes.Highlight, selection);
                    break;
                case ItemDrawState.SelectedDisabled:
                case ItemDrawState.SelectedInactive:
                case ItemDrawState.SelectedHotInactive:
                    graphics.FillRectangle(SystemBrushes.Control, selection);
                    break;
                case ItemDrawState.Hot:
                case ItemDrawState.HotFocused:
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(HotAlpha, SystemColors.Highlight)))
                    {
                        graphics.FillRectangle(brush, selection);
                    }
                    break;
            }
            bool focused = drawState == ItemDrawState.Focused || drawState == ItemDrawState.HotFocused || drawState == ItemDrawState.SelectedFocused || drawState == ItemDrawState.SelectedHotFocused;
            if (focused && (flags & ItemDrawFlags.FocusRectangle) == ItemDrawFlags.FocusRectangle)
            {
                // A focused sub-item past the first gets the focus rectangle around its cell.
                Rectangle focus = focusedColumn > 0 && focusedColumn < bounds.SubItemBounds.Count ? bounds.SubItemBounds[focusedColumn].BoundsCell : selection;
                if (drawState == ItemDrawState.SelectedFocused || drawState == ItemDrawState.SelectedHotFocused)
                {
                    ControlPaint.DrawFocusRectangle(graphics, focus, SystemColors.HighlightText, SystemColors.Highlight);
                }
                else
                {
                    ControlPaint.DrawFocusRectangle(graphics, focus);
                }
            }
        }

        /// <summary>
        /// Draws an item: its expand button and, for each shown sub-item, the check box, the
        /// image and the text.
        /// </summary>
        public static void DrawItem(BetterListViewDrawItemEventArgs eventArgs, ImageList imageList, ButtonBorderStyle imageBorderType, int imageBorderThickness, Color imageBorderColor, Color searchHighlightColor, Color searchHighlightBorderColor, Color searchHighlightTextColor, TextAlignmentHorizontal textAlignmentHorizontal, VerticalAlignment textAlignmentVertical, ItemDrawState drawState, ItemDrawContext drawContext, CheckBoxState[] checkBoxStates, int subItemCount, bool enabled, bool fullRowSelect, int labelEditSubItemIndex, bool cacheImages)
        {
            Graphics graphics = eventArgs.Graphics;
            BetterListViewItem item = eventArgs.Item;
            BetterListViewItemBounds bounds = eventArgs.ItemBounds;
            bool selectedActive = eventArgs.DrawSelection && (drawState == ItemDrawState.Selected || drawState == ItemDrawState.SelectedFocused || drawState == ItemDrawState.SelectedHot || drawState == ItemDrawState.SelectedHotFocused);
            if (!bounds.BoundsExpandButton.IsEmpty)
            {
                DrawExpandButton(graphics, bounds.BoundsExpandButton, !item.IsExpanded, false, enabled);
            }
            int count = Math.Min(Math.Min(subItemCount, bounds.SubItemBounds.Count), item.SubItems.Count);
            for (int index = 0; index < count; index++)
            {
                BetterListViewSubItem subItem = item.SubItems[index];
                BetterListViewSubItemBounds subItemBounds = bounds.SubItemBounds[index];
                if (!subItemBounds.BoundsCheckBox.IsEmpty && checkBoxStates != null && index < checkBoxStates.Length)
                {
                    DrawCheckBox(graphics, subItemBounds.BoundsCheckBox, enabled ? checkBoxStates[index] : ToDisabled(checkBoxStates[index]));
                }
                Image image = BetterListViewImageUtil.GetElementImage(subItem, imageList);
                if (image != null && !subItemBounds.BoundsImage.Size.IsEmpty)
                {
                    DrawElementImage(graphics, image, subItemBounds.BoundsImage, enabled);
                }
                if (imageBorderType != ButtonBorderStyle.None && !subItemBounds.BoundsImageFrame.IsEmpty)
                {
                    ControlPaint.DrawBorder(graphics, subItemBounds.BoundsImageFrame, imageBorderColor, imageBorderType);
                }
                if (index == labelEditSubItemIndex || subItemBounds.BoundsText.Width <= 0)
                {
                    continue;
                }
                Color textColor;
                if (!enabled)
                {
                    textColor = SystemColors.GrayText;
                }
                else if (selectedActive && (index == 0 || fullRowSelect) && bounds.BoundsSelection.IntersectsWith(subItemBounds.BoundsText))
                {
                    textColor = SystemColors.HighlightText;
                }
                else
                {
                    textColor = subItem.ForeColor;
                }
                TextAlignmentHorizontal alignment = subItem.AlignHorizontal == TextAlignmentHorizontal.Default ? textAlignmentHorizontal : subItem.AlignHorizontal;
                TextFormatFlags flags = TextFlags;
                flags |= subItemBounds.BoundsText.Height >= 2 * subItem.Font.Height ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
                if (alignment == TextAlignmentHorizontal.Center)
                {
                    flags |= TextFormatFlags.HorizontalCenter;
                }
                TextRenderer.DrawText(graphics, subItem.Text, subItem.Font, subItemBounds.BoundsText, textColor, flags);
            }
        }

        /// <summary>
        /// Draws the vertical grid lines at the right edges of the shown columns.
        /// </summary>
        public static void DrawColumnGridLines(Graphics graphics, BetterListViewGridLines gridLines, ReadOnlyCollection<BetterListViewColumnHeader> columns, VisibleRange columnRange, ReadOnlyCollection<BetterListViewItem> items, VisibleRange itemRange, Rectangle contentBounds, Point origin, Color color)
        {
            if (gridLines == BetterListViewGridLines.None || columnRange.IsEmpty)
            {
                return;
            }
            using (Pen pen = new Pen(color.IsEmpty ? SystemColors.ControlLight : color))
            {
                for (int index = columnRange.First; index <= columnRange.Last; index++)
                {
                    Rectangle column = ((IBetterListViewLayoutElementDisplayable)columns[index]).LayoutBounds.BoundsOuter;
                    int x = column.Right - 1 + origin.X;
                    if (x >= contentBounds.Left && x < contentBounds.Right)
                    {
                        graphics.DrawLine(pen, x, contentBounds.Top, x, contentBounds.Bottom - 1);
                    }
                }
            }
        }

        private static void DrawColumnHeaderContent(Graphics graphics, BetterListViewColumnHeader columnHeader, BetterListViewColumnHeaderBounds bounds, ImageList imageList, BetterListViewSortOrder sortOrder, bool enabled)
        {
            Image image = BetterListViewImageUtil.GetElementImage(columnHeader, imageList);
            if (image != null && !bounds.BoundsImage.Size.IsEmpty)
            {
                DrawElementImage(graphics, image, bounds.BoundsImage, enabled);
            }
            if (bounds.BoundsText.Width > 0)
            {
                TextRenderer.DrawText(graphics, columnHeader.Text, columnHeader.Font, bounds.BoundsText, enabled ? columnHeader.ForeColor : SystemColors.GrayText, TextFlags | TextFormatFlags.SingleLine);
            }
            Rectangle glyph = bounds.BoundsSortGlyph;
            if (sortOrder != BetterListViewSortOrder.None && glyph.Width > 0 && glyph.Height > 0)
            {
                int half = Math.Min(glyph.Width, glyph.Height) / 2;
                int centerX = glyph.Left + glyph.Width / 2;
                int centerY = glyph.Top + glyph.Height / 2;
                int top = centerY - half / 2;
                int bottom = top + half;
                Point[] triangle = sortOrder == BetterListViewSortOrder.Ascending
                    ? new Point[] { new Point(centerX - half, bottom), new Point(centerX + half, bottom), new Point(centerX, top) }
                    : new Point[] { new Point(centerX - half, top), new Point(centerX + half, top), new Point(centerX, bottom) };
                graphics.FillPolygon(enabled ? SystemBrushes.ControlDark : SystemBrushes.GrayText, triangle);
            }
        }

        /// <summary>
        /// A box with a minus, and a plus when collapsed.
        /// </summary>
        private static void DrawExpandButton(Graphics graphics, Rectangle bounds, bool collapsed, bool hot, bool enabled)
        {
            if (bounds.Width < 3 || bounds.Height < 3)
            {
                return;
            }
            graphics.FillRectangle(hot ? SystemBrushes.ControlLight : SystemBrushes.Window, bounds);
            Pen pen = enabled ? SystemPens.ControlDarkDark : SystemPens.GrayText;
            graphics.DrawRectangle(SystemPens.ControlDark, bounds.Left, bounds.Top, bounds.Width - 1, bounds.Height - 1);
            int centerX = bounds.Left + bounds.Width / 2;
            int centerY = bounds.Top + bounds.Height / 2;
            graphics.DrawLine(pen, bounds.Left + 2, centerY, bounds.Right - 3, centerY);
            if (collapsed)
            {
                graphics.DrawLine(pen, centerX, bounds.Top + 2, centerX, bounds.Bottom - 3);
            }
        }

        private static void DrawCheckBox(Graphics graphics, Rectangle bounds, CheckBoxState state)
        {
            if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsSupported)
            {
                CheckBoxRenderer.DrawCheckBox(graphics, bounds.Location, state);
                return;
            }
            ButtonState buttonState = ButtonState.Normal;
            switch (state)
            {
                case CheckBoxState.CheckedNormal:
                case CheckBoxState.CheckedHot:
                case CheckBoxState.MixedNormal:
                case CheckBoxState.MixedHot:
                    buttonState = ButtonState.Checked;
                    break;
                case CheckBoxState.CheckedPressed:
                case CheckBoxState.MixedPressed:
                    buttonState = ButtonState.Checked | ButtonState.Pushed;
                    break;
                case CheckBoxState.CheckedDisabled:
                case CheckBoxState.MixedDisabled:
                    buttonState = ButtonState.Checked | ButtonState.Inactive;
                    break;
                case CheckBoxState.UncheckedPressed:
                    buttonState = ButtonState.Pushed;
                    break;
                case CheckBoxState.UncheckedDisabled:
                    buttonState = ButtonState.Inactive;
                    break;
            }
            bool mixed = state == CheckBoxState.MixedNormal || state == CheckBoxState.MixedHot || state == CheckBoxState.MixedPressed || state == CheckBoxState.MixedDisabled;
            if (mixed)
            {
                ControlPaint.DrawMixedCheckBox(graphics, bounds, buttonState);
            }
            else
            {
                ControlPaint.DrawCheckBox(graphics, bounds, buttonState);
            }
        }

        private static CheckBoxState ToDisabled(CheckBoxState state)
        {
            switch (state)
            {
                case CheckBoxState.CheckedNormal:
                case CheckBoxState.CheckedHot:
                case CheckBoxState.CheckedPressed:
                    return CheckBoxState.CheckedDisabled;
                case CheckBoxState.MixedNormal:
                case CheckBoxState.MixedHot:
                case CheckBoxState.MixedPressed:
                    return CheckBoxState.MixedDisabled;
                case CheckBoxState.UncheckedNormal:
                case CheckBoxState.UncheckedHot:
                case CheckBoxState.UncheckedPressed:
                    return CheckBoxState.UncheckedDisabled;
                default:
                    return state;
            }
        }

        private static void DrawElementImage(Graphics graphics, Image image, Rectangle bounds, bool enabled)
        {
            if (enabled)
            {
                graphics.DrawImage(image, bounds);
                return;
            }
            using (Bitmap scaled = new Bitmap(image, bounds.Size))
            {
                ControlPaint.DrawImageDisabled(graphics, scaled, bounds.Left, bounds.Top, Color.Transparent);
            }
        }

        private static void DrawImage(Graphics graphics, Image image, Rectangle bounds, ImageAttributes attributes)
        {
            graphics.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
        }

        private static void FillIfColored(Graphics graphics, Color color, Rectangle bounds)
        {
            if (color.IsEmpty || color.A == 0 || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            using (SolidBrush brush = new SolidBrush(color))
            {
                graphics.FillRectangle(brush, bounds);
            }
        }

        /// <summary>
        /// A rectangle of the given size placed in the bounds by the alignment.
        /// </summary>
        private static Rectangle Align(Rectangle bounds, Size size, ContentAlignment alignment)
        {
            int x;
            int y;
            switch (alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = bounds.Left + (bounds.Width - size.Width) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = bounds.Right - size.Width;
                    break;
                default:
                    x = bounds.Left;
                    break;
            }
            switch (alignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y = bounds.Top + (bounds.Height - size.Height) / 2;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = bounds.Bottom - size.Height;
                    break;
                default:
                    y = bounds.Top;
                    break;
            }
            return new Rectangle(new Point(x, y), size);
        }
    }
}
