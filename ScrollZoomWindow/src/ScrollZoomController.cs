using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Holds the view of the image in the window: its size, turn, zoom and pan. Data points are
    /// pixels of the displayed (turned) image, window points are client pixels; the image centre
    /// sits at the window centre moved by DrawingOrigin.
    /// </summary>
    public class ScrollZoomController
    {
        private Size _windowSize;
        private float _zoom;
        private PointF _origin;

        /// <summary>
        /// Starts with the control's client size and zoom to fit.
        /// </summary>
        public ScrollZoomController(Control control)
        {
            _windowSize = control.ClientSize;
        }

        /// <summary>
        /// Size of the camera image in pixels.
        /// </summary>
        public Size ImageSize { get; set; }

        /// <summary>
        /// Turn of the displayed image in degrees: 0, 90, 180 or 270.
        /// </summary>
        public int Angle { get; set; }

        /// <summary>
        /// Size of the displayed image: ImageSize with width and height swapped at 90 and 270.
        /// </summary>
        public Size DataSize
        {
            get { return Angle == 90 || Angle == 270 ? new Size(ImageSize.Height, ImageSize.Width) : ImageSize; }
        }

        /// <summary>
        /// Window pixels per data pixel. A value at or below the zoom that fits the image into the
        /// window means fit.
        /// </summary>
        public float ZoomFactor
        {
            get { return Math.Max(_zoom, Math.Min(_windowSize.Width / (float)DataSize.Width, _windowSize.Height / (float)DataSize.Height)); }
            set
            {
                _zoom = value;
                _origin = DrawingOrigin;
            }
        }

        /// <summary>
        /// Offset of the image centre from the window centre, the pan.
        /// </summary>
        public PointF DrawingOrigin
        {
            get { return Clamp(_origin); }
        }

        /// <summary>
        /// Maps a pixel of the displayed image to a client pixel.
        /// </summary>
        public PointF WindowPointFromDataPoint(PointF p)
        {
            float zoom = ZoomFactor;
            PointF origin = DrawingOrigin;
            return new PointF(origin.X + _windowSize.Width / 2.0f + zoom * (p.X - DataSize.Width / 2.0f),
                origin.Y + _windowSize.Height / 2.0f + zoom * (p.Y - DataSize.Height / 2.0f));
        }

        /// <summary>
        /// Maps a client pixel to a pixel of the displayed image.
        /// </summary>
        public PointF DataPointFromWindowPoint(PointF p)
        {
            float zoom = ZoomFactor;
            PointF origin = DrawingOrigin;
            return new PointF((p.X - origin.X - _windowSize.Width / 2.0f) / zoom + DataSize.Width / 2.0f,
                (p.Y - origin.Y - _windowSize.Height / 2.0f) / zoom + DataSize.Height / 2.0f);
        }

        /// <summary>
        /// Multiplies the zoom by factor, keeping the data point under p where the image edges allow.
        /// </summary>
        public void Zoom(Point p, float factor)
        {
            PointF data = DataPointFromWindowPoint(p);
            _zoom = ZoomFactor * factor;
            float zoom = ZoomFactor;
            _origin = Clamp(new PointF(p.X - _windowSize.Width / 2.0f - zoom * (data.X - DataSize.Width / 2.0f),
                p.Y - _windowSize.Height / 2.0f - zoom * (data.Y - DataSize.Height / 2.0f)));
        }

        /// <summary>
        /// Pans the view: the image moves against delta (the mouse's last point minus its new one).
        /// </summary>
        public void Move(Point delta)
        {
            _origin = Clamp(new PointF(_origin.X - delta.X, _origin.Y - delta.Y));
        }

        /// <summary>
        /// Limits an origin so the image covers the window along an axis where it is larger and
        /// stays centred where it is smaller.
        /// </summary>
        private PointF Clamp(PointF origin)
        {
            float zoom = ZoomFactor;
            float maxX = Math.Max(0, (DataSize.Width * zoom - _windowSize.Width) / 2);
            float maxY = Math.Max(0, (DataSize.Height * zoom - _windowSize.Height) / 2);
            return new PointF(Math.Max(-maxX, Math.Min(maxX, origin.X)), Math.Max(-maxY, Math.Min(maxY, origin.Y)));
        }

        /// <summary>
        /// Takes the new client size of the window.
        /// </summary>
        public void NotifyResize(Size size)
        {
            _windowSize = size;
        }
    }
}
