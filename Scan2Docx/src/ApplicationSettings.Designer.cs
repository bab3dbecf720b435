namespace Scan2Docx
{
    partial class ApplicationSettings
    {
        private void InitializeComponent()
        {
            this.cboLanguage = new System.Windows.Forms.ComboBox();
            this.cmdApply = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.cboLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLanguage.Location = new System.Drawing.Point(12, 12);
            this.cboLanguage.Name = "cboLanguage";
            this.cboLanguage.Size = new System.Drawing.Size(260, 21);
            this.cmdApply.Location = new System.Drawing.Point(197, 45);
            this.cmdApply.Name = "cmdApply";
            this.cmdApply.Size = new System.Drawing.Size(75, 23);
            this.cmdApply.Text = "Apply";
            this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
            this.AcceptButton = this.cmdApply;
            this.ClientSize = new System.Drawing.Size(284, 80);
            this.Controls.Add(this.cboLanguage);
            this.Controls.Add(this.cmdApply);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ApplicationSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Application Settings";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox cboLanguage;
        private System.Windows.Forms.Button cmdApply;
    }
}
