/*
 * Holds one file entry for a vertical image strip: its name, extension, timestamp and a display
 * icon. Each constructor builds the icon synchronously on the UI thread of the given control:
 * picture files get a centered 100x105 thumbnail, other files an icon from FileToIconConverter,
 * and failures a shared gray placeholder. Renaming or refreshing the icon hands the item back to
 * the owning VImageStrip, so Owner must be set first. Dispose releases the icon but leaves the
 * shared placeholder alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.IO;
using QuickZip.Tools;

namespace VerticalImageStrip2
{
    public class ImageItem:IDisposable
    {

        /// <summary>
        /// One gray 256x256 bitmap shared by every item whose icon could not be built; it is
        /// created on the first such failure and reused after that.
        /// </summary>
        private static System.Drawing.Bitmap _cachedEmptyIcon = null;

        private VImageStrip _owner = null;
        private string _filename = null;
        private string _name = null;
        private Image _icon = null;
        private string _timestamp = null;
        public string Extension { get; internal set; }



        public string Filename
        {
            get{ return _filename; }
            set { _filename = value; }
        }

        public LinkedListNode<ImageItem> Node { get; internal set; }


        /// <summary>
        /// Lowercase extensions, each with its leading dot, that get a picture thumbnail instead of
        /// a file icon.
        /// </summary>
        private List<string> _imageExtensions = new List<string>() { ".jpg", ".jpeg", ".png", ".bmp" };
        public ImageItem(Control ctrl, string filename)
        {
            _filename = filename;
            _name = Path.GetFileNameWithoutExtension(filename);
            Extension = Path.GetExtension(filename);

            //get icon
            ctrl.Invoke((MethodInvoker)(() =>
            {
                UpdateImageStripIcon(this, _filename);
            }));
        }

        OSIcon.IconManager iconManager = null;

        public ImageItem(Control ctrl, string filename, string iconfilepath)
        {
            _filename = filename;
            _name = Path.GetFileNameWithoutExtension(filename);
            Extension = Path.GetExtension(filename);

            //get icon
            ctrl.Invoke((MethodInvoker)(() =>
            {
                // Only the icon comes from iconfilepath; Filename, Name and Extension still come
                // from filename, and a later UpdateIcon reloads the icon from filename.
                UpdateImageStripIcon(this, iconfilepath);
            }));
        }

        private Image GetIcon(string ext)
        {
            if (iconManager == null)  
            {
                iconManager = new OSIcon.IconManager(true, true, true, true, true);
                iconManager.AddEx(".pdf", OSIcon.IconReader.IconSize.Jumbo);
                iconManager.AddEx(".docx", OSIcon.IconReader.IconSize.Jumbo);
                iconManager.AddEx(".doc", OSIcon.IconReader.IconSize.Jumbo);
                iconManager.AddEx(".rtf", OSIcon.IconReader.IconSize.Jumbo);
            }
            var iconIndex = iconManager.GetIconIndex(ext, OSIcon.IconReader.IconSize.Jumbo);
            return iconManager.IImageList[OSIcon.IconReader.IconSize.Jumbo].Images[iconIndex];
        }

        static Dictionary<string, Image> IconDict = new Dictionary<string, Image>();

        void UpdateImageStripIcon(ImageItem item, string path)
        {
            var converter = new FileToIconConverter();
            Image icon = null;
            // The picture check looks at the extension of path, lowercased. In the second
            // constructor that is the icon path, not the item's own file. A picture that cannot
            // be read gets the file icon, as other files do.
            if (_imageExtensions.FindIndex(ext => { return ext == Path.GetExtension(path).ToLower(); }) >= 0)
            {
                try
                {
                    icon = CreateImageIcon(path);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteException(ex);
                }
            }
            if (icon == null)
            {
                try
                {
                    // GetImage is cast to a WPF BitmapSource at size 60, converted to a GDI+
                    // Bitmap, then copied so the intermediate bitmap can be disposed by the using.
                    using (var bmp = FileToIconConverter.BitmapSourceToBitmap((System.Windows.Media.Imaging.BitmapSource)converter.GetImage(path, 60)))
                    {
                        icon = new Bitmap(bmp, bmp.Width, bmp.Height); 
                    }
                }
                catch (Exception ex)
                {
                    Util.Log.WriteLine("ImageItem::UpdateImageStripIcon failed...\n");
                    Util.Log.WriteException(ex);

                    //return dummy
                    if(_cachedEmptyIcon == null)
                    {
                        _cachedEmptyIcon = new Bitmap(256, 256);
                        using (var gfx = Graphics.FromImage(_cachedEmptyIcon))
                        {
                            gfx.Clear(Color.Gray);
                        }
                    }
                    icon = _cachedEmptyIcon;
                }
            }
            // A refresh releases the icon it replaces; the shared placeholder stays.
            if (item.Icon != null && item.Icon != _cachedEmptyIcon)
            {
                item.Icon.Dispose();
            }
            item.Icon = icon;
            
        }

        public void UpdateIcon()
        {
            // Rebuilds the icon from the item's own file, then asks the owner to redraw it; Owner
            // must be set or the second call throws.
            UpdateImageStripIcon(this, _filename);
            _owner.UpdateIcon(this);
        }

        public void Rename()
        {
            // Starts label editing on the owner's first selected list view item, which need not be
            // this item; at least one item must be selected.
            ListViewItem selectedItem = _owner.ListView.SelectedItems[0];
            selectedItem.BeginEdit();
        }

        private Bitmap CreateImageIcon(string path)
        {
            // Example: a 400x200 picture gives factor 0.25 and a 100x50 drawing at (0, 30),
            // centered on (50, 55) of the 100x105 canvas; the longer side always becomes 100.
            Bitmap thumbnail = new Bitmap(100, 105);
            // The using releases the source bitmap, and with it the file, once the thumbnail is
            // drawn.
            using (Bitmap fullsizeImage = new Bitmap(path))
            {
                // Prepare for thumbnail generation
                float size = (fullsizeImage.Width > fullsizeImage.Height ? fullsizeImage.Width : fullsizeImage.Height);
                float factor = 100f / size;
                float width = fullsizeImage.Width * factor;
                float height = fullsizeImage.Height * factor;

                // Generate thumbnail
                using (Graphics graph = Graphics.FromImage(thumbnail))
                {
                    graph.DrawImage(fullsizeImage, new RectangleF(50f - width / 2, 55f - height / 2, width, height));
                }
            }
            return thumbnail;
        }

        public string Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Setting Name redraws the item through the owner, so Owner must be set first;
                // Filename is left unchanged.
                _name = value;
                _owner.UpdateIcon(this);
            }
        }

        public Image Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public VImageStrip Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        #region Disposable implementation

        private bool disposed = false;

        /// <summary>
        /// Calling Dispose more than once does nothing further, because the disposed flag skips
        /// every later call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && _icon != null)
                {
                    // The shared placeholder is only dropped from this item and not disposed,
                    // since other items may still show it.
                    if (_icon != _cachedEmptyIcon)
                        _icon.Dispose();
                    _icon = null;
                }
                disposed = true;
            }
        }

        #endregion
    }
}
