// Stand-in for SharpBits.Base's BitsJob (a Windows BITS job): downloads its file on a worker thread
// into a temporary file beside the local name, reports through the job events, and Complete()
// moves the file to its local name. SHARPBITS_STANDIN_RATE (bytes per second) throttles transfers
// like a BITS bandwidth policy. A transfer that ends short of the announced length is in error.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
	/// <summary>The states of a job.</summary>
	public enum JobState
	{
		Queued,
		Connecting,
		Transferring,
		Suspended,
		Error,
		TransientError,
		Transferred,
		Acknowledged,
		Cancelled
	}

	/// <summary>The job events a job raises.</summary>
	[Flags]
	public enum NotificationFlags
	{
		JobTransferred = 1,
		JobError = 2,
		JobModified = 8
	}

	/// <summary>The arguments of OnJobModified and OnJobTransferred.</summary>
	public class JobNotificationEventArgs : EventArgs
	{
	}

	/// <summary>The arguments of OnJobError.</summary>
	public class JobErrorNotificationEventArgs : EventArgs
	{
	}

	/// <summary>The byte counts of a job.</summary>
	public class JobProgress
	{
		/// <summary>The size of the file, ulong.MaxValue while unknown.</summary>
		public ulong BytesTotal { get; internal set; } = ulong.MaxValue;

		/// <summary>The bytes downloaded so far.</summary>
		public ulong BytesTransferred { get; internal set; }
	}

	/// <summary>
	/// One download job.
	/// </summary>
	public class BitsJob
	{
		private readonly object _sync = new object();
		private int _generation;
		private string _remoteName;
		private string _localName;

		internal BitsJob(Guid id, string displayName)
		{
			JobId = id;
			DisplayName = displayName;
			State = JobState.Suspended;
			NotificationFlags = NotificationFlags.JobTransferred | NotificationFlags.JobError;
		}

		/// <summary>The job's id.</summary>
		public Guid JobId { get; }

		/// <summary>The job's name.</summary>
		public string DisplayName { get; }

		/// <summary>The job's state.</summary>
		public JobState State { get; private set; }

		/// <summary>The byte counts.</summary>
		public JobProgress Progress { get; } = new JobProgress();

		/// <summary>Which events the job raises.</summary>
		public NotificationFlags NotificationFlags { get; set; }

		/// <summary>Raised while bytes arrive.</summary>
		public event EventHandler<JobNotificationEventArgs> OnJobModified;

		/// <summary>Raised when the whole file has arrived.</summary>
		public event EventHandler<JobNotificationEventArgs> OnJobTransferred;

		/// <summary>Raised when the transfer fails.</summary>
		public event EventHandler<JobErrorNotificationEventArgs> OnJobError;

		private string TempName => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_localName)), "BIT" + JobId.ToString("N") + ".tmp");

		/// <summary>
		/// Sets the file to download (http or file URL) and where it goes.
		/// </summary>
		public void AddFile(string remoteName, string localName)
		{
			_remoteName = remoteName;
			_localName = localName;
			Save();
		}

		/// <summary>
		/// Starts or continues the transfer on a worker thread.
		/// </summary>
		public void Resume()
		{
			lock (_sync)
			{
				if (State == JobState.Transferred || State == JobState.Acknowledged || State == JobState.Cancelled)
				{
					return;
				}
				State = JobState.Transferring;
				int generation = ++_generation;
				new Thread(() => Transfer(generation)) { IsBackground = true }.Start();
				Save();
			}
		}

		/// <summary>
		/// Stops the transfer; Resume continues it.
		/// </summary>
		public void Suspend()
		{
			Stop(JobState.Suspended);
		}

		/// <summary>
		/// Stops the transfer, drops the temporary file and the job.
		/// </summary>
		public void Cancel()
		{
			Stop(JobState.Cancelled);
			File.Delete(TempName);
			BitsManager.WriteStore(JobId, null);
		}

		/// <summary>
		/// Moves the downloaded file to its local name and ends the job.
		/// </summary>
		public void Complete()
		{
			lock (_sync)
			{
				if (State != JobState.Transferred)
				{
					return;
				}
				File.Delete(_localName);
				File.Move(TempName, _localName);
				State = JobState.Acknowledged;
				BitsManager.WriteStore(JobId, null);
			}
		}

		/// <summary>
		/// Writes the job to the store.
		/// </summary>
		internal void Save()
		{
			BitsManager.WriteStore(JobId, string.Join("\t", JobId, DisplayName, State, (int)NotificationFlags,
				_remoteName, _localName, Progress.BytesTotal, Progress.BytesTransferred));
		}

		/// <summary>
		/// Makes a job from a stored line.
		/// </summary>
		internal static BitsJob Parse(string line)
		{
			string[] f = line.Split('\t');
			BitsJob job = new BitsJob(Guid.Parse(f[0]), f[1]);
			job.State = (JobState)Enum.Parse(typeof(JobState), f[2]);
			job.NotificationFlags = (NotificationFlags)int.Parse(f[3]);
			job._remoteName = f[4];
			job._localName = f[5];
			job.Progress.BytesTotal = ulong.Parse(f[6]);
			job.Progress.BytesTransferred = ulong.Parse(f[7]);
			return job;
		}

		private void Stop(JobState state)
		{
			lock (_sync)
			{
				if (State == JobState.Transferred || State == JobState.Acknowledged)
				{
					return;
				}
				_generation++;
				State = state;
				if (state != JobState.Cancelled)
				{
					Save();
				}
			}
		}

		/// <summary>
		/// Downloads the file, continuing after the bytes already in the temporary file where the server allows.
		/// </summary>
		private void Transfer(int generation)
		{
			try
			{
				WebRequest request = WebRequest.Create(_remoteName);
				long offset = (long)Progress.BytesTransferred;
				if (offset > 0 && request is HttpWebRequest http)
				{
					http.AddRange(offset);
				}
				using (WebResponse response = request.GetResponse())
				using (Stream input = response.GetResponseStream())
				using (FileStream output = new FileStream(TempName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
				{
					if ((response as HttpWebResponse)?.StatusCode != HttpStatusCode.PartialContent)
					{
						offset = 0;
					}
					int rate;
					int.TryParse(Environment.GetEnvironmentVariable("SHARPBITS_STANDIN_RATE"), out rate);
					byte[] buffer = new byte[rate > 0 ? Math.Max(1, rate / 10) : 81920];
					lock (_sync)
					{
						if (generation != _generation)
						{
							return;
						}
						output.SetLength(offset);
						output.Position = offset;
						Progress.BytesTransferred = (ulong)offset;
						Progress.BytesTotal = response.ContentLength < 0 ? ulong.MaxValue : (ulong)(offset + response.ContentLength);
					}
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						lock (_sync)
						{
							if (generation != _generation)
							{
								return;
							}
							output.Write(buffer, 0, read);
							Progress.BytesTransferred += (ulong)read;
						}
						Raise(NotificationFlags.JobModified, OnJobModified, new JobNotificationEventArgs());
						if (rate > 0)
						{
							Thread.Sleep(100);
						}
					}
				}
				lock (_sync)
				{
					if (generation != _generation)
					{
						return;
					}
					if (Progress.BytesTotal != ulong.MaxValue && Progress.BytesTransferred != Progress.BytesTotal)
					{
						throw new IOException("The transfer ended before the length the server announced.");
					}
					Progress.BytesTotal = Progress.BytesTransferred;
					State = JobState.Transferred;
					Save();
				}
				Raise(NotificationFlags.JobTransferred, OnJobTransferred, new JobNotificationEventArgs());
			}
			catch (Exception)
			{
				lock (_sync)
				{
					if (generation != _generation)
					{
						return;
					}
					State = JobState.Error;
					Save();
				}
				Raise(NotificationFlags.JobError, OnJobError, new JobErrorNotificationEventArgs());
			}
		}

		/// <summary>
		/// Raises a job event when its flag is set. Like BITS's COM callbacks, a handler's exception does not end the transfer.
		/// </summary>
		private void Raise<T>(NotificationFlags flag, EventHandler<T> handler, T args)
		{
			if ((NotificationFlags & flag) == 0 || handler == null)
			{
				return;
			}
			try
			{
				handler(this, args);
			}
			catch (Exception)
			{
			}
		}
	}
}
