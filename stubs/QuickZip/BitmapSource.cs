// Stand-in for WPF's System.Windows.Media.Imaging.BitmapSource (PresentationCore), which does not
// exist under Mono: an immutable block of 32-bit BGRA pixels, the form FileToIconConverter returns.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Immutable 32-bit BGRA pixels, rows top to bottom.
    /// </summary>
    public class BitmapSource
    {
        private readonly byte[] _pixels;

        /// <summary>
        /// Takes the pixels, PixelWidth * 4 bytes per row.
        /// </summary>
        public BitmapSource(int pixelWidth, int pixelHeight, byte[] pixels)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _pixels = pixels;
        }

        /// <summary>Width in pixels.</summary>
        public int PixelWidth { get; }

        /// <summary>Height in pixels.</summary>
        public int PixelHeight { get; }

        /// <summary>
        /// Copies all pixels into the given array, stride bytes per row.
        /// </summary>
        public void CopyPixels(Array pixels, int stride, int offset)
        {
            for (int y = 0; y < PixelHeight; y++)
            {
                Array.Copy(_pixels, y * PixelWidth * 4, pixels, offset + y * stride, PixelWidth * 4);
            }
        }
    }
}
