using System.Reflection;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// The splash screen: Main shows it, the main window closes it at the end of its Load.
    /// </summary>
    public partial class SplashForm : Form
    {
        private static SplashForm _instance;

        /// <summary>
        /// Shows the program's name and version.
        /// </summary>
        public SplashForm()
        {
            InitializeComponent();
            lblVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The one splash screen; a new one once the last was closed.
        /// </summary>
        public static SplashForm Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed)
                {
                    _instance = new SplashForm();
                }
                return _instance;
            }
        }
    }
}
