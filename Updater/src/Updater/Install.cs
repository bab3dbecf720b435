using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SharpBits.Base;
using Updater.Util;

namespace Updater
{
	public partial class Install : Form
	{
		#region File-scope Variables

		private BitsJob _downloadUpdateJob;
		private Info _info;
		private string _product;
		private string _savePath;
		private bool _downloadComplete;
		private string _tempPath;

		#endregion

		#region Object Members

		/// <summary>
		/// Startup from clickonce install
		/// </summary>
		/// <param name="information">The information.</param>
		/// <param name="product">The product.</param>
		/// <param name="job">The job.</param>
		/// <param name="ico">The ico.</param>
		/// <param name="tempPath">The temp path.</param>
		public Install(Info information, string product, BitsJob job, Icon ico, string tempPath)
		{
			InitializeComponent();

			_info = information;
			_product = product;
			_tempPath = tempPath;
			_savePath = string.Format("{0}\\{1}UpdateSetup.exe", _tempPath, _product);

			webBrowser1.DocumentText = _info.Changelog;

			var fsWatchdog = new FileSystemWatcher(_tempPath);
			fsWatchdog.Renamed += _fsWatchdog_Renamed;
			fsWatchdog.EnableRaisingEvents = true;
			Disposed += (s, e) => fsWatchdog.Dispose();

			if (ico != null)
			{
				Icon = ico;
			}

			if (job == null)
			{
				ManageButtons();
			}
			else
			{
				switch (job.State)
				{
					case JobState.Transferred:
						job.Complete();
						break;
					case JobState.Transferring:
					case JobState.Suspended:
						btnCancel.Click += btnCancel_Click;
						_downloadUpdateJob = job;
						_downloadUpdateJob.OnJobModified += downloadUpdateJob_OnJobModified;
						_downloadUpdateJob.OnJobTransferred += downloadUpdateJob_OnJobTransferred;
						_downloadUpdateJob.OnJobError += downloadUpdateJob_OnJobError;
						job.Resume();
						break;
				}

				ManageButtons(job.State);
			}
		}

		/// <summary>
		/// Startup from application restart
		/// </summary>
		/// <param name="information">The information.</param>
		/// <param name="product">The product.</param>
		/// <param name="ico">The ico.</param>
		/// <param name="tempPath">The temp path.</param>
		public Install(Info information, string product, Icon ico, string tempPath)
		{
			InitializeComponent();

			_info = information;
			_product = product;
			_tempPath = tempPath;
			_savePath = string.Format("{0}\\{1}UpdateSetup.exe", _tempPath, _product);

			webBrowser1.DocumentText = _info.Changelog;

			var fsWatchdog = new FileSystemWatcher(_tempPath);
			fsWatchdog.Renamed += _fsWatchdog_Renamed;
			fsWatchdog.EnableRaisingEvents = true;
			Disposed += (s, e) => fsWatchdog.Dispose();

			if (ico != null)
			{
				Icon = ico;
			}

			ManageButtons(JobState.Acknowledged);
		}

		#endregion

		#region Events

		/// <summary>
		/// Handles the Renamed event of the _fsWatchdog control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RenamedEventArgs"/> instance containing the event data.</param>
		private void _fsWatchdog_Renamed(object sender, RenamedEventArgs e)
		{
			Logger.WriteLine(_tempPath, e.FullPath + " was renamed.");
			if (e.Name == string.Format("{0}UpdateSetup.exe", _product))
			{
				_downloadComplete = true;
			}
		}

		#endregion

		#region UI Methods

		/// <summary>
		/// Manages the buttons.
		/// </summary>
		private void ManageButtons()
		{
			// show the download buttons
			btnDownloadNow.Show();
			btnDownloadLater.Show();

			btnCancel.Hide();
			btnInstallNow.Hide();
			btnInstallLater.Hide();
			btnContinue.Hide();
		}

		/// <summary>
		/// Manages the buttons.
		/// </summary>
		/// <param name="state">The state.</param>
		private void ManageButtons(JobState state)
		{
			switch (state)
			{
				case JobState.Acknowledged:
					// show the install buttons
					btnInstallNow.Show();
					btnInstallLater.Show();

					btnDownloadNow.Hide();
					btnDownloadLater.Hide();
					btnCancel.Hide();
					btnContinue.Hide();

					break;
				case JobState.Transferring:
				case JobState.Suspended:
					// show the cancel button
					btnCancel.Show();
					progressBar1.Show();

					btnDownloadNow.Hide();
					btnInstallNow.Hide();
					btnInstallLater.Hide();
					btnContinue.Hide();

					break;
			}
		}

		/// <summary>
		/// Method to update the progress bar with current progress
		/// </summary>
		public void ModifyProgress()
		{
			// the total size is not known yet
			if (_downloadUpdateJob.Progress.BytesTotal > int.MaxValue)
			{
				return;
			}

			// update progress bar
			progressBar1.Maximum = Convert.ToInt32(_downloadUpdateJob.Progress.BytesTotal);
			progressBar1.Value = Convert.ToInt32(_downloadUpdateJob.Progress.BytesTransferred);
		}

		/// <summary>
		/// Starts the setup.
		/// </summary>
		public void StartSetup()
		{
			progressBar1.Hide();
			btnInstallNow.Show();
			btnInstallLater.Show();
		}

		#endregion

		/// <summary>
		/// Handles the Click event of the btnLater control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnLater_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Handles the Click event of the btnInstall control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnInstall_Click(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;

			if (!File.Exists(_savePath))
			{
				for (int i = 0; i < 20; i++)
				{
					Thread.Sleep(500);

					if (_downloadComplete)
					{
						break;
					}
				}
			}

			Cursor = Cursors.Default;

			try
			{
				Process.Start(_savePath);
			}
			catch (Exception ex)
			{
				// If this errors, we should at least hint at the problem.
				Logger.WriteLine(_tempPath, string.Format("Setup Error: {0}{1}", Environment.NewLine, ex.Message));
				MessageBox.Show("An error occurred while starting the setup. See the log file for further details.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			Close();
		}

		/// <summary>
		/// Handles the Click event of the btnCancel control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			_downloadUpdateJob.Suspend();
			btnCancel.Hide();
			btnContinue.Show();
		}

		/// <summary>
		/// Occurs when an error happens in the Download Manager, on the job's thread; the message
		/// and the closing run on the window's thread.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SharpBits.Base.JobErrorNotificationEventArgs"/> instance containing the event data.</param>
		private void downloadUpdateJob_OnJobError(object sender, JobErrorNotificationEventArgs e)
		{
			_downloadUpdateJob.Cancel();
			Invoke(new Action(() =>
			{
				MessageBox.Show("The download encountered a problem. The Updater will retry the download on the next start.", "Error");
				Close();
			}));
		}

		/// <summary>
		/// Occurs when the Job is modified
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SharpBits.Base.JobNotificationEventArgs"/> instance containing the event data.</param>
		private void downloadUpdateJob_OnJobModified(object sender, JobNotificationEventArgs e)
		{
			Invoke(new Action(ModifyProgress));
		}

		/// <summary>
		/// Occurs when the download is complete
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="SharpBits.Base.JobNotificationEventArgs"/> instance containing the event data.</param>
		private void downloadUpdateJob_OnJobTransferred(object sender, JobNotificationEventArgs e)
		{
			// Complete the job
			_downloadUpdateJob.Complete();
			Invoke(new Action(StartSetup));
		}

		private void btnDownloadNow_Click(object sender, EventArgs e)
		{
			var bm = new BitsManager();
			bm.EnumJobs(JobOwner.CurrentUser);
			_downloadUpdateJob = bm.CreateJob(string.Format("TISUpdate{0}", _product), JobType.Download);
			_downloadUpdateJob.AddFile(_info.DownloadURL, _savePath);
			_downloadUpdateJob.NotificationFlags = NotificationFlags.JobModified | NotificationFlags.JobTransferred | NotificationFlags.JobError;
			_downloadUpdateJob.OnJobModified += downloadUpdateJob_OnJobModified;
			_downloadUpdateJob.OnJobTransferred += downloadUpdateJob_OnJobTransferred;
			_downloadUpdateJob.OnJobError += downloadUpdateJob_OnJobError;
			_downloadUpdateJob.Resume();

			btnCancel.Click += btnCancel_Click;

			btnInstallNow.Hide();
			btnInstallLater.Hide();
			btnDownloadNow.Hide();
			btnDownloadLater.Hide();
			btnCancel.Show();
			progressBar1.Show();
		}

		private void btnDownloadLater_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnContinue_Click(object sender, EventArgs e)
		{
			_downloadUpdateJob.Resume();
			btnCancel.Show();
			btnContinue.Hide();
		}

		private void Install_Load(object sender, EventArgs e)
		{
			Text = _product + " Update";
		}
	}
}
