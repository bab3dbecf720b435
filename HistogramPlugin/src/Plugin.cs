/*
 * Connects the histogram dialog to the host application as a plugin. The factory hands out one
 * lazily created HistogramPlugin. On load the plugin subscribes to the scanner's ImageGrabbed
 * event and to Ctrl+H on the main form, which opens or focuses the dialog. For each grabbed frame,
 * while the dialog is shown and ready, it copies the bitmap into a reused buffer under a lock and
 * passes the copy to HistogramDlg.UpdateData on the event's thread. OnClose closes the dialog,
 * frees the buffer and removes both handlers.
 */
using PluginInterface;
using System;
using System.Drawing;
using System.Windows.Forms;
using Util;

namespace HistogramPlugin
{
    public class PluginHistogramFactory : PluginInterface.IPluginFactory
    {
        private HistogramPlugin _plugin;
        /// <summary>
        /// Only drops the reference; the next GetInstance builds a new plugin.
        /// </summary>
        public override void DestroyInstance()
        {
            if (_plugin != null)
            {
                _plugin = null;
            }
        }

        public override PluginInterface.PluginLoadStyle LoadStyle
        {
            get { return PluginInterface.PluginLoadStyle.Automatic; }
        }

        public override IPlugin GetInstance()
        {
            if (_plugin == null)
                _plugin = new HistogramPlugin();
            return _plugin;
        }

        public override string Name
        {
            get { return "Histogram"; }
        }

        public override void SelectLanguage(string language)
        {

        }
    }

    public class HistogramPlugin : PluginInterface.IPlugin
    {
        PlugInAPIContext _context;

        HistogramDlg _dialog;
        /// <summary>
        /// _tmpImg holds a copy of the last frame and is reused while the frame size stays the
        /// same. _keyDown keeps the Ctrl+H handler so OnClose can remove that same delegate.
        /// </summary>
        Bitmap _tmpImg = null;
        KeyEventHandler _keyDown;

        /// <summary>
        /// Copies the whole locked pixel buffer in one native call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("msvcr100.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern unsafe void* memcpy(void* dest, void* src, Int32 count);

        public override void OnLoad(PlugInAPIContext context)
        {
            UpdateContext(context);
            InitMenu();
        }

        public override void OnClose()
        {
            try
            {
                if (_dialog != null)
                {
                    // Close and Dispose run only while the dialog's window exists; a dialog the
                    // user already closed is skipped.
                    if (_dialog.Created)
                    {
                        _dialog.Close();
                        _dialog.Dispose();
                    }
                }

                if (_tmpImg != null)
                {
                    _tmpImg.Dispose();
                }

                // A closed add-on hears no more frames or keys.
                _context.ScannerAPI.ImageGrabbed -= ScannerAPI_OnImageGrabbed;
                _context.ApplicationAPI.MainForm.KeyDown -= _keyDown;
            }
            catch
            {
            }
        }

        public override void SelectLanguage(string lang)
        {

        }

        /// <summary>
        /// Moves the ImageGrabbed handler from the earlier context, if any, to the new one, so each
        /// grabbed image is analysed once.
        /// </summary>
        public override void UpdateContext(PlugInAPIContext context)
        {
            if (_context != null)
                _context.ScannerAPI.ImageGrabbed -= ScannerAPI_OnImageGrabbed;
            _context = context;
            _context.ScannerAPI.ImageGrabbed += new EventHandler<IScanner.ImageGrabedEventArgs>(ScannerAPI_OnImageGrabbed);
        }

        private void InitMenu()
        {
            _context.ApplicationAPI.MainForm.KeyDown += _keyDown = (s, e) =>
            {
                if (e.Control && e.KeyCode == Keys.H)
                {
                    ShowHistogramDialog();
                }
            };
        }

        #region PluginMenu

        /// <summary>
        /// A closed form cannot be shown again, so a new dialog is made when none exists or its
        /// window was destroyed. Showing it with the main form as owner keeps it non-modal and
        /// above that form.
        /// </summary>
        void ShowHistogramDialog()
        {
            if (_dialog == null || !_dialog.Created)
            {
                _dialog = new HistogramDlg();
                _dialog.FormClosed += new FormClosedEventHandler(_dialog_FormClosed);
            }

            if (!_dialog.Visible)
                _dialog.Show(_context.ApplicationAPI.MainForm);
            else
                _dialog.Focus();
        }

        void _dialog_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        void HideHistogramDialog()
        {
            if (_dialog != null)
            {
                if (_dialog.Created)
                    _dialog.Visible = false;
            }
        }

        #endregion PluginMenu

        /// <summary>
        /// Returns at once when the dialog is hidden, closed or still busy with the previous frame,
        /// so frames that arrive during an update are dropped.
        /// </summary>
        unsafe void ScannerAPI_OnImageGrabbed(object sender, IScanner.ImageGrabedEventArgs e)
        {
            if (_dialog == null || !_dialog.Created || !_dialog.Visible)
                return;

            if (!_dialog.IsReady)
                return;

            Bitmap img = e.Bitmap;

            lock (img) //we lock so user can't delete image when we are working with it
            {
                // The buffer is rebuilt only when the frame size changes, for example from 640 ×
                // 480 to 1280 × 720.
                if (_tmpImg == null || img.Width != _tmpImg.Width || img.Height != _tmpImg.Height)
                {
                    if (_tmpImg != null)
                        _tmpImg.Dispose();
                    _tmpImg = new Bitmap(img.Width, img.Height, img.PixelFormat);
                }

                System.Drawing.Imaging.BitmapData srcData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, img.PixelFormat);
                System.Drawing.Imaging.BitmapData destData = _tmpImg.LockBits(new Rectangle(0, 0, img.Width, img.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, img.PixelFormat);
   
                byte* srcPointer = (byte*)srcData.Scan0.ToPointer();
                byte* destPointer = (byte*)destData.Scan0.ToPointer();

                // Stride × Height bytes cover every source row, and the buffer was created with
                // the same width, height and pixel format.
                memcpy(destPointer, srcPointer, srcData.Stride * srcData.Height);
   
                img.UnlockBits(srcData);
                _tmpImg.UnlockBits(destData);
            }

            // UpdateData works on the copy after the lock is released, so the grabbed bitmap is
            // held only for the copy itself.
            _dialog.UpdateData(_tmpImg);
        }
    }
}
