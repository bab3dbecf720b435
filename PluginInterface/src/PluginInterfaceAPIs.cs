/*
 * Defines the contract between the host application and its add-ons. PluginAPI_Scanner wraps an
 * IScanner and forwards reads to it, and the host fires its events through the Raise methods. The
 * graphics and application services are interfaces that the host implements. PlugInAPIContext
 * bundles these three services and is passed to IPlugin.OnLoad when an add-on is loaded and to
 * UpdateContext when the host changes the data. Add-ons are reached through an IPluginFactory,
 * which returns the add-on instance, destroys it and sets its language, while the filter and
 * argument types describe links between instances through their Input, Output and Connection
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using VerticalImageStrip2;
using Rendering;
using ScrollZoomWindow;
using IScanner;

namespace PluginInterface
{
    /// <summary>
    /// Each property reads through to the wrapped scanner on every access, and nothing is cached
    /// here.
    /// </summary>
    public class PluginAPI_Scanner
    {
        public event EventHandler DeviceLost;
        public event EventHandler<ImageGrabedEventArgs> ImageGrabbed;
        public event EventHandler PropertyChanged;
        public event EventHandler Opened;
        public event EventHandler Closing;

        private IScanner.IScanner _scanner;

        /// <summary>
        /// The host calls these Raise methods to fire the events to add-ons; each one checks for
        /// null because an event with no subscribers is null and invoking it would throw, and the
        /// sender passed is this wrapper, not the scanner.
        /// </summary>
        public void RaiseDeviceLostEvent()
        {
            if (DeviceLost != null)
                DeviceLost(this, new System.EventArgs());
        }
        public void RaisePropertyChangedEvent()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.EventArgs());
        }
        public void RaiseOpenedEvent()
        {
            if (Opened != null)
                Opened(this, new System.EventArgs());
        }
        public void RaiseClosingEvent()
        {
            if (Closing != null)
                Closing(this, new System.EventArgs());
        }
        /// <summary>
        /// The bitmap is put into the event args as it is, with no copy made here, so every handler
        /// receives the same object.
        /// </summary>
        public void RaiseImageGrabbedEvent(Bitmap img)
        {

            if (ImageGrabbed != null)
                ImageGrabbed(this, new ImageGrabedEventArgs(img));

        }
        /// <summary>
        /// The scanner must not be null, since every property and GetDpi dereference it without a
        /// check.
        /// </summary>
        public PluginAPI_Scanner(IScanner.IScanner scanner)
        {
            this._scanner = scanner;
        }

        public string Name
        {
            get
            {
                return _scanner.Name;
            }
        }

        public bool DeviceValid
        {
            get
            {
                return _scanner.DeviceValid;
            }
        }

        public List<IProperty> Properties
        {
            get
            {
                return _scanner.Properties;
            }
        }

        public int Width
        {
            get
            {
                return _scanner.Width;
            }
        }
        public int Height
        {
            get
            {
                return _scanner.Height;
            }
        }
        public Rectangle Region
        {
            get
            {
                return _scanner.Region;
            }
        }

        public float GetDpi()
        {
            return _scanner.GetDpi();
        }

        /// <summary>
        /// Gives direct access to the underlying scanner for members this wrapper does not forward.
        /// </summary>
        public IScanner.IScanner Scanner
        {
            get
            {
                return _scanner;
            }
        }

        /// <summary>
        /// A missing flip property reads as false; the explicit cast means a property of a
        /// non-switch type throws InvalidCastException instead of returning false.
        /// </summary>
        public bool VFlip
        {
            get
            {
                var switchProperty = (ISwitchProperty)_scanner.FindProperty(PropertyID.VFlip);
                return switchProperty != null && switchProperty.Switch;
            }
        }

        public bool HFlip
        {
            get
            {
                var switchProperty = (ISwitchProperty)_scanner.FindProperty(PropertyID.HFlip);
                return switchProperty != null && switchProperty.Switch;
            }
        }
    }

    //插件间连接的API
    public abstract class IPluginFilter
    {
        public abstract List<IPlugInFilterArg> Input
        {
            get;
            set;
        }

        public abstract List<IPlugInFilterArg> Output
        {
            get;
            set;
        }

        public abstract void NotifyStart();
        public abstract void NotifyStop();
        public abstract void Transform();
    }

    public class IPluginFilterGraph
    {
        public List<IPluginFilter> Filters { get; set; }
        public List<IPlugInFilterArg> Input { get; set; }
        public void NotifyStart() { }

        public void NotifyStop() { }

        public void Transform() { }
    }

    //AddIn实例之间连接用的参数调整器接口
    public abstract class IPlugInFilterArg
    {

        public abstract List<IPlugInFilterArg> Connection
        {
            get;
            set;
        }
    }

    /// <summary>
    /// These are auto-properties, so any service the host does not set stays null for the add-on.
    /// </summary>
    public class PlugInAPIContext
    {
        public PluginAPI_Scanner ScannerAPI { get; set; }
        public PluginAPI_Graphics GraphicsAPI { get; set; }
        public PluginAPI_Application ApplicationAPI { get; set; }
    }

    //IPlugin的创建工厂模式
    public abstract class IPluginFactory
    {
        public abstract string Name { get; }
        /// <summary>
        /// PluginManager.OnLoad loads only the factories whose LoadStyle is Automatic.
        /// </summary>
        public abstract PluginLoadStyle LoadStyle { get; }
        public abstract void DestroyInstance();
        public abstract IPlugin GetInstance();
        public abstract void SelectLanguage(string language);
    }

    //IPlugin的抽象类，用于装载到ISEASY中，实现IPlugin只需要继承此类即可
    public abstract class IPlugin
    {
        /// <summary>
        /// 当插件被ISEASY装载时会被调用一次
        /// </summary>
        public abstract void OnLoad(PlugInAPIContext context);

        /// <summary>
        /// 当插件即将从ISEASY中卸载时会被调用一次
        /// </summary>
        public abstract void OnClose();

        /// <summary>
        /// 插件运行时ISEASY改动了API中的数据并传送了过来
        /// </summary>
        public abstract void UpdateContext(PlugInAPIContext context);

        public abstract void SelectLanguage(string lang);
    }

    public class GraphicsEventArgs : EventArgs
    {
        /// <summary>
        /// The renderer is set only here, and the private setter keeps it fixed for the lifetime of
        /// the args.
        /// </summary>
        public GraphicsEventArgs(IRenderer renderer)
        {
            this.Renderer = renderer;
        }

        public IRenderer Renderer { get; private set; }
    }

    public interface PluginAPI_Graphics
    {
        void OnPaint(object sender, GraphicsEventArgs e);
        ScrollZoomWindow.ScrollZoomWindow ScrollAndZoomWindow { get; }
    }

    public interface PluginAPI_Application
    {
        int ViewAngle { get; }
        System.Drawing.Rectangle ViewRect { get; }
        System.Drawing.RectangleF RelativeViewRect { get; }
        Control MainForm { get; }
        string TempPath { get; }
        string ProgramPath { get; }
        System.Windows.Forms.MainMenu MainMenu { get; }
        ContextMenuStrip ContextMenu { get; }
        /// <summary>
        /// Add the saved image to the image strip.
        /// </summary>
        /// <param name="ext">JPG, BMP or TIFF</param>
        /// <returns>the full path of a temporary file if it need to opened with another program. null for no ext.</returns>
        string AddItemToImageStrip(string ext);
        List<ImageItem> SelectedItems { get; }
        void SendToPrinter(List<ImageItem> items, string printer, PrinterSettings settings = null);
    }
}
