/*
 * Checks two groups of helpers. XmlConfig reads and writes values under slash paths and keeps them
 * in a file. ImageUtil rotates, mirrors and crops bitmaps, and the results are compared pixel by
 * pixel against a small sample whose pixels all differ.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Scan2Docx.Tests
{
    public class UtilTests
    {
        [Fact]
        public void XmlConfigRoundTripsThroughAFile()
        {
            // The Guid keeps runs apart; no file is created here, so the first XmlConfig starts on
            // a missing file.
            string path = Path.Combine(Path.GetTempPath(), "xmlconfig-" + Guid.NewGuid() + ".xml");
            try
            {
                Util.XmlConfig missing = new Util.XmlConfig(path);
                // With no file present, both getters return the defaults they were given.
                Assert.Equal("none", missing.GetValue("/config/general/language", "none"));
                Assert.Equal(7, missing.GetValueInt("/config/general/angle", 7));

                // Values written under section "general" are read back at /config/general/<key>;
                // angle is written twice, so the reread must see only the last value, 180.
                missing.SetValue("general", "language", "de-DE");
                missing.SetValue("general", "angle", 90);
                missing.SetValue("general", "angle", 180);

                // A fresh instance reads from the file, which shows that SetValue wrote to disk.
                Util.XmlConfig reread = new Util.XmlConfig(path);
                Assert.Equal("de-DE", reread.GetValue("/config/general/language", null));
                Assert.Equal(180, reread.GetValueInt("/config/general/angle", 0));
                // A key missing from an existing file still yields the default.
                Assert.Equal(3, reread.GetValueInt("/config/general/missing", 3));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A 3x2 bitmap whose pixels are all different colours.
        /// </summary>
        private static Bitmap Sample()
        {
            // Red is x*80 (0, 80, 160) and green is y*200 (0, 200), so all six pixels differ and
            // each position can be traced.
            Bitmap b = new Bitmap(3, 2);
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    b.SetPixel(x, y, Color.FromArgb(255, x * 80, y * 200, 10));
            return b;
        }

        [Fact]
        public void TransformBitmapTurnsAndMirrors()
        {
            using (Bitmap src = Sample())
            {
                using (Bitmap turned = Util.ImageUtil.TransformBitmap(src, 90, false, false))
                {
                    // Clockwise: the bottom-left pixel becomes the top-left one.
                    Assert.Equal(new Size(2, 3), turned.Size);
                    // The 3x2 image becomes 2x3; src (0,1) lands at (0,0), and src (2,0), the
                    // top-right pixel, lands at (1,2), the bottom-right.
                    Assert.Equal(src.GetPixel(0, 1).ToArgb(), turned.GetPixel(0, 0).ToArgb());
                    Assert.Equal(src.GetPixel(2, 0).ToArgb(), turned.GetPixel(1, 2).ToArgb());
                }
                using (Bitmap mirrored = Util.ImageUtil.TransformBitmap(src, 0, true, true))
                {
                    // Both flips with no turn act like a 180° turn: src (2,1), the bottom-right
                    // pixel, ends up at (0,0).
                    Assert.Equal(src.GetPixel(2, 1).ToArgb(), mirrored.GetPixel(0, 0).ToArgb());
                }
                using (Bitmap hflip = Util.ImageUtil.TransformBitmap(src, 180, false, true))
                {
                    // A 180° turn with the last flag set keeps x and mirrors y, so src (0,1) comes
                    // to (0,0).
                    Assert.Equal(src.GetPixel(0, 1).ToArgb(), hflip.GetPixel(0, 0).ToArgb());
                }
            }
        }

        [Fact]
        public void CropImageKeepsTheRegion()
        {
            using (Bitmap src = Sample())
            using (Bitmap cropped = Util.ImageUtil.CropImage(src, new Rectangle(1, 1, 2, 1)))
            {
                Assert.Equal(new Size(2, 1), cropped.Size);
                // The 2x1 region at (1,1) is the last two pixels of the bottom row, kept in the
                // same order.
                Assert.Equal(src.GetPixel(1, 1).ToArgb(), cropped.GetPixel(0, 0).ToArgb());
                Assert.Equal(src.GetPixel(2, 1).ToArgb(), cropped.GetPixel(1, 0).ToArgb());
            }
        }
    }
}
