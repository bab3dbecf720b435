namespace ICScanner
{
    partial class FilterDialog
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the window's components.
        /// </summary>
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
            this.tableParameters = new System.Windows.Forms.TableLayoutPanel();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tableParameters
            // 
            this.tableParameters.AutoSize = true;
            this.tableParameters.ColumnCount = 2;
            this.tableParameters.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableParameters.Name = "tableParameters";
            this.tableParameters.Padding = new System.Windows.Forms.Padding(8);
            // 
            // btnClose
            // 
            this.btnClose.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnClose.Name = "btnClose";
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FilterDialog
            // 
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(340, 60);
            this.Controls.Add(this.tableParameters);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FilterDialog";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TableLayoutPanel tableParameters;
        private System.Windows.Forms.Button btnClose;
    }
}
