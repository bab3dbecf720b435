/*
 * Drives the Updater's Main end to end from xUnit. Each test gets a fresh temporary folder set as
 * TEMP, a python3 http.server on a free loopback port serving the folder's www subfolder, and a
 * DownloadLink pointing at that server. Serve writes the update XML that a run will fetch.
 * RunUpdater polls the Install window on a WinForms timer and clicks its private buttons by
 * reflection, and the tests then check Log.txt and the saved setup under TISUpdate. Dispose stops
 * the server, restores TEMP, clears SHARPBITS_STANDIN_RATE and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SharpBits.Base;
using Updater;
using Updater.Util;
using Xunit;

namespace Scan2Docx.Tests
{
	/// <summary>
	/// The Updater's jobs against an update server (python3's http.server on 127.0.0.1) serving a temporary folder.
	/// </summary>
	public class UpdaterTests : IDisposable
	{
		/// <summary>
		/// Unique for each instance, and xUnit creates one instance per test, so tests never share
		/// files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "UpdaterTests" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Kept so Dispose can restore TEMP after the constructor redirects it to _dir.
		/// </summary>
		private readonly string _oldTemp = Environment.GetEnvironmentVariable("TEMP");
		/// <summary>
		/// Passed to Main as its second argument; one test serves this assembly's own version to
		/// reach the no-update path.
		/// </summary>
		private readonly string _updater = typeof(Install).Assembly.Location;
		private readonly Process _server;
		private readonly int _port;

		public UpdaterTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "www", "en_US"));
			Directory.CreateDirectory(_dir + @"\TISUpdate");
			Environment.SetEnvironmentVariable("TEMP", _dir);
			// Binding to port 0 lets the OS pick a free port; the listener is stopped right away
			// so the python server can bind that same port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			_port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			_server = Process.Start(new ProcessStartInfo("python3", $"-m http.server {_port} --bind 127.0.0.1 --directory \"{_dir}/www\"")
			{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
			// Waits at most 100 × 100 ms = 10 s for the server to accept connections; the loop
			// then simply continues, so a server that never started shows up later as failed
			// downloads.
			for (int i = 0; i < 100 && !Connects(); i++)
			{
				Thread.Sleep(100);
			}
			Updater.Properties.Settings.Default.DownloadLink = $"http://127.0.0.1:{_port}/{{0}}/{{1}}.xml";
			// 3000 bytes cycling through 0..255 (the byte cast wraps), so a truncated or reordered
			// download fails the byte-by-byte comparison.
			File.WriteAllBytes(Path.Combine(_dir, "www", "setup.bin"), Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
		}

		public void Dispose()
		{
			// The server is stopped before Directory.Delete so it no longer serves from the folder
			// being removed.
			_server.Kill();
			_server.WaitForExit(5000);
			Environment.SetEnvironmentVariable("TEMP", _oldTemp);
			Environment.SetEnvironmentVariable("SHARPBITS_STANDIN_RATE", null);
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// True once a TCP connect to the port succeeds; the client is disposed at once because
		/// only reachability matters.
		/// </summary>
		private bool Connects()
		{
			try
			{
				using (new TcpClient("127.0.0.1", _port))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		/// <summary>Serves the update XML of a product, whose setup is at url (by default the served setup.bin).</summary>
		private void Serve(string product, string version, string url = null)
		{
			// Minimal update XML with version, changelog and download url; url defaults to the
			// setup.bin written in the constructor.
			File.WriteAllText(Path.Combine(_dir, "www", "en_US", product + ".xml"),
				$"<update>\n<version>{version}</version>\n<changelog>changes</changelog>\n<download>\n<url>{url ?? $"http://127.0.0.1:{_port}/setup.bin"}</url>\n</download>\n</update>");
		}

		/// <summary>
		/// Reading it throws if no run has created the log yet.
		/// </summary>
		private string Log => File.ReadAllText(_dir + @"\TISUpdate\Log.txt");

		/// <summary>
		/// For product "Newer" this is &lt;_dir&gt;\TISUpdate\NewerUpdateSetup.exe.
		/// </summary>
		private string SavePath(string product) => _dir + @"\TISUpdate\" + product + "UpdateSetup.exe";

		/// <summary>
		/// Reads a private instance field by name, so renaming a button field in Install breaks
		/// these tests at run time, not at compile time.
		/// </summary>
		private static Button Button(Install window, string name) => (Button)typeof(Install).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);

		/// <summary>
		/// Runs the Updater's Main; step(window) is called every 100 ms while a window is open and closes it by returning true (or after 20 s).
		/// </summary>
		private static Install RunUpdater(Func<Install, bool> step, params string[] args)
		{
			// Kept across ticks because OpenForms no longer lists the window once it is closed, so
			// the caller still gets it after Main returns; null means no Install window ever
			// appeared.
			Install seen = null;
			DateTime end = DateTime.Now.AddSeconds(20);
			// A WinForms timer ticks on this thread's message loop, so step can touch the window
			// directly, and it only ticks while Main is pumping messages.
			using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
			{
				timer.Tick += (s, e) =>
				{
					seen = Application.OpenForms.OfType<Install>().FirstOrDefault() ?? seen;
					// step runs first on every tick; the deadline only closes the window on ticks
					// where step returns false.
					if (seen != null && seen.Visible && (step(seen) || DateTime.Now > end))
					{
						seen.Close();
					}
				};
				timer.Start();
				// Main is private and static, so it is called by reflection; Invoke returns only
				// when the Updater has finished.
				typeof(Install).Assembly.GetType("Updater.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
			}
			return seen;
		}

		[Fact]
		public void WrongArgumentCountLogsAndExits()
		{
			// The step would close any window at once, so a non-null result would mean a window
			// opened at all.
			Assert.Null(RunUpdater(w => true, "en_US"));
			Assert.Contains("Wrong number of arguments", Log);
		}

		[Fact]
		public void ServedVersionNotNewerOpensNoWindow()
		{
			// Serving exactly the Updater's own assembly version must not count as newer.
			Serve("Same", AssemblyName.GetAssemblyName(_updater).Version.ToString());
			Assert.Null(RunUpdater(w => true, "en_US", _updater, "Same"));
			Assert.Contains("No new version available.", Log);
		}

		[Fact]
		public void NewerVersionDownloadsWithCancelAndContinue()
		{
			Serve("Newer", "9.0.0.0");
			Environment.SetEnvironmentVariable("SHARPBITS_STANDIN_RATE", "3000");
			string[] clicks = { "btnDownloadNow", "btnCancel", "btnContinue" };
			int step = 0;
			bool installShown = false;
			// Each tick clicks the next button in order (download, cancel, continue), and Click
			// returns false to keep the window open. After the list is used up, the step returns
			// whether btnInstallNow is visible, so the window closes on the first tick it shows,
			// or at the 20 s limit.
			RunUpdater(w => step < clicks.Length ? Click(Button(w, clicks[step++])) : installShown = Button(w, "btnInstallNow").Visible, "en_US", _updater, "Newer");
			Assert.True(installShown);
			Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "www", "setup.bin")), File.ReadAllBytes(SavePath("Newer")));
		}

		[Fact]
		public void DownloadEndingShortOfItsLengthEndsInTheErrorMessage()
		{
			// A server that announces 3000 bytes and closes the connection after 1000.
			TcpListener dropping = new TcpListener(IPAddress.Loopback, 0);
			dropping.Start();
			// Accepts a single connection and reads the request once without parsing it. It
			// replies with a header promising 3000 bytes, sends 1000 zero bytes, and the socket
			// closes when the using blocks end.
			dropping.BeginAcceptTcpClient(r =>
			{
				using (TcpClient client = dropping.EndAcceptTcpClient(r))
				using (NetworkStream stream = client.GetStream())
				{
					stream.Read(new byte[4096], 0, 4096);
					byte[] header = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 3000\r\n\r\n");
					stream.Write(header, 0, header.Length);
					stream.Write(new byte[1000], 0, 1000);
				}
			}, null);
			// Only the setup url points at the dropping listener; the update XML itself still
			// comes from the python server.
			Serve("Short", "9.0.0.0", $"http://127.0.0.1:{((IPEndPoint)dropping.LocalEndpoint).Port}/setup.bin");
			bool clicked = false, installShown = false, errorShown = false, errorOnWindowThread = false;
			RunUpdater(w =>
			{
				if (!clicked)
				{
					clicked = true;
					Click(Button(w, "btnDownloadNow"));
				}
				// |= keeps a true from any earlier tick, even if the button is hidden again later.
				installShown |= Button(w, "btnInstallNow").Visible;
				// The job's error handler raised on the download thread shows its message box on the window's thread.
				Form error = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Error");
				if (error != null && !errorShown)
				{
					errorShown = true;
					// Tick runs on the test's UI thread, so a false InvokeRequired means the
					// message box's handle belongs to that same thread; errorShown ensures the box
					// is handled only once.
					errorOnWindowThread = !error.InvokeRequired;
					error.BeginInvoke(new Action(error.Close));
				}
				// Never returns true, so the window stays open until the Updater closes it or the
				// 20 s limit is reached.
				return false;
			}, "en_US", _updater, "Short");
			dropping.Stop();
			Assert.True(errorShown);
			Assert.True(errorOnWindowThread);
			Assert.False(installShown);
			// No partial file may be left at the save path.
			Assert.False(File.Exists(SavePath("Short")));
		}

		/// <summary>
		/// Returns false so that a click made inside a step keeps the window open for the next
		/// tick.
		/// </summary>
		private static bool Click(Button button)
		{
			button.PerformClick();
			return false;
		}

		[Fact]
		public void CurrentSetupAlreadyDownloadedOffersInstallOnly()
		{
			// Any file with a file version will do; the copy at the save path and the served
			// version are taken from the same xUnit assembly, so they match.
			string setup = typeof(FactAttribute).Assembly.Location;
			File.Copy(setup, SavePath("Local"));
			Serve("Local", FileVersionInfo.GetVersionInfo(setup).FileVersion);
			bool installOnly = false;
			RunUpdater(w => installOnly = Button(w, "btnInstallNow").Visible && !Button(w, "btnDownloadNow").Visible, "en_US", _updater, "Local");
			Assert.True(installOnly);
		}

		[Fact]
		public void SuspendedDownloadIsContinuedAtNextStart()
		{
			// TickCount keeps the product name, and with it the job display name "TISUpdate" +
			// product, apart from jobs left by earlier runs.
			string product = "Resume" + Environment.TickCount;
			Serve(product, "9.0.0.0");
			Environment.SetEnvironmentVariable("SHARPBITS_STANDIN_RATE", "1000");
			string[] clicks = { "btnDownloadNow", "btnCancel" };
			int step = 0;
			// First run: start the download, cancel it, and close the window on the next tick; the
			// file must not exist yet.
			RunUpdater(w => step < clicks.Length ? Click(Button(w, clicks[step++])) : true, "en_US", _updater, product);
			Environment.SetEnvironmentVariable("SHARPBITS_STANDIN_RATE", null);
			Assert.False(File.Exists(SavePath(product)));

			// Second run with the rate variable cleared; the step closes the window as soon as the
			// setup file appears.
			RunUpdater(w => File.Exists(SavePath(product)), "en_US", _updater, product);
			Assert.Equal(3000, new FileInfo(SavePath(product)).Length);
			// Once the download is complete, no BITS job of the current user may still carry this
			// product's display name.
			BitsManager manager = new BitsManager();
			manager.EnumJobs(JobOwner.CurrentUser);
			Assert.DoesNotContain(manager.Jobs.Values, j => j.DisplayName == "TISUpdate" + product);
		}

		[Fact]
		public void MalformedXmlGivesNoNewerVersion()
		{
			File.WriteAllText(Path.Combine(_dir, "bad.xml"), "<html><body>502 Bad Gateway<hr></body>");
			Assert.Equal(new Version(0, 0, 0, 0), XMLParser.LoadXMLToInfo(Path.Combine(_dir, "bad.xml")).LatestVersion);
		}
	}
}
