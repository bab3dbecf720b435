/*
 * Drives the camera plug-in end to end with pictures drawn in the tests. Open draws a small page
 * with GDI+, saves it as a PNG, names that file in TIS_STANDIN_IMAGE and opens the first device of
 * ICScannerFactory. Each test then sets properties it finds by PropertyID and reads pixels of the
 * bitmaps ScanImage returns. Open keeps the scanner in a field, so Dispose can close it, clear the
 * variable and delete the picture. xUnit builds a new instance for each test, so every test gets
 * its own scanner. Exact colours are checked only for the grayscale conversion; elsewhere the
 * checks use ranges, which allow for filtering and scaling.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using ICScanner;
using IScanner;
using Xunit;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// The camera plug-in's image filters, which run in the native AutoWB library, on scans of a
    /// known page.
    /// </summary>
    public class AutoWBTests : IDisposable
    {
        /// <summary>
        /// Every test uses this one file name. Open writes it, and
        /// FrameWithoutAPageKeepsTheLastCorners overwrites it between two scans to change what the
        /// second scan sees.
        /// </summary>
        private readonly string _image = Path.Combine(Path.GetTempPath(), "autowb-test-page.png");
        /// <summary>
        /// Open sets this field. It stays null if a test fails before opening, which is why Dispose
        /// checks it.
        /// </summary>
        private IScanner.IScanner _scanner;

        /// <summary>
        /// Runs after each test. It closes the camera first, then clears the variable and deletes
        /// the picture, so the next test starts with neither.
        /// </summary>
        public void Dispose()
        {
            if (_scanner != null)
            {
                _scanner.Close();
            }
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", null);
            File.Delete(_image);
        }

        /// <summary>
        /// Opens the camera on an 80 x 60 page drawn by draw, as ScannerManager opens it.
        /// </summary>
        private IScanner.IScanner Open(Action<Graphics> draw)
        {
            // The page is saved and its bitmap released before the variable is set and the device
            // opened.
            using (Bitmap page = new Bitmap(80, 60))
            using (Graphics g = Graphics.FromImage(page))
            {
                draw(g);
                page.Save(_image, ImageFormat.Png);
            }
            // This is set before the factory is made, so the device opened below scans this page.
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", _image);
            // The manager loads the property names the plug-in's properties read.
            new ScannerManager("en-US");
            // Devices[0] needs at least one listed device; with none, the index throws and the
            // test fails here.
            ICScannerFactory factory = new ICScannerFactory();
            _scanner = factory.CreateScanner(factory.Devices[0]);
            return _scanner;
        }

        /// <summary>
        /// Width / 2 and Height / 2 are integer divisions, so an 80 x 60 scan is sampled at (40,
        /// 30).
        /// </summary>
        private static Color Centre(Bitmap scan)
        {
            return scan.GetPixel(scan.Width / 2, scan.Height / 2);
        }

        /// <summary>
        /// The three channels of the source colour differ, so only a weighted luminance can give
        /// the same 98 in all of them.
        /// </summary>
        [Fact]
        public void GrayscaleColorFormatScansGray()
        {
            // The page is cleared to one colour, so the centre pixel is not near any edge.
            IScanner.IScanner scanner = Open(g => g.Clear(Color.FromArgb(200, 60, 30)));
            ((IListProperty)scanner.FindProperty(PropertyID.ColorFormat)).Value = "Grayscale";

            using (Bitmap scan = scanner.ScanImage())
            {
                // 0.299 * 200 + 0.587 * 60 + 0.114 * 30 = 98.4
                Assert.Equal(Color.FromArgb(255, 98, 98, 98), Centre(scan));
            }
        }

        /// <summary>
        /// A mid grey of 100 with Brightness 50 must come out between 110 and 130. The check allows
        /// a window of results rather than one exact formula.
        /// </summary>
        [Fact]
        public void HigherBrightnessScansBrighter()
        {
            IScanner.IScanner scanner = Open(g => g.Clear(Color.FromArgb(100, 100, 100)));
            ((IRangeProperty)scanner.FindProperty(PropertyID.Brightness)).Value = 50;

            using (Bitmap scan = scanner.ScanImage())
            {
                Color c = Centre(scan);
                // Equal channels show that brightness moved red, green and blue alike on a grey
                // input.
                Assert.InRange(c.R, 110, 130);
                Assert.Equal(c.R, c.G);
                Assert.Equal(c.R, c.B);
            }
        }

        /// <summary>
        /// Properties built again for the camera's control replace the earlier ones and their
        /// filters: sharpening switched off leaves the page's two greys as they are, and auto
        /// colour stretches the light one to white.
        /// </summary>
        [Fact]
        public void FilterSwitchesActOnScansAfterPropertiesAreBuiltAgain()
        {
            // The left half is grey 100 and the right half, from x = 40, is grey 150, so there is
            // one vertical edge in the middle.
            IScanner.IScanner scanner = Open(g =>
            {
                g.Clear(Color.FromArgb(100, 100, 100));
                g.FillRectangle(new SolidBrush(Color.FromArgb(150, 150, 150)), 40, 0, 40, 60);
            });
            // Reads the private _ic field by reflection to get the imaging control, then builds
            // the properties again for that control and this scanner. If the field is renamed,
            // GetField returns null and GetValue throws.
            object ic = typeof(ICScanner.ICScanner).GetField("_ic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scanner);
            new ICPropertyFactory().CreateProperties((TIS.Imaging.ICImagingControl)ic, (ICScanner.ICScanner)scanner);
            ((ISwitchProperty)scanner.FindProperty(PropertyID.UnsharpMask)).Switch = false;
            using (Bitmap scan = scanner.ScanImage())
            {
                // On an 80-wide scan this checks x = 10 to 69 on the middle row, leaving out the
                // outer eighths. Every sample must stay between the two greys, so any overshoot
                // near the edge at x = 40 would fail.
                for (int x = scan.Width / 8; x < scan.Width * 7 / 8; x++)
                {
                    Assert.InRange(scan.GetPixel(x, scan.Height / 2).G, 100, 150);
                }
            }

            ((ISwitchProperty)scanner.FindProperty(PropertyID.AutoColor)).Switch = true;
            using (Bitmap scan = scanner.ScanImage())
            {
                // x = 60 lies in the lighter half. Green above 245 means the 150 grey was
                // stretched nearly to white.
                Assert.True(scan.GetPixel(scan.Width * 3 / 4, scan.Height / 2).G > 245);
            }
        }

        [Fact]
        public void PerspectiveCorrectionStraightensATiltedPage()
        {
            // The corners run top-left, top-right, bottom-right, bottom-left, and each quad[i] is
            // compared with Corners[i].
            Point[] quad = { new Point(12, 6), new Point(66, 10), new Point(70, 52), new Point(8, 48) };
            IScanner.IScanner scanner = Open(g =>
            {
                g.Clear(Color.Black);
                g.FillPolygon(Brushes.White, quad);
            });
            // Switching the correction on makes the next scan look for the page's corners.
            // TransformImage then cuts the page out of the scan.
            ICPerspectiveCorrection correction = (ICPerspectiveCorrection)scanner.FindProperty(PropertyID.PerspectiveCorrection);
            correction.Switch = true;

            using (Bitmap scan = scanner.ScanImage())
            using (Bitmap page = correction.TransformImage(scan))
            {
                Assert.True(correction.CornersAvailable);
                // sx and sy scale drawing coordinates to the scan's size; when the scan is also 80
                // x 60 both are 1.
                float sx = scan.Width / 80f, sy = scan.Height / 60f;
                for (int i = 0; i < 4; i++)
                {
                    // The frame holds the picture bottom row first: corners count its rows from the bottom.
                    Assert.InRange(correction.Corners[i].X, (quad[i].X - 1) * sx, (quad[i].X + 1) * sx);
                    // Y is flipped. On a 60-row scan, a corner reported at Y = 53 is row 60 - 1 -
                    // 53 = 6 from the top, which is the first corner's y.
                    Assert.InRange(scan.Height - 1 - correction.Corners[i].Y, (quad[i].Y - 1) * sy, (quad[i].Y + 1) * sy);
                }
                // The top edge runs from x 12 to 66, about 54 wide, and the left edge from y 6 to
                // 48, about 42 tall. Each is allowed 2 either way before scaling.
                Assert.InRange(page.Width, 52 * sx, 56 * sx);
                Assert.InRange(page.Height, 40 * sy, 44 * sy);
                // Samples a 9 x 9 grid at tenths of the output, skipping the borders. Every point
                // must be white, so none of the black background was kept inside the page.
                for (int y = 1; y < 10; y++)
                {
                    for (int x = 1; x < 10; x++)
                    {
                        Assert.True(page.GetPixel(page.Width * x / 10, page.Height * y / 10).G > 200);
                    }
                }
            }
        }

        [Fact]
        public void FrameWithoutAPageKeepsTheLastCorners()
        {
            IScanner.IScanner scanner = Open(g =>
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, 10, 10, 60, 40);
            });
            ICPerspectiveCorrection correction = (ICPerspectiveCorrection)scanner.FindProperty(PropertyID.PerspectiveCorrection);
            correction.Switch = true;
            // The first scan finds the rectangle's corners; the array it returns is kept for the
            // identity check.
            scanner.ScanImage().Dispose();
            Point[] corners = correction.Corners;

            // A new Bitmap starts with every pixel zero, which is transparent black. Saving it
            // over the page leaves the next scan without a page.
            using (Bitmap black = new Bitmap(80, 60))
            {
                black.Save(_image, ImageFormat.Png);
            }
            scanner.ScanImage().Dispose();

            // Assert.Same compares references: the failed search must leave the earlier array in
            // place rather than replace it.
            Assert.False(correction.CornersAvailable);
            Assert.Same(corners, correction.Corners);
        }
    }
}
