// Stand-in for the maker's logging library (Tobii.Common.Logging): the Log* extension methods that
// every class of the tray calls on itself. Each line goes to a log file under the temp folder
// (%TEMP%\TobiiTray\<process>.log) and to System.Diagnostics.Trace.
// The program's build adds `global using static Tobii.Common.Logging.LogExtensions;`, so files that
// call this.LogInfo(...) without importing this namespace bind here too.
namespace Tobii.Common.Logging
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    public static class LogExtensions
    {
        private static readonly object FileLock = new object();
        private static string _logFilePath;

        /// <summary>Full path of the log file this process writes to.</summary>
        private static string LogFilePath
        {
            get
            {
                if (_logFilePath == null)
                {
                    string name;
                    try { name = Process.GetCurrentProcess().ProcessName; }
                    catch (Exception) { name = "Tobii"; }
                    _logFilePath = Path.Combine(Path.GetTempPath(), "TobiiTray", name + ".log");
                }
                return _logFilePath;
            }
        }

        public static void LogDebug(this object source, string message)
        {
            Write("DEBUG", source, message, null);
        }

        public static void LogInfo(this object source, string message)
        {
            Write("INFO", source, message, null);
        }

        public static void LogWarning(this object source, string message)
        {
            Write("WARN", source, message, null);
        }

        /// <summary>A warning with a detail text, e.g. the message of a caught exception.</summary>
        public static void LogWarning(this object source, string message, string detail)
        {
            Write("WARN", source, message + ": " + detail, null);
        }

        public static void LogError(this object source, string message)
        {
            Write("ERROR", source, message, null);
        }

        public static void LogError(this object source, string message, Exception exception)
        {
            Write("ERROR", source, message, exception);
        }

        private static void Write(string level, object source, string message, Exception exception)
        {
            var sourceName = source == null ? "-" : (source as Type ?? source.GetType()).Name;
            var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}: {4}{5}",
                DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, sourceName, message,
                exception == null ? string.Empty : Environment.NewLine + exception);

            Trace.WriteLine(line);
            try
            {
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                // Logging must never take the program down; the line still went to Trace.
                Trace.WriteLine("Log file not writable: " + e.Message);
            }
        }
    }
}
