// Stand-in for SharpBits.Base's BitsManager (Windows BITS): lists and creates download jobs.
// Jobs outlive the process like BITS jobs: they are kept in a small file under the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharpBits.Base
{
	/// <summary>Whose jobs EnumJobs lists.</summary>
	public enum JobOwner
	{
		CurrentUser,
		AllUsers
	}

	/// <summary>The kind of transfer a job does.</summary>
	public enum JobType
	{
		Download
	}

	/// <summary>
	/// Lists the stored jobs and creates new ones.
	/// </summary>
	public class BitsManager
	{
		/// <summary>The file that keeps the jobs between runs.</summary>
		internal static readonly string StorePath = Path.Combine(Path.GetTempPath(), "SharpBits.Base.jobs");

		/// <summary>Guards the store file.</summary>
		internal static readonly object StoreLock = new object();

		/// <summary>
		/// The jobs found by EnumJobs and made by CreateJob, by job id.
		/// </summary>
		public Dictionary<Guid, BitsJob> Jobs { get; } = new Dictionary<Guid, BitsJob>();

		/// <summary>
		/// Fills Jobs with the stored jobs (this stand-in keeps the current user's jobs only).
		/// </summary>
		/// <param name="owner">Whose jobs to list.</param>
		public void EnumJobs(JobOwner owner)
		{
			Jobs.Clear();
			foreach (BitsJob job in ReadStore().Select(BitsJob.Parse))
			{
				Jobs[job.JobId] = job;
			}
		}

		/// <summary>
		/// Creates a new, suspended job.
		/// </summary>
		/// <param name="displayName">The job's name.</param>
		/// <param name="jobType">The kind of transfer.</param>
		/// <returns>The new job.</returns>
		public BitsJob CreateJob(string displayName, JobType jobType)
		{
			BitsJob job = new BitsJob(Guid.NewGuid(), displayName);
			job.Save();
			Jobs[job.JobId] = job;
			return job;
		}

		/// <summary>
		/// Reads the stored job lines.
		/// </summary>
		internal static List<string> ReadStore()
		{
			lock (StoreLock)
			{
				return File.Exists(StorePath) ? File.ReadAllLines(StorePath).Where(l => l.Length > 0).ToList() : new List<string>();
			}
		}

		/// <summary>
		/// Replaces (or with a null line removes) the stored line of one job.
		/// </summary>
		internal static void WriteStore(Guid id, string line)
		{
			lock (StoreLock)
			{
				List<string> lines = ReadStore().Where(l => !l.StartsWith(id.ToString())).ToList();
				if (line != null)
				{
					lines.Add(line);
				}
				File.WriteAllLines(StorePath, lines);
			}
		}
	}
}
