namespace Scan2Docx
{
    partial class Settings
    {
        private void InitializeComponent()
        {
            this.lblScanner = new System.Windows.Forms.Label();
            this.cboDevices = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblResolution = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tblProperties = new System.Windows.Forms.TableLayoutPanel();
            this.chkPerformance = new System.Windows.Forms.CheckBox();
            this.cmdProperties = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.lblScanner.Location = new System.Drawing.Point(12, 15);
            this.lblScanner.Name = "lblScanner";
            this.lblScanner.Size = new System.Drawing.Size(120, 20);
            this.lblScanner.Text = "Scanner";
            this.cboDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDevices.Location = new System.Drawing.Point(140, 12);
            this.cboDevices.Name = "cboDevices";
            this.cboDevices.Size = new System.Drawing.Size(280, 21);
            this.cboDevices.SelectedIndexChanged += new System.EventHandler(this.cboDevices_SelectedIndexChanged);
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(120, 20);
            this.label2.Text = "Capture resolution";
            this.lblResolution.Location = new System.Drawing.Point(140, 42);
            this.lblResolution.Name = "lblResolution";
            this.lblResolution.Size = new System.Drawing.Size(280, 20);
            this.label8.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
            this.label8.Location = new System.Drawing.Point(12, 70);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(408, 20);
            this.label8.Text = "Options";
            this.tblProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tblProperties.AutoScroll = true;
            this.tblProperties.ColumnCount = 3;
            this.tblProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.tblProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 210F));
            this.tblProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tblProperties.Location = new System.Drawing.Point(12, 94);
            this.tblProperties.Name = "tblProperties";
            this.tblProperties.Size = new System.Drawing.Size(408, 380);
            this.chkPerformance.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkPerformance.Location = new System.Drawing.Point(12, 480);
            this.chkPerformance.Name = "chkPerformance";
            this.chkPerformance.Size = new System.Drawing.Size(408, 34);
            this.chkPerformance.Text = "Performance over quality. Uncheck to enable higher quality image processing.";
            this.chkPerformance.CheckedChanged += new System.EventHandler(this.chkPerformance_CheckedChanged);
            this.cmdProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdProperties.Location = new System.Drawing.Point(320, 520);
            this.cmdProperties.Name = "cmdProperties";
            this.cmdProperties.Size = new System.Drawing.Size(100, 23);
            this.cmdProperties.Text = "Properties...";
            this.cmdProperties.Click += new System.EventHandler(this.cmdProperties_Click);
            this.ClientSize = new System.Drawing.Size(432, 555);
            this.Controls.Add(this.lblScanner);
            this.Controls.Add(this.cboDevices);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblResolution);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.tblProperties);
            this.Controls.Add(this.chkPerformance);
            this.Controls.Add(this.cmdProperties);
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblScanner;
        private System.Windows.Forms.ComboBox cboDevices;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblResolution;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TableLayoutPanel tblProperties;
        private System.Windows.Forms.CheckBox chkPerformance;
        private System.Windows.Forms.Button cmdProperties;
    }
}
