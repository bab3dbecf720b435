using System.Reflection;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// Help > About: the program's name and version.
    /// </summary>
    public partial class AboutBox : Form
    {
        /// <summary>
        /// Fills in the name and version of the program.
        /// </summary>
        public AboutBox()
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            lblProductName.Text = Application.ProductName;
            lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
            LocalizationManager.UpdateControlText(this);
        }
    }
}
