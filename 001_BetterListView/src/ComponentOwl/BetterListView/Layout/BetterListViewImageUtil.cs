using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Looks up element images and draws the insertion mark.
    /// </summary>
    internal static class BetterListViewImageUtil
    {
        private const int MarkThickness = 2;
        private const int MarkCapLength = 3;

        /// <summary>
        /// Whether the images must be measured again before painting; they never need to.
        /// </summary>
        public static bool ImagesNeedRemeasure()
        {
            return false;
        }

        /// <summary>
        /// The image itself if set, otherwise the image list's image at the index, otherwise the
        /// one under the key; null if there is none.
        /// </summary>
        public static Image GetImage(Image image, int imageIndex, string imageKey, ImageList imageList)
        {
            if (image != null)
            {
                return image;
            }
            if (imageList == null)
            {
                return null;
            }
            if (imageIndex >= 0 && imageIndex < imageList.Images.Count)
            {
                return imageList.Images[imageIndex];
            }
            if (!string.IsNullOrEmpty(imageKey) && imageList.Images.ContainsKey(imageKey))
            {
                return imageList.Images[imageKey];
            }
            return null;
        }

        /// <summary>
        /// The image an element shows, from its Image, ImageIndex or ImageKey.
        /// </summary>
        public static Image GetElementImage(BetterListViewElementBase element, ImageList imageList)
        {
            return GetImage(element.Image, element.ImageIndex, element.ImageKey, imageList);
        }

        /// <summary>
        /// Draws the insertion mark: a line of the given length from the location, along X when
        /// horizontal and along Y otherwise, with short caps at both ends.
        /// </summary>
        public static void DrawInsertionMark(Graphics graphics, Point location, int length, bool horizontal, Color color, bool enabled)
        {
            if (length <= 0)
            {
                return;
            }
            using (Pen pen = new Pen(enabled ? color : SystemColors.GrayText, MarkThickness))
            {
                if (horizontal)
                {
                    int right = location.X + length - 1;
                    graphics.DrawLine(pen, location.X, location.Y, right, location.Y);
                    graphics.DrawLine(pen, location.X, location.Y - MarkCapLength, location.X, location.Y + MarkCapLength);
                    graphics.DrawLine(pen, right, location.Y - MarkCapLength, right, location.Y + MarkCapLength);
                }
                else
                {
                    int bottom = location.Y + length - 1;
                    graphics.DrawLine(pen, location.X, location.Y, location.X, bottom);
                    graphics.DrawLine(pen, location.X - MarkCapLength, location.Y, location.X + MarkCapLength, location.Y);
                    graphics.DrawLine(pen, location.X - MarkCapLength, bottom, location.X + MarkCapLength, bottom);
                }
            }
        }
    }
}
