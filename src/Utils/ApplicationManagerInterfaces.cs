/*
 * Contracts for starting, stopping and watching the engine and interaction processes. The manager
 * exposes each process's state together with a change event that carries the new ApplicationState.
 * The launcher's Try methods report success as a bool, and the terminator factory makes
 * terminators for the two processes or for one named process.
 */
using System;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.ProcessRunner.Termination;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IApplicationManager : ITrayModule
    {
        event EventHandler<ApplicationState> EyeXInteractionStateChanged;
        event EventHandler<ApplicationState> EyeXEngineStateChanged;

        ApplicationState EyeXInteractionState { get; }
        ApplicationState EyeXEngineState { get; }

        void Refresh();
        void StartEyeXEngine();
        void StartEyeXInteraction();
        void StopEyeXInteraction();
        void StopEyeXEngine();
        void StopUIApplications();
    }

    public interface IEyeXInteractionProcessMonitor
    {
        bool IsRunning { get; }
        event EventHandler ProcessExited;
    }

    public interface IProcessTerminatorFactory
    {
        IEyeXProcessTerminator CreateEngineTerminator();
        IEyeXProcessTerminator CreateInteractionTerminator();
        IEyeXProcessTerminator CreateFor(string processName);
    }

    public interface IApplicationLauncher
    {
        event EventHandler<int> ProcessExit;
        bool TryLaunchEyeXSettings();
        Task<bool> TryLaunchEyeXTutorial(bool waitForExit = false);
        Task<bool> TryStartEyeXEngine();
        Task<bool> TryStartEyeXInteraction();
    }

    /// <summary>
    /// Unknown is the first member, so it is the value of an unset state.
    /// </summary>
    public enum ApplicationState
    {
        Unknown,
        NotRunning,
        Restarting,
        Running
    }
}
