using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace dwmGlassBar
{
    /// <summary>
    /// Measures and draws the parts of a <see cref="glassBar"/> and holds its art.
    /// </summary>
    public class GlassBarRenderer
    {
        private static readonly Dictionary<string, Image> _images = new Dictionary<string, Image>();

        private readonly glassBar _owner;

        /// <summary>
        /// Initializes a new instance of the GlassBarRenderer class.
        /// </summary>
        /// <param name="owner">The bar drawn by this renderer.</param>
        public GlassBarRenderer(glassBar owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Gets the gap between two items, in pixels.
        /// </summary>
        public int SeparatorWidth
        {
            get { return 4; }
        }

        /// <summary>
        /// Gets one of the images embedded in this assembly, such as "MainItemHover.png".
        /// </summary>
        /// <param name="name">The file name of the image.</param>
        public static Image GetImage(string name)
        {
            lock (_images)
            {
                Image image;
                if (!_images.TryGetValue(name, out image))
                {
                    using (Stream stream = typeof(GlassBarRenderer).Assembly.GetManifestResourceStream("dwmGlassBar.Images." + name))
                    using (Image loaded = Image.FromStream(stream))
                    {
                        // A copy, so the image does not depend on the stream.
                        image = new Bitmap(loaded);
                    }
                    _images[name] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// Gets the size of a bar part: the size of its art.
        /// </summary>
        public Size MeasureBarPart(BarPart part)
        {
            return GetImage("Bar" + part + ".png").Size;
        }

        /// <summary>
        /// Draws a bar part in the opaque look with its art on top. The end caps close the bar at
        /// their outer side, the strips are open at both ends and the center part is closed.
        /// </summary>
        public void DrawBarPart(Graphics g, Rectangle bounds, BarPart part)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            bool center = part == BarPart.Center;
            using (LinearGradientBrush brush = new LinearGradientBrush(bounds,
                center ? Color.FromArgb(120, 170, 230) : Color.FromArgb(252, 252, 254),
                center ? Color.FromArgb(30, 80, 160) : Color.FromArgb(196, 202, 216), LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, bounds);
            }
            int right = bounds.Right - 1, bottom = bounds.Bottom - 1;
            using (Pen pen = new Pen(Color.FromArgb(120, 126, 145)))
            {
                g.DrawLine(pen, bounds.Left, bounds.Top, right, bounds.Top);
                g.DrawLine(pen, bounds.Left, bottom, right, bottom);
                if (part == BarPart.Left || center)
                {
                    g.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bottom);
                }
                if (part == BarPart.Right || center)
                {
                    g.DrawLine(pen, right, bounds.Top, right, bottom);
                }
            }
            g.DrawImage(GetImage("Bar" + part + ".png"), bounds);
        }
    }
}
