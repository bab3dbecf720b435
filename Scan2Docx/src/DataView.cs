using System;
using System.Windows.Forms;
using VerticalImageStrip2;

namespace Scan2Docx
{
    /// <summary>
    /// The page strip of the main window: a VImageStrip with a context menu whose items report
    /// through the On... events what the user asked for; the main window does the work.
    /// </summary>
    public partial class DataView : VImageStrip
    {
        /// <summary>Raised by the context menu's Rename item.</summary>
        public event EventHandler OnRenameItem;
        /// <summary>Raised by the context menu's Preview item.</summary>
        public event EventHandler OnPreviewItem;
        /// <summary>Raised by the context menu's Print item.</summary>
        public event EventHandler OnPrintItem;
        /// <summary>Raised by the context menu's Save item.</summary>
        public event EventHandler OnSaveItem;
        /// <summary>Raised by the context menu's Export item.</summary>
        public event EventHandler OnExportItem;
        /// <summary>Raised by the context menu's Delete item.</summary>
        public event EventHandler OnDeleteItem;
        /// <summary>Raised by the context menu's Import item.</summary>
        public event EventHandler OnImportItem;
        /// <summary>Raised whenever the strip changes (selection, items, size).</summary>
        public event EventHandler OnUpdated;

        /// <summary>
        /// Builds the menu and hangs it on the list view, where the user right-clicks.
        /// </summary>
        public DataView()
        {
            InitializeComponent();
            ListView.ContextMenuStrip = contextMenuStrip1;
            ImageStripUpdated += (sender, e) => RaiseUpdated();
            ListView.SelectedIndexChanged += (sender, e) => RaiseUpdated();
        }

        /// <summary>
        /// The page strip's context menu (plug-ins add their items to it).
        /// </summary>
        public new ContextMenuStrip ContextMenu
        {
            get { return contextMenuStrip1; }
        }

        /// <summary>
        /// The folder of the program's settings files.
        /// </summary>
        public string ProgramPath { get; set; }

        /// <summary>
        /// Lays the strip out again after items were removed and tells the listeners.
        /// </summary>
        public void UpdateImageCollection()
        {
            UpdateScrollbar();
            Invalidate();
            RaiseUpdated();
        }

        private void RaiseUpdated()
        {
            if (OnUpdated != null)
            {
                OnUpdated(this, EventArgs.Empty);
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            EventHandler handler = null;
            if (sender == renameToolStripMenuItem) handler = OnRenameItem;
            else if (sender == previewToolStripMenuItem) handler = OnPreviewItem;
            else if (sender == printToolStripMenuItem) handler = OnPrintItem;
            else if (sender == saveToolStripMenuItem) handler = OnSaveItem;
            else if (sender == exportToolStripMenuItem) handler = OnExportItem;
            else if (sender == deleteToolStripMenuItem) handler = OnDeleteItem;
            else if (sender == importToolStripMenuItem) handler = OnImportItem;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
