using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// Asks what to do when a file to be written exists already: Yes (overwrite), Yes to all
    /// (DialogResult.Ignore), No (skip this one) or Cancel (stop). Closing the window cancels.
    /// </summary>
    public partial class SaveWarning : Form
    {
        /// <summary>
        /// Shows the page that is being saved and the existing target file.
        /// </summary>
        /// <param name="source">The file being saved.</param>
        /// <param name="target">The existing file it would replace.</param>
        /// <param name="icon">The picture to show; the source image itself when null.</param>
        public SaveWarning(string source, string target, Image icon = null)
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            Result = DialogResult.Cancel;
            lblSource.Text = Path.GetFileName(source);
            lblTarget.Text = target;
            if (icon != null)
            {
                picSource.Image = icon;
            }
            else
            {
                // A copy, so the source file is not held open.
                using (Image image = Image.FromFile(source))
                {
                    picSource.Image = new Bitmap(image, picSource.Size);
                }
            }
            LocalizationManager.UpdateControlText(this);
        }

        /// <summary>
        /// The user's answer: Yes, Ignore (yes to all), No or Cancel.
        /// </summary>
        public DialogResult Result { get; private set; }

        private void Answer_Click(object sender, EventArgs e)
        {
            if (sender == cmdYes) Result = DialogResult.Yes;
            else if (sender == cmdYesAll) Result = DialogResult.Ignore;
            else if (sender == cmdNo) Result = DialogResult.No;
            else Result = DialogResult.Cancel;
            Close();
        }
    }
}
