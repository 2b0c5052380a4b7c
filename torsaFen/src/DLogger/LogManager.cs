/*
 * Lazily creates a single FileLogger, whose file name carries the time of the first GetLogger
 * call, inside Settings.GetDefaultLogDir. Each message becomes one line of timestamp, level and
 * text, followed by the exception when given. Appends and ClearLog share one lock on the logger.
 */
using System;
using System.IO;
using Utilities;

namespace DLogger
{
    public static class LogManager
    {
        private static ILogger logger;

        /// <summary> The program's logger; one log file per session in the default log folder. </summary>
        public static ILogger GetLogger()
        {
            // Later calls return the same instance, so one file collects the whole session.
            if (logger == null)
                logger = new FileLogger(Path.Combine(Settings.GetDefaultLogDir(), "gcs_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log"));
            return logger;
        }

        private class FileLogger : ILogger
        {
            private readonly string path;
            private int errorCount;

            public FileLogger(string path)
            {
                this.path = path;
            }

            private void Write(string level, string message, Exception ex)
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message
                    + (ex != null ? Environment.NewLine + ex : "") + Environment.NewLine;
                lock (this)
                {
                    // The folder is ensured before each append, so logging continues even if it
                    // was removed; AppendAllText recreates the file after ClearLog.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line);
                }
            }

            public void Info(string message) { Write("INFO", message, null); }
            public void Info(string message, Exception ex) { Write("INFO", message, ex); }
            public void Warning(string message) { Write("WARNING", message, null); }
            public void Warning(string message, Exception ex) { Write("WARNING", message, ex); }
            public void Error(string message) { Error(message, null); }

            public void Error(string message, Exception ex)
            {
                // Only errors are counted; Error(message) goes through this overload, so it is
                // counted once.
                errorCount++;
                Write("ERROR", message, ex);
            }

            public int GetErrorCount() { return errorCount; }

            public void ClearLog()
            {
                lock (this)
                    File.Delete(path);
            }
        }
    }
}
