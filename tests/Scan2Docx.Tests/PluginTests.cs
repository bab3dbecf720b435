using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PluginInterface;
using VerticalImageStrip2;
using Xunit;

namespace Scan2Docx.Tests
{
    /// <summary>
    /// The histogram plug-in as the program runs it: loaded from Plugins/HistogramPlugin.icp,
    /// started by PluginManager.OnLoad, fed frames through PluginAPI_Scanner.
    /// </summary>
    public class PluginTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// The program's main window as the plug-in sees it; only MainForm is read.
        /// </summary>
        private sealed class MainWindow : PluginAPI_Application
        {
            public Control MainForm { get; set; }
            public int ViewAngle => 0;
            public Rectangle ViewRect => Rectangle.Empty;
            public RectangleF RelativeViewRect => RectangleF.Empty;
            public string TempPath => Path.GetTempPath();
            public string ProgramPath => null;
            public MainMenu MainMenu => null;
            public ContextMenuStrip ContextMenu => null;
            public string AddItemToImageStrip(string ext) => null;
            public List<ImageItem> SelectedItems => null;
            public void SendToPrinter(List<ImageItem> items, string printer, PrinterSettings settings = null) { }
        }

        private readonly Form _mainForm = new Form();
        private readonly PlugInAPIContext _context;

        /// <summary>
        /// Loads the plug-in once, as PluginManager's folder scan does for each Plugins/*.icp (the
        /// scan looks in Application.StartupPath, which under the test host is the SDK's folder,
        /// so a scan made by another test finds none), and starts it with a fresh context.
        /// </summary>
        public PluginTests()
        {
            FieldInfo factories = typeof(PluginManager).GetField("_factoryDict", Private);
            var loaded = (Dictionary<string, IPluginFactory>)factories.GetValue(null);
            if (loaded == null || !loaded.ContainsKey("HistogramPlugin"))
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(PluginTests).Assembly.Location), "Plugins", "HistogramPlugin.icp");
                object factory = typeof(PluginManager).GetMethod("CreateFactory", Private).Invoke(null, new object[] { file });
                typeof(PluginManager).GetField("_plugins", Private).SetValue(null, new List<string>() { "HistogramPlugin" });
                factories.SetValue(null, new Dictionary<string, IPluginFactory>() { { "HistogramPlugin", (IPluginFactory)factory } });
            }
            _mainForm.Show();
            _context = new PlugInAPIContext() { ScannerAPI = new PluginAPI_Scanner(null), ApplicationAPI = new MainWindow() { MainForm = _mainForm } };
            PluginManager.OnLoad(_context);
        }

        public void Dispose()
        {
            PluginManager.DestroyInstances();
            _mainForm.Dispose();
        }

        /// <summary>
        /// Ctrl+H in the main window, as the user presses it; gives the plug-in's dialog.
        /// </summary>
        private Form PressCtrlH()
        {
            typeof(Control).GetMethod("OnKeyDown", Private).Invoke(_mainForm, new object[] { new KeyEventArgs(Keys.Control | Keys.H) });
            var factories = (Dictionary<string, IPluginFactory>)typeof(PluginManager).GetField("_factoryDict", Private).GetValue(null);
            IPlugin plugin = factories["HistogramPlugin"].GetInstance();
            return (Form)plugin.GetType().GetField("_dialog", Private).GetValue(plugin);
        }

        /// <summary>
        /// A 4x2 frame: two red pixels and six pixels of (10, 20, 30).
        /// </summary>
        private static Bitmap Frame()
        {
            Bitmap frame = new Bitmap(4, 2, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.Clear(Color.FromArgb(10, 20, 30));
            }
            frame.SetPixel(0, 0, Color.Red);
            frame.SetPixel(3, 1, Color.Red);
            return frame;
        }

        private static int[] Counts(Form dialog, string field)
        {
            return (int[])dialog.GetType().GetField(field, Private).GetValue(dialog);
        }

        [Fact]
        public void CtrlHShowsTheHistogramOfTheGrabbedFrame()
        {
            Form dialog = PressCtrlH();
            Assert.True(dialog.Visible);

            using (Bitmap frame = Frame())
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(frame);
            }

            int[] r = Counts(dialog, "_histogramR"), g = Counts(dialog, "_histogramG"), b = Counts(dialog, "_histogramB");
            Assert.Equal(new[] { 2, 6 }, new[] { r[255], r[10] });
            Assert.Equal(new[] { 2, 6 }, new[] { g[0], g[20] });
            Assert.Equal(new[] { 2, 6 }, new[] { b[0], b[30] });
        }

        /// <summary>
        /// Logarithmic turns the next frame's counts into base-1.1 logs: 6 gives 18, 2 gives 7.
        /// </summary>
        [Fact]
        public void LogarithmicScaleAppliesToTheNextFrame()
        {
            Form dialog = PressCtrlH();
            ((RadioButton)dialog.GetType().GetField("radioButton2", Private).GetValue(dialog)).PerformClick();

            using (Bitmap frame = Frame())
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(frame);
            }

            Assert.Equal(new[] { 7, 18 }, new[] { Counts(dialog, "_histogramR")[255], Counts(dialog, "_histogramR")[10] });
        }

        /// <summary>
        /// Grayscale counts each pixel's luma: red gives 76, (10, 20, 30) gives 18.
        /// </summary>
        [Fact]
        public void GrayscaleCountsThePixelsLuma()
        {
            Form dialog = PressCtrlH();
            ((ComboBox)dialog.GetType().GetField("comboBox1", Private).GetValue(dialog)).SelectedIndex = 4;

            using (Bitmap frame = Frame())
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(frame);
            }

            Assert.Equal(new[] { 2, 6 }, new[] { Counts(dialog, "_histogramGray")[76], Counts(dialog, "_histogramGray")[18] });
        }

        /// <summary>
        /// A context handed on again, or the plug-in closed and loaded anew, leaves one handler
        /// for each frame, and the closed plug-in answers no Ctrl+H.
        /// </summary>
        [Fact]
        public void EachFrameReachesOneHistogram()
        {
            PressCtrlH();
            PluginManager.UpdatePlugins(_context);
            PluginManager.DestroyInstances();
            PluginManager.OnLoad(_context);
            Form dialog = PressCtrlH();
            using (Bitmap frame = Frame())
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(frame);
            }

            Delegate handlers = (Delegate)typeof(PluginAPI_Scanner).GetField("ImageGrabbed", Private).GetValue(_context.ScannerAPI);
            Assert.Single(handlers.GetInvocationList());
            Assert.Equal(6, Counts(dialog, "_histogramR")[10]);
        }

        /// <summary>
        /// Close hides the dialog and later frames no longer reach it; closing the program
        /// (DestroyInstances) closes a dialog that is open.
        /// </summary>
        [Fact]
        public void CloseHidesTheDialogAndProgramCloseClosesIt()
        {
            Form dialog = PressCtrlH();
            using (Bitmap frame = Frame())
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(frame);
            }
            ((Button)dialog.GetType().GetField("button1", Private).GetValue(dialog)).PerformClick();
            Assert.False(dialog.Visible);
            using (Bitmap black = new Bitmap(1, 1, PixelFormat.Format32bppArgb))
            {
                _context.ScannerAPI.RaiseImageGrabbedEvent(black);
            }
            Assert.Equal(6, Counts(dialog, "_histogramR")[10]);

            Form reopened = PressCtrlH();
            Assert.True(reopened.Visible);
            PluginManager.DestroyInstances();
            Assert.False(reopened.Created);
        }
    }
}
