// Stand-ins for the maker's process helpers:
// - Tobii.Common.Processes.ProcessTerminatorHelpers: names of the per-process named events through
//   which another process asks a process to shut down and hears back that shutdown has begun.
// - Tobii.EyeX.Interaction.Core.Processes: IProcessManager/IProcess; ProcessManager asks the OS for
//   the running processes by name.
// - Tobii.EyeX.ProcessRunner.Termination.IEyeXProcessTerminator.
namespace Tobii.Common.Processes
{
    using System.Globalization;

    public static class ProcessTerminatorHelpers
    {
        public static string GetProcessTerminateSynchronizationEventName(int processId)
        {
            return string.Format(CultureInfo.InvariantCulture, "TobiiProcessTerminate_{0}", processId);
        }

        public static string GetProcessIsShuttingDownSynchronizationEventName(int processId)
        {
            return string.Format(CultureInfo.InvariantCulture, "TobiiProcessIsShuttingDown_{0}", processId);
        }
    }
}

namespace Tobii.EyeX.Interaction.Core.Processes
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    public interface IProcess
    {
        int Id { get; }
    }

    public interface IProcessManager
    {
        /// <summary>False, with an empty array, when no process has that name.</summary>
        bool TryGetProcessByName(string processName, out IProcess[] processes);
    }

    public class ProcessManager : IProcessManager
    {
        public bool TryGetProcessByName(string processName, out IProcess[] processes)
        {
            try
            {
                processes = Process.GetProcessesByName(processName)
                    .Select(p => (IProcess)new ProcessInfo(p.Id))
                    .ToArray();
            }
            catch (InvalidOperationException)
            {
                processes = new IProcess[0];
            }
            return processes.Length > 0;
        }

        private class ProcessInfo : IProcess
        {
            public ProcessInfo(int id)
            {
                Id = id;
            }

            public int Id { get; }
        }
    }
}

namespace Tobii.EyeX.ProcessRunner.Termination
{
    public interface IEyeXProcessTerminator
    {
        void Stop(int processId);
    }
}
