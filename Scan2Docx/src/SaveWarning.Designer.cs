namespace Scan2Docx
{
    partial class SaveWarning
    {
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.picSource = new System.Windows.Forms.PictureBox();
            this.lblSource = new System.Windows.Forms.Label();
            this.lblTarget = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cmdYes = new System.Windows.Forms.Button();
            this.cmdYesAll = new System.Windows.Forms.Button();
            this.cmdNo = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picSource)).BeginInit();
            this.SuspendLayout();
            this.label2.Location = new System.Drawing.Point(12, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(400, 20);
            this.label2.Text = "Existing file.";
            this.picSource.Location = new System.Drawing.Point(12, 38);
            this.picSource.Name = "picSource";
            this.picSource.Size = new System.Drawing.Size(96, 96);
            this.picSource.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.lblSource.Location = new System.Drawing.Point(120, 38);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(292, 20);
            this.lblTarget.Location = new System.Drawing.Point(120, 62);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new System.Drawing.Size(292, 40);
            this.label9.Location = new System.Drawing.Point(120, 106);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(292, 28);
            this.label9.Text = "Your data will be used to rename the exported files.";
            this.label1.Location = new System.Drawing.Point(12, 144);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(400, 20);
            this.label1.Text = "Do you want to proceed?";
            this.cmdYes.Location = new System.Drawing.Point(12, 172);
            this.cmdYes.Name = "cmdYes";
            this.cmdYes.Size = new System.Drawing.Size(94, 23);
            this.cmdYes.Text = "&Yes";
            this.cmdYes.Click += new System.EventHandler(this.Answer_Click);
            this.cmdYesAll.Location = new System.Drawing.Point(114, 172);
            this.cmdYesAll.Name = "cmdYesAll";
            this.cmdYesAll.Size = new System.Drawing.Size(94, 23);
            this.cmdYesAll.Text = "Yes to All";
            this.cmdYesAll.Click += new System.EventHandler(this.Answer_Click);
            this.cmdNo.Location = new System.Drawing.Point(216, 172);
            this.cmdNo.Name = "cmdNo";
            this.cmdNo.Size = new System.Drawing.Size(94, 23);
            this.cmdNo.Text = "&No";
            this.cmdNo.Click += new System.EventHandler(this.Answer_Click);
            this.cmdCancel.Location = new System.Drawing.Point(318, 172);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(94, 23);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.Answer_Click);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(424, 207);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.picSource);
            this.Controls.Add(this.lblSource);
            this.Controls.Add(this.lblTarget);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdYes);
            this.Controls.Add(this.cmdYesAll);
            this.Controls.Add(this.cmdNo);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveWarning";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scan2Docx";
            ((System.ComponentModel.ISupportInitialize)(this.picSource)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox picSource;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cmdYes;
        private System.Windows.Forms.Button cmdYesAll;
        private System.Windows.Forms.Button cmdNo;
        private System.Windows.Forms.Button cmdCancel;
    }
}
