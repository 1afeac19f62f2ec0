/*
 * Starts a process by file or document name through Process.Start and returns the resulting
 * Process to the caller.
 */
using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ProcessUtil : IProcessUtil
    {
        public Process StartProcess(string applicationName)
        {
            return Process.Start(applicationName);
        }
    }
}
