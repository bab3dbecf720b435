namespace Scan2Docx
{
    partial class SaveImageSettingsDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTarget = new System.Windows.Forms.Label();
            this.cmdChange = new System.Windows.Forms.Button();
            this.lblPrefix = new System.Windows.Forms.Label();
            this.txtTarget = new System.Windows.Forms.TextBox();
            this.txtPrefix = new System.Windows.Forms.TextBox();
            this.grpFilename = new System.Windows.Forms.GroupBox();
            this.txtIndex = new System.Windows.Forms.TextBox();
            this.chkCustomName = new System.Windows.Forms.CheckBox();
            this.lblIndex = new System.Windows.Forms.Label();
            this.grpFileType = new System.Windows.Forms.GroupBox();
            this.lblJPEGQuality = new System.Windows.Forms.Label();
            this.lblQuality = new System.Windows.Forms.Label();
            this.cboImageType = new System.Windows.Forms.ComboBox();
            this.sldQuality = new System.Windows.Forms.TrackBar();
            this.lblFileType = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdOK = new System.Windows.Forms.Button();
            this.grpFilename.SuspendLayout();
            this.grpFileType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sldQuality)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTarget
            // 
            this.lblTarget.AutoSize = true;
            this.lblTarget.Location = new System.Drawing.Point(14, 16);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new System.Drawing.Size(84, 13);
            this.lblTarget.TabIndex = 1;
            this.lblTarget.Text = "Target directory:";
            // 
            // cmdChange
            // 
            this.cmdChange.Location = new System.Drawing.Point(292, 11);
            this.cmdChange.Name = "cmdChange";
            this.cmdChange.Size = new System.Drawing.Size(75, 23);
            this.cmdChange.TabIndex = 2;
            this.cmdChange.Text = "Change...";
            this.cmdChange.UseVisualStyleBackColor = true;
            this.cmdChange.Click += new System.EventHandler(this.cmdChange_Click);
            // 
            // lblPrefix
            // 
            this.lblPrefix.Location = new System.Drawing.Point(15, 48);
            this.lblPrefix.Name = "lblPrefix";
            this.lblPrefix.Size = new System.Drawing.Size(103, 13);
            this.lblPrefix.TabIndex = 5;
            this.lblPrefix.Text = "Filename prefix:";
            this.lblPrefix.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtTarget
            // 
            this.txtTarget.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.txtTarget.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.txtTarget.Location = new System.Drawing.Point(104, 13);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.ReadOnly = true;
            this.txtTarget.Size = new System.Drawing.Size(182, 20);
            this.txtTarget.TabIndex = 0;
            // 
            // txtPrefix
            // 
            this.txtPrefix.Location = new System.Drawing.Point(124, 45);
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.Size = new System.Drawing.Size(182, 20);
            this.txtPrefix.TabIndex = 6;
            // 
            // grpFilename
            // 
            this.grpFilename.Controls.Add(this.txtIndex);
            this.grpFilename.Controls.Add(this.chkCustomName);
            this.grpFilename.Controls.Add(this.lblIndex);
            this.grpFilename.Controls.Add(this.txtPrefix);
            this.grpFilename.Controls.Add(this.lblPrefix);
            this.grpFilename.Location = new System.Drawing.Point(17, 151);
            this.grpFilename.Name = "grpFilename";
            this.grpFilename.Size = new System.Drawing.Size(350, 106);
            this.grpFilename.TabIndex = 7;
            this.grpFilename.TabStop = false;
            this.grpFilename.Text = "Custom filename";
            // 
            // txtIndex
            // 
            this.txtIndex.Location = new System.Drawing.Point(124, 71);
            this.txtIndex.Name = "txtIndex";
            this.txtIndex.Size = new System.Drawing.Size(182, 20);
            this.txtIndex.TabIndex = 8;
            // 
            // chkCustomName
            // 
            this.chkCustomName.AutoSize = true;
            this.chkCustomName.Checked = true;
            this.chkCustomName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCustomName.Location = new System.Drawing.Point(15, 19);
            this.chkCustomName.Name = "chkCustomName";
            this.chkCustomName.Size = new System.Drawing.Size(103, 17);
            this.chkCustomName.TabIndex = 8;
            this.chkCustomName.Text = "Custom filename";
            this.chkCustomName.UseVisualStyleBackColor = true;
            this.chkCustomName.CheckedChanged += new System.EventHandler(this.chkCustomName_CheckedChanged);
            // 
            // lblIndex
            // 
            this.lblIndex.Location = new System.Drawing.Point(41, 74);
            this.lblIndex.Name = "lblIndex";
            this.lblIndex.Size = new System.Drawing.Size(77, 13);
            this.lblIndex.TabIndex = 7;
            this.lblIndex.Text = "Index:";
            this.lblIndex.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // grpFileType
            // 
            this.grpFileType.Controls.Add(this.lblJPEGQuality);
            this.grpFileType.Controls.Add(this.lblQuality);
            this.grpFileType.Controls.Add(this.cboImageType);
            this.grpFileType.Controls.Add(this.sldQuality);
            this.grpFileType.Controls.Add(this.lblFileType);
            this.grpFileType.Location = new System.Drawing.Point(17, 42);
            this.grpFileType.Name = "grpFileType";
            this.grpFileType.Size = new System.Drawing.Size(350, 103);
            this.grpFileType.TabIndex = 9;
            this.grpFileType.TabStop = false;
            this.grpFileType.Text = "File Type";
            // 
            // lblJPEGQuality
            // 
            this.lblJPEGQuality.AutoSize = true;
            this.lblJPEGQuality.Location = new System.Drawing.Point(311, 64);
            this.lblJPEGQuality.Name = "lblJPEGQuality";
            this.lblJPEGQuality.Size = new System.Drawing.Size(35, 13);
            this.lblJPEGQuality.TabIndex = 49;
            this.lblJPEGQuality.Text = "label1";
            // 
            // lblQuality
            // 
            this.lblQuality.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblQuality.Location = new System.Drawing.Point(18, 64);
            this.lblQuality.Name = "lblQuality";
            this.lblQuality.Size = new System.Drawing.Size(98, 13);
            this.lblQuality.TabIndex = 47;
            this.lblQuality.Text = "JPG-Quality:";
            this.lblQuality.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboImageType
            // 
            this.cboImageType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboImageType.FormattingEnabled = true;
            this.cboImageType.Items.AddRange(new object[] {
            "PNG",
            "JPEG",
            "TIFF",
            "BMP"});
            this.cboImageType.Location = new System.Drawing.Point(124, 19);
            this.cboImageType.Name = "cboImageType";
            this.cboImageType.Size = new System.Drawing.Size(182, 21);
            this.cboImageType.TabIndex = 46;
            this.cboImageType.SelectedIndexChanged += new System.EventHandler(this.cboImageType_SelectedIndexChanged);
            // 
            // sldQuality
            // 
            this.sldQuality.BackColor = System.Drawing.SystemColors.Control;
            this.sldQuality.Location = new System.Drawing.Point(124, 55);
            this.sldQuality.Maximum = 100;
            this.sldQuality.Name = "sldQuality";
            this.sldQuality.Size = new System.Drawing.Size(182, 45);
            this.sldQuality.TabIndex = 48;
            this.sldQuality.TickFrequency = 2;
            this.sldQuality.Value = 100;
            this.sldQuality.Scroll += new System.EventHandler(this.sldQuality_Scroll);
            // 
            // lblFileType
            // 
            this.lblFileType.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFileType.Location = new System.Drawing.Point(15, 22);
            this.lblFileType.Name = "lblFileType";
            this.lblFileType.Size = new System.Drawing.Size(103, 13);
            this.lblFileType.TabIndex = 45;
            this.lblFileType.Text = "Image File Type:";
            this.lblFileType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(292, 263);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 11;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(211, 263);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 12;
            this.cmdOK.Text = "OK";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // SaveImageSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(375, 294);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.grpFileType);
            this.Controls.Add(this.grpFilename);
            this.Controls.Add(this.cmdChange);
            this.Controls.Add(this.lblTarget);
            this.Controls.Add(this.txtTarget);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveImageSettingsDlg";
            this.Text = "Save Images Settings";
            this.Load += new System.EventHandler(this.SaveImageSettingsDlg_Load);
            this.grpFilename.ResumeLayout(false);
            this.grpFilename.PerformLayout();
            this.grpFileType.ResumeLayout(false);
            this.grpFileType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sldQuality)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.Button cmdChange;
        private System.Windows.Forms.Label lblPrefix;
        private System.Windows.Forms.TextBox txtTarget;
        private System.Windows.Forms.TextBox txtPrefix;
        private System.Windows.Forms.GroupBox grpFilename;
        private System.Windows.Forms.TextBox txtIndex;
        private System.Windows.Forms.Label lblIndex;
        private System.Windows.Forms.CheckBox chkCustomName;
        private System.Windows.Forms.GroupBox grpFileType;
        private System.Windows.Forms.Label lblQuality;
        private System.Windows.Forms.ComboBox cboImageType;
        private System.Windows.Forms.TrackBar sldQuality;
        private System.Windows.Forms.Label lblFileType;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Label lblJPEGQuality;
    }
}
