/*
 * Edits the options used when saving images: target folder, image format, JPEG quality, and an
 * optional custom filename prefix with a start index. The constructor loads the given settings
 * into the controls and hides the format group when imgSettingsEnable is false. While the dialog
 * is open, the format list and quality slider handlers keep the JPEG-only controls and the
 * percentage label in step. On OK, UpdateSettings validates the input and writes it back into the
 * held settings, which callers read through Settings. A validation failure throws, and cmdOK_Click
 * turns that into a message while the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Scan2Docx
{
    public partial class SaveImageSettingsDlg : Form
    {
        private SaveImageSettings _settings;

        public SaveImageSettingsDlg(SaveImageSettings settings, bool imgSettingsEnable)
        {
            InitializeComponent();

            Icon = Properties.Resources.S2D_Icon;

            DialogResult = DialogResult.Cancel;

            cboImageType.Items.Clear();
            cboImageType.Items.AddRange(Enum.GetValues(typeof(DocumentExport.eImageFormat)).OfType<DocumentExport.eImageFormat>().Select(s => s.ToString()).ToArray());


            _settings = settings;
            txtTarget.Text = settings.DefaultTargetDirectory;
            cboImageType.SelectedIndex = (int)settings.ImageFileType;
            cboImageType.Enabled = imgSettingsEnable;
            // The TrackBar accepts only 0–100 (designer Maximum 100, default Minimum 0), so a
            // stored quality outside that range throws here.
            sldQuality.Value = (int)settings.JPGQuality;
            lblJPEGQuality.Text = string.Format("{0}%", settings.JPGQuality);

            sldQuality.Visible = imgSettingsEnable && _settings.ImageFileType == DocumentExport.eImageFormat.JPEG;
            grpFileType.Visible = imgSettingsEnable;
            lblFileType.Visible = imgSettingsEnable;
            EnableQualityControls(imgSettingsEnable);
            chkCustomName.Checked = settings.UseCustomFilename;
            txtPrefix.Text = settings.FilenamePrefix;
            txtPrefix.Enabled = chkCustomName.Checked;

            txtIndex.Text = settings.Index.ToString();
            txtIndex.Enabled = chkCustomName.Checked;
        }
        private void EnableQualityControls(bool imgSettingsEnable)
        {
            // The index is taken as the format, following the enum order used to fill the list.
            lblQuality.Visible = imgSettingsEnable && cboImageType.SelectedIndex == (int)DocumentExport.eImageFormat.JPEG;
            lblJPEGQuality.Visible = imgSettingsEnable && cboImageType.SelectedIndex == (int)DocumentExport.eImageFormat.JPEG;
        }


        private bool FilenameValid
        {
            get
            {
                // Only the prefix is checked; an empty prefix passes.
                if (txtPrefix.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                    return false;

                return true;
            }
        }

        private void SaveImageSettingsDlg_Load(object sender, EventArgs e)
        {
            LocalizationManager.UpdateControlText(this);
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            try
            {
                // UpdateSettings throws on a bad prefix or a non-integer index, so DialogResult
                // and Close are skipped and the user can correct the input.
                UpdateSettings();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception)
            {
                MessageBox.Show("Filename prefix is not valid.");
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void cboImageType_SelectedIndexChanged(object sender, EventArgs e)
        {
            sldQuality.Visible = cboImageType.SelectedIndex == (int)DocumentExport.eImageFormat.JPEG;
            EnableQualityControls(cboImageType.SelectedIndex == (int)DocumentExport.eImageFormat.JPEG);
        }

        private void chkCustomName_CheckedChanged(object sender, EventArgs e)
        {
            txtPrefix.Enabled = chkCustomName.Checked;
            txtIndex.Enabled = chkCustomName.Checked;
        }

        private void UpdateSettings()
        {
            // Prefix and index are checked before any field reaches the shared settings, so a
            // rejected prefix or index leaves them unchanged.
            int index;
            // With custom naming off, neither field is checked or stored. For example, index "abc"
            // with the box unchecked saves without error and keeps the old Index.
            if (chkCustomName.Checked && (!FilenameValid || !int.TryParse(txtIndex.Text, out index)))
            {
                throw new Exception();
            }
            _settings.DefaultTargetDirectory = txtTarget.Text;
            _settings.ImageFileType = (DocumentExport.eImageFormat)cboImageType.SelectedIndex;
            _settings.UseCustomFilename = chkCustomName.Checked;
            // Quality is stored whatever format is chosen.
            _settings.JPGQuality = sldQuality.Value;
            if (_settings.UseCustomFilename)
            {
                if (FilenameValid)
                {
                    _settings.FilenamePrefix = txtPrefix.Text;
                    _settings.Index = int.Parse(txtIndex.Text);
                }
                else
                {
                    throw new Exception();
                }
            }


        }

        public SaveImageSettings Settings { get { return _settings; } }

        private void cmdChange_Click(object sender, EventArgs e)
        {
            // txtTarget is read-only, so this picker is the only way to change the target, and a
            // cancelled pick leaves it unchanged.
            var dlgResult = DocumentExport.SelectFolder(this);
            if (dlgResult == DialogResult.OK)
            {
                txtTarget.Text = DocumentExport.SelectedPath;
            }
        }

        private void sldQuality_Scroll(object sender, EventArgs e)
        {
            // Scroll fires on each user move, so the label shows the value live, for example
            // "75%".
            lblJPEGQuality.Text = string.Format("{0}%", sldQuality.Value);
        }
    }
}
