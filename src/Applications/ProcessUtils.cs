using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Waits on each match in turn, so the total wait can reach count × timeout. Returns true
        /// when no process matches.
        /// </summary>
        public static bool TryWaitForProcessToEnd(string processName, int timeout)
        {
            foreach (var process in ListRunningProcesses(processName))
            {
                try
                {
                    if (!process.WaitForExit(timeout))
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                    // Any failure, such as access denied or an already-exited handle, is reported
                    // as not ended.
                    return false;
                }
                finally
                {
                    process.Dispose();
                }
            }
            return true;
        }

        public static bool IsProcessRunning(string processName)
        {
            return ListRunningProcesses(processName).FirstOrDefault() != null;
        }

        /// <summary>
        /// Exact process name without ".exe". The returned Process objects are not disposed here.
        /// </summary>
        public static IEnumerable<Process> ListRunningProcesses(string processName)
        {
            return Process.GetProcessesByName(processName);
        }

        /// <summary>
        /// The command line the process was started with: from WMI (Win32_Process) where that
        /// answers, otherwise from /proc/&lt;pid&gt;/cmdline. Empty when neither can be read.
        /// </summary>
        public static string QueryCommandLine(Process process)
        {
            try
            {
                var commandLine = QueryCommandLineFromWmi(process.Id);
                if (commandLine != null)
                {
                    return commandLine;
                }
            }
            catch (Exception)
            {
                // No WMI here (or no answer for this process); the /proc file is tried instead.
            }

            var procCommandLinePath = Path.Combine("/proc", process.Id.ToString(CultureInfo.InvariantCulture), "cmdline");
            if (!File.Exists(procCommandLinePath))
            {
                return string.Empty;
            }

            // The arguments are separated, and ended, by NUL characters.
            return File.ReadAllText(procCommandLinePath).TrimEnd('\0').Replace('\0', ' ');
        }

        /// <summary>
        /// Kept apart so that a missing WMI fails inside the caller's try.
        /// </summary>
        private static string QueryCommandLineFromWmi(int processId)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processId))
            using (var results = searcher.Get())
            {
                return results.Cast<ManagementBaseObject>().Select(result => result["CommandLine"] as string).FirstOrDefault();
            }
        }
    }
}
