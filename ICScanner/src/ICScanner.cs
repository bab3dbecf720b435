using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using IScanner;
using ICScanner.COM;
using TIS.Imaging;
using Util;

namespace ICScanner
{
    /// <summary>
    /// One opened camera: its properties from ICPropertyFactory, live frames after the frame
    /// filters, single scans and the saved device state. Created by ICScannerFactory.CreateScanner.
    /// </summary>
    public class ICScanner : IScanner.IScanner
    {
        /// <summary>
        /// The kind of camera, which picks the AutoColor lookup table.
        /// </summary>
        public enum ScannerDeviceType
        {
            USB2_CAM,
            USB3_CAM,
            LIGHT_ARRAY
        }

        /// <summary>Milliseconds live video may run without a frame before OnNoImagesInLiveMode.</summary>
        private const int NoImagesTimeout = 5000;

        /// <summary>Milliseconds ScanImage waits for a frame.</summary>
        private const int ScanTimeout = 5000;

        private readonly ICImagingControl _ic;
        private readonly FrameHandlerSink _sink;
        private readonly object _scanLock = new object();
        private readonly ManualResetEvent _scanDone = new ManualResetEvent(false);
        private bool _scanRequested;
        private Bitmap _scanImage;
        private volatile bool _frameSeen;
        private Timer _noImagesTimer;

        /// <summary>
        /// Opens the named device of the factory's imaging control (an unknown name throws), sets up
        /// the frame sink and the filter container, then builds the properties.
        /// </summary>
        public ICScanner(ICScannerFactory factory, string name)
        {
            Name = name;
            _ic = factory.IC;
            _ic.Device = name;
            _sink = new FrameHandlerSink();
            _sink.FrameReady += OnFrameReady;
            _ic.Sink = _sink;
            FrameFilterContainer filters = new FrameFilterContainer();
            _ic.Tag = filters;
            _ic.DeviceFrameFilters.Add(filters);
            _ic.DeviceLost += (s, e) => Raise(DeviceLost, new DeviceLostEventArgs(this));
            ReadDriverInfo();
            ICUtil.UpdateColorEnhancement(_ic);

            foreach (IProperty property in new ICPropertyFactory().CreateProperties(_ic, this))
            {
                property.PropertyChanged += (s, e) => Raise(OnPropertyChanged, e);
                property.PropertyPreChanged += (s, e) => Raise(OnPropertyPreChanged, e);
                property.OnLiveStart += (s, e) => Raise(OnLiveStart, e);
                property.OnLiveStop += (s, e) => Raise(OnLiveStop, e);
                property.OnLiveStopped += (s, e) => Raise(OnLiveStopped, e);
            }
            Region = new Rectangle(0, 0, Width, Height);
        }

        public event EventHandler<ImageGrabedEventArgs> ImageAvailable;
        public event EventHandler<DeviceLostEventArgs> DeviceLost;
        public event EventHandler<PropertyUpdateEventArgs> OnPropertyChanged;
        public event EventHandler<PropertyUpdateEventArgs> OnPropertyPreChanged;
        public event EventHandler OnLiveStart;
        public event EventHandler OnLiveStop;
        public event EventHandler OnLiveStopped;
        public event EventHandler OnDevicePrepare;
        public event EventHandler OnDevicePrepared;
        public event EventHandler OnNoImagesInLiveMode;

        public string Name { get; private set; }

        /// <summary>The driver's device subclass; 0 when the driver info cannot be read.</summary>
        public uint HardwareID { get; private set; }

        public ScannerDeviceType ScannerType { get; private set; }

        public bool IsUSB3Cam
        {
            get { return ScannerType == ScannerDeviceType.USB3_CAM; }
        }

        public bool DeviceValid
        {
            get { return _ic.DeviceValid; }
        }

        public bool LiveVideoRunning
        {
            get { return _ic.LiveVideoRunning; }
        }

        /// <summary>
        /// The list the factory built for this scanner's control (also while it is being built).
        /// </summary>
        public List<IProperty> Properties
        {
            get
            {
                List<IProperty> properties;
                ICPropertyFactory.Properties.TryGetValue(_ic, out properties);
                return properties ?? new List<IProperty>();
            }
        }

        public IProperty FindProperty(PropertyID id)
        {
            return Properties.Find(p => p.ID == id);
        }

        public int Width
        {
            get { return _ic.VideoFormatCurrent.Width; }
        }

        public int Height
        {
            get { return _ic.VideoFormatCurrent.Height; }
        }

        /// <summary>The scan area in pixels of the current video format; ScanImage does not crop.</summary>
        public Rectangle Region { get; set; }

        public string PaperFormat
        {
            get
            {
                IListProperty paperFormat = FindProperty(PropertyID.PaperFormat) as IListProperty;
                return paperFormat == null ? string.Empty : paperFormat.Value;
            }
        }

        /// <summary>
        /// The camera's DPI at full sensor size, from the DPI property.
        /// </summary>
        public float GetDeviceDPI()
        {
            IAbsoluteValuesProperty dpi = (IAbsoluteValuesProperty)FindProperty(PropertyID.DPI);
            return (float)dpi.Value;
        }

        /// <summary>
        /// The DPI of the images in the current video format: the device DPI scaled by this format's
        /// width against the widest format.
        /// </summary>
        public float GetDpi()
        {
            return GetDeviceDPI() * Width / _ic.VideoFormats.Max(f => f.Width);
        }

        public void StartLive()
        {
            Raise(OnLiveStart, EventArgs.Empty);
            _ic.LiveStart();
            _frameSeen = false;
            StopNoImagesTimer();
            _noImagesTimer = new Timer(CheckFramesArrived, null, NoImagesTimeout, Timeout.Infinite);
        }

        public void StopLive()
        {
            StopNoImagesTimer();
            if (_ic.LiveVideoRunning)
            {
                Raise(OnLiveStop, EventArgs.Empty);
                _ic.LiveStop();
                Raise(OnLiveStopped, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Grabs the next frame after the filters as a new full-size bitmap, running the camera for
        /// it when live video is off; throws when no frame comes.
        /// </summary>
        public Bitmap ScanImage()
        {
            bool wasLive = _ic.LiveVideoRunning;
            lock (_scanLock)
            {
                _scanImage = null;
                _scanRequested = true;
                _scanDone.Reset();
            }
            if (!wasLive)
            {
                _ic.LiveStart();
            }
            _scanDone.WaitOne(ScanTimeout);
            if (!wasLive)
            {
                _ic.LiveStop();
            }
            lock (_scanLock)
            {
                _scanRequested = false;
                if (_scanImage == null)
                {
                    throw new Exception("The device delivered no image.");
                }
                return _scanImage;
            }
        }

        public void Reset()
        {
            foreach (IProperty property in Properties)
            {
                property.Reset();
            }
        }

        public void ShowPropertyDialog(IntPtr hwnd)
        {
            _ic.ShowPropertyDialog();
        }

        public void UpdateLocalization()
        {
            foreach (IProperty property in Properties)
            {
                property.UpdateLocalization();
            }
        }

        /// <summary>
        /// Stops live video, detaches from the frames and ends the properties' background work; the
        /// device stays open for DeviceValid, StopLive and SaveDeviceState until the factory opens
        /// the next one.
        /// </summary>
        public void Close()
        {
            StopLive();
            _sink.FrameReady -= OnFrameReady;
            foreach (IDisposable property in Properties.OfType<IDisposable>())
            {
                property.Dispose();
            }
        }

        /// <summary>
        /// Writes every property value (video format included) to the XML file.
        /// </summary>
        public void SaveDeviceState(string filename)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("device");
            root.SetAttribute("name", Name);
            doc.AppendChild(root);
            foreach (IProperty property in Properties)
            {
                string value = GetValue(property);
                if (value != null)
                {
                    XmlElement element = doc.CreateElement("property");
                    element.SetAttribute("id", property.ID.ToString());
                    element.SetAttribute("value", value);
                    root.AppendChild(element);
                }
            }
            doc.Save(filename);
        }

        /// <summary>
        /// Sets the properties to the values in the XML file: the video format first, the frame
        /// rate last (the format decides the rates on offer); a value that no longer fits is
        /// logged and skipped.
        /// </summary>
        public void LoadDeviceState(string filename)
        {
            Raise(OnDevicePrepare, EventArgs.Empty);
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XmlElement element in doc.DocumentElement.SelectNodes("property"))
            {
                values[element.GetAttribute("id")] = element.GetAttribute("value");
            }
            IEnumerable<IProperty> ordered = Properties.OrderBy(p => p.ID == PropertyID.VideoFormat ? 0 : p.ID == PropertyID.Framerate ? 2 : 1);
            foreach (IProperty property in ordered.ToList())
            {
                string value;
                if (!values.TryGetValue(property.ID.ToString(), out value) || value == GetValue(property))
                {
                    continue;
                }
                try
                {
                    SetValue(property, value);
                }
                catch (Exception ex)
                {
                    Log.WriteLine("Failed to restore " + property.ID + " = " + value + ": " + ex.Message);
                }
            }
            Raise(OnDevicePrepared, EventArgs.Empty);
        }

        /// <summary>
        /// A property's value as saved; null for those without a settable value.
        /// </summary>
        private static string GetValue(IProperty property)
        {
            if (property.ReadOnly)
            {
                return null;
            }
            if (property is IRangeProperty)
            {
                return ((IRangeProperty)property).Value.ToString(CultureInfo.InvariantCulture);
            }
            if (property is ISwitchProperty)
            {
                return ((ISwitchProperty)property).Switch.ToString();
            }
            if (property is IListProperty)
            {
                return ((IListProperty)property).Value;
            }
            return null;
        }

        private static void SetValue(IProperty property, string value)
        {
            if (property is IRangeProperty)
            {
                ((IRangeProperty)property).Value = int.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (property is ISwitchProperty)
            {
                ((ISwitchProperty)property).Switch = bool.Parse(value);
            }
            else if (property is IListProperty)
            {
                ((IListProperty)property).Value = value;
            }
        }

        /// <summary>
        /// Reads the hardware ID and camera kind from the driver; cameras whose driver does not
        /// answer count as USB3 cameras with hardware ID 0.
        /// </summary>
        private void ReadDriverInfo()
        {
            ScannerType = ScannerDeviceType.USB3_CAM;
            try
            {
                TISDriverInfoPropertySet info = new TISDriverInfoPropertySet(_ic.DeviceCurrent.GetInternalInterface<IKSPropertySet>());
                HardwareID = info.DeviceSubClass;
                if (info.DeviceClass == DeviceClass.DFG_USB2)
                {
                    ScannerType = ScannerDeviceType.USB2_CAM;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("No driver info for " + Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on the camera's live thread for every frame after the filters: fills a waiting scan
        /// and raises ImageAvailable with a 32-bit bitmap that is valid during the event.
        /// </summary>
        private void OnFrameReady(object sender, FrameReadyEventArgs e)
        {
            _frameSeen = true;
            lock (_scanLock)
            {
                if (_scanRequested && _scanImage == null)
                {
                    // The perspective correction warps the frame as it lies, with corners in its
                    // rows; other scans are the picture upright, as the preview shows it.
                    ISwitchProperty correction = FindProperty(PropertyID.PerspectiveCorrection) as ISwitchProperty;
                    _scanImage = ToBitmap(e.Frame, correction == null || !correction.Switch);
                    _scanDone.Set();
                }
            }
            EventHandler<ImageGrabedEventArgs> handler = ImageAvailable;
            if (handler != null)
            {
                using (Bitmap image = ToBitmap(e.Frame, false))
                {
                    handler(this, new ImageGrabedEventArgs(image));
                }
            }
        }

        /// <summary>
        /// Copies a frame into a new bitmap, in the frame's own row order (bottom row first, as a
        /// camera's device-independent bitmaps are laid out and as the preview draws live images),
        /// or upright: rows reversed, the picture's top row first.
        /// </summary>
        private static unsafe Bitmap ToBitmap(IFrame frame, bool upright)
        {
            int width = frame.FrameType.Width;
            int height = frame.FrameType.Height;
            Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            for (int y = 0; y < height; y++)
            {
                int row = upright ? height - 1 - y : y;
                Buffer.MemoryCopy(frame.Ptr + row * width * 4, (byte*)data.Scan0 + y * data.Stride, width * 4, width * 4);
            }
            image.UnlockBits(data);
            return image;
        }

        private void CheckFramesArrived(object state)
        {
            if (_ic.LiveVideoRunning && !_frameSeen)
            {
                Raise(OnNoImagesInLiveMode, EventArgs.Empty);
            }
        }

        private void StopNoImagesTimer()
        {
            if (_noImagesTimer != null)
            {
                _noImagesTimer.Dispose();
                _noImagesTimer = null;
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
