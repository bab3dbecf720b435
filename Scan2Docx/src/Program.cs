using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using PluginInterface;
using System;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Util;
using System.Drawing.Imaging;

namespace Scan2Docx
{
    static class Program
    {
#region Exception Handling
        /// <summary>
        /// Callback to handle any unhandled exception
        /// </summary>
        /// <param name="ex">The exception. May be null!</param>
        private static void UnhandledException(Exception ex)
        {
            Log.WriteLine("Unhandled Exception!");
            if (ex != null)
            {
                Log.WriteException(ex);
            }
            else
                Log.WriteLine("Unhandled Exception. Unfortunately, no further info is available");
            // Closing the forms makes Application.Run return, so Main still goes on to wait for
            // the scanner application.
            Application.Exit();
        }

        /// <summary>
        /// Callback to handle any unhandled exception
        /// </summary>
        static void UnhandledExceptionHandler(
            object sender,
            UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not derive from Exception; in that case this yields null, which
            // UnhandledException accepts.
            Exception oEx = args.ExceptionObject as Exception;
            UnhandledException(oEx);
        }

        /// <summary>
        /// Callback to handle any unhandled exception that occurred in the UI thread
        /// </summary>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            UnhandledException(e.Exception);
        }
#endregion
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both handlers are attached before logging and any windows start, so failures during
            // startup are also caught and logged.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            Application.ThreadException += Application_ThreadException;

            Log.Init();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SplashForm.Instance.Show();
            // The message loop is not running yet, so the splash screen is painted here
            // explicitly.
            SplashForm.Instance.Update();

            // Idle states are turned off before the scanner window starts.
            Settings.ProcessorIdleStatesEnable = false;

            ICScannerApplication app = new ICScannerApplication();
            Application.Run(app);
            // Run returns once the window closes; this waits for the background work before the
            // process ends.
            app.Wait();
            // Idle states are turned on again for the system once the program ends.
            Settings.ProcessorIdleStatesEnable = true;
        }
    }
}
