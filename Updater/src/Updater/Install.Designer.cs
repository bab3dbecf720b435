namespace Updater
{
	partial class Install
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Install));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.btnInstallNow = new System.Windows.Forms.Button();
			this.btnInstallLater = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnDownloadNow = new System.Windows.Forms.Button();
			this.btnDownloadLater = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			resources.ApplyResources(this.webBrowser1, "webBrowser1");
			this.webBrowser1.Name = "webBrowser1";
			// 
			// btnInstallNow
			// 
			resources.ApplyResources(this.btnInstallNow, "btnInstallNow");
			this.btnInstallNow.Name = "btnInstallNow";
			this.btnInstallNow.UseVisualStyleBackColor = true;
			this.btnInstallNow.Click += new System.EventHandler(this.btnInstall_Click);
			// 
			// btnInstallLater
			// 
			resources.ApplyResources(this.btnInstallLater, "btnInstallLater");
			this.btnInstallLater.Name = "btnInstallLater";
			this.btnInstallLater.UseVisualStyleBackColor = true;
			this.btnInstallLater.Click += new System.EventHandler(this.btnLater_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnDownloadNow
			// 
			resources.ApplyResources(this.btnDownloadNow, "btnDownloadNow");
			this.btnDownloadNow.Name = "btnDownloadNow";
			this.btnDownloadNow.UseVisualStyleBackColor = true;
			this.btnDownloadNow.Click += new System.EventHandler(this.btnDownloadNow_Click);
			// 
			// btnDownloadLater
			// 
			resources.ApplyResources(this.btnDownloadLater, "btnDownloadLater");
			this.btnDownloadLater.Name = "btnDownloadLater";
			this.btnDownloadLater.UseVisualStyleBackColor = true;
			this.btnDownloadLater.Click += new System.EventHandler(this.btnDownloadLater_Click);
			// 
			// btnContinue
			// 
			resources.ApplyResources(this.btnContinue, "btnContinue");
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.UseVisualStyleBackColor = true;
			this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
			// 
			// Install
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.btnInstallLater);
			this.Controls.Add(this.btnInstallNow);
			this.Controls.Add(this.btnDownloadLater);
			this.Controls.Add(this.btnDownloadNow);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.webBrowser1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.Name = "Install";
			this.Load += new System.EventHandler(this.Install_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.WebBrowser webBrowser1;
		private System.Windows.Forms.Button btnInstallNow;
		private System.Windows.Forms.Button btnInstallLater;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDownloadNow;
		private System.Windows.Forms.Button btnDownloadLater;
		private System.Windows.Forms.Button btnContinue;
	}
}
