/*
 * Exposes to plugins, through the PluginAPI_Graphics interface, the scroll-and-zoom window handed
 * in at construction.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using PluginInterface;


namespace Scan2Docx.pluginInterfaces
{
    public class PluginApi_GraphicsImpl : PluginAPI_Graphics
    {
        private ScrollZoomWindow.ScrollZoomWindow _scrollAndZoomWindow;

        public PluginApi_GraphicsImpl(ScrollZoomWindow.ScrollZoomWindow scrollAndZoomWindow)
        {
            this._scrollAndZoomWindow = scrollAndZoomWindow;
        }

        public void OnPaint(object sender, GraphicsEventArgs e)
        {
        }

        /// <summary>
        /// Returns the same window instance passed to the constructor; it cannot be replaced
        /// afterwards.
        /// </summary>
        public ScrollZoomWindow.ScrollZoomWindow ScrollAndZoomWindow
        {
            get { return this._scrollAndZoomWindow; }
        }

    }
}
