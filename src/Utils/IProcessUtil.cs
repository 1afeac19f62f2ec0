/*
 * Starts a process by application name and returns its Process.
 */
using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IProcessUtil
    {
        Process StartProcess(string applicationName);
    }
}
