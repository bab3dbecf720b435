// Stand-in for QuickZip.Tools.FileToIconConverter, which asks the Windows shell for the icon of a
// file. This host has no shell icons, so every file gets a plain drawn page with its extension.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace QuickZip.Tools
{
    /// <summary>
    /// File icons as BitmapSource, and their conversion to GDI+ bitmaps.
    /// </summary>
    public class FileToIconConverter
    {
        /// <summary>
        /// Returns a size x size file icon for path: a white page with a folded corner, labelled
        /// with the file's extension.
        /// </summary>
        public BitmapSource GetImage(string path, int size)
        {
            using (Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    float left = size * 0.18f, right = size * 0.82f, top = size * 0.05f, bottom = size * 0.95f;
                    float fold = size * 0.2f;
                    PointF[] page =
                    {
                        new PointF(left, top), new PointF(right - fold, top), new PointF(right, top + fold),
                        new PointF(right, bottom), new PointF(left, bottom)
                    };
                    g.FillPolygon(Brushes.White, page);
                    g.DrawPolygon(Pens.DimGray, page);
                    g.DrawLines(Pens.DimGray, new[] { new PointF(right - fold, top), new PointF(right - fold, top + fold), new PointF(right, top + fold) });

                    string ext = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
                    using (Font font = new Font(FontFamily.GenericSansSerif, size / 7f, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        g.DrawString(ext, font, Brushes.SteelBlue, new RectangleF(left, size * 0.45f, right - left, size * 0.3f), center);
                    }
                }
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] pixels = new byte[size * size * 4];
                for (int y = 0; y < size; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * size * 4, size * 4);
                }
                bmp.UnlockBits(data);
                return new BitmapSource(size, size, pixels);
            }
        }

        /// <summary>
        /// Copies a BitmapSource into a new 32-bit ARGB bitmap that the caller owns.
        /// </summary>
        public static Bitmap BitmapSourceToBitmap(BitmapSource source)
        {
            Bitmap bmp = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format32bppArgb);
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[data.Stride * bmp.Height];
            source.CopyPixels(pixels, data.Stride, 0);
            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bmp.UnlockBits(data);
            return bmp;
        }
    }
}
