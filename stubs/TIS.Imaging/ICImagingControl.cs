// Stands in for The Imaging Source camera SDK (TIS.Imaging): the imaging control with one camera.
// Live frames are made on a worker thread at the frame rate from the image file named by the
// environment variable TIS_STANDIN_IMAGE (read again for every frame and scaled to the video
// format; no frame while the named file is missing), or a plain grey frame when it is unset.
// Frames are laid out bottom row first, as a camera's RGB32 device-independent bitmaps are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TIS.Imaging
{
    /// <summary>
    /// A camera as the SDK lists it.
    /// </summary>
    public class Device
    {
        internal Device(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static explicit operator string(Device device)
        {
            return device.Name;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The driver's kernel-streaming COM interfaces do not exist on this host.
        /// </summary>
        public T GetInternalInterface<T>() where T : class
        {
            throw new NotSupportedException("Kernel-streaming interfaces are not available on this host.");
        }
    }

    /// <summary>
    /// Opens one camera by name, offers its video formats, frame rates and VCD properties, and runs
    /// live video into the sink through the device frame filters.
    /// </summary>
    public class ICImagingControl : IDisposable
    {
        /// <summary>The name of the one camera on this host.</summary>
        public const string CameraName = "DFK Stand-in Document Camera";

        private static readonly VideoFormat[] _formats =
        {
            new VideoFormat("RGB32", 1600, 1200, 1, new[] { 3.75f, 5f, 10f, 15f }),
            new VideoFormat("RGB32", 1024, 768, 1, new[] { 7.5f, 15f, 30f }),
            new VideoFormat("RGB32", 800, 600, 2, new[] { 15f, 30f }),
            new VideoFormat("RGB32", 640, 480, 1, new[] { 15f, 30f })
        };

        private readonly object _lock = new object();
        private Device _device;
        private VideoFormat _format = _formats[0];
        private float _frameRate = 15f;
        private Thread _liveThread;
        private volatile bool _live;

        public ICImagingControl()
        {
            DeviceFrameFilters = new List<FrameFilter>();
            VCDPropertyItems = new VCDPropertyItems();
        }

        /// <summary>Raised when the open camera goes away; a file stand-in never goes away.</summary>
        public event EventHandler DeviceLost;

        public object Tag { get; set; }
        public FrameHandlerSink Sink { get; set; }
        public List<FrameFilter> DeviceFrameFilters { get; private set; }
        public VCDPropertyItems VCDPropertyItems { get; private set; }

        public Device[] Devices
        {
            get { return new[] { new Device(CameraName) }; }
        }

        /// <summary>
        /// Opens the camera of that name; an unknown name throws.
        /// </summary>
        public string Device
        {
            get { return _device == null ? "" : _device.Name; }
            set
            {
                Device device = Devices.FirstOrDefault(d => d.Name == value);
                if (device == null)
                {
                    throw new ArgumentException("No such video capture device: " + value);
                }
                _device = device;
            }
        }

        public Device DeviceCurrent
        {
            get { return _device; }
        }

        public bool DeviceValid
        {
            get { return _device != null; }
        }

        public VideoFormat[] VideoFormats
        {
            get { return _formats; }
        }

        public VideoFormatDesc[] VideoFormatDescs
        {
            get
            {
                return _formats.GroupBy(f => new { f.FrameType.Subtype, f.Binning })
                               .Select(g => new VideoFormatDesc(g.Key.Subtype, g.Key.Binning,
                                   new Size(g.Max(f => f.Width), g.Max(f => f.Height)))).ToArray();
            }
        }

        public VideoFormat VideoFormatCurrent
        {
            get { return _format; }
        }

        /// <summary>
        /// The current format by name; setting it keeps the frame rate when the new format offers
        /// it, else takes the format's highest rate. An unknown name throws.
        /// </summary>
        public string VideoFormat
        {
            get { return _format.Name; }
            set
            {
                VideoFormat format = _formats.FirstOrDefault(f => f.Name == value);
                if (format == null)
                {
                    throw new ArgumentException("Video format not supported: " + value);
                }
                lock (_lock)
                {
                    _format = format;
                    if (!format.FrameRates.Contains(_frameRate))
                    {
                        _frameRate = format.FrameRates.Max();
                    }
                }
            }
        }

        public bool DeviceFrameRateAvailable
        {
            get { return true; }
        }

        public float[] DeviceFrameRates
        {
            get { return _format.FrameRates; }
        }

        /// <summary>
        /// Frames per second; a rate the format does not offer throws.
        /// </summary>
        public float DeviceFrameRate
        {
            get { return _frameRate; }
            set
            {
                if (!_format.FrameRates.Contains(value))
                {
                    throw new ArgumentException("Frame rate not supported: " + value);
                }
                _frameRate = value;
            }
        }

        public bool LiveVideoRunning
        {
            get { return _live; }
        }

        /// <summary>
        /// Starts the live thread; throws without an open camera.
        /// </summary>
        public void LiveStart()
        {
            if (!DeviceValid)
            {
                throw new InvalidOperationException("No video capture device is open.");
            }
            if (_live)
            {
                return;
            }
            _live = true;
            _liveThread = new Thread(LiveLoop) { IsBackground = true, Name = "TIS.Imaging live" };
            _liveThread.Start();
        }

        /// <summary>
        /// Stops live video and waits for the frame in progress, unless called from a frame handler.
        /// </summary>
        public void LiveStop()
        {
            _live = false;
            Thread thread = _liveThread;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Shows the camera's range properties in a modal window, one number box each, applied as
        /// they change.
        /// </summary>
        public void ShowPropertyDialog()
        {
            using (Form form = new Form())
            {
                form.Text = CameraName;
                form.AutoSize = true;
                FlowLayoutPanel panel = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                foreach (KeyValuePair<string, VCDRangeProperty> item in VCDPropertyItems.Ranges)
                {
                    VCDRangeProperty range = item.Value;
                    NumericUpDown box = new NumericUpDown() { Minimum = range.RangeMin, Maximum = range.RangeMax, Value = range.Value };
                    box.ValueChanged += (s, e) => range.Value = (int)box.Value;
                    panel.Controls.Add(new Label() { Text = item.Key, AutoSize = true });
                    panel.Controls.Add(box);
                }
                form.Controls.Add(panel);
                form.ShowDialog();
            }
        }

        public void Dispose()
        {
            LiveStop();
            _device = null;
        }

        private void LiveLoop()
        {
            while (_live)
            {
                DateTime start = DateTime.Now;
                VideoFormat format;
                float rate;
                lock (_lock)
                {
                    format = _format;
                    rate = _frameRate;
                }
                using (Bitmap image = GrabImage(format))
                {
                    if (image != null)
                    {
                        DeliverFrame(image, format.FrameType);
                    }
                }
                int wait = (int)(1000 / rate - (DateTime.Now - start).TotalMilliseconds);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
        }

        /// <summary>
        /// Reads the image file (again for every frame) scaled to the format, grey when no file is
        /// named, null while the named file cannot be read.
        /// </summary>
        private static Bitmap GrabImage(VideoFormat format)
        {
            Bitmap frame = new Bitmap(format.Width, format.Height, PixelFormat.Format32bppRgb);
            string path = Environment.GetEnvironmentVariable("TIS_STANDIN_IMAGE");
            using (Graphics g = Graphics.FromImage(frame))
            {
                if (string.IsNullOrEmpty(path))
                {
                    g.Clear(Color.Gray);
                    return frame;
                }
                try
                {
                    using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
                    using (Image source = Image.FromStream(stream))
                    {
                        g.DrawImage(source, 0, 0, format.Width, format.Height);
                    }
                }
                catch (Exception)
                {
                    frame.Dispose();
                    return null;
                }
            }
            return frame;
        }

        /// <summary>
        /// Copies the image into a frame, bottom row first, runs the device frame filters in turn
        /// and hands the result to the sink.
        /// </summary>
        private unsafe void DeliverFrame(Bitmap image, FrameType type)
        {
            using (FrameBuffer src = new FrameBuffer(type))
            using (FrameBuffer dest = new FrameBuffer(type))
            {
                BitmapData data = image.LockBits(new Rectangle(0, 0, type.Width, type.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                for (int y = 0; y < type.Height; y++)
                {
                    Buffer.MemoryCopy((byte*)data.Scan0 + y * data.Stride, src.Ptr + (type.Height - 1 - y) * type.Width * 4, type.Width * 4, type.Width * 4);
                }
                image.UnlockBits(data);

                FrameBuffer current = src, other = dest;
                foreach (FrameFilter filter in DeviceFrameFilters.ToArray())
                {
                    filter.Transform(current, other);
                    FrameBuffer swap = current;
                    current = other;
                    other = swap;
                }
                FrameHandlerSink sink = Sink;
                if (sink != null)
                {
                    sink.Deliver(current);
                }
            }
        }
    }
}
