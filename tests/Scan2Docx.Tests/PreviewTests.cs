/*
 * Tests the zoomable preview: the ScrollZoomController's mapping between window and image points,
 * its zoom and pan limits, crop handles driven through a subclass that calls the protected mouse
 * handlers, and the D3D9 renderer painting a progress bar and nested gadgets into a bitmap. The
 * controller tests build it on a bare 800 x 600 control and compare points with AssertNear to
 * three decimals. Paint renders through the handle of a window that is never shown, then flips the
 * frame into the bitmap that the assertions inspect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Rendering;
using ScrollZoomWindow;
using Xunit;

namespace Scan2Docx.Tests
{
    public class PreviewTests
    {
        /// <summary>
        /// Hands mouse events to the preview's own handlers, as the window would.
        /// </summary>
        private class MouseTarget : ScrollZoomWindow.ScrollZoomWindow
        {
            public void Down(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            public void Drag(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0));
            public void DoubleClick(int x, int y) => OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, x, y, 0));
            /// <summary>
            /// A delta of 120 is one standard wheel notch; no button is pressed, as in a plain
            /// wheel turn.
            /// </summary>
            public void Wheel(int x, int y) => OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, x, y, 120));
        }

        /// <summary>
        /// An overlay gadget that notes the origin of each of its paints.
        /// </summary>
        private class NotingGadget : MyGadget
        {
            public readonly List<PointF> Origins = new List<PointF>();
            public NotingGadget() : base(string.Empty) { }
            /// <summary>
            /// The origin is recorded at paint time, so the list shows the offset the GUI applied
            /// for this gadget without drawing anything.
            /// </summary>
            public override void OnPaint(IRenderer renderer) => Origins.Add(renderer.Origin);
        }

        private static void AssertNear(PointF expected, PointF actual)
        {
            // Precision 3 rounds both values to three decimals before comparing, which absorbs
            // float error in the mappings.
            Assert.Equal(expected.X, actual.X, 3);
            Assert.Equal(expected.Y, actual.Y, 3);
        }

        [Fact]
        public void ControllerMapsWindowAndDataPointsAtZeroAndNinetyDegrees()
        {
            ScrollZoomController controller = new ScrollZoomController(new Control { ClientSize = new Size(800, 600) });
            controller.ImageSize = new Size(1280, 960);
            // A near-zero zoom is set, and the assertion shows the controller raises it to the fit
            // zoom: 800 / 1280 and 600 / 960 both give 0.625.
            controller.ZoomFactor = 1e-07f;

            Assert.Equal(0.625f, controller.ZoomFactor, 5);
            // The window centre (400, 300) divided by 0.625 is the image centre (640, 480).
            AssertNear(new PointF(640, 480), controller.DataPointFromWindowPoint(new PointF(400, 300)));
            // In the other direction, (160, 80) times 0.625 is (100, 50), with no offset because
            // the image fills the window exactly.
            AssertNear(new PointF(100, 50), controller.WindowPointFromDataPoint(new PointF(160, 80)));

            controller.Angle = 90;
            // Turning by 90 degrees swaps the data size; 1280 high at 600 / 1280 draws 960 as 450
            // px wide, and (800 - 450) / 2 gives the 175 below.
            Assert.Equal(new Size(960, 1280), controller.DataSize);
            // Fit at 90 degrees: 600 / 1280, the turned image centred 175 px from the left.
            AssertNear(new PointF(175, 0), controller.WindowPointFromDataPoint(PointF.Empty));
            // A point mapped to the window and back must come out unchanged while the image is
            // turned.
            AssertNear(new PointF(320, 640), controller.DataPointFromWindowPoint(controller.WindowPointFromDataPoint(new PointF(320, 640))));
        }

        [Fact]
        public void ZoomKeepsTheDataPointUnderTheCursor()
        {
            ScrollZoomController controller = new ScrollZoomController(new Control { ClientSize = new Size(800, 600) });
            controller.ImageSize = new Size(1280, 960);
            controller.ZoomFactor = 1;
            PointF before = controller.DataPointFromWindowPoint(new PointF(300, 200));

            // Zoom multiplies the factor by 1.2 around the given window point and shifts the
            // origin, so the same data stays under that point.
            controller.Zoom(new Point(300, 200), 1.2f);

            Assert.Equal(1.2f, controller.ZoomFactor, 5);
            AssertNear(before, controller.DataPointFromWindowPoint(new PointF(300, 200)));
        }

        [Fact]
        public void PanStopsAtTheImageEdgeAndIsNotKeptWhileFitted()
        {
            ScrollZoomController controller = new ScrollZoomController(new Control { ClientSize = new Size(800, 600) });
            controller.ImageSize = new Size(1280, 960);
            // A pan made while fitted is dropped: after this move and then zoom 1, the origin is
            // still zero.
            controller.Move(new Point(-100, -60));
            controller.ZoomFactor = 1;
            Assert.Equal(PointF.Empty, controller.DrawingOrigin);

            // At zoom 1 the image overhangs the window; the horizontal move stops at (1280 - 800)
            // / 2 = 240, while the vertical 50 is within (960 - 600) / 2 = 180 and is taken in
            // full with its sign flipped.
            controller.Move(new Point(-1000, 50));
            Assert.Equal(new PointF(240, -50), controller.DrawingOrigin);
        }

        [Fact]
        public void CornerDragPastTheOppositeCornerIsNormalisedAndSnapped()
        {
            using (MouseTarget preview = new MouseTarget { Size = new Size(512, 512), SnapSize = new Size(100, 100) })
            {
                RectangleF published = RectangleF.Empty;
                preview.RegionUpdate += (s, e) => published = e.Rectangle;
                // Crop rectangles are fractions of the image; this one spans 0.25 to 0.75 on each
                // axis.
                preview.CropRectangle = new RectangleF(0.25f, 0.25f, 0.5f, 0.5f);

                // The 256x256 default image fits at zoom 2: the right bottom handle sits at 384.
                preview.Down(384, 384);
                // Dragging that handle to 64 takes it past the top-left corner at 128, giving
                // window edges 64 and 128, which are image fractions 0.125 and 0.25.
                preview.Drag(64, 64);

                // SnapSize 100 snaps edges to hundredths: 0.125 becomes 0.13, and the width is
                // 0.25 - 0.13 = 0.12; PixelRegion reports the same hundredths as 13 and 12.
                RectangleF expected = new RectangleF(0.13f, 0.13f, 0.12f, 0.12f);
                Assert.Equal(expected.X, published.X, 4);
                Assert.Equal(expected.Width, published.Width, 4);
                Assert.Equal(expected.Height, preview.CropRectangle.Height, 4);
                Assert.Equal(new Rectangle(13, 13, 12, 12), preview.PixelRegion);
            }
        }

        [Fact]
        public void DoubleClickOnTheCentreHandleResetsTheCrop()
        {
            using (MouseTarget preview = new MouseTarget { Size = new Size(512, 512), SnapSize = new Size(100, 100) })
            {
                RectangleF published = RectangleF.Empty;
                preview.RegionUpdate += (s, e) => published = e.Rectangle;
                preview.CropRectangle = new RectangleF(0.25f, 0.25f, 0.25f, 0.25f);

                // 192 is the centre of the crop 0.25 to 0.5 at zoom 2: 0.375 * 256 * 2.
                preview.Down(192, 192);
                preview.DoubleClick(192, 192);

                // The reset covers the whole image, is published through RegionUpdate and is kept
                // as CropRectangle.
                Assert.Equal(new RectangleF(0, 0, 1, 1), published);
                Assert.Equal(new RectangleF(0, 0, 1, 1), preview.CropRectangle);
            }
        }

        [Fact]
        public void WheelZoomsOnceAroundThePointUnderTheCursorAfterTheParentChanged()
        {
            using (Form form = new Form())
            using (MouseTarget preview = new MouseTarget { Location = new Point(100, 50), Size = new Size(512, 512) })
            {
                Panel first = new Panel(), second = new Panel();
                form.Controls.Add(first);
                form.Controls.Add(second);
                // The preview is moved from one panel to another, so its parent changes twice; the
                // wheel must still zoom by exactly one step.
                first.Controls.Add(preview);
                second.Controls.Add(preview);
                // The private controller is read so that the data point under the cursor can be
                // compared before and after the wheel turn.
                ScrollZoomController controller = (ScrollZoomController)typeof(ScrollZoomWindow.ScrollZoomWindow)
                    .GetField("_controller", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(preview);
                PointF before = controller.DataPointFromWindowPoint(new PointF(300, 200));

                preview.Wheel(300, 200);

                // One notch: the fitted zoom 2 times 1.2.
                Assert.Equal(2.4f, preview.ZoomFactor, 4);
                AssertNear(before, controller.DataPointFromWindowPoint(new PointF(300, 200)));
            }
        }

        /// <summary>
        /// Paints with the preview's renderer into a window and returns what it shows.
        /// </summary>
        private static Bitmap Paint(Action<IRenderer> paint)
        {
            Bitmap shown = new Bitmap(200, 100);
            using (Control window = new Control { Size = shown.Size })
            using (D3D9Renderer renderer = new D3D9Renderer())
            using (Graphics g = Graphics.FromImage(shown))
            {
                // The renderer is bound to the handle of a window that is never shown; Flip then
                // draws the frame into the bitmap's Graphics, so the caller gets pixels to
                // inspect.
                renderer.Init(window.Handle);
                paint(renderer);
                renderer.Flip(new PaintEventArgs(g, new Rectangle(Point.Empty, shown.Size)));
            }
            return shown;
        }

        [Fact]
        public void ProgressBarFillsTheShareOfItsRangeAboveMinimum()
        {
            foreach (MyProgressBar bar in new[] { new MyProgressBar { Minimum = 50, Value = 75 }, new MyProgressBar { Maximum = 0 } })
            {
                bar.Visible = false;
                bar.Size = new Size(102, 10);
                // The origin (20, 40) places the bar, so row 45 crosses its middle, 5 px into its
                // 10 px height.
                using (Bitmap shown = Paint(renderer => { renderer.Origin = new PointF(20, 40); bar.OnPaint(renderer); }))
                {
                    int lit = 0;
                    for (int x = 0; x < shown.Width; x++)
                    {
                        // A new bitmap starts fully transparent, so any pixel with alpha above
                        // zero was drawn by the bar.
                        lit += shown.GetPixel(x, 45).A > 0 ? 1 : 0;
                    }
                    // 20 cells of 3 lit pixels fit the bar: half of them at 75 of 50..100, all
                    // of them in the empty range 0..0.
                    Assert.Equal(bar.Maximum == 0 ? 60 : 30, lit);
                }
            }
        }

        [Fact]
        public void ChildGadgetIsDrawnOnceAtItsParentsOffset()
        {
            NotingGadget parent = new NotingGadget { Location = new Point(20, 10) };
            NotingGadget child = new NotingGadget { Location = new Point(5, 5) };
            parent.Controls.Add(child);
            // Reset with this renderer and then Render run one frame of the gadget GUI; the
            // child's one recorded origin must be (20 + 5, 10 + 5).
            Paint(renderer => { MyGui.Reset(renderer); MyGui.Render(); }).Dispose();
            parent.Visible = false;
            Assert.Equal(new[] { new PointF(25, 15) }, child.Origins);
        }
    }
}
