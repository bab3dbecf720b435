using System;
using System.IO;

namespace Updater.Util
{
    /// <summary>
    /// Provides a simple method for logging
    /// </summary>
    public static class Logger
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// Writes text into the logfile.
        /// </summary>
        /// <param name="logFolderPath">Path to the logfile folder</param>
        /// <param name="text">Text to write into log</param>
        public static void WriteLine(string logFolderPath, string text)
        {
            // Get full path to log
            string fullLogPath = string.Format(@"{0}\Log.txt", logFolderPath);
            // The console gets the text even when the file write below fails.
            Console.WriteLine(text);
            try
            {
                // lock (write command has to be synchronous for thread safety)
                lock (logLock)
                {
                    var newtext = string.Format("[{0}] {1}{2}", DateTime.Now, text, Environment.NewLine);
                    // AppendAllText creates Log.txt if it is absent, but not its folder. Any
                    // failure goes to the catch.
                    File.AppendAllText(fullLogPath, newtext);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed, so a failed log write does not stop the caller.
                Console.WriteLine("Could not write to log! {0}{1}", Environment.NewLine, e.Message);
            }
        }
    }
}
