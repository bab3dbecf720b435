// Stand-in for the OSIcon library, which reads Windows shell icons by file extension into image
// lists. This host has no shell icons: each extension gets the plain page icon that the QuickZip
// stand-in draws.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using QuickZip.Tools;

namespace OSIcon
{
    /// <summary>
    /// Icon sizes.
    /// </summary>
    public static class IconReader
    {
        /// <summary>
        /// An icon size; the value is its edge in pixels.
        /// </summary>
        public enum IconSize
        {
            Jumbo = 256
        }
    }

    /// <summary>
    /// One image list per icon size, holding one icon per added extension.
    /// </summary>
    public class IconManager
    {
        private readonly Dictionary<string, int> _indices = new Dictionary<string, int>();

        /// <summary>
        /// The flags choose among shell icon options (overlays, sizes to keep); this host has one
        /// kind of icon, so they change nothing.
        /// </summary>
        public IconManager(bool a, bool b, bool c, bool d, bool e)
        {
            IImageList = new Dictionary<IconReader.IconSize, ImageList>();
        }

        /// <summary>
        /// The image list of each size used so far.
        /// </summary>
        public Dictionary<IconReader.IconSize, ImageList> IImageList { get; }

        /// <summary>
        /// Adds the icon of extension ext in the given size, once, and returns its index.
        /// </summary>
        public int AddEx(string ext, IconReader.IconSize size)
        {
            string key = size + ext.ToLowerInvariant();
            int index;
            if (_indices.TryGetValue(key, out index))
            {
                return index;
            }
            ImageList list;
            if (!IImageList.TryGetValue(size, out list))
            {
                list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size((int)size, (int)size) };
                IImageList[size] = list;
            }
            using (Bitmap icon = FileToIconConverter.BitmapSourceToBitmap(new FileToIconConverter().GetImage(ext, (int)size)))
            {
                list.Images.Add(icon);
            }
            index = list.Images.Count - 1;
            _indices[key] = index;
            return index;
        }

        /// <summary>
        /// Index of the icon of extension ext in the image list of the given size, added first
        /// when missing.
        /// </summary>
        public int GetIconIndex(string ext, IconReader.IconSize size)
        {
            return AddEx(ext, size);
        }
    }
}
