using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// The language choice: lists every language the program has resources for; Apply takes the
    /// chosen one, closing the window keeps the current language.
    /// </summary>
    public partial class ApplicationSettings : Form
    {
        /// <summary>
        /// Lists the languages and selects the current one.
        /// </summary>
        public ApplicationSettings()
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            SelectedLanguage = LocalizationManager.SelectedLanguage;
            // The same test as LocalizationManager.IsLanguageSupported, done once for all cultures.
            CultureInfo[] languages = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Where(ci => LocalizationManager.m_ResourceManager.GetResourceSet(ci, true, false) != null)
                .OrderBy(ci => ci.NativeName).ToArray();
            cboLanguage.DisplayMember = "NativeName";
            cboLanguage.Items.AddRange(languages);
            cboLanguage.SelectedItem = languages.FirstOrDefault(ci => ci.Name == SelectedLanguage);
            LocalizationManager.UpdateControlText(this);
        }

        /// <summary>
        /// The chosen language, such as "en-US".
        /// </summary>
        public string SelectedLanguage { get; private set; }

        private void cmdApply_Click(object sender, EventArgs e)
        {
            if (cboLanguage.SelectedItem != null)
            {
                SelectedLanguage = ((CultureInfo)cboLanguage.SelectedItem).Name;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
