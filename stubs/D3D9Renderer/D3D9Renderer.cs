// Stand-in for the Direct3D 9 renderer (Rendering.D3D9Renderer), which needs Direct3D and is not
// on this host. It draws with System.Drawing into an off-screen bitmap and shows that bitmap in
// the window given to Init on every Flip. Shader effects and 3D textures are not supported.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using D3DXMath;

namespace Rendering
{
    /// <summary>
    /// A 2D renderer drawing into a back buffer bitmap; Flip swaps it with the front buffer that
    /// the window shows.
    /// </summary>
    public class D3D9Renderer : IRenderer
    {
        private readonly object _frontLock = new object();
        private Control _control;
        private Bitmap _backBuffer;
        private Bitmap _frontBuffer;
        private Graphics _graphics;
        private volatile bool _presentPending;

        public D3D9Renderer()
        {
            Scaling = new SizeF(1, 1);
            Color = Color.White;
            Alpha = 1;
            LineWidth = 1;
        }

        public Color ClearColor { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        public float LineWidth { get; set; }
        public PointF Origin { get; set; }
        public SizeF Scaling { get; set; }
        public float Rotation { get; set; }
        public BlendMode Blending { get; set; }
        public FilterMode Filter { get; set; }

        /// <summary>
        /// Binds the renderer to the control whose window handle is given.
        /// </summary>
        public void Init(IntPtr window)
        {
            _control = Control.FromHandle(window);
            if (_control == null)
            {
                throw new InvalidOperationException("No control has this window handle.");
            }
            NotifyResize(_control.ClientSize);
        }

        /// <summary>
        /// Makes new back and front buffers of the window's client size.
        /// </summary>
        public void NotifyResize(Size size)
        {
            lock (_frontLock)
            {
                DisposeBuffers();
                _backBuffer = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
                _frontBuffer = new Bitmap(_backBuffer.Width, _backBuffer.Height, PixelFormat.Format32bppArgb);
                CreateGraphics();
            }
        }

        private void CreateGraphics()
        {
            _graphics = Graphics.FromImage(_backBuffer);
            _graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        }

        public void Cls()
        {
            _graphics.ResetTransform();
            _graphics.Clear(ClearColor);
        }

        /// <summary>
        /// Shows the back buffer: on the given paint event's graphics, or (with null, as the
        /// render thread calls it) through the control's own thread without waiting for it.
        /// </summary>
        public void Flip(PaintEventArgs pe)
        {
            if (pe != null)
            {
                pe.Graphics.DrawImageUnscaled(_backBuffer, 0, 0);
                return;
            }
            lock (_frontLock)
            {
                Bitmap shown = _backBuffer;
                _backBuffer = _frontBuffer;
                _frontBuffer = shown;
                _graphics.Dispose();
                CreateGraphics();
            }
            if (!_presentPending)
            {
                _presentPending = true;
                try
                {
                    _control.BeginInvoke(new MethodInvoker(Present));
                }
                catch
                {
                    _presentPending = false;
                    throw;
                }
            }
        }

        private void Present()
        {
            _presentPending = false;
            lock (_frontLock)
            {
                if (_frontBuffer == null || _control.IsDisposed)
                {
                    return;
                }
                using (Graphics g = _control.CreateGraphics())
                {
                    g.DrawImageUnscaled(_frontBuffer, 0, 0);
                }
            }
        }

        /// <summary>
        /// Nothing is lost on this renderer; it stays usable while its window exists.
        /// </summary>
        public bool Reset()
        {
            return DeviceValid;
        }

        public bool DeviceValid
        {
            get { return _control != null && !_control.IsDisposed && _control.IsHandleCreated; }
        }

        public void Dispose()
        {
            lock (_frontLock)
            {
                DisposeBuffers();
            }
        }

        private void DisposeBuffers()
        {
            _graphics?.Dispose();
            _backBuffer?.Dispose();
            _frontBuffer?.Dispose();
            _frontBuffer = null;
        }

        public IFont LoadFont(string fontfamily, float size, FontStyle style)
        {
            return new GdiFont(new Font(fontfamily, size, style));
        }

        public SizeF MeasureString(string text, IFont font)
        {
            return _graphics.MeasureString(text, ((GdiFont)font).Font);
        }

        public void DrawText(string text, float x, float y, IFont font)
        {
            using (Brush brush = new SolidBrush(DrawColor))
            {
                Prepare().DrawString(text, ((GdiFont)font).Font, brush, x, y);
            }
        }

        public void DrawLine(PointF p1, PointF p2)
        {
            DrawLine(p1.X, p1.Y, p2.X, p2.Y);
        }

        public void DrawLine(float x0, float y0, float x1, float y1)
        {
            using (Pen pen = new Pen(DrawColor, LineWidth))
            {
                Prepare().DrawLine(pen, x0, y0, x1, y1);
            }
        }

        public void DrawRectangle(RectangleF rect)
        {
            using (Pen pen = new Pen(DrawColor, LineWidth))
            {
                Prepare().DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            }
        }

        public void DrawFilledRectangle(float x, float y, float width, float height)
        {
            using (Brush brush = new SolidBrush(DrawColor))
            {
                Prepare().FillRectangle(brush, x, y, width, height);
            }
        }

        /// <summary>
        /// A filled ellipse in the given box.
        /// </summary>
        public void DrawOval(float x, float y, float width, float height)
        {
            using (Brush brush = new SolidBrush(DrawColor))
            {
                Prepare().FillEllipse(brush, x, y, width, height);
            }
        }

        public ITexture CreateTexture(int width, int height, eTextureFlags flags)
        {
            return new GdiTexture(width, height);
        }

        /// <summary>
        /// Draws the uploaded part of the texture with its Handle at Origin + (x, y), turned by
        /// rotation degrees (clockwise on screen) and scaled by sx, sy (negative mirrors).
        /// </summary>
        public void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy)
        {
            GdiTexture texture = (GdiTexture)tex;
            if (texture.Used.IsEmpty)
            {
                return;
            }
            Graphics g = Prepare();
            g.ResetTransform();
            g.TranslateTransform(Origin.X + x, Origin.Y + y);
            g.RotateTransform(rotation);
            g.ScaleTransform(sx, sy);
            g.TranslateTransform(-texture.Handle.X, -texture.Handle.Y);
            Rectangle part = new Rectangle(Point.Empty, texture.Used);
            g.DrawImage(texture.Bitmap, part, part, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The colour of the next primitive: Color's RGB with the opacity of Alpha.
        /// </summary>
        private Color DrawColor
        {
            get { return Color.FromArgb((int)(Math.Max(0, Math.Min(1, Alpha)) * 255), Color); }
        }

        /// <summary>
        /// Sets the back buffer's transform (Origin, Rotation, Scaling), blending and filter.
        /// Additive blending is drawn as plain alpha blending, which GDI+ is limited to.
        /// </summary>
        private Graphics Prepare()
        {
            _graphics.ResetTransform();
            _graphics.TranslateTransform(Origin.X, Origin.Y);
            _graphics.RotateTransform(Rotation);
            _graphics.ScaleTransform(Scaling.Width, Scaling.Height);
            _graphics.CompositingMode = Blending == BlendMode.Copy ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            _graphics.InterpolationMode = Filter == FilterMode.Point ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
            _graphics.PixelOffsetMode = PixelOffsetMode.Half;
            return _graphics;
        }

        public ITexture3D CreateTexture3D(int width, int height, int depth) { throw new NotSupportedException(); }
        public IEffect LoadEffect(string filename) { throw new NotSupportedException(); }
        public IEffect Effect { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public ITexture LoadTexture(string filename, bool automidhandle) { throw new NotSupportedException(); }
        public ITexture LoadTexture(Type type, string filename, bool automidhandle) { throw new NotSupportedException(); }
        public ITexture CreateTexture(int width, int height, bool automidhandle) { throw new NotSupportedException(); }
        public ITexture CreateTexture(Bitmap bmp, bool automidhandle) { throw new NotSupportedException(); }
        public void DrawTexture(ITexture tex, float x, float y, float rotation, float sx, float sy, PointF[] coords) { throw new NotSupportedException(); }
        public void DrawTexture(ITexture tex, float x, float y, float width, float height) { throw new NotSupportedException(); }
        public void DrawTexture(ITexture tex, float x, float y) { throw new NotSupportedException(); }
        public void DrawTextureExt(ITexture tex, float x, float y, float width, float height, PointF[] coords) { throw new NotSupportedException(); }
        public Bitmap BackBufferBitmap(int x, int y, int width, int height) { throw new NotSupportedException(); }
        public PointF Handle { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public Matrix4 WorldViewProjection { get { throw new NotSupportedException(); } }
        public Matrix4 WorldMatrix { get { throw new NotSupportedException(); } }
        public Matrix4 ViewMatrix { get { throw new NotSupportedException(); } }
        public Matrix4 ProjectionMatrix { get { throw new NotSupportedException(); } }

        /// <summary>
        /// A font made by LoadFont.
        /// </summary>
        private class GdiFont : IFont
        {
            public GdiFont(Font font)
            {
                Font = font;
            }

            public Font Font { get; }
            public FontStyle Style { get { return Font.Style; } }
            public int Height { get { return Font.Height; } }
            public string FontFamily { get { return Font.FontFamily.Name; } }
        }

        /// <summary>
        /// A texture held as a bitmap; Used is the part the last upload filled.
        /// </summary>
        private class GdiTexture : ITexture
        {
            public GdiTexture(int width, int height)
            {
                Bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            }

            public Bitmap Bitmap { get; private set; }
            public Size Used { get; private set; }
            public Size Size { get { return Bitmap.Size; } }
            public PointF Handle { get; set; }

            /// <summary>
            /// Copies size.Height rows of size.Width 4-byte pixels, stride bytes apart, into the
            /// top left of the texture.
            /// </summary>
            public unsafe void UpdateContent(IntPtr ptr, Size size, int stride)
            {
                BitmapData data = Bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                for (int row = 0; row < size.Height; row++)
                {
                    Buffer.MemoryCopy((byte*)ptr + (long)row * stride, (byte*)data.Scan0 + (long)row * data.Stride, data.Stride, size.Width * 4);
                }
                Bitmap.UnlockBits(data);
                Used = size;
            }

            public void Free()
            {
                Bitmap.Dispose();
            }

            public void UpdateContent(Bitmap image) { throw new NotSupportedException(); }
            public bool AutoMidHandle { set { throw new NotSupportedException(); } }
        }
    }
}
