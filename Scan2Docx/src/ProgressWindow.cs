using System;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// Shows the progress of a long operation (export, save, import) with the name of the current
    /// item; worker threads set it through Invoke and read isCanceled after each step.
    /// </summary>
    public partial class ProgressWindow : Form
    {
        private volatile bool _isCanceled;

        /// <summary>
        /// Creates the window for max steps.
        /// </summary>
        public ProgressWindow(int max)
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            progressBar.Maximum = max;
            LocalizationManager.UpdateControlText(this);
        }

        /// <summary>
        /// The text shown above the bar, e.g. the name of the page in work.
        /// </summary>
        public string Info
        {
            get { return lblInfo.Text; }
            set { lblInfo.Text = value; }
        }

        /// <summary>
        /// The number of steps done.
        /// </summary>
        public int Value
        {
            get { return progressBar.Value; }
            set { progressBar.Value = value; }
        }

        /// <summary>
        /// True once the user pressed Cancel; worker threads read it.
        /// </summary>
        public bool isCanceled
        {
            get { return _isCanceled; }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            _isCanceled = true;
            cmdCancel.Enabled = false;
        }
    }
}
