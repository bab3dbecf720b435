/*
 * Splits a large image into a grid of 512×512 textures so it can be uploaded and drawn through an
 * IRenderer one piece at a time. The constructor sizes the grid and creates every texture up
 * front. UpdateContent copies a bitmap's pixels into the tiles and sets each tile's handle. Only
 * after that first copy do the Render overloads draw anything. Both Render overloads draw every
 * tile at the same position, angle and scale, and rely on the per-tile handles to lay the pieces
 * out. Dispose frees the textures once.
 */
using System;
using Rendering;
using System.Drawing;
using System.Drawing.Imaging;
namespace ScrollZoomWindow
{
    public interface ImageFrame : IDisposable
    {
        void UpdateContent(Bitmap bmp);

        void Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy);

        void Render(IRenderer renderer, float x, float y, float angle, float sx, float sy);

        Size Size
        {
            get;
        }
    }

    public class SplittedImageFrame : ImageFrame
    {
        /// <summary>
        /// Tile edge in pixels. Every texture is created at this full size, even in the last row or
        /// column where the image covers only part of it.
        /// </summary>
        private static Size MaxSize = new Size(512, 512);
        
        IRenderer _renderer;
        ITexture[][] _textures;

        public SplittedImageFrame(IRenderer renderer, int width, int height)
        {
            _renderer = renderer;
            Size = new Size(width, height);
            FrameSize = new Size(MaxSize.Width, MaxSize.Height);

            // Grid dimensions round up. A width of 1000 gives 1000 / 512 = 1, plus 1 for the
            // remainder, so 2 columns; a width of 1024 gives exactly 2.
            _mapWidth = width / MaxSize.Width;
            _mapHeight = height / MaxSize.Height;

            _mapWidth += width % MaxSize.Width == 0 ? 0 : 1;
            _mapHeight += height % MaxSize.Height == 0 ? 0 : 1;

            _textures = new ITexture[_mapHeight][];
            for (int i = 0; i < _mapHeight; i++)
            {
                _textures[i] = new ITexture[_mapWidth];
                for (int j = 0; j < _mapWidth; j++)
                {
                    _textures[i][j] = renderer.CreateTexture(MaxSize.Width, MaxSize.Height, eTextureFlags.Update);
                }
            }
        }

        private Size Size
        {
            get;
            set;
        }

        private Size FrameSize
        {
            get;
            set;
        }

        private Size InternalSize
        {
            get;
            set;
        }

        /// <summary>
        /// Stays true until the first UpdateContent finishes; both Render overloads return without
        /// drawing while it is set.
        /// </summary>
        private bool _needUpdate = true;

        private object lockObj = new object();

        void ImageFrame.UpdateContent(Bitmap bmp)
        {
            // Locks the bitmap object itself, so this copy is serialized with any other code that
            // locks the same Bitmap instance.
            lock (bmp)
            {
                // x and y start at half the frame size and drop by one tile edge per column and
                // per row, so each tile's handle is the frame centre minus the tile's top-left
                // corner. For a 1000×600 frame, row 0, column 1 gets (500 - 512, 300) = (-12,
                // 300).
                int x = Size.Width / 2;
                int y = Size.Height / 2;

                bmpWidth = bmp.Width;
                bmpHeight = bmp.Height;
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmpWidth, bmpHeight), System.Drawing.Imaging.ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);

                int scanWidth = Math.Abs(data.Stride);
                // With a negative stride the rows run upward in memory, so the pointer is moved to
                // the lowest-addressed row and rows are then walked forward by the absolute
                // stride.
                IntPtr pointer = data.Scan0 + (data.Stride < 0 ? data.Stride * (data.Height - 1) : 0);

                for (int i = 0; i < _mapHeight; i++)
                {
                    for (int j = 0; j < _mapWidth; j++)
                    {
                        IntPtr p = pointer + scanWidth * FrameSize.Width * i + FrameSize.Width * 4 * j;

                        int bpx = j * FrameSize.Width;
                        int bpy = i * FrameSize.Height;

                        int width = FrameSize.Width;
                        int height = FrameSize.Height;

                        // Tiles that lie wholly past the bitmap's edge are left untouched and do
                        // not advance x.
                        if (bpx < bmpWidth && bpy < bmpHeight)
                        {
                            // Clips the last column or row to the bitmap. At bpx 512 with a
                            // 1000-pixel-wide bitmap, the copied width is 512 - (1024 - 1000) =
                            // 488.
                            if (bpx + FrameSize.Width > bmpWidth)
                            {
                                width = FrameSize.Width - ((bpx + FrameSize.Width) - bmpWidth);
                            }
                            if (bpy + FrameSize.Height > bmpHeight)
                            {
                                height = FrameSize.Height - ((bpy + FrameSize.Height) - bmpHeight);
                            }
                            _textures[i][j].UpdateContent(p, new Size(width, height), scanWidth);
                            _textures[i][j].Handle = new PointF(x, y);
                            x -= FrameSize.Width;
                        }
                    }
                    x = Size.Width / 2;
                    y -= FrameSize.Height;
                }
                bmp.UnlockBits(data);

                _needUpdate = false;
            }
        }

        private bool disposed = false;

        public void Dispose() {
            Dispose(true);
            // Forces a collection straight away, so released texture wrappers are
            // reclaimed promptly.
            GC.Collect();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees and nulls each tile under lockObj; the disposed flag makes any later call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    lock(lockObj) {
                        for (int i = 0; i < _mapHeight; i++)
                        {
                            for (int j = 0; j < _mapWidth; j++)
                            {
                                if (_textures[i][j] != null)
                                {
                                    _textures[i][j].Free();
                                    _textures[i][j] = null;
                                }
                            }
                        }
                    }                 
                }
                disposed = true;
            }
        }

        private int _mapWidth;
        private int _mapHeight;

        void ImageFrame.Render(IRenderer renderer, IEffect effect, float x, float y, float angle, float sx, float sy)
        {
            if (_needUpdate)
            {
                return;
            }

            renderer.Effect = effect;
            // Any exception in the loop is swallowed, which ends drawing at the failing tile; the
            // renderer's effect is cleared afterwards either way.
            try
            {
                for (int i = 0; i < _mapHeight; i++)
                {
                    for (int j = 0; j < _mapWidth; j++)
                    {
                        // Binds the current tile to the effect's testTexture parameter before
                        // drawing it.
                        effect.Parameters["testTexture"].SetValue(_textures[i][j]);
                        renderer.DrawTexture(_textures[i][j], x, y, angle, sx, sy);
                    }
                }
            }
            catch { }
            renderer.Effect = null;
        }

        void ImageFrame.Render(IRenderer renderer, float x, float y, float angle, float sx, float sy)
        {
            if (_needUpdate)
            {
                return;
            }
            for (int i = 0; i < _mapHeight; i++)
            {
                for (int j = 0; j < _mapWidth; j++)
                {
                    renderer.DrawTexture(_textures[i][j], x, y, angle, sx, sy);
                }
            }
        }

        /// <summary>
        /// Returns the frame size given to the constructor, not the size of the last bitmap copied.
        /// </summary>
        Size ImageFrame.Size
        {
            get
            {
                return Size;
            }
        }

        /// <summary>
        /// Size of the last bitmap copied, used to clip the edge tiles.
        /// </summary>
        private int bmpWidth;

        private int bmpHeight;
    }
}
