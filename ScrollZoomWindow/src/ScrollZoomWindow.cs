/*
 * Shows a bitmap through a Direct3D 9 renderer in a WinForms control, with panning, wheel zoom,
 * quarter-turn rotation, flips and a draggable crop region stored as fractions of the image. Mouse
 * handlers and public setters change state or set volatile flags and then call Redraw, which only
 * signals the render thread. On that thread OnRender takes _lock, works through the pending flags
 * in a fixed order (init, resize, texture upload, effect reload, LUT upload) and then draws the
 * frame, the region overlay and the labels. UpdateImage copies caller bitmaps into a staging
 * bitmap under the same lock. Two self-rearming thread timers fade the zoom label and the region
 * label.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Linq;
using Rendering;
using Timer = System.Threading.Timer;

namespace ScrollZoomWindow
{
    public class ScrollZoomWindow : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// Carries the crop rectangle in relative image coordinates, where (0,0,1,1) is the whole
        /// image, as OnRegionUpdate copies it from mCropRectangle.
        /// </summary>
        public class RegionUpdateEventArgs : EventArgs
        {
            public RegionUpdateEventArgs(RectangleF r)
            {
                Rectangle = r;
            }

            public RectangleF Rectangle { get; private set; }
        }

        /// <summary>
        /// Hands subscribers the live renderer for each frame so they can draw on top of the image
        /// and region before the frame is flipped.
        /// </summary>
        public class OverlayUpdateEventArgs : EventArgs
        {
            public Rendering.IRenderer Renderer { get; internal set; }
        }

        /// <summary>
        /// Raised from OnRender on the render thread while _lock is held, so handlers run on that
        /// thread and block rendering and UpdateImage until they return.
        /// </summary>
        public event EventHandler<OverlayUpdateEventArgs> OverlayUpdate;
        /// <summary>
        /// Raised on the UI thread by mouse handlers after each change to the crop rectangle.
        /// </summary>
        public event EventHandler<RegionUpdateEventArgs> RegionUpdate;

        protected virtual void OnOverlayUpdate(OverlayUpdateEventArgs e)
        {
            if (OverlayUpdate != null)
                OverlayUpdate(this, e);
        }

        /// <summary>
        /// Requests a frame before notifying, and the event arguments receive a copy of the
        /// RectangleF struct, so later drags do not alter what a handler already received.
        /// </summary>
        protected virtual void OnRegionUpdate()
        {
            Redraw(true);
            if (RegionUpdate != null)
                RegionUpdate(this, new RegionUpdateEventArgs(mCropRectangle));
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stopping the render thread is left to the Disposed handler registered in the
        /// constructor, which base.Dispose raises when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// DoubleBuffered starts out true here, but CreateRenderer turns it off once Direct3D
        /// presents into the window handle.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ScrollZoomWindow
            // 
            this.DoubleBuffered = true;
            this.Name = "ScrollZoomWindow";
            this.ResumeLayout(false);

        }


        #endregion

        /// <summary>
        /// Its OnRender event is wired to OnRender in the constructor, and Redraw calls its Update
        /// to request a frame.
        /// </summary>
        RenderThread _renderThread = new RenderThread();

        /// <summary>
        /// Read once in the constructor, which forces the native window to exist; CreateRenderer
        /// passes it to the renderer from the render thread.
        /// </summary>
        IntPtr        _windowHandle;
        Rendering.IRenderer      _renderer;
        /// <summary>
        /// GPU-side frame sized to _controller.ImageSize; CreateRenderer and UpdateImageInternal
        /// dispose and rebuild it whenever the renderer or the image size changes.
        /// </summary>
        ImageFrame               _currentFrame;
        Rendering.IEffect        _effect;

        /// <summary>
        /// These flags can be set from any thread and are consumed and cleared by OnRender under
        /// _lock; resize and LUT work start as pending, and the constructor also sets
        /// _initRenderer.
        /// </summary>
        volatile bool _resizeGraphics = true;
        volatile bool _updateTexture = false;
        volatile bool _initRenderer = false;
        volatile bool _updateLut = true;
        volatile bool _reloadEffects = false;

        /// <summary>
        /// Holds zoom, angle, image size and drawing origin, and converts between window points and
        /// data points.
        /// </summary>
        ScrollZoomController _controller;
        /// <summary>
        /// Last pointer position of a pan; set on a left press that hits no handle and updated on
        /// each move.
        /// </summary>
        Point? _dragOrigin;

        /// <summary>
        /// Which part of the crop rectangle a left drag moves; None means the drag pans the view
        /// instead.
        /// </summary>
        enum eCropLock
        {
            None,
            LeftTop,
            RightTop,
            RightBottom,
            LeftBottom,
            Middle,
            Left,
            Right,
            Top,
            Bottom
        };

        /// <summary>
        /// Set by MouseDown, read by MouseMove and MouseDoubleClick, reset to None by MouseUp.
        /// </summary>
        eCropLock _lockCropRect = eCropLock.None;
        /// <summary>
        /// Relative coordinates: multiplying by the image or SnapSize dimensions gives pixels, so
        /// (0,0,1,1) selects the whole image.
        /// </summary>
        RectangleF mCropRectangle = new RectangleF(0, 0, 1, 1);

        /// <summary>
        /// One-shot timer whose callback re-arms it for 32 ms after finishing, so ticks never
        /// overlap.
        /// </summary>
        Timer _timer;
        /// <summary>
        /// Re-armed by OnUpdateRoiInfo with either a 32 ms step or a 750 ms hold.
        /// </summary>
        Timer _timerRoiInfo;
        /// <summary>
        /// Per-tick change of the region label alpha: +0.1 while fading in, -0.075 while fading
        /// out.
        /// </summary>
        float _roiInfoAlphaStep = 0.0f;
        /// <summary>
        /// _fadeIn is true while a crop handle is held; _startFadeOut marks that the 750 ms hold
        /// before fading out has begun.
        /// </summary>
        bool _fadeIn = false;
        bool _startFadeOut = false;

        Rendering.ITexture3D _lutTexture;
        MyLabel _lblRegionInfo;
        MyLabel _lblZoomInfo;
        MyProgressBar _progressAutoFocus;
        LoadingInfo _loadingInfo;

        volatile bool _isWaiting = false;
        Timer _waittimer;
        /// <summary>
        /// Staging copy of the latest bitmap, written by UpdateImage and read by
        /// UpdateImageInternal, both under _lock; while null, Render shows the loading indicator.
        /// </summary>
        Bitmap _newImage;

        /// <summary>
        /// Serializes the whole of OnRender against UpdateImage's copy into _newImage.
        /// </summary>
        object _lock = new object();

        /// <summary>
        /// When true, a left press starts a new crop rectangle instead of hit-testing the handles,
        /// and SetCursor shows a cross.
        /// </summary>
        bool _controlEnable = false;

        /// <summary>
        /// True only after CreateEffects has loaded the effect and created the LUT texture; Render
        /// needs it and EnableLut to draw through the effect.
        /// </summary>
        bool _useEffect = false;
        bool ENABLE_FX_FILTER = true;

        public bool EnableLut {get; set;}
        /// <summary>
        /// 16384 bytes is 16 x 16 x 16 cells times 4 bytes per cell, the layout GetLutData produces
        /// and UpdateLut_Internal uploads.
        /// </summary>
        byte[] _lutData = new byte[16384];
        
        /// <summary>
        /// Native block copy used by FillBuffer; it takes raw pointers and a byte count.
        /// </summary>
        [DllImport("AutoWB.dll", EntryPoint = "optimized_memcpy", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void* memcpy(void* dest, void* src, int count);

        /// <summary>
        /// Timers and the render thread are started only at the end, after the overlay labels and
        /// _controller exist, because their callbacks read both.
        /// </summary>
        public ScrollZoomWindow()
        {
            InitializeComponent();

            InitializeOverlay();
            State = ViewState.None;
            RegionEnabled = true;

            Disposed += new EventHandler(ScrollZoomWindow_Disposed);

            // Reading Handle creates the native window here on the UI thread.
            _windowHandle = this.Handle;

            // With Opaque set, WinForms does not paint a background over what the renderer
            // presents.
            SetStyle(ControlStyles.Opaque, true);

            // Runs on a thread-pool thread: fades the zoom label, requests a frame, then schedules
            // itself again 32 ms later.
            _timer = new Timer((o) =>
            {
                OnUpdateZoomInfo();

                Redraw();
                _timer.Change(32, Timeout.Infinite);
            });

            _timerRoiInfo = new Timer((o) =>
            {
                OnUpdateRoiInfo();
            });

            if (!DesignMode)
                _renderThread.OnRender += (s, e) => OnRender();

            this.MouseDown += new MouseEventHandler(control_MouseDown);
            this.MouseMove += new MouseEventHandler(control_MouseMove);
            this.MouseUp += new MouseEventHandler(control_MouseUp);
            this.MouseDoubleClick += new MouseEventHandler(control_MouseDoubleClick);
            this.ParentChanged += new EventHandler(control_ParentChanged);
            this.MouseLeave += new EventHandler(ScrollZoomWindow_MouseLeave);

            this.Paint += new PaintEventHandler(control_Paint);
            this.Resize += new EventHandler(control_Resize);

            _controller = new ScrollZoomController(this);
            // Size used to build the first frame in CreateRenderer; UpdateImageInternal replaces
            // it when a bitmap of another size arrives.
            _controller.ImageSize = new Size(256, 256);

            VFlip = false;
            HFlip = false;

            if (!DesignMode)
            {
                // Makes the first OnRender call Init, so the renderer is created on the render
                // thread.
                _initRenderer = true;
                _renderThread.Start();
                _timer.Change(32, Timeout.Infinite);
                _timerRoiInfo.Change(32, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops the render thread once the control is disposed.
        /// </summary>
        private void ScrollZoomWindow_Disposed(object sender, EventArgs e)
        {
            if (_renderThread != null)
                _renderThread.Stop();
        }

        /// <summary>
        /// Removing before adding relies on delegate equality, so after any number of parent
        /// changes exactly one wheel handler stays attached.
        /// </summary>
        void control_ParentChanged(object sender, EventArgs e)
        {
            MouseWheel -= new MouseEventHandler(control_MouseWheel);
            MouseWheel += new MouseEventHandler(control_MouseWheel);
        }


        /// <summary>
        /// Zooms about the pointer by a factor of 1.2 per event whatever the magnitude of Delta:
        /// 1.0 becomes 1.2 on a positive delta and about 0.833 on a negative one, and zero changes
        /// nothing.
        /// </summary>
        void control_MouseWheel(object sender, MouseEventArgs e)
        {
            Point p = e.Location;
            // The data point under the pointer is recorded before zooming so the pointer can be
            // moved back onto it afterwards.
            PointF pointBeforeZoom = _controller.DataPointFromWindowPoint(p.ToPointF());

            if (e.Delta < 0)
            {
                _controller.Zoom(p, 1.0f / 1.2f);
            }
            else if (e.Delta > 0)
            {
                _controller.Zoom(p, 1.2f);
            }

            // Moves the real mouse pointer to where the recorded data point now lies on screen.
            Cursor.Position = this.PointToScreen(_controller.WindowPointFromDataPoint(pointBeforeZoom).Round());

            ShowZoomInfo();
            Redraw(true);
        }

        /// <summary>
        /// Stretches the crop rectangle to the image edges in the direction of the handle under the
        /// pointer; _lockCropRect comes from the second MouseDown of the double click, which
        /// WinForms raises before MouseDoubleClick and before the MouseUp that resets it.
        /// </summary>
        void control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_lockCropRect == eCropLock.Middle)
            {
                // Center handle: the crop returns to the whole image.
                mCropRectangle.Width = 1;
                mCropRectangle.Height = 1;
                mCropRectangle.X = 0;
                mCropRectangle.Y = 0;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.Top || _lockCropRect == eCropLock.Bottom)
            {
                // Top or bottom edge handle: the crop spans the full image height, keeping X and
                // Width.
                mCropRectangle.Height = 1;
                mCropRectangle.Y = 0;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.Left || _lockCropRect == eCropLock.Right)
            {
                // Left or right edge handle: the crop spans the full image width, keeping Y and
                // Height.
                mCropRectangle.Width = 1;
                mCropRectangle.X = 0;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.RightBottom)
            {
                // Right-bottom corner: left and top stay, so with X 0.2 and Y 0.3 the size becomes
                // 0.8 by 0.7.
                mCropRectangle.Width = 1 - mCropRectangle.X;
                mCropRectangle.Height = 1 - mCropRectangle.Y;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.LeftBottom)
            {
                // Left-bottom corner: Width plus X keeps the right edge where it was before X
                // moves to 0.
                mCropRectangle.Width = mCropRectangle.Width + mCropRectangle.X;
                mCropRectangle.Height = 1 - mCropRectangle.Y;
                mCropRectangle.X = 0;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.LeftTop)
            {
                // Left-top corner: right and bottom edges stay put while the origin moves to
                // (0,0).
                mCropRectangle.Height = mCropRectangle.Height + mCropRectangle.Y;
                mCropRectangle.Width = mCropRectangle.Width + mCropRectangle.X;
                mCropRectangle.X = 0;
                mCropRectangle.Y = 0;
                OnRegionUpdate();
            }

            else if (_lockCropRect == eCropLock.RightTop)
            {
                // Right-top corner: the bottom edge stays while Y moves to 0, and the width runs
                // to the right image edge.
                mCropRectangle.Height = mCropRectangle.Height + mCropRectangle.Y;
                mCropRectangle.Width = 1 - mCropRectangle.X;
                mCropRectangle.Y = 0;
                OnRegionUpdate();
            }

            Redraw(true);
        }

        /// <summary>
        /// On a left press, picks the drag mode by hit-testing an 8 by 8 square around the pointer
        /// against 8 by 8 squares centered on the nine handles of the crop rectangle in window
        /// pixels.
        /// </summary>
        void control_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // RectRelativeToAbsolute gives image-centered pixels, so DrawingOrigin is added to
                // compare with pointer positions.
                RectangleF rect = RectRelativeToAbsolute();
                rect.Offset(_controller.DrawingOrigin);
                RectangleF mouseRect = new RectangleF(e.X - 4, e.Y - 4, 8, 8);
                // The pointer is taken into relative image space and clamped to 0..1 by
                // PointAbsoluteToRelative.
                PointF pointInRelativeSpace = PointAbsoluteToRelative(new PointF(e.X - _controller.DrawingOrigin.X, e.Y - _controller.DrawingOrigin.Y));

                // In this mode the press starts a zero-size rectangle at the pointer with the
                // right-bottom corner held, so the following drag grows it.
                if (ControlEnable)
                {
                    mCropRectangle.X = pointInRelativeSpace.X;
                    mCropRectangle.Y = pointInRelativeSpace.Y;
                    mCropRectangle.Width = 0;
                    mCropRectangle.Height = 0;
                    _lockCropRect = eCropLock.RightBottom;

                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left + rect.Width / 2.0f - 4, rect.Top + rect.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
                {
                    // The center is tested before the corners, so on a rectangle smaller than the
                    // handles a press resolves to a move rather than a resize.
                    _lockCropRect = eCropLock.Middle;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left - 4, rect.Top - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.LeftTop;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Right - 4, rect.Top - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.RightTop;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left - 4, rect.Bottom - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.LeftBottom;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Right - 4, rect.Bottom - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.RightBottom;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left - 4, rect.Top + rect.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.Left;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Right - 4, rect.Top + rect.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.Right;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left + rect.Width / 2.0f - 4, rect.Top - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.Top;
                }
                else if (RectangleF.Intersect(mouseRect, new RectangleF(rect.Left + rect.Width / 2.0f - 4, rect.Bottom - 4, 8, 8)) != RectangleF.Empty)
                {
                    _lockCropRect = eCropLock.Bottom;
                }
                else
                {
                    // No handle hit: the press begins a pan; any other button leaves the previous
                    // mode in place.
                    _lockCropRect = eCropLock.None;
                }
            }

            if (_lockCropRect == eCropLock.None && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                _dragOrigin = e.Location;
                Cursor.Current = System.Windows.Forms.Cursors.Hand;
            }

            // Starts the region label fading in while a handle is held and fading out otherwise.
            UpdateRoiInfo(_lockCropRect != eCropLock.None);
            Redraw(true);
        }

        void ScrollZoomWindow_MouseLeave(object sender, EventArgs e)
        {
            SetCursor(Cursors.Default, false);
        }

        /// <summary>
        /// A left drag pans when no handle is held, moves or resizes the crop rectangle when one
        /// is, and otherwise the pointer only updates the cursor shape.
        /// </summary>
        void control_MouseMove(object sender, MouseEventArgs e)
        {
            if (_lockCropRect == eCropLock.None && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (_dragOrigin.HasValue)
                {
                    // The delta is previous position minus current, so dragging 10 px to the right
                    // passes (-10, 0) to Move.
                    Point delta = _dragOrigin.Value - e.Location.ToSize();
                    _controller.Move(delta);
                }
                _dragOrigin = e.Location;
                Cursor.Current = System.Windows.Forms.Cursors.Hand;
                Redraw();
            }

            else if (_lockCropRect != eCropLock.None && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                PointF relativeDataPointFromMouse = PointF.Empty;

                PointF mousePixelPos = new PointF(e.X - _controller.DrawingOrigin.X, e.Y - _controller.DrawingOrigin.Y);
                relativeDataPointFromMouse = PointAbsoluteToRelative(mousePixelPos);

                switch (_lockCropRect)
                {
                    case eCropLock.Middle:
                        // The rectangle is centered on the pointer and clamped inside the image:
                        // width 0.4 with the pointer at x 0.9 gives 0.7, which passes 1 on the
                        // right, so X becomes 0.6.
                        float mousePosInRelativeSpaceX = relativeDataPointFromMouse.X - mCropRectangle.Width / 2.0f;
                        if (mousePosInRelativeSpaceX < 0)
                        {
                            mousePosInRelativeSpaceX = 0;
                        }
                        else if (mousePosInRelativeSpaceX + mCropRectangle.Width > 1)
                        {
                            mousePosInRelativeSpaceX = 1 - mCropRectangle.Width;
                        }

                        float mousePosInRelativeSpaceY = relativeDataPointFromMouse.Y - mCropRectangle.Height / 2.0f;
                        if (mousePosInRelativeSpaceY < 0)
                        {
                            mousePosInRelativeSpaceY = 0;
                        }
                        else if (mousePosInRelativeSpaceY + mCropRectangle.Height > 1)
                        {
                            mousePosInRelativeSpaceY = 1 - mCropRectangle.Height;
                        }


                        mCropRectangle.X = mousePosInRelativeSpaceX;
                        mCropRectangle.Y = mousePosInRelativeSpaceY;
                        SetCursor(Cursors.SizeAll);
                        break;
                    case eCropLock.LeftTop:
                        // Right and Bottom are read before X and Y change, which keeps the
                        // opposite corner fixed: Right 0.8 and pointer x 0.3 give Width 0.5 and X
                        // 0.3.
                        mCropRectangle.Width = mCropRectangle.Right - relativeDataPointFromMouse.X;
                        mCropRectangle.Height = mCropRectangle.Bottom - relativeDataPointFromMouse.Y;
                        mCropRectangle.X = relativeDataPointFromMouse.X;
                        mCropRectangle.Y = relativeDataPointFromMouse.Y;
                        SetCursor(Cursors.SizeNWSE);
                        break;
                    case eCropLock.RightTop:
                        // Only the top moves vertically here; Bottom is read before Y is
                        // reassigned.
                        mCropRectangle.Width = relativeDataPointFromMouse.X - mCropRectangle.X;
                        mCropRectangle.Height = mCropRectangle.Bottom - relativeDataPointFromMouse.Y;
                        mCropRectangle.Y = relativeDataPointFromMouse.Y;
                        SetCursor(Cursors.SizeNESW);
                        break;
                    case eCropLock.LeftBottom:
                        // The right edge is kept by computing Width from Right before X changes.
                        mCropRectangle.Width = mCropRectangle.Right - relativeDataPointFromMouse.X;
                        mCropRectangle.Height = relativeDataPointFromMouse.Y - mCropRectangle.Y;
                        mCropRectangle.X = relativeDataPointFromMouse.X;
                        SetCursor(Cursors.SizeNESW);
                        break;
                    case eCropLock.RightBottom:
                        mCropRectangle.Width = relativeDataPointFromMouse.X - mCropRectangle.X;
                        mCropRectangle.Height = relativeDataPointFromMouse.Y - mCropRectangle.Y;
                        SetCursor(Cursors.SizeNWSE);
                        break;
                    case eCropLock.Left:
                        mCropRectangle.Width = mCropRectangle.Right - relativeDataPointFromMouse.X;
                        mCropRectangle.X = relativeDataPointFromMouse.X;
                        SetCursor(Cursors.SizeWE);
                        break;
                    case eCropLock.Right:
                        mCropRectangle.Width = relativeDataPointFromMouse.X - mCropRectangle.X;
                        SetCursor(Cursors.SizeWE);
                        break;
                    case eCropLock.Top:
                        mCropRectangle.Height = mCropRectangle.Bottom - relativeDataPointFromMouse.Y;
                        mCropRectangle.Y = relativeDataPointFromMouse.Y;
                        SetCursor(Cursors.SizeNS);
                        break;
                    case eCropLock.Bottom:
                        mCropRectangle.Height = relativeDataPointFromMouse.Y - mCropRectangle.Y;
                        SetCursor(Cursors.SizeNS);
                        break;
                }

                // Dragging an edge past its opposite edge leaves a negative width or height at
                // this point, which is the rectangle Normalize receives.
                mCropRectangle = mCropRectangle.Normalize();
                // Snaps the result to the SnapSize pixel grid before subscribers see it.
                FitRegionToPixels();
                OnRegionUpdate();
            }

            else
            {
                // No button drag: a 5 by 5 square around the pointer only chooses the cursor
                // shape.
                UpdateCursor(new RectangleF(e.X - 2, e.Y - 2, 5, 5), RectRelativeToAbsolute());
            }
        }

        /// <summary>
        /// Ends any handle drag, lets the region label fade out and restores the hover cursor.
        /// </summary>
        void control_MouseUp(object sender, MouseEventArgs e)
        {
            UpdateCursor(new RectangleF(e.X - 2, e.Y - 2, 5, 5), RectRelativeToAbsolute());
            _lockCropRect = eCropLock.None;
            mCropRectangle = mCropRectangle.Normalize();
            UpdateRoiInfo(_lockCropRect != eCropLock.None);
            Redraw();
        }

        /// <summary>
        /// The controller learns the new client size at once; the renderer's own resize is deferred
        /// to the render thread through _resizeGraphics.
        /// </summary>
        void control_Resize(object sender, EventArgs e)
        {
            try
            {
                _controller.NotifyResize(ClientRectangle.Size);
                _resizeGraphics = true;
                Redraw();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In the designer the control is filled with the renderer's clear color; at run time
        /// painting only requests a frame.
        /// </summary>
        void control_Paint(object sender, PaintEventArgs pe)
        {
            if (DesignMode)
            {
                using (Brush b = new SolidBrush(Color.FromArgb(22, 81, 156)))
                    pe.Graphics.FillRectangle(b, pe.ClipRectangle);
            }
            else
            {
                Redraw();
            }
        }

        /// <summary>
        /// Runs on the render thread through Init; any failure becomes a single exception, which
        /// OnRender logs while _initRenderer stays set, so the next frame tries again.
        /// </summary>
        void CreateRenderer()
        {
            if (_renderer != null)
            {
                _renderer.Dispose();
                _renderer = null;
            }

            try
            {
                // Direct3D presents straight into the window handle, so WinForms double buffering
                // is switched off once the renderer takes over.
                this.DoubleBuffered = false;
                _renderer = new Rendering.D3D9Renderer();
                _renderer.Init(_windowHandle);

                // The frame's textures belong to the renderer, so a new renderer always gets a new
                // frame sized to the current image.
                if (_currentFrame != null)
                {
                    _currentFrame.Dispose();
                    _currentFrame = null;
                }
                _currentFrame = new SplittedImageFrame(_renderer, _controller.ImageSize.Width, _controller.ImageSize.Height);

                Util.Log.WriteLine("Selected Graphics Renderer: D3D9");
            }
            catch
            {
                throw new Exception("D3D9Error:  Failed to create d3d9 renderer.");
            }

            _renderer.ClearColor = Color.FromArgb(22, 81, 156);
            _renderer.Origin = new PointF(0, 0);

            // The overlay GUI receives the renderer after every recreation.
            MyGui.Reset(_renderer);
        }

        /// <summary>
        /// Runs on the render thread for each requested frame, and the whole pass holds _lock.
        /// </summary>
        void OnRender(PaintEventArgs pe = null)
        {
            try
            {
                lock (_lock)
                {
                    // Flags cascade downward in a single pass: init forces all later steps, resize
                    // forces texture upload and effect reload, and an effect reload forces a LUT
                    // upload into the new LUT texture.
                    if (_initRenderer)
                    {
                        Init();
                        _initRenderer = false;
                        _updateTexture = true;
                        _resizeGraphics = true;
                        _reloadEffects = true;
                        _updateLut = true;
                    }
                    if (_resizeGraphics)
                    {
                        _renderer.NotifyResize(ClientRectangle.Size);
                        _resizeGraphics = false;
                        _updateTexture = true;
                        _reloadEffects = true;
                    }
                    if (_updateTexture)
                    {
                        UpdateImageInternal();
                        _updateTexture = false;
                    }
                    if (_reloadEffects)
                    {
                        CreateEffects();
                        _reloadEffects = false;
                        _updateLut = true;
                    }
                    if (_updateLut)
                    {
                        UpdateLut_Internal();
                        _updateLut = false;
                    }

                    _renderer.Cls();
                    Render(pe);

                    OnOverlayUpdate(new OverlayUpdateEventArgs() { Renderer = _renderer });

                    // If presenting fails, the device is reset; on success textures and effects
                    // are rebuilt and another frame is requested, otherwise the next frame tries
                    // again.
                    try
                    {
                        _renderer.Flip(pe);
                    }
                    catch
                    {
                        if (_renderer.Reset())
                        {
                            _updateTexture = true;
                            _reloadEffects = true;
                            Redraw();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Util.Log.WriteLine("Exception in ScrollAndZoomWindow::OnRender().");
                Util.Log.WriteException(e);
            }
        }

        /// <summary>
        /// Setting any state drops the staged image, so Render shows the loading indicator until
        /// the next UpdateImage.
        /// </summary>
        public ViewState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                _newImage = null;
            }
        }

        ViewState _state = ViewState.None;

        /// <summary>
        /// Shows the loading indicator while waiting or with no staged image; otherwise draws the
        /// frame centered in the window with zoom, rotation and flips, then the perspective quad or
        /// the crop region, then the GUI.
        /// </summary>
        void Render(PaintEventArgs pe = null)
        {
            try
            {
                if (State == ViewState.WAITING_FOR_IMAGE || _newImage == null)
                {
                    _lblZoomInfo.Visible = false;
                    _lblRegionInfo.Visible = false;
                    _loadingInfo.Visible = true;
                    _loadingInfo.Location = new Point(Size.Width / 2, Size.Height / 2);

                    MyGui.Render();
                }
                else
                {
                    _loadingInfo.Visible = false;
                    PointF center = new PointF(Size.Width / 2.0f, Size.Height / 2.0f);
                    // Flips turn into negative scales: at zoom 2 zx is -2 with HFlip, and zy is -2
                    // normally and 2 with VFlip.
                    float zx = HFlip ? ZoomFactor * -1.0f : ZoomFactor;
                    float zy = VFlip ? -ZoomFactor * -1.0f : -ZoomFactor;

                    _renderer.Blending = Rendering.BlendMode.Copy;
                    // Linear filtering smooths a shrunk image; point filtering keeps magnified
                    // pixels as sharp blocks.
                    _renderer.Filter = ZoomFactor < 1 ? Rendering.FilterMode.Linear : Rendering.FilterMode.Point;
                    _renderer.Alpha = 1f;
                    _renderer.Color = Color.White;
                    _renderer.Origin = Origin;

                    if (_useEffect && EnableLut)
                    {
                        _currentFrame.Render(_renderer, _effect, center.X, center.Y, Angle, zx, zy);
                    }
                    else
                    {
                        _currentFrame.Render(_renderer, center.X, center.Y, Angle, zx, zy);
                    }
                    // A perspective overlay, when enabled, replaces the crop region drawing.
                    if (PerspectiveRoiEnabled)
                    {
                        DrawPerspectiveOverlay();
                    }
                    else if (RegionEnabled)
                    {
                        DrawRegion();
                    }

                    MyGui.Render();
                }
            }
            catch (Exception e)
            {
                Util.Log.WriteLine(e.ToString());
            }
        }

        public Point[] PerspectiveRoi { get; set; }
        public bool PerspectiveRoiEnabled { get; set; }

        /// <summary>
        /// Draws the quadrilateral through the first four PerspectiveRoi points, which are in image
        /// pixels and mapped by TransformPoint, and marks the first point with a 10 px circle; the
        /// array needs at least four entries.
        /// </summary>
        private void DrawPerspectiveOverlay()
        {
            if (PerspectiveRoi == null)
                return;

            _renderer.Filter = Rendering.FilterMode.Linear;
            _renderer.Blending = Rendering.BlendMode.Additive;
            _renderer.Alpha = 1.0f;
            _renderer.Scaling = new SizeF(1, 1);
            _renderer.Rotation = 0;
            _renderer.Origin = new PointF(0, 0);
            _renderer.LineWidth = 3f;

            _renderer.Color = Color.FromArgb(0, 255, 0);
            _renderer.DrawLine(TransformPoint(PerspectiveRoi[0]), TransformPoint(PerspectiveRoi[1]));
            _renderer.DrawLine(TransformPoint(PerspectiveRoi[1]), TransformPoint(PerspectiveRoi[2]));
            _renderer.DrawLine(TransformPoint(PerspectiveRoi[2]), TransformPoint(PerspectiveRoi[3]));
            _renderer.DrawLine(TransformPoint(PerspectiveRoi[3]), TransformPoint(PerspectiveRoi[0]));

            _renderer.LineWidth = 1f;
            _renderer.Color = Color.FromArgb(255, 0, 0);
            var center = TransformPoint(PerspectiveRoi[0]);
            _renderer.DrawOval(center.X - 5, center.Y - 5, 10, 10);
        }

        /// <summary>
        /// Darkens four bands outside the crop rectangle, then outlines it and draws a small
        /// crosshair and nine handles; the top and bottom bands span the full image width, the side
        /// bands only the crop height.
        /// </summary>
        void DrawRegion()
        {
            RectangleF dataRect = RectRelativeToAbsolute();
            // The whole image (0,0,1,1) converted to window pixels bounds the darkened bands.
            RectangleF windowRect = RectRelativeToAbsolute(new RectangleF(0, 0, 1, 1));
            // Center of the crop rectangle, used for the crosshair and the center handle.
            float x = dataRect.Left + (dataRect.Right - dataRect.Left) / 2;
            float y = dataRect.Top + (dataRect.Bottom - dataRect.Top) / 2;

            _renderer.Filter = Rendering.FilterMode.Linear;
            _renderer.Blending = Rendering.BlendMode.Additive;
            _renderer.Color = Color.Black;
            _renderer.Alpha = 0.5f;
            _renderer.Scaling = new SizeF(1, 1);
            _renderer.Rotation = 0;

            _renderer.DrawFilledRectangle(windowRect.X, windowRect.Y, windowRect.Width, dataRect.Top - windowRect.Y);
            _renderer.DrawFilledRectangle(windowRect.X, dataRect.Top, dataRect.Left - windowRect.X, dataRect.Height);
            _renderer.DrawFilledRectangle(dataRect.Right, dataRect.Top, windowRect.Right - dataRect.Right, dataRect.Height);
            _renderer.DrawFilledRectangle(windowRect.X, dataRect.Bottom, windowRect.Width, windowRect.Bottom - dataRect.Bottom);

            _renderer.Color = Color.White;
            _renderer.Alpha = 1;
            _renderer.Scaling = new SizeF(1, 1);
            _renderer.Rotation = 0;

            // Two 11 px bars crossing at the center make the crosshair.
            _renderer.DrawFilledRectangle(x, y - 5, 1, 11);
            _renderer.DrawFilledRectangle(x - 5, y, 11, 1);
            _renderer.DrawRectangle(dataRect);

            DrawRegionHandle(x, y, 7);
            DrawRegionHandle(dataRect.Left, dataRect.Top, 7);
            DrawRegionHandle(dataRect.Right, dataRect.Top, 7);
            DrawRegionHandle(dataRect.Left, dataRect.Bottom, 7);
            DrawRegionHandle(dataRect.Right, dataRect.Bottom, 7);
            DrawRegionHandle(dataRect.Left + dataRect.Width / 2.0f, dataRect.Top, 7);
            DrawRegionHandle(dataRect.Left + dataRect.Width / 2.0f, dataRect.Bottom, 7);
            DrawRegionHandle(dataRect.Left, dataRect.Top + dataRect.Height / 2.0f, 7);
            DrawRegionHandle(dataRect.Right, dataRect.Top + dataRect.Height / 2.0f, 7);
        }

        /// <summary>
        /// A light square of the given size with a darker square 2 px smaller on top leaves a 1 px
        /// light border: for size 7, halfsize is 3, the outer square starts at x-3 and the inner 5
        /// px square at x-2.
        /// </summary>
        void DrawRegionHandle(float x, float y, float size)
        {
            int halfsize = (int)(size / 2);
            _renderer.Color = Color.FromArgb(225, 225, 225);
            _renderer.DrawFilledRectangle(x - halfsize, y - halfsize, size, size);

            _renderer.Color = Color.FromArgb(150, 150, 150);
            _renderer.DrawFilledRectangle(x - (halfsize - 1), y - (halfsize - 1), size - 2, size - 2);
        }

        /// <summary>
        /// Runs on the render thread under _lock; when the staged bitmap's size differs from the
        /// controller's, the image size, the frame and the zoom are reset before the content is
        /// uploaded.
        /// </summary>
        void UpdateImageInternal()
        {
            if (_newImage != null)
            {
                try
                {
                    if (_controller.ImageSize != _newImage.Size)
                    {
                        _controller.ImageSize = _newImage.Size;
                        _controller.NotifyResize(ClientRectangle.Size);
                        if (_currentFrame != null)
                        {
                            _currentFrame.Dispose();
                            _currentFrame = null;
                        }
                        _currentFrame = new SplittedImageFrame(_renderer, _controller.ImageSize.Width, _controller.ImageSize.Height);
                        // A very small zoom is assigned after an image size change; the setter
                        // also shows the zoom label and requests a frame.
                        ZoomFactor = 0.00000001f;
                    }

                    _currentFrame.UpdateContent(_newImage);

                }
                catch (InvalidOperationException)
                {
                    // These two failures schedule a full renderer re-creation on the next frame;
                    // other exceptions are only logged.
                    if (_renderer is Rendering.D3D9Renderer)
                        _initRenderer = true;
                }
                catch (Rendering.MaxTextureSizeException)
                {
                    if (_renderer is Rendering.D3D9Renderer)
                        _initRenderer = true;
                }
                catch (Exception e)
                {
                    Util.Log.WriteException(e);
                }
            }
        }

        /// <summary>
        /// The renderer must exist before CreateImages, since effect creation builds textures
        /// through it.
        /// </summary>
        public void Init()
        {
            CreateRenderer();
            CreateImages();
            ShowZoomInfo();
        }

        /// <summary>
        /// Reads a 64 by 64 bitmap laid out as a 4 by 4 grid of 16 by 16 slices, slice d sitting at
        /// column d % 4 and row d / 4, into 4 bytes per cell in B, G, R order, leaving the fourth
        /// byte 0.
        /// </summary>
        byte[] GetLutData(string filename)
        {
            Bitmap bmp = new Bitmap(filename);
            byte[] lut_data = new byte[16384];
            int step = 16 * 4 * 16;
            int pitch = 4 * 16;
            for (int d = 0; d < 16; d++) //Depth
            {
                int x0 = 16 * (d % 4);
                int y0 = 16 * (d / 4);

                for (int h = 0; h < 16; h++) // Height
                {
                    for (int w = 0; w < 16; w++) //Width
                    {
                        System.Drawing.Color col = bmp.GetPixel(x0 + w, y0 + h);
                        // Byte offset is w*4 + 64*h + 1024*d: for d 5, h 3, w 2 the pixel comes
                        // from (18, 19) and lands at 8 + 192 + 5120 = 5320.
                        lut_data[w * 4 + pitch * h + step * d] = col.B;
                        lut_data[w * 4 + pitch * h + step * d + 1] = col.G;
                        lut_data[w * 4 + pitch * h + step * d + 2] = col.R;
                    }
                }
            }

            return lut_data;
        }

        /// <summary>
        /// Recreates the 16 x 16 x 16 LUT texture, loads the effect file and binds the projection
        /// matrix and the LUT; on any failure the image is drawn without the effect.
        /// </summary>
        void CreateEffects()
        {
            if (DesignMode)
            {
                _useEffect = false;
                return;
            }

            if (ENABLE_FX_FILTER)
            {

                try
                {
                    // The previous table's texture is released before a new one replaces it.
                    if (_lutTexture != null)
                    {
                        _lutTexture.Free();
                        _lutTexture = null;
                    }
                    _lutTexture = _renderer.CreateTexture3D(16, 16, 16);

                    _effect = _renderer.LoadEffect("effect.fx");
                    _effect.CurrentTechnique = _effect.Techniques["Technique0"];
                    // The matrix is copied at load time, which is why OnRender reloads effects
                    // after every resize.
                    _effect.Parameters["worldViewProj"].SetValue(_renderer.WorldViewProjection);
                    _effect.Parameters["lut"].SetValue(_lutTexture);
                    _useEffect = true;
                }
                catch (Exception)
                {
                    _useEffect = false;
                }
            }
        }

        /// <summary>
        /// The byte array is pinned so its address cannot move while the texture copies from it;
        /// with no effect available nothing is uploaded.
        /// </summary>
        unsafe void UpdateLut_Internal()
        {
            if (ENABLE_FX_FILTER && _useEffect)
            {
                fixed (byte* d = _lutData)
                    _lutTexture.UpdateContent((IntPtr)d);
            }
        }

        /// <summary>
        /// Copies into the fixed 16384-byte buffer, where a longer array makes Array.Copy throw and
        /// a shorter one leaves the tail of earlier data; the upload waits for the next rendered
        /// frame, since no redraw is requested.
        /// </summary>
        public void UpdateLut(byte[] lutdata)
        {
            Array.Copy(lutdata, _lutData, lutdata.Length);
            _updateLut = true;
        }

        
        /// <summary>
        /// Called from Init right after CreateRenderer.
        /// </summary>
        void CreateImages()
        {
            CreateEffects(); // Create LUT textures
        }

        public Size DataSize { get { return _controller.DataSize; } }

        public bool VFlip { get; set; }
        public bool HFlip { get; set; }
        /// <summary>
        /// Pixel grid for FitRegionToPixels and PixelRegion; it must be nonzero before a crop drag,
        /// because FitRegionToPixels divides by it.
        /// </summary>
        public Size SnapSize { get; set; }

        public bool RegionEnabled { get; set; }

        /// <summary>
        /// Clearing it restores the default cursor at once; setting it changes the cursor only on
        /// the next pointer event.
        /// </summary>
        public bool ControlEnable
        {
            get { return _controlEnable; }
            set
            {
                _controlEnable = value;
                if (!_controlEnable)
                    SetCursor(Cursors.Default);
            }
        }
     
        /// <summary>
        /// Never draws on the calling thread; it signals the render thread, which then runs
        /// OnRender.
        /// </summary>
        public void Redraw(bool invoke = false)
        {
            _renderThread.Update();
        }

        /// <summary>
        /// Drops the staged image and shows the loading indicator centered in the control.
        /// </summary>
        public void End()
        {
            _newImage = null;
            _loadingInfo.Location = new Point(Size.Width / 2, Size.Height / 2);
            _loadingInfo.Visible = true;
            this.State = ViewState.WAITING_FOR_IMAGE;
        }
        /// <summary>
        /// Drops the staged image, so Render still shows the loading indicator until the first
        /// UpdateImage in live state.
        /// </summary>
        public void Start()
        {
            _newImage = null;
            _loadingInfo.Visible = false;
            this.State = ViewState.Live;
        }
        /// <summary>
        /// The staging bitmap is reused and reallocated only when the size changes, and the caller
        /// keeps ownership of img; the texture upload itself happens on the render thread through
        /// _updateTexture.
        /// </summary>
        public void UpdateImage(Bitmap img, bool redraw = true)
        {
            int width, height;

            lock (_lock)
            {
                width = img.Width;
                height = img.Height;
                try
                {
                    if (_newImage != null)
                    {
                        if (_newImage.Width != img.Width || _newImage.Height != img.Height)
                        {
                            _newImage.Dispose();
                            _newImage = null;
                        }
                    }
                    if (_newImage == null)
                    {
                        _newImage = new System.Drawing.Bitmap(width, height, img.PixelFormat);
                    }
                    FillBuffer(img, _newImage);

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

            }
            _updateTexture = true;

            if (redraw) Redraw(true);
        }

        /// <summary>
        /// Setting the rectangle neither redraws nor raises RegionUpdate.
        /// </summary>
        public RectangleF CropRectangle
        {
            get { return mCropRectangle; }
            set { mCropRectangle = value; }
        }

        /// <summary>
        /// Scales the relative crop to SnapSize, swapping axes at 90 and 270 degrees, with width
        /// and height at least 1: SnapSize 1000 by 500 and crop (0.1, 0.2, 0.5, 0.0005) at angle 0
        /// give (100, 100, 500, 1).
        /// </summary>
        public Rectangle PixelRegion
        {
            get
            {
                if (Angle == 0 || Angle == 180)
                {
                    return new Rectangle((int)(mCropRectangle.X * SnapSize.Width), (int)(mCropRectangle.Y * SnapSize.Height),
                        Math.Max(1, (int)(mCropRectangle.Width * SnapSize.Width)), Math.Max(1, (int)(mCropRectangle.Height * SnapSize.Height)));
                }
                else
                {
                    return new Rectangle((int)(mCropRectangle.X * SnapSize.Height), (int)(mCropRectangle.Y * SnapSize.Width),
                       Math.Max(1, (int)(mCropRectangle.Width * SnapSize.Height)), Math.Max(1, (int)(mCropRectangle.Height * SnapSize.Width)));
                }
            }
        }

        public PointF Origin
        {
            get
            {
                return _controller.DrawingOrigin;
            }
        }

        public int Angle
        {
            get { return _controller.Angle; }
            set
            {
                _controller.Angle = value;
                Redraw();
            }
        }

        /// <summary>
        /// Setting the zoom shows the zoom label and requests a frame.
        /// </summary>
        public float ZoomFactor
        {
            get { return _controller.ZoomFactor; }
            set
            {
                _controller.ZoomFactor = value;
                ShowZoomInfo();
                Redraw(true);
            }
        }
        /// <summary>
        /// Setting true while idle shows the progress bar and starts a 30 ms periodic timer that
        /// advances it; setting true while already waiting does nothing, and setting false hides
        /// the bar and disposes the timer.
        /// </summary>
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                if (!_isWaiting)
                {
                    if (value == true)
                    {
                        
                        _isWaiting = value;
                        _progressAutoFocus.Value = 0;
                        _progressAutoFocus.Visible = true;
                        _waittimer = new Timer((o) =>
                        {
                            OnUpdateAutofocusProgress();
                        });
                        _waittimer.Change(0, 30);
                    }                   
                }
                
                if (!value)
                {
                    // Stop timer
                    _isWaiting = value;
                    _progressAutoFocus.Visible = false;
                    if (_waittimer != null)
                    {
                        _waittimer.Dispose();
                        _waittimer = null;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the wait timer's thread: advances the bar one step and keeps it centered
        /// horizontally 75 px above the control's middle.
        /// </summary>
        void OnUpdateAutofocusProgress()
        {
            _progressAutoFocus.Value += 1;
            _progressAutoFocus.Location = new Point((int)(this.Size.Width / 2.0f - _progressAutoFocus.Size.Width / 2), (int)(this.Size.Height / 2.0f) - 75);

            Redraw();
        }

        /// <summary>
        /// Inverse of RectRelativeToAbsolute, centered on (size - 3) / 2 like
        /// PointAbsoluteToRelative: window 403 wide, image 200 wide at zoom 2 gives an origin of 0,
        /// so a left edge at 100 px maps to 0.25.
        /// </summary>
        RectangleF RectAbsoluteToRelative(RectangleF pixelRect)
        {
            float angle = Angle;
            float zoom = ZoomFactor;

            RectangleF windowRect = new RectangleF(0, 0, Size.Width, Size.Height);
            float widthImage, heightImage, orgX, orgY, left, top, right, bottom;

            if (angle == 0 || angle == 180)
                widthImage = _controller.ImageSize.Width;
            else
                widthImage = _controller.ImageSize.Height;

            if (angle == 0 || angle == 180)
                heightImage = _controller.ImageSize.Height;
            else
                heightImage = _controller.ImageSize.Width;

            widthImage *= zoom;
            heightImage *= zoom;

            orgX = (windowRect.Width - 3) / 2.0f - widthImage / 2.0f; //origin
            orgY = (windowRect.Height - 3) / 2.0f - heightImage / 2.0f;

            left = (pixelRect.Left - orgX) / widthImage;
            top = (pixelRect.Top - orgY) / heightImage;

            right = left + pixelRect.Size.Width / widthImage;
            bottom = top + pixelRect.Size.Height / heightImage;

            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Maps mCropRectangle to window pixels with the scaled image centered in the control and
        /// without DrawingOrigin; the hit tests in MouseDown and UpdateCursor add the origin
        /// afterwards. Window 600, image 200, zoom 2 and a left of 0.25 give 50 px scaled to 100,
        /// plus 300 - 200, so 200.
        /// </summary>
        RectangleF RectRelativeToAbsolute()
        {
            int w = _controller.ImageSize.Width, h = _controller.ImageSize.Height;
            RectangleF rect = mCropRectangle;
            RectangleF windowRect = new RectangleF(0, 0, Size.Width, Size.Height);

            float zoom = ZoomFactor;
            float angle = Angle;

            float widthImage = angle == 0 || angle == 180 ? w : h;
            float heightImage = angle == 0 || angle == 180 ? h : w;
            RectangleF displayedRect = new RectangleF(
                rect.Left * widthImage,
                rect.Top * heightImage,
                rect.Width * widthImage,
                rect.Height * heightImage);

            float displayedLeft = zoom * displayedRect.Left + windowRect.Width / 2.0f - widthImage * zoom / 2.0f;
            float displayedTop = zoom * displayedRect.Top + windowRect.Height / 2.0f - heightImage * zoom / 2.0f;
            float displayedRight = displayedLeft + displayedRect.Width * zoom;
            float displayedBottom = displayedTop + displayedRect.Height * zoom;

            return new RectangleF(displayedLeft, displayedTop, displayedRight - displayedLeft, displayedBottom - displayedTop);
        }

        /// <summary>
        /// Same mapping for any relative rectangle; DrawRegion passes (0,0,1,1) to get the image
        /// bounds.
        /// </summary>
        public RectangleF RectRelativeToAbsolute(RectangleF rect)
        {
            float angle = Angle;
            float zoom = ZoomFactor;

            RectangleF windowRect = new RectangleF(0, 0, Size.Width, Size.Height);


            float widthImage = angle == 0 || angle == 180 ? _controller.ImageSize.Width : _controller.ImageSize.Height;
            float heightImage = angle == 0 || angle == 180 ? _controller.ImageSize.Height : _controller.ImageSize.Width;
            RectangleF displayedRect = new RectangleF(
                rect.Left * widthImage,
                rect.Top * heightImage,
                rect.Width * widthImage,
                rect.Height * heightImage);

            float displayedLeft = zoom * displayedRect.Left + windowRect.Width / 2.0f - widthImage * zoom / 2.0f;
            float displayedTop = zoom * displayedRect.Top + windowRect.Height / 2.0f - heightImage * zoom / 2.0f;
            float displayedRight = displayedLeft + displayedRect.Width * zoom;
            float displayedBottom = displayedTop + displayedRect.Height * zoom;

            return new RectangleF(displayedLeft, displayedTop, displayedRight - displayedLeft, displayedBottom - displayedTop);
        }

        /// <summary>
        /// Expects a point with DrawingOrigin already subtracted; the result is clamped to 0..1, so
        /// dragging past the image pins the rectangle to its edge.
        /// </summary>
        PointF PointAbsoluteToRelative(PointF p)
        {
            float angle = _controller.Angle;
            float zoom = _controller.ZoomFactor;

            RectangleF windowRect = new RectangleF(0, 0, Size.Width, Size.Height);
            float widthImage, heightImage, orgX, orgY;

            if (angle == 0 || angle == 180)
                widthImage = _controller.ImageSize.Width;
            else
                widthImage = _controller.ImageSize.Height;

            if (angle == 0 || angle == 180)
                heightImage = _controller.ImageSize.Height;
            else
                heightImage = _controller.ImageSize.Width;

            widthImage *= zoom;
            heightImage *= zoom;

            orgX = (windowRect.Width - 3) / 2.0f - widthImage / 2.0f; //origin
            orgY = (windowRect.Height - 3) / 2.0f - heightImage / 2.0f;
            float x = (p.X - orgX) / widthImage;
            if (x < 0)
                x = 0;
            else if (x > 1)
                x = 1;
            float y = (p.Y - orgY) / heightImage;
            if (y < 0)
                y = 0;
            else if (y > 1)
                y = 1;

            return new PointF(x, y);
        }

        /// <summary>
        /// Rounds each of X, Y, Width and Height on its own to whole SnapSize pixels, with the axes
        /// swapped at 90 and 270 degrees and fractions above 0.5 rounding up: at 100 px wide, X
        /// 0.123 becomes 0.12 and Width 0.4567 becomes 0.46.
        /// </summary>
        void FitRegionToPixels()
        {
            float w = SnapSize.Height, h = SnapSize.Width;
            if (Angle == 0 || Angle == 180)
            {
                w = SnapSize.Width;
                h = SnapSize.Height;
            }

            RectangleF r = new RectangleF(mCropRectangle.X * w, mCropRectangle.Y * h, mCropRectangle.Width * w, mCropRectangle.Height * h);

            int width0 = (int)r.Width;
            r.Width = r.Width - width0 > 0.5f ? width0 + 1 : width0;

            int height0 = (int)r.Height;
            r.Height = r.Height - height0 > 0.5f ? height0 + 1 : height0;

            int x0 = (int)r.X;
            r.X = r.X - x0 > 0.5f ? x0 + 1 : x0;

            int y0 = (int)r.Y;
            r.Y = r.Y - y0 > 0.5f ? y0 + 1 : y0;

            mCropRectangle = new RectangleF(r.X / w, r.Y / h, r.Width / w, r.Height / h);
        }

        /// <summary>
        /// Maps an image-pixel point to a window point, applying rotation and flips and then a
        /// final horizontal mirror before the controller conversion. At 90 degrees without flips,
        /// (10, 20) becomes (width - 20, 10), and the final mirror passes (20, 10) to
        /// WindowPointFromDataPoint.
        /// </summary>
        PointF TransformPoint(Point p1)
        {
            int w = _controller.ImageSize.Width;
            int h = _controller.ImageSize.Height;
            int width = Angle == 0 || Angle == 180 ? w : h;
            int height = Angle == 0 || Angle == 180 ? h : w;

            if (Angle == 270)
            {
                int temp = p1.Y;
                p1.Y = height - p1.X;
                p1.X = temp;

                if (VFlip)
                {
                    p1.X = width - p1.X;
                }
                if (HFlip)
                {
                    p1.Y = height - p1.Y;
                }
            }
            else if (Angle == 90)
            {
                int temp = p1.X;
                p1.X = width - p1.Y;
                p1.Y = temp;

                if (VFlip)
                {
                    p1.X = width - p1.X;
                }
                if (HFlip)
                {
                    p1.Y = height - p1.Y;
                }
            }

            else if (Angle == 0)
            {
                p1.X = width - p1.X;
                p1.Y = height - p1.Y;

                if (HFlip)
                {
                    p1.X = width - p1.X;
                }
                if (VFlip)
                {
                    p1.Y = height - p1.Y;
                }
            }
            else if (Angle == 180)
            {
                if (HFlip)
                {
                    p1.X = width - p1.X;
                }
                if (VFlip)
                {
                    p1.Y = height - p1.Y;
                }
            }
            return _controller.WindowPointFromDataPoint(new PointF(width - p1.X, p1.Y));
        }

        /// <summary>
        /// Only sets the fade direction and step; the region info timer applies them.
        /// </summary>
        void UpdateRoiInfo(bool fadeIn)
        {
            _fadeIn = fadeIn;
            if (!_fadeIn)
            {
                _startFadeOut = false;
            }
            _roiInfoAlphaStep = _fadeIn ? 0.1f : -0.075f;
        }

        /// <summary>
        /// Runs every 32 ms: fading in takes about 10 ticks; once the label is fully opaque and no
        /// handle is held, it waits 750 ms, then fades at 0.075 per tick, reaching 0 after 14
        /// ticks, about 0.45 s.
        /// </summary>
        void OnUpdateRoiInfo()
        {
            if (!_startFadeOut && _lblRegionInfo.Alpha == 1 && !_fadeIn)
            {
                _startFadeOut = true;
                _timerRoiInfo.Change(750, Timeout.Infinite);
            }
            else
            {
                // Clamping to 0..1 keeps the alpha at 1 while a handle stays held and at 0 once
                // faded out.
                _lblRegionInfo.Alpha = Math.Min(1, Math.Max(0, _lblRegionInfo.Alpha + _roiInfoAlphaStep));
                _timerRoiInfo.Change(32, Timeout.Infinite);
            }

            if (_lblRegionInfo.Alpha > 0)
            {
                if (!_lblRegionInfo.Visible)
                {
                    _lblRegionInfo.Visible = true;
                }
                // The text is rebuilt on each tick while visible, so it follows the region during
                // a drag.
                _lblRegionInfo.Text = string.Format("x:{0} y:{1} width:{2} height:{3}", PixelRegion.X, PixelRegion.Y, PixelRegion.Width, PixelRegion.Height);
                Redraw();
            }
            else if (_lblRegionInfo.Visible)
            {
                _lblRegionInfo.Visible = false;
                Redraw();
            }
        }

        /// <summary>
        /// Runs every 32 ms. After ShowZoomInfo sets alpha to 1, the label fades by 0.05 per
        /// tick, gone after about 20 ticks or 0.64 s.
        /// </summary>
        void OnUpdateZoomInfo()
        {
            _lblZoomInfo.Alpha = Math.Max(0, _lblZoomInfo.Alpha - 0.05f);
            if (_lblZoomInfo.Alpha > 0)
            {
                // Integer percentage, truncated: a zoom of 1.234 shows 123%.
                _lblZoomInfo.Text = (int)(ZoomFactor * 100) + "%";
                SizeF textsize = _lblZoomInfo.TextSize;
                // The box is the text size plus 42 by 12 px of padding, so it is shifted by half
                // of that (21, 6) to stay centered on the control.
                _lblZoomInfo.Location = new Point(Size.Width / 2 - (int)textsize.Width / 2 - 21, Size.Height / 2 - (int)textsize.Height / 2 - 6);
                _lblZoomInfo.Size = new Size((int)textsize.Width + 42, (int)textsize.Height + 12);
                _lblZoomInfo.Visible = true;
            }
            else if (_lblZoomInfo.Visible)
            {
                _lblZoomInfo.Visible = false;
            }
        }

        /// <summary>
        /// Builds the overlay items used by Render and the timers; the region and zoom labels start
        /// fully transparent, and the progress bar and loading indicator start hidden.
        /// </summary>
        void InitializeOverlay()
        {
            _lblRegionInfo = new MyLabel("dfafsdfsdfsdfsdfsdfsdfsdfs");
            _lblRegionInfo.Location = new Point(5, 5);
            _lblRegionInfo.BackColor = Color.FromArgb(155, Color.FromArgb(50, 50, 50));
            _lblRegionInfo.Color = Color.White;
            _lblRegionInfo.BorderEnabled = false;
            _lblRegionInfo.AutoSize = true;
            _lblRegionInfo.Font = new Font("Arial", 10, FontStyle.Regular);
            _lblRegionInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblRegionInfo.Alpha = 0f;

            _lblZoomInfo = new MyLabel("dassdfsdfsdfsdf");
            _lblZoomInfo.Visible = true;
            _lblZoomInfo.BackColor = Color.FromArgb(150, 50, 50, 50);
            _lblZoomInfo.Color = Color.White;
            _lblZoomInfo.BorderEnabled = true;
            _lblZoomInfo.BorderColor = Color.FromArgb(150, 225, 225, 225);
            _lblZoomInfo.BorderWidth = 2;
            _lblZoomInfo.AutoSize = false;
            _lblZoomInfo.Font = new Font("Arial", 18, FontStyle.Bold);
            _lblZoomInfo.TextAlign = ContentAlignment.MiddleCenter;
            _lblZoomInfo.Size = new Size(250, 50);
            _lblZoomInfo.Alpha = 0f;

            _progressAutoFocus = new MyProgressBar("Autofocus");
            _progressAutoFocus.Location = new Point(20, 20);
            _progressAutoFocus.Visible = false;
            _progressAutoFocus.BackColor = Color.FromArgb(120, 50, 50, 50);
            _progressAutoFocus.Color = Color.FromArgb(255, 255, 255);
            _progressAutoFocus.BorderEnabled = true;
            _progressAutoFocus.BorderColor = Color.FromArgb(180, 255, 255, 255);
            _progressAutoFocus.BorderWidth = 2;
            _progressAutoFocus.Size = new Size(150, 25);
            _progressAutoFocus.Value = 50;

            _loadingInfo = new LoadingInfo();
            _loadingInfo.Location = new Point(20, 20);
            _loadingInfo.Visible = false;
            _loadingInfo.Size = new Size(100, 100);
        }

        /// <summary>
        /// Makes the zoom label fully opaque; the 32 ms timer then fades it and refreshes its text.
        /// </summary>
        void ShowZoomInfo()
        {
            _lblZoomInfo.Alpha = 1;
        }

        /// <summary>
        /// Copies the whole pixel buffer in one block of |stride| * height bytes, which needs both
        /// bitmaps to share size and pixel format; UpdateImage creates dst from src's size and
        /// format. Stride is negative for bottom-up bitmaps, hence the absolute value.
        /// </summary>
        unsafe void FillBuffer(Bitmap src, Bitmap dst)
        {
            int width = dst.Width;
            int height = dst.Height;

            BitmapData dt_srcdata = src.LockBits(new Rectangle(0, 0, width, height),
                                   ImageLockMode.ReadOnly, src.PixelFormat);

            BitmapData dt_dstdata = dst.LockBits(new Rectangle(0, 0, width, height),
                                   ImageLockMode.WriteOnly, dst.PixelFormat);

            byte* src_scan = (byte*)dt_srcdata.Scan0.ToPointer();
            byte* dst_scan = (byte*)dt_dstdata.Scan0.ToPointer();

            memcpy(dst_scan, src_scan, Math.Abs(dt_dstdata.Stride) * height);


            dst.UnlockBits(dt_dstdata);
            src.UnlockBits(dt_srcdata);
        }

        /// <summary>
        /// With ControlEnable set the cross cursor overrides the requested one, unless
        /// allowCrossCursor is false, as when the pointer leaves the control.
        /// </summary>
        void SetCursor(Cursor c, bool allowCrossCursor = true)
        {
            if (ControlEnable && allowCrossCursor)
            {
                Cursor.Current = Cursors.Cross;
            }
            else
            {
                Cursor.Current = c;
            }
        }

        /// <summary>
        /// Uses the same handle squares and test order as MouseDown, so the cursor shape shown on
        /// hover matches the drag mode a press would select.
        /// </summary>
        void UpdateCursor(RectangleF mouseRect, RectangleF r)
        {
            r.Offset(_controller.DrawingOrigin);

            if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left + r.Width / 2.0f - 4, r.Top + r.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeAll);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left - 4, r.Top - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNWSE);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Right - 4, r.Top - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNESW);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left - 4, r.Bottom - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNESW);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Right - 4, r.Bottom - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNWSE);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left - 4, r.Top + r.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeWE);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Right - 4, r.Top + r.Height / 2.0f - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeWE);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left + r.Width / 2.0f - 4, r.Top - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNS);
            }
            else if (RectangleF.Intersect(mouseRect, new RectangleF(r.Left + r.Width / 2.0f - 4, r.Bottom - 4, 8, 8)) != RectangleF.Empty)
            {
                SetCursor(Cursors.SizeNS);
            }

            else
            {
                SetCursor(Cursors.Default);
            }
        }
    }
}
