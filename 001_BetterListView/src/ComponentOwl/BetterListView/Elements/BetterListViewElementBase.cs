using System;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Base of every list view element: column headers, groups, items and sub-items.
    /// An element belongs to the collection that holds it, and through that collection to a control.
    /// </summary>
    public abstract class BetterListViewElementBase
    {
        private BetterListViewElementCollectionBase ownerCollection;
        private int index = -1;
        private string name = string.Empty;
        private object tag;
        private BetterListViewToolTipInfoCollection toolTips;
        private Image image;
        private int imageIndex = -1;
        private string imageKey = string.Empty;
        private Font font;
        private Font cachedFont;
        private Color foreColor = Color.Empty;
        private Color backColor = Color.Empty;

        /// <summary>
        /// Collection that owns this element, or null when the element is not in any owning collection.
        /// </summary>
        public BetterListViewElementCollectionBase OwnerCollection
        {
            get
            {
                return ownerCollection;
            }
        }

        /// <summary>
        /// Position of the element in its owning collection, or -1 when it has none.
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// Name of the element.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value ?? string.Empty;
            }
        }

        /// <summary>
        /// User data attached to the element.
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// ToolTips shown over parts of the element.
        /// </summary>
        public BetterListViewToolTipInfoCollection ToolTips
        {
            get
            {
                if (toolTips == null)
                {
                    toolTips = new BetterListViewToolTipInfoCollection();
                }
                return toolTips;
            }
        }

        /// <summary>
        /// Control that holds the element, or null.
        /// </summary>
        public virtual BetterListView ListView
        {
            get
            {
                return ownerCollection != null ? ownerCollection.OwnerControl as BetterListView : null;
            }
        }

        /// <summary>
        /// Image shown with the element; it takes precedence over ImageIndex and ImageKey.
        /// </summary>
        public virtual Image Image
        {
            get
            {
                return image;
            }
            set
            {
                if (object.ReferenceEquals(image, value))
                {
                    return;
                }
                Image oldValue = image;
                image = value;
                NotifyPropertyChanged(ElementPropertyKind.Image, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Index of the element's image in the control's image list, or -1.
        /// </summary>
        public virtual int ImageIndex
        {
            get
            {
                return imageIndex;
            }
            set
            {
                if (value < -1)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (imageIndex == value)
                {
                    return;
                }
                int oldValue = imageIndex;
                imageIndex = value;
                NotifyPropertyChanged(ElementPropertyKind.Image, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Key of the element's image in the control's image list, or an empty string.
        /// </summary>
        public virtual string ImageKey
        {
            get
            {
                return imageKey;
            }
            set
            {
                value = value ?? string.Empty;
                if (imageKey == value)
                {
                    return;
                }
                string oldValue = imageKey;
                imageKey = value;
                NotifyPropertyChanged(ElementPropertyKind.Image, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Font of the element's text. Without a font of its own, the element uses the font the
        /// control gives to its kind of element.
        /// </summary>
        public virtual Font Font
        {
            get
            {
                if (font != null)
                {
                    return font;
                }
                if (cachedFont == null)
                {
                    cachedFont = GetDefaultFont();
                }
                return cachedFont;
            }
            set
            {
                if (object.Equals(font, value))
                {
                    return;
                }
                Font oldValue = font;
                font = value;
                cachedFont = null;
                NotifyPropertyChanged(ElementPropertyKind.FontOrColorChanging, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Colour of the element's text. Color.Empty means the colour the control gives.
        /// </summary>
        public virtual Color ForeColor
        {
            get
            {
                return foreColor.IsEmpty ? GetDefaultForeColor() : foreColor;
            }
            set
            {
                if (foreColor == value)
                {
                    return;
                }
                Color oldValue = foreColor;
                foreColor = value;
                NotifyPropertyChanged(ElementPropertyKind.FontOrColorChanged, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Background colour of the element. Color.Empty means no background of its own.
        /// </summary>
        public virtual Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                if (backColor == value)
                {
                    return;
                }
                Color oldValue = backColor;
                backColor = value;
                NotifyPropertyChanged(ElementPropertyKind.FontOrColorChanged, oldValue, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Drops the cached font, so it is looked up again from the control.
        /// </summary>
        internal virtual void ResetCache()
        {
            cachedFont = null;
        }

        /// <summary>
        /// Font used when the element has none of its own.
        /// </summary>
        internal virtual Font GetDefaultFont()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.Font : Control.DefaultFont;
        }

        /// <summary>
        /// Text colour used when the element has none of its own.
        /// </summary>
        internal virtual Color GetDefaultForeColor()
        {
            BetterListView listView = ListView;
            return listView != null ? listView.ForeColor : Control.DefaultForeColor;
        }

        /// <summary>
        /// Sets the owner link and the index; called by the owning collection only.
        /// </summary>
        internal void SetOwner(BetterListViewElementCollectionBase collection, int newIndex)
        {
            ownerCollection = collection;
            index = newIndex;
        }

        /// <summary>
        /// Tells the owning control that a property of this element changed.
        /// </summary>
        internal void NotifyPropertyChanged(ElementPropertyKind propertyKind, object oldValue, EventArgs eventArgs)
        {
            BetterListView listView = ListView;
            if (listView != null)
            {
                listView.OnElementPropertyChanged(ownerCollection, propertyKind, this, oldValue, eventArgs);
            }
        }
    }
}
