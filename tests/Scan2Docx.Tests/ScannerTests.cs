/*
 * Tests ScannerManager and the ICScanner camera below the window. Each test builds a manager whose
 * only factory is the one CreateFactory loads from ICScanner, opens the single listed device, and
 * checks frames, scans, properties, live restarts and saved state. The constructor points
 * TIS_STANDIN_IMAGE at a 160x120 PNG split red and blue, so pixels can be checked by colour. Open
 * records every scanner it creates so Dispose can close it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ICScanner;
using IScanner;
using TIS.Imaging;
using Xunit;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// The scanner jobs through ScannerManager, as the program calls them, on the camera stand-in.
    /// </summary>
    public class ScannerTests : IDisposable
    {
        private readonly string _image = Path.Combine(Path.GetTempPath(), "scanner-test-page.png");
        /// <summary>
        /// Open adds each scanner it creates; CreateScannerAfterInitFactoryDictOpensTheCamera adds
        /// its own by hand.
        /// </summary>
        private readonly List<IScanner.IScanner> _opened = new List<IScanner.IScanner>();

        /// <summary>
        /// Names a page for the camera: red left half, blue right half.
        /// </summary>
        public ScannerTests()
        {
            using (Bitmap page = new Bitmap(160, 120))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.FillRectangle(Brushes.Red, 0, 0, 80, 120);
                g.FillRectangle(Brushes.Blue, 80, 0, 80, 120);
                page.Save(_image, ImageFormat.Png);
            }
            // Both halves are pure colours, so AssertPage can compare exact ARGB values on
            // uncompressed frames.
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", _image);
        }

        public void Dispose()
        {
            foreach (IScanner.IScanner scanner in _opened)
            {
                scanner.Close();
            }
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", null);
        }

        /// <summary>
        /// A manager holding the factory it loads from ICScanner.dll. Its folder scan looks in
        /// Application.StartupPath, which under the test host is the SDK's folder, not this one.
        /// </summary>
        private static ScannerManager Manager()
        {
            ScannerManager manager = new ScannerManager("en-US");
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The factory is loaded by name, and _factoryDict starts empty. One test calls
            // InitFactoryDict before creating a scanner by name.
            object factory = typeof(ScannerManager).GetMethod("CreateFactory", flags).Invoke(manager, new object[] { "ICScanner" });
            typeof(ScannerManager).GetField("_factoryList", flags).SetValue(manager, new List<IScannerFactory>() { (IScannerFactory)factory });
            typeof(ScannerManager).GetField("_factoryDict", flags).SetValue(manager, new Dictionary<string, IScannerFactory>());
            return manager;
        }

        private IScanner.IScanner Open()
        {
            ScannerManager manager = Manager();
            // Single fails unless the manager lists exactly one device.
            IScanner.IScanner scanner = manager.CreateScanner(manager.Devices.Single());
            _opened.Add(scanner);
            return scanner;
        }

        /// <summary>
        /// Starts live video and gives a copy of the next frame.
        /// </summary>
        private static Bitmap NextFrame(IScanner.IScanner scanner)
        {
            // Only the first frame is cloned, and later frames arriving before the handler is
            // removed are ignored. Live video starts only if it is not already running, so a
            // second call just waits for the next frame. The test fails after 5 s without one.
            Bitmap copy = null;
            ManualResetEvent got = new ManualResetEvent(false);
            EventHandler<ImageGrabedEventArgs> handler = (s, e) =>
            {
                if (copy == null)
                {
                    copy = (Bitmap)e.Bitmap.Clone();
                    got.Set();
                }
            };
            scanner.ImageAvailable += handler;
            if (!((ICScanner.ICScanner)scanner).LiveVideoRunning)
            {
                scanner.StartLive();
            }
            Assert.True(got.WaitOne(5000));
            scanner.ImageAvailable -= handler;
            return copy;
        }

        private static void AssertPage(Bitmap frame)
        {
            // For a 160x120 frame these are (40,60) in the red half and (120,60) in the blue half.
            Assert.Equal(Color.Red.ToArgb(), frame.GetPixel(frame.Width / 4, frame.Height / 2).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), frame.GetPixel(frame.Width * 3 / 4, frame.Height / 2).ToArgb());
        }

        [Fact]
        public void CreateScannerOpensTheCamera()
        {
            IScanner.IScanner scanner = Open();
            Assert.True(scanner.DeviceValid);
            Assert.Equal(ICImagingControl.CameraName, scanner.Name);
            Assert.Equal("A4", scanner.PaperFormat);
            // The DPI is compared to three places.
            Assert.Equal(136.8f, scanner.GetDeviceDPI(), 3);
        }

        [Fact]
        public void UnknownDeviceThrows()
        {
            ScannerManager manager = Manager();
            Assert.NotEmpty(manager.Devices);
            // Devices is checked first, so the throw comes from the unknown name, not an empty
            // manager.
            Assert.ThrowsAny<Exception>(() => manager.CreateScanner("No such camera"));
        }

        [Fact]
        public void CreateScannerAfterInitFactoryDictOpensTheCamera()
        {
            ScannerManager manager = Manager();
            manager.InitFactoryDict();
            IScanner.IScanner scanner = manager.CreateScanner(ICImagingControl.CameraName);
            _opened.Add(scanner);
            Assert.True(scanner.DeviceValid);
        }

        [Fact]
        public void StartLiveDeliversFramesOfTheNamedImage()
        {
            IScanner.IScanner scanner = Open();
            Bitmap frame = NextFrame(scanner);
            Assert.Equal(new Size(scanner.Width, scanner.Height), frame.Size);
            // Frames arrive as 32 bits per pixel at the scanner's own width and height.
            Assert.Equal(32, Image.GetPixelFormatSize(frame.PixelFormat));
            AssertPage(frame);
        }

        [Fact]
        public void ScanImageReturnsTheImagePixels()
        {
            IScanner.IScanner scanner = Open();
            Bitmap scan = scanner.ScanImage();
            Assert.Equal(new Size(scanner.Width, scanner.Height), scan.Size);
            AssertPage(scan);
        }

        [Fact]
        public void PropertiesReadAndChange()
        {
            IScanner.IScanner scanner = Open();
            List<PropertyID> changed = new List<PropertyID>();
            // The order of e.ID values is checked at the end, so each change must raise exactly
            // one event.
            scanner.OnPropertyChanged += (s, e) => changed.Add(e.ID);

            IRangeProperty contrast = (IRangeProperty)scanner.FindProperty(PropertyID.Contrast);
            contrast.Value = 40;
            Assert.Equal(40, contrast.Value);
            ISwitchProperty vflip = (ISwitchProperty)scanner.FindProperty(PropertyID.VFlip);
            vflip.Switch = !vflip.Default;
            Assert.NotEqual(vflip.Default, vflip.Switch);
            IListProperty paper = (IListProperty)scanner.FindProperty(PropertyID.PaperFormat);
            Assert.Equal(new[] { "A4", "A5", "Letter" }, paper.Values);
            paper.Value = "Letter";
            Assert.Equal("Letter", scanner.PaperFormat);
            IRangeProperty focus = (IRangeProperty)scanner.FindProperty(PropertyID.FocusRange);
            // Setting FocusRange raises no event, as the final list shows. Live video runs before
            // the push, and the push puts the focus back to its default.
            focus.Value = focus.Minimum;
            NextFrame(scanner);
            ((IOnePushProperty)scanner.FindProperty(PropertyID.FocusOnePush)).Push();
            Assert.Equal(focus.Default, focus.Value);

            Assert.Equal(new[] { PropertyID.Contrast, PropertyID.VFlip, PropertyID.PaperFormat, PropertyID.FocusOnePush }, changed.ToArray());
        }

        /// <summary>
        /// Autofocus below 4 fps runs at a faster rate and then puts the saved one back.
        /// </summary>
        [Fact]
        public void SlowAutofocusPutsTheFrameRateBack()
        {
            IScanner.IScanner scanner = Open();
            ((IListProperty)scanner.FindProperty(PropertyID.Framerate)).Value = 3.75f.ToString();
            NextFrame(scanner);
            ManualResetEvent focused = new ManualResetEvent(false);
            scanner.OnPropertyChanged += (s, e) => { if (e.ID == PropertyID.FocusOnePush) focused.Set(); };
            ((IOnePushProperty)scanner.FindProperty(PropertyID.FocusOnePush)).Push();

            Assert.True(focused.WaitOne(10000));
            object ic = typeof(ICScanner.ICScanner).GetField("_ic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scanner);
            // After the push, the control's rate is the saved 3.75 again.
            Assert.Equal(3.75f, ((ICImagingControl)ic).DeviceFrameRate);
        }

        [Fact]
        public void ChangingVideoFormatOrFrameRateRestartsLive()
        {
            IScanner.IScanner scanner = Open();
            NextFrame(scanner);
            int stops = 0, starts = 0;
            scanner.OnLiveStop += (s, e) => stops++;
            scanner.OnLiveStart += (s, e) => starts++;

            ((IListProperty)scanner.FindProperty(PropertyID.VideoFormat)).Value = "RGB32 (640x480)";
            IListProperty rate = (IListProperty)scanner.FindProperty(PropertyID.Framerate);
            // Any value other than the current one, so the frame rate really changes.
            rate.Value = rate.Values.First(v => v != rate.Value);

            Assert.Equal(2, stops);
            Assert.Equal(2, starts);
            Assert.True(((ICScanner.ICScanner)scanner).LiveVideoRunning);
            Assert.Equal(new Size(640, 480), NextFrame(scanner).Size);
        }

        [Fact]
        public void SavedDeviceStateLoadsIntoAFreshScanner()
        {
            string state = Path.Combine(Path.GetTempPath(), "scanner-test-state.xml");
            IScanner.IScanner first = Open();
            ((IListProperty)first.FindProperty(PropertyID.VideoFormat)).Value = "RGB32 (1024x768)";
            ((IListProperty)first.FindProperty(PropertyID.Framerate)).Value = 7.5f.ToString();
            ((IRangeProperty)first.FindProperty(PropertyID.Hue)).Value = 42;
            ((ISwitchProperty)first.FindProperty(PropertyID.HFlip)).Switch = true;
            ((IListProperty)first.FindProperty(PropertyID.PaperFormat)).Value = "A5";
            first.SaveDeviceState(state);

            IScanner.IScanner second = Open();
            // A fresh scanner starts at width 1600; loading the saved state brings back 1024 along
            // with the other values.
            Assert.Equal(1600, second.Width);
            second.LoadDeviceState(state);
            Assert.Equal(1024, second.Width);
            Assert.Equal(7.5f.ToString(), ((IListProperty)second.FindProperty(PropertyID.Framerate)).Value);
            Assert.Equal(42, ((IRangeProperty)second.FindProperty(PropertyID.Hue)).Value);
            Assert.True(((ISwitchProperty)second.FindProperty(PropertyID.HFlip)).Switch);
            Assert.Equal("A5", second.PaperFormat);
        }

        [Fact]
        public void FactoryLeavesOutPropertiesWhoseConstructorThrows()
        {
            ICScanner.ICScanner scanner = (ICScanner.ICScanner)Open();
            // A control without a filter container: the filter properties cannot be built.
            using (ICImagingControl bare = new ICImagingControl() { Device = ICImagingControl.CameraName })
            {
                // The bare control has no filter container, so the filter properties throw while
                // they are built and are left out; the ones listed as contained are still built.
                List<PropertyID> ids = new ICPropertyFactory().CreateProperties(bare, scanner).Select(p => p.ID).ToList();
                Assert.DoesNotContain(PropertyID.UnsharpMask, ids);
                Assert.DoesNotContain(PropertyID.ColorFormat, ids);
                Assert.Contains(PropertyID.VideoFormat, ids);
                Assert.Contains(PropertyID.Hue, ids);
                Assert.Contains(PropertyID.VFlip, ids);
            }
        }
    }
}
