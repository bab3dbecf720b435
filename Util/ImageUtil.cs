using System.Drawing;

namespace Util
{
    public static class ImageUtil
    {
        /// <summary>
        /// A new bitmap mirrored vertically and/or horizontally in its own axes, then turned
        /// clockwise by angle (0, 90, 180 or 270 degrees), as the preview draws a frame.
        /// </summary>
        public static Bitmap TransformBitmap(Bitmap image, int angle, bool vflip, bool hflip)
        {
            Bitmap result = (Bitmap)image.Clone();
            if (vflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            if (hflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            switch (((angle % 360) + 360) % 360)
            {
                case 90: result.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case 180: result.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case 270: result.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }
            return result;
        }

        /// <summary>
        /// A new bitmap of the given region of image.
        /// </summary>
        public static Bitmap CropImage(Bitmap image, Rectangle region)
        {
            region.Intersect(new Rectangle(Point.Empty, image.Size));
            return image.Clone(region, image.PixelFormat);
        }
    }
}
