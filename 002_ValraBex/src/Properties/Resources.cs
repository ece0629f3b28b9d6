using System.Drawing;

namespace ValraBex.Properties
{
    /// <summary>
    /// The add-in's images. The art is not part of this source, so each is a blank placeholder of
    /// its size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Solmeria_48 { get { return new Bitmap(48, 48); } }
        internal static Bitmap EmptyListBackground { get { return new Bitmap(256, 64); } }
        internal static Bitmap script { get { return new Bitmap(16, 16); } }
        internal static Bitmap comment { get { return new Bitmap(16, 16); } }
        internal static Bitmap page_copy { get { return new Bitmap(16, 16); } }
        internal static Bitmap help { get { return new Bitmap(16, 16); } }
        internal static Bitmap key { get { return new Bitmap(16, 16); } }
    }
}
