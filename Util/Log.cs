using System;
using System.Diagnostics;
using System.IO;

namespace Util
{
    /// <summary>
    /// The program's log: timestamped lines appended to Scan2Docx\log.txt under the user's
    /// application-data folder and written to the trace output.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static string _logFile;

        /// <summary>
        /// Full path of the log file.
        /// </summary>
        public static string LogFile
        {
            get
            {
                if (_logFile == null)
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Scan2Docx");
                    _logFile = Path.Combine(folder, "log.txt");
                }
                return _logFile;
            }
        }

        /// <summary>
        /// Creates the log folder and marks the start of a new run in the log.
        /// </summary>
        public static void Init()
        {
            WriteLine("---- log started ----");
        }

        public static void WriteLine(string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text;
            Trace.WriteLine(line);
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public static void WriteException(Exception ex)
        {
            WriteLine(ex == null ? "(null exception)" : ex.ToString());
        }
    }
}
