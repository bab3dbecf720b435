using System.Drawing;

namespace Util
{
    public static class ImageUtil
    {
        /// <summary>
        /// A new bitmap turned clockwise by angle (0, 90, 180 or 270 degrees), then mirrored
        /// vertically and/or horizontally.
        /// </summary>
        public static Bitmap TransformBitmap(Bitmap image, int angle, bool vflip, bool hflip)
        {
            Bitmap result = (Bitmap)image.Clone();
            switch (((angle % 360) + 360) % 360)
            {
                case 90: result.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case 180: result.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case 270: result.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }
            if (vflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipY);
            }
            if (hflip)
            {
                result.RotateFlip(RotateFlipType.RotateNoneFlipX);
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
