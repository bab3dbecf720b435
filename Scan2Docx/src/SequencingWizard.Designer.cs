namespace Scan2Docx
{
    partial class SequencingWizard
    {
        private void InitializeComponent()
        {
            this.lblDocuments = new System.Windows.Forms.Label();
            this.lstDocuments = new System.Windows.Forms.ListBox();
            this.cmdUp = new System.Windows.Forms.Button();
            this.cmdDown = new System.Windows.Forms.Button();
            this.lblPreview = new System.Windows.Forms.Label();
            this.picPreview = new System.Windows.Forms.PictureBox();
            this.chkRename = new System.Windows.Forms.CheckBox();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).BeginInit();
            this.SuspendLayout();
            this.lblDocuments.Location = new System.Drawing.Point(12, 9);
            this.lblDocuments.Name = "lblDocuments";
            this.lblDocuments.Size = new System.Drawing.Size(200, 20);
            this.lblDocuments.Text = "Image list";
            this.lstDocuments.Location = new System.Drawing.Point(12, 32);
            this.lstDocuments.Name = "lstDocuments";
            this.lstDocuments.Size = new System.Drawing.Size(200, 238);
            this.lstDocuments.SelectedIndexChanged += new System.EventHandler(this.lstDocuments_SelectedIndexChanged);
            this.cmdUp.Location = new System.Drawing.Point(218, 32);
            this.cmdUp.Name = "cmdUp";
            this.cmdUp.Size = new System.Drawing.Size(30, 30);
            this.cmdUp.Text = "▲";
            this.cmdUp.Click += new System.EventHandler(this.Move_Click);
            this.cmdDown.Location = new System.Drawing.Point(218, 68);
            this.cmdDown.Name = "cmdDown";
            this.cmdDown.Size = new System.Drawing.Size(30, 30);
            this.cmdDown.Text = "▼";
            this.cmdDown.Click += new System.EventHandler(this.Move_Click);
            this.lblPreview.Location = new System.Drawing.Point(260, 9);
            this.lblPreview.Name = "lblPreview";
            this.lblPreview.Size = new System.Drawing.Size(200, 20);
            this.lblPreview.Text = "Preview";
            this.picPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picPreview.Location = new System.Drawing.Point(260, 32);
            this.picPreview.Name = "picPreview";
            this.picPreview.Size = new System.Drawing.Size(200, 238);
            this.picPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.chkRename.Location = new System.Drawing.Point(12, 280);
            this.chkRename.Name = "chkRename";
            this.chkRename.Size = new System.Drawing.Size(280, 24);
            this.chkRename.Text = "Rename selected image";
            this.cmdOK.Location = new System.Drawing.Point(304, 310);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(385, 310);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.Text = "Cancel";
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(472, 345);
            this.Controls.Add(this.lblDocuments);
            this.Controls.Add(this.lstDocuments);
            this.Controls.Add(this.cmdUp);
            this.Controls.Add(this.cmdDown);
            this.Controls.Add(this.lblPreview);
            this.Controls.Add(this.picPreview);
            this.Controls.Add(this.chkRename);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SequencingWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Sequencing Wizard";
            ((System.ComponentModel.ISupportInitialize)(this.picPreview)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lblDocuments;
        private System.Windows.Forms.ListBox lstDocuments;
        private System.Windows.Forms.Button cmdUp;
        private System.Windows.Forms.Button cmdDown;
        private System.Windows.Forms.Label lblPreview;
        private System.Windows.Forms.PictureBox picPreview;
        private System.Windows.Forms.CheckBox chkRename;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
    }
}
