/*
 * Appends timestamped lines to a text log. LogEvent picks the target file, creates any missing
 * directories and appends one UTF-16 line per call. The lock is static, so every Logger instance
 * serialises its writes through the same object.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace IIoTEnablement
{
    public class Logger
    {
        private string logPath;
        private int logSize;
        private static object _fileLock = new object();
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string LogPath { get; set; }

        public Logger()
        {
        }

        public Logger(string logPath)
        {

            this.LogPath = logPath;

        }

       
        /// <summary>
        /// string.Format runs before the catch in the other overload, so a bad format string throws
        /// to the caller.
        /// </summary>
        public void LogEvent(string format, params object[] arg)
        {
            this.LogEvent(string.Format(format, arg));
        }

        public void LogEvent(string message) {

            if (string.IsNullOrEmpty(LogPath))
            {
                // The default path is built once and kept in LogPath, so later calls keep writing
                // to the file named for the date of the first call.
                LogPath = string.Format("{0}\\Log\\{1:yyyy}\\{1:MM-dd}\\{1:yyyy-MM-dd}.txt", System.IO.Directory.GetCurrentDirectory(), DateTime.Now);
            }

            lock (_fileLock)
            {
                // Failures while creating the directory or appending are caught and dropped, and
                // the message is lost.
                try
                {

                    FileInfo finfo = new FileInfo(LogPath);
                    if (!finfo.Directory.Exists)
                    {
                        finfo.Directory.Create();
                    }

                    var line = string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}", DateTime.Now, message) + Environment.NewLine;
                    File.AppendAllText(LogPath, line, UnicodeEncoding.Unicode);

                }
                catch (Exception)
                {
                }
            }
        }
        public void SetLogPath(string logPath)
        {
            Console.Write("Logger : SetLogPath");
            this.LogPath = logPath;
        }
        public void SetLogSize(int logSize)
        {
            Console.Write("Logger : SetLogSize");
            this.logSize = logSize;
        }
    }
}
