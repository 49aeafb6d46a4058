using System;
using System.Diagnostics;
using System.IO;

namespace TordeLio.OBTARO.Common.Utils
{
    /// <summary>
    /// Appends a diagnostic line to today's file logs\log- yyyy.MM.dd.log under the working
    /// directory (the file the shell mails and uploads). Logging never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object logLock = new object();

        public static void Log(string message, EventLogEntryType type = EventLogEntryType.Information, Exception ex = null)
        {
            try
            {
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message,
                    ex == null ? string.Empty : Environment.NewLine + ex);
                string logsDir = Path.Combine(Directory.GetCurrentDirectory(), "logs");
                lock (logLock)
                {
                    Directory.CreateDirectory(logsDir);
                    File.AppendAllText(Path.Combine(logsDir, "log- " + string.Format("{0:yyyy.MM.dd}", DateTime.Now) + ".log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
