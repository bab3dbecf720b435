/*
 * Drives the main window the way its menus, keys and glass bar do, reaching private fields and
 * handlers by reflection. Each test builds an ICScannerApplication with Start. Start shows the
 * splash, answers the first-start language dialog, registers the ICScanner factory by hand and
 * picks the first device. The test then checks the page strip, the JPEG files in the temp folder
 * and the XML written under XDG_CONFIG_HOME. AnswerDialogs clicks through modal dialogs on a
 * WinForms timer while Pump spins the message loop, and Dispose closes every window that Start
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IScanner;
using PluginInterface;
using VerticalImageStrip2;
using Xunit;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// The jobs of the main window as Program builds it, on the camera stand-in: the window is
    /// created and shown, its handlers are driven as the menus, keys and bar call them.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Private instance members only; static fields such as PluginManager._factoryDict need
        /// their own flags, as the constructor and PluginsHearTheScannersEvents pass them.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
        /// <summary>
        /// Given to XDG_CONFIG_HOME; the program writes Scan2Docx/config.xml and one file per
        /// device named after the scanner under it, and the tests read both back.
        /// </summary>
        private readonly string _config = Path.Combine(Path.GetTempPath(), "program-tests-config");
        /// <summary>
        /// Scanned pages land here as "Page NNN.jpg"; files found here at start are offered for
        /// import, as the last test shows.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "Scan2Docx", "temp");
        /// <summary>
        /// The PNG the camera reads through TIS_STANDIN_IMAGE; Page rewrites it while a test runs.
        /// </summary>
        private readonly string _image = Path.Combine(Path.GetTempPath(), "program-tests-page.png");
        /// <summary>
        /// Every window Start created, so Dispose can close those a test left open, including after
        /// a failed assertion.
        /// </summary>
        private readonly List<Form> _windows = new List<Form>();
        /// <summary>Counts the dialogs answered by AnswerDialogs.</summary>
        private int _languageDialogs, _messages;
        /// <summary>The button AnswerDialogs presses in a message box.</summary>
        private string _answer = "OK";

        /// <summary>
        /// A fresh settings folder (config.xml) and temp folder; the camera shows a page with a red
        /// left and a blue right half.
        /// </summary>
        public ProgramTests()
        {
            // Deleting both folders makes each test a first start: there is no config.xml, so the
            // language dialog appears, and there are no leftover pages to offer.
            if (Directory.Exists(_config)) Directory.Delete(_config, true);
            if (Directory.Exists(_temp)) Directory.Delete(_temp, true);
            // Set before any window is built, so config.xml is read from and written under
            // _config.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            Page(Color.Red, Color.Blue);
            // Page has already written the file, so the camera finds it from its first frame;
            // later Page calls overwrite the same path.
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", _image);
            // The window's plug-in scan looks beside the test host, where there are none: the
            // program's plug-in is loaded from this folder's Plugins as PluginTests does.
            if (typeof(PluginManager).GetField("_factoryDict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            {
                // Constructing PluginTests loads the program's plug-in the way that class does,
                // and the instance is dropped at once. The null check skips this once the static
                // dictionary exists.
                new PluginTests().Dispose();
            }
        }

        /// <summary>
        /// Closes only windows not yet disposed, since some tests close theirs. Clearing the image
        /// variable leaves later test classes without it.
        /// </summary>
        public void Dispose()
        {
            foreach (Form window in _windows.Where(w => !w.IsDisposed))
            {
                window.Close();
            }
            Environment.SetEnvironmentVariable("TIS_STANDIN_IMAGE", null);
        }

        /// <summary>
        /// Overwrites the shared PNG with a 160x120 image: columns 0–79 in left, 80–159 in right.
        /// Frames the camera delivers after the call show the new colours.
        /// </summary>
        private void Page(Color left, Color right)
        {
            using (Bitmap page = new Bitmap(160, 120))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.FillRectangle(new SolidBrush(left), 0, 0, 80, 120);
                g.FillRectangle(new SolidBrush(right), 80, 0, 80, 120);
                page.Save(_image, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Reads a private field of o's runtime type by name. GetField returns null for an unknown
        /// name, so a renamed field shows up here as a NullReferenceException.
        /// </summary>
        private static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, Flags).GetValue(o);
        }

        private static object Call(object o, string method, params object[] args)
        {
            // GetMethod by name alone throws AmbiguousMatchException for an overloaded method.
            // Anything the handler throws arrives wrapped in a TargetInvocationException.
            return o.GetType().GetMethod(method, Flags).Invoke(o, args);
        }

        /// <summary>
        /// Runs the message loop until the condition holds (at most 15 s).
        /// </summary>
        private static void Pump(Func<bool> until)
        {
            // Polls every 20 ms while pumping messages, so handlers, timers and marshalled calls
            // run on this test thread.
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more after the loop, so reaching the 15 s limit fails
            // the test instead of returning quietly.
            Assert.True(until());
        }

        /// <summary>
        /// While it runs, answers the language choice with Apply and a message box with _answer.
        /// </summary>
        private System.Windows.Forms.Timer AnswerDialogs()
        {
            // A WinForms timer ticks on the UI thread whenever messages are pumped, whether by
            // Pump or by a modal dialog's own loop. That lets it click buttons inside a ShowDialog
            // that blocks the caller. Callers dispose it with using, which stops the ticks.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, because a click closes a form and would
                // change Application.OpenForms during the loop.
                foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                {
                    if (form is ApplicationSettings)
                    {
                        _languageDialogs++;
                        ((Button)form.Controls["cmdApply"]).PerformClick();
                    }
                    else if (form.GetType().Name == "MessageBoxForm")
                    {
                        // Ampersands are removed so a mnemonic label such as "&Yes" matches
                        // _answer "Yes". A box without that button stays open and is not counted.
                        Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == _answer);
                        if (button != null)
                        {
                            _messages++;
                            button.PerformClick();
                        }
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Starts the program as Main does. The scanner manager looks for camera plug-ins beside
        /// the test host and finds none, so the window opens the settings dialog; there the camera
        /// plug-in is made known to the manager and the camera is chosen, as a user would.
        /// </summary>
        private ICScannerApplication Start()
        {
            // Pump waits until the window has hidden the splash. AnswerDialogs must still be
            // ticking then, because a first start brings up the language dialog and a leftover
            // page brings up a message box.
            SplashForm.Instance.Show();
            ICScannerApplication app = new ICScannerApplication();
            _windows.Add(app);
            using (AnswerDialogs())
            {
                app.Show();
                Pump(() => !SplashForm.Instance.Visible);
            }
            ScannerManager manager = Get<ScannerManager>(app, "_scannerManager");
            // The manager's own CreateFactory loads the ICScanner factory, which becomes its only
            // entry; _factoryDict is replaced with an empty dictionary, as ScannerTests.Manager
            // does.
            object factory = Call(manager, "CreateFactory", "ICScanner");
            typeof(ScannerManager).GetField("_factoryList", Flags).SetValue(manager, new List<IScannerFactory>() { (IScannerFactory)factory });
            typeof(ScannerManager).GetField("_factoryDict", Flags).SetValue(manager, new Dictionary<string, IScannerFactory>());
            Settings settings = Get<Settings>(app, "settingsDlg");
            // UpdateDeviceList refills cboDevices now that the manager has a factory. Selecting
            // index 0 picks the first device, and the pump waits until the window holds a scanner
            // whose device is valid.
            settings.UpdateDeviceList();
            ((ComboBox)settings.Controls["cboDevices"]).SelectedIndex = 0;
            Pump(() => Scanner(app) != null && Scanner(app).DeviceValid);
            return app;
        }

        /// <summary>
        /// The window's current scanner, or null once it has let the device go, as after
        /// DeviceLost.
        /// </summary>
        private static IScanner.IScanner Scanner(ICScannerApplication app)
        {
            return Get<IScanner.IScanner>(app, "_scanner");
        }

        private static DataView Strip(ICScannerApplication app)
        {
            return Get<DataView>(app, "dataView");
        }

        private static ScrollZoomWindow.ScrollZoomWindow View(ICScannerApplication app)
        {
            return Get<ScrollZoomWindow.ScrollZoomWindow>(app, "scrollZoomWindow1");
        }

        /// <summary>
        /// A click on a glass bar item, through the bar's own event.
        /// </summary>
        private static void ClickBar(ICScannerApplication app, string item)
        {
            // A null item means the bar's MainItem, which scans. Any other name is a window field
            // holding a glassBarItem. FireItemClickedEvent runs the window's handler as a real
            // click does.
            dwmGlassBar.glassBar bar = Get<dwmGlassBar.glassBar>(app, "glassBar1");
            dwmGlassBar.glassBarItem barItem = item == null ? bar.MainItem : Get<dwmGlassBar.glassBarItem>(app, item);
            typeof(dwmGlassBar.glassBar).GetMethod("FireItemClickedEvent", Flags).Invoke(bar, new object[] { barItem });
        }

        private static void Key(ICScannerApplication app, Keys keys)
        {
            // Calls the window's KeyDown handler directly with the window as sender. Modifiers
            // combine in the flags; for example, Control | Space scans.
            Call(app, "ICScannerApplication_KeyDown", app, new KeyEventArgs(keys));
        }

        /// <summary>
        /// A fresh config asks for the language once. After Close, config.xml holds en-US, so a
        /// second Start on the same folder opens with no dialog and the counter stays at 1.
        /// </summary>
        [Fact]
        public void FirstStartAsksForTheLanguageAndTheNextGoesStraightToTheWindow()
        {
            ICScannerApplication app = Start();
            Assert.Equal(1, _languageDialogs);
            Assert.True(app.Visible);
            // The menu text comes out in the English that Apply chose.
            Assert.Equal("Help", Get<MenuItem>(app, "menuItem2").Text.Replace("&", ""));
            // Waits until the preview is live before closing, so the window closes with its camera
            // running.
            Pump(() => View(app).State == ScrollZoomWindow.ViewState.Live);
            app.Close();

            Assert.Contains("<language>en-US</language>", File.ReadAllText(Path.Combine(_config, "Scan2Docx", "config.xml")));
            Start();
            Assert.Equal(1, _languageDialogs);
        }

        /// <summary>
        /// Three ways to scan, the Scan menu, Ctrl+Space and the bar's main item, each add a page
        /// named with a three-digit counter and its JPEG in _temp.
        /// </summary>
        [Fact]
        public void ScanAddsPagesHoldingTheTurnedFrame()
        {
            ICScannerApplication app = Start();
            int angle = app.Angle;
            Call(app, "menuItem_Scan_Click", app, EventArgs.Empty);
            Pump(() => Strip(app).Items.Count == 1);
            // The page turns green. The half-second sleep gives the camera time to deliver frames
            // of the new image before the key scan.
            Page(Color.Lime, Color.Lime);
            Thread.Sleep(500);
            Key(app, Keys.Control | Keys.Space);
            Pump(() => Strip(app).Items.Count == 2);
            // Red and blue come back, and HFlip is switched on; the pump waits until the preview
            // mirrors too.
            Page(Color.Red, Color.Blue);
            ((ISwitchProperty)Scanner(app).FindProperty(PropertyID.HFlip)).Switch = true;
            Pump(() => View(app).HFlip);
            Thread.Sleep(500);
            ClickBar(app, null);
            Pump(() => Strip(app).Items.Count == 3);

            // Names follow the scan order, which is also the order of the files read below.
            Assert.Equal(new[] { "Page 001", "Page 002", "Page 003" }, Strip(app).Items.Select(i => i.Name).ToArray());
            using (Bitmap first = new Bitmap(Path.Combine(_temp, "Page 001.jpg")))
            using (Bitmap second = new Bitmap(Path.Combine(_temp, "Page 002.jpg")))
            {
                // The view is turned by 270 degrees after a first start: the red left half is at
                // the bottom, the blue right half at the top.
                Assert.Equal(270, angle);
                // Turning the 160x120 frame by 270 degrees gives an image 120 wide and 160 high.
                // Colours are sampled in the middle column five rows inside each edge, with
                // thresholds rather than exact values because the pages are saved as JPEG.
                Assert.True(first.Height > first.Width);
                Assert.True(first.GetPixel(first.Width / 2, first.Height - 5).R > 200);
                Assert.True(first.GetPixel(first.Width / 2, 5).B > 200);
                // The second page was scanned from the all-lime image, so its top is green.
                Assert.True(second.GetPixel(second.Width / 2, 5).G > 200);
                // Mirrored in the frame's own axes and then turned, as the preview shows it:
                // the red half is at the top.
                using (Bitmap third = new Bitmap(Path.Combine(_temp, "Page 003.jpg")))
                {
                    Assert.True(third.GetPixel(third.Width / 2, 5).R > 200);
                    Assert.True(third.GetPixel(third.Width / 2, third.Height - 5).B > 200);
                }
            }
        }

        /// <summary>
        /// With perspective correction on, the preview outlines the white quadrilateral, and the
        /// scan warps it upright so the blue bar ends up near the top.
        /// </summary>
        [Fact]
        public void AutoCropOutlinesThePageAsDrawnAndScansItUpright()
        {
            // A tilted white page on a dark ground, with a blue bar under its top edge.
            using (Bitmap page = new Bitmap(160, 120))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.FromArgb(30, 30, 30));
                // The corners run clockwise from the top left. The top edge rises from y 15 to 25
                // and the bottom from 95 to 105, so the page is tilted, not square to the frame.
                g.FillPolygon(Brushes.White, new[] { new Point(30, 15), new Point(130, 25), new Point(140, 105), new Point(20, 95) });
                g.FillRectangle(Brushes.Blue, 60, 30, 40, 8);
                page.Save(_image, ImageFormat.Png);
            }
            ICScannerApplication app = Start();
            // Turning right from the first-start 270 degrees gives 0, so the preview shows the
            // frame unturned and the outline can be compared with the drawing.
            ClickBar(app, "glassBarItem_rotateRight");
            Assert.Equal(0, app.Angle);
            ((ISwitchProperty)Scanner(app).FindProperty(PropertyID.PerspectiveCorrection)).Switch = true;

            // The preview as drawn: the outline's corner 0 (a red dot) lies on the page's top
            // left corner, with the page below right of it and the dark ground above left.
            object renderer = Get<object>(View(app), "_renderer");
            Color inside = Color.Empty, outside = Color.Empty;
            Pump(() =>
            {
                // The front buffer is read while holding the renderer's _frontLock, so other code
                // that takes the same lock does not use the bitmap during the scan.
                lock (Get<object>(renderer, "_frontLock"))
                {
                    Bitmap shown = Get<Bitmap>(renderer, "_frontBuffer");
                    int dots = 0, dotX = 0, dotY = 0;
                    // A 12-pixel margin keeps the sample points 12 pixels beside the dot's centre
                    // inside the bitmap.
                    for (int y = 12; y < shown.Height - 12; y++)
                    {
                        for (int x = 12; x < shown.Width - 12; x++)
                        {
                            if (shown.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
                            {
                                dots++;
                                dotX += x;
                                dotY += y;
                            }
                        }
                    }
                    // The mean position of all pure-red pixels is the dot's centre. For a centre
                    // at (40,30), the page is sampled at (52,42) and the ground at (28,18).
                    if (dots > 0)
                    {
                        inside = shown.GetPixel(dotX / dots + 12, dotY / dots + 12);
                        outside = shown.GetPixel(dotX / dots - 12, dotY / dots - 12);
                    }
                    // Returns false until a dot has been drawn, so the pump keeps waiting for a
                    // rendered outline.
                    return dots > 0;
                }
            });
            Assert.True(inside.R > 200 && inside.G > 200 && inside.B > 200);
            Assert.True(outside.R < 100 && outside.G < 100 && outside.B < 100);

            // The scanned page is warped upright: the blue bar is at its top.
            ClickBar(app, null);
            Pump(() => Strip(app).Items.Count == 1);
            using (Bitmap scan = new Bitmap(Path.Combine(_temp, "Page 001.jpg")))
            {
                // In the middle column x=80, the drawn page runs from y≈20 to y≈100, 80 rows. The
                // bar's middle, y=34, lies (34-20)/80 ≈ 17% down, and 83% down is white page.
                // White has R above 200 while the blue bar does not.
                Color bar = scan.GetPixel(scan.Width / 2, scan.Height * 17 / 100);
                Assert.True(bar.B > 200 && bar.R < 60);
                Assert.True(scan.GetPixel(scan.Width / 2, scan.Height * 83 / 100).R > 200);
            }
        }

        [Fact]
        public void BarAndKeysTurnAndZoomTheView()
        {
            ICScannerApplication app = Start();
            int angle = app.Angle;
            // Rows and columns are in fractions of the frame. Turning right maps (x, y, w, h) to
            // (1-y-h, x, h, w). Here (0.1, 0.2, 0.3, 0.4) becomes (0.4, 0.1, 0.4, 0.3), rounded to
            // three places to drop float noise.
            View(app).CropRectangle = new RectangleF(0.1f, 0.2f, 0.3f, 0.4f);
            ClickBar(app, "glassBarItem_rotateRight");
            // From the first-start 270 degrees this gives 0; turning left brings it back.
            Assert.Equal((angle + 90) % 360, app.Angle);
            RectangleF turned = View(app).CropRectangle;
            Assert.Equal(new[] { 0.4f, 0.1f, 0.4f, 0.3f }, new[] { turned.X, turned.Y, turned.Width, turned.Height }.Select(v => (float)Math.Round(v, 3)));
            ClickBar(app, "glassBarItem_rotateLeft");
            Assert.Equal(angle, app.Angle);

            // The scale item sets some zoom of at least 1, and Ctrl+Add raises it by 0.1.
            ClickBar(app, "glassBarItem_scale");
            float zoom = View(app).ZoomFactor;
            Assert.True(zoom >= 1.0f);
            Key(app, Keys.Control | Keys.Add);
            Assert.Equal(zoom + 0.1f, View(app).ZoomFactor, 3);

            ClickBar(app, "glassBarItem_zoom");
            // The zoom slider counts in hundredths: 250 gives a zoom factor of 2.5.
            MoveSlider(Application.OpenForms.OfType<ZoomSliderWindow>().Single(), 250);
            Assert.Equal(2.5f, View(app).ZoomFactor, 3);

            IRangeProperty brightness = (IRangeProperty)Scanner(app).FindProperty(PropertyID.Brightness);
            ClickBar(app, "glassBarItem_brightness");
            // The brightness slider writes straight through to the camera's property, up to its
            // own maximum.
            MoveSlider(Application.OpenForms.OfType<BrightnessSlider>().Single(), brightness.Maximum);
            Assert.Equal(brightness.Maximum, brightness.Value);

            ClickBar(app, "glassBarItem_contrast");
            MoveSlider(Application.OpenForms.OfType<ContrastSlider>().Single(), 40);
            Assert.Equal(40, ((IRangeProperty)Scanner(app).FindProperty(PropertyID.Contrast)).Value);
        }

        /// <summary>
        /// Neither F12 nor Ctrl+F may fail when its property or the camera is missing.
        /// </summary>
        [Fact]
        public void DestinationAndFocusKeysWithoutTheirPropertyOrCameraDoNothing()
        {
            ICScannerApplication app = Start();
            // The camera has no destination switch.
            Key(app, Keys.F12);
            // The camera reports that it is gone: no device is set up until the user picks one.
            IScanner.IScanner scanner = Scanner(app);
            // _ic is the scanner's imaging control. Its private DeviceLost delegate is invoked
            // directly to raise the event, while AnswerDialogs answers the message the window
            // shows.
            object camera = typeof(ICScanner.ICScanner).GetField("_ic", Flags).GetValue(scanner);
            using (AnswerDialogs())
            {
                ((EventHandler)camera.GetType().GetField("DeviceLost", Flags).GetValue(camera))(camera, EventArgs.Empty);
            }
            // After the loss the window holds no scanner, which is the state Ctrl+F is then
            // pressed in.
            Assert.Null(Scanner(app));
            Key(app, Keys.Control | Keys.F);
            // The window dropped the scanner without closing it, so the test closes it here.
            scanner.Close();
        }

        /// <summary>
        /// Moves a slider window's slider as the user does.
        /// </summary>
        private static void MoveSlider(SliderWindow slider, int value)
        {
            ((TrackBar)typeof(SliderWindow).GetField("trackBar", Flags).GetValue(slider)).Value = value;
            // Setting TrackBar.Value does not raise Scroll, so the slider's Scroll handler, which
            // passes the value on, is invoked by hand.
            typeof(SliderWindow).GetMethod("trackBar_Scroll", Flags).Invoke(slider, new object[] { slider, EventArgs.Empty });
        }

        [Fact]
        public void SettingsShowAControlPerPropertyAndAChangeReachesTheCamera()
        {
            ICScannerApplication app = Start();
            Call(app, "menuItem_Settings_Click", app, EventArgs.Empty);
            Settings settings = Get<Settings>(app, "settingsDlg");
            Assert.True(settings.Visible);
            // Only controls tagged with an IProperty count, which leaves out the table's labels;
            // there must be exactly one per scanner property.
            List<Control> controls = settings.Controls["tblProperties"].Controls.OfType<Control>().Where(c => c.Tag is IProperty).ToList();
            Assert.Equal(Scanner(app).Properties.Count, controls.Count);
            foreach (Control control in controls)
            {
                IProperty property = (IProperty)control.Tag;
                // The first matching interface decides; a property no branch matches expects a
                // NumericUpDown.
                Type expected = property is IRangeProperty ? typeof(TrackBar)
                    : property is ISwitchProperty || property is IFilterProperty ? typeof(CheckBox)
                    : property is IListProperty ? typeof(ComboBox)
                    : property is IOnePushProperty ? typeof(Button)
                    : typeof(NumericUpDown);
                Assert.IsType(expected, control);
            }

            ComboBox paperFormat = (ComboBox)controls.Single(c => ((IProperty)c.Tag).ID == PropertyID.PaperFormat);
            // Choosing A5 reaches the scanner, and the preview's crop then narrows below full
            // width.
            paperFormat.SelectedItem = "A5";
            Assert.Equal("A5", Scanner(app).PaperFormat);
            Pump(() => View(app).CropRectangle.Width < 1.0f);

            // The camera in use picked again in the device list's drop-down stays open.
            ComboBox devices = (ComboBox)settings.Controls["cboDevices"];
            // A mouse-up at (5,5) on the ComboBox's private list control picks its first row, the
            // camera already in use. The frames counted afterwards show live video keeps running,
            // and a scan still works.
            devices.DroppedDown = true;
            Control list = (Control)typeof(ComboBox).GetField("listbox_ctrl", Flags).GetValue(devices);
            list.GetType().GetMethod("OnMouseUp", Flags).Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
            int frames = 0;
            Scanner(app).ImageAvailable += (s, e) => frames++;
            Pump(() => frames > 2);
            ClickBar(app, null);
            Pump(() => Strip(app).Items.Count == 1);
        }

        [Fact]
        public void PageStripSelectsRenamesAndDeletesPages()
        {
            ICScannerApplication app = Start();
            DataView strip = Strip(app);
            using (Bitmap page = new Bitmap(_image))
            {
                // Each page gets its own copy, so the strip's bitmaps outlive the one disposed at
                // the end of the using block.
                app.AddImageToImageStrip(new Bitmap(page));
                app.AddImageToImageStrip(new Bitmap(page));
                app.AddImageToImageStrip(new Bitmap(page));
            }
            // A click on a page selects it, and the bar's Delete follows the selection.
            dwmGlassBar.glassBarItem delete = Get<dwmGlassBar.glassBarItem>(app, "glassBarItem_delete");
            // With no page selected, the bar's Delete is disabled.
            Assert.False(delete.Enabled);
            // The ListView's item area is a private child control, found by type name among its
            // fields. A mouse down and up 10 pixels inside item 1's bounds select it as a click
            // does.
            Control items = typeof(ListView).GetFields(Flags).Select(f => f.GetValue(strip.ListView)).OfType<Control>().Single(c => c.GetType().Name == "ItemControl");
            Point middle = strip.ListView.Items[1].Bounds.Location + new Size(10, 10);
            foreach (string handler in new[] { "OnMouseDown", "OnMouseUp" })
            {
                typeof(Control).GetMethod(handler, Flags).Invoke(items, new object[] { new MouseEventArgs(MouseButtons.Left, 1, middle.X, middle.Y, 0) });
            }
            Assert.Equal(new[] { strip.Items.ElementAt(1) }, strip.SelectedItems);
            Assert.True(delete.Enabled);
            // Ctrl+A selects all three pages.
            Key(app, Keys.Control | Keys.A);
            Assert.Equal(3, strip.SelectedItems.Count);

            ImageItem first = strip.Items.First();
            using (AnswerDialogs())
            {
                // A slash is refused: a message box appears and is answered, and the page keeps
                // both its name and its file.
                Rename(strip, 0, "bad/name");
                Pump(() => _messages == 1);
            }
            Assert.Equal("Page 001", first.Name);
            // Ended with Enter: the label editor keeps its line break.
            Rename(strip, 0, "Cover\n");
            // The line break is dropped from the name, and the file is renamed to match.
            Assert.Equal("Cover", first.Name);
            Assert.True(File.Exists(Path.Combine(_temp, "Cover.jpg")));
            Assert.False(File.Exists(Path.Combine(_temp, "Page 001.jpg")));

            strip.ClearSelected();
            strip.SelectedIndex = 0;
            // Delete removes the selected first page at once. Its file goes later, hence the pump.
            Key(app, Keys.Delete);
            Assert.Equal(2, strip.Items.Count);
            Pump(() => !File.Exists(Path.Combine(_temp, "Cover.jpg")));

            int deletes = 0;
            strip.OnDeleteItem += (s, e) => deletes++;
            // The context menu's Delete raises OnDeleteItem once for the selection.
            strip.ContextMenu.Items["deleteToolStripMenuItem"].PerformClick();
            Assert.Equal(1, deletes);

            // Reset empties both the strip and the temp folder.
            Call(app, "resetToolStripMenuItem_Click", app, EventArgs.Empty);
            Assert.Empty(strip.Items);
            Assert.Empty(Directory.GetFiles(_temp));
        }

        /// <summary>
        /// A plug-in that writes down the scanner events of every context it is handed.
        /// </summary>
        private sealed class EventsPlugin : IPlugin
        {
            /// <summary>
            /// Hear and Has both lock the list, so events raised on any thread and the test's
            /// checks never touch it at the same time.
            /// </summary>
            public readonly List<string> Heard = new List<string>();

            public override void OnLoad(PlugInAPIContext context)
            {
                // Handlers are attached on load and again for every later context; duplicates do
                // no harm because Has only checks presence.
                UpdateContext(context);
            }

            public override void UpdateContext(PlugInAPIContext context)
            {
                context.ScannerAPI.Opened += (s, e) => Hear("Opened");
                context.ScannerAPI.PropertyChanged += (s, e) => Hear("PropertyChanged");
                context.ScannerAPI.Closing += (s, e) => Hear("Closing");
                context.ScannerAPI.DeviceLost += (s, e) => Hear("DeviceLost");
            }

            private void Hear(string name)
            {
                lock (Heard) Heard.Add(name);
            }

            public bool Has(string name)
            {
                lock (Heard) return Heard.Contains(name);
            }

            public override void OnClose() { }
            public override void SelectLanguage(string lang) { }
        }

        /// <summary>
        /// Loads automatically and always hands out the same plug-in, so the test can read what it
        /// heard through factory.Plugin.
        /// </summary>
        private sealed class EventsPluginFactory : IPluginFactory
        {
            public readonly EventsPlugin Plugin = new EventsPlugin();
            public override string Name => "Events";
            public override PluginLoadStyle LoadStyle => PluginLoadStyle.Automatic;
            public override IPlugin GetInstance() => Plugin;
            public override void DestroyInstance() { }
            public override void SelectLanguage(string language) { }
        }

        [Fact]
        public void PluginsHearTheScannersEvents()
        {
            // Found beside the program's plug-ins, as the program's folder scan adds a factory.
            var factories = (Dictionary<string, IPluginFactory>)typeof(PluginManager).GetField("_factoryDict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            EventsPluginFactory factory = new EventsPluginFactory();
            factories.Add("Events", factory);
            try
            {
                ICScannerApplication app = Start();
                // The plug-in was loaded while Start opened the camera, and heard it open.
                Assert.True(factory.Plugin.Has("Opened"));
                ClickBar(app, "glassBarItem_contrast");
                // Last takes the most recently opened contrast slider.
                MoveSlider(Application.OpenForms.OfType<ContrastSlider>().Last(), 40);
                Pump(() => factory.Plugin.Has("PropertyChanged"));
                Assert.False(factory.Plugin.Has("Closing"));
                app.Close();
                // Closing is raised only when the window closes.
                Assert.True(factory.Plugin.Has("Closing"));

                // The camera reports that it is gone; the program's message is answered.
                app = Start();
                IScanner.IScanner scanner = Scanner(app);
                object camera = typeof(ICScanner.ICScanner).GetField("_ic", Flags).GetValue(scanner);
                EventHandler lost = (EventHandler)camera.GetType().GetField("DeviceLost", Flags).GetValue(camera);
                using (AnswerDialogs())
                {
                    lost(camera, EventArgs.Empty);
                }
                Assert.True(factory.Plugin.Has("DeviceLost"));
                // The stand-in camera is still there: its frames stop with it.
                scanner.Close();
            }
            finally
            {
                // Removed in finally, so later tests sharing the static dictionary never load it.
                factories.Remove("Events");
            }
        }

        /// <summary>
        /// Ends a label edit of the strip's list view with a new text.
        /// </summary>
        private static void Rename(DataView strip, int index, string label)
        {
            // Invokes the strip's AfterLabelEdit handler the way the list view calls it when an
            // edit ends. index is the item's position and label the text as typed.
            typeof(VImageStrip).GetMethod("listView1_AfterLabelEdit", Flags).Invoke(strip, new object[] { strip.ListView, new LabelEditEventArgs(index, label) });
        }

        [Fact]
        public void CloseKeepsTheSettingsAndLeftoverPagesAreImportedOrDeleted()
        {
            ICScannerApplication app = Start();
            ((IListProperty)Scanner(app).FindProperty(PropertyID.PaperFormat)).Value = "Letter";
            // Exit writes the camera's state to a file named after the scanner, and the rotation
            // to config.xml.
            Call(app, "menuItem_Exit_Click", app, EventArgs.Empty);
            string state = Path.Combine(_config, "Scan2Docx", Scanner(app).Name + ".xml");
            Assert.Contains("Letter", File.ReadAllText(state));
            Assert.Contains("<rotation>" + app.Angle + "</rotation>", File.ReadAllText(Path.Combine(_config, "Scan2Docx", "config.xml")));

            // A leftover file in _temp brings up a question at the next start; Yes imports it as
            // one page.
            File.Copy(_image, Path.Combine(_temp, "left.png"));
            _answer = "Yes";
            app = Start();
            Assert.Equal("Letter", Scanner(app).PaperFormat);
            Pump(() => Strip(app).Items.Count == 1);
            app.Close();

            File.Copy(_image, Path.Combine(_temp, "left.png"));
            // No deletes the leftover. That second answered box makes two messages in this test.
            _answer = "No";
            app = Start();
            Assert.Equal(2, _messages);
            Assert.Empty(Strip(app).Items);
            Assert.Empty(Directory.GetFiles(_temp));
        }
    }
}
