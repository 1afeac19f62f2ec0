using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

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
    }
}
