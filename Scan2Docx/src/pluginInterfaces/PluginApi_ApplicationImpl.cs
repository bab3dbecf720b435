using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using PluginInterface;
using VerticalImageStrip2;

namespace Scan2Docx.pluginInterfaces
{
    /// <summary>
    /// What plug-ins see of the main window.
    /// </summary>
    public class PluginApi_ApplicationImpl : PluginAPI_Application
    {
        private ICScannerApplication _application;

        /// <summary>
        /// Wraps the main window.
        /// </summary>
        public PluginApi_ApplicationImpl(ICScannerApplication application)
        {
            _application = application;
        }

        /// <summary>The view's rotation in degrees.</summary>
        public int ViewAngle { get { return _application.Angle; } }

        /// <summary>The crop region in frame pixels.</summary>
        public Rectangle ViewRect { get { return _application.ViewRect; } }

        /// <summary>The crop region as fractions of the frame.</summary>
        public RectangleF RelativeViewRect { get { return _application.RelativeViewRect; } }

        /// <summary>The main window.</summary>
        public Control MainForm { get { return _application; } }

        /// <summary>The folder of the pages' files.</summary>
        public string TempPath { get { return _application.TempPath; } }

        /// <summary>The folder of the settings files.</summary>
        public string ProgramPath { get { return _application.ProgramPath; } }

        /// <summary>The main window's menu.</summary>
        public MainMenu MainMenu { get { return _application.MainMenu; } }

        /// <summary>The page strip's context menu.</summary>
        public ContextMenuStrip ContextMenu { get { return _application.ImageListContextMenu; } }

        /// <summary>The selected pages.</summary>
        public List<ImageItem> SelectedItems { get { return _application.SelectedItems; } }

        /// <summary>
        /// Adds a file as the next page of the strip; returns its path in the temp folder.
        /// </summary>
        public string AddItemToImageStrip(string ext)
        {
            return _application.AddItemToImageStrip(ext);
        }

        /// <summary>
        /// Prints the pages to the named printer through FaxPrinter (the settings are not used).
        /// </summary>
        public void SendToPrinter(List<ImageItem> items, string printer, PrinterSettings settings = null)
        {
            new FaxPrinter(items, _application.TempPath, printer).Send(_application);
        }
    }
}
