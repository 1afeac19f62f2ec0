/*
 * Tracks two states, one for the engine and one for the interaction process, and drives their
 * start and stop. Engine state follows the context's connection events and interaction state
 * follows a process monitor. Each has its own lock, so event handlers, Refresh and the async start
 * methods do not interleave their checks and writes. Run subscribes to both sources and starts
 * whatever is not already up, while Halt only unsubscribes. While a state is Restarting or
 * Unknown, exit and disconnect notices leave it alone, so the start in progress decides the final
 * value.
 */
using System;
using System.Linq;
using Tobii.Common.Logging;
using Tobii.EyeX.Client;
using Tobii.EyeX.Interaction.Core.Settings.Settings;
using Tobii.EyeX.Model;
using Tobii.EyeX.ProcessRunner.Termination;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ApplicationManager : IApplicationManager, ITrayModule
    {
        private readonly IContext _context;
        private readonly IApplicationLauncher _applicationLauncher;
        private readonly IEyeXInteractionProcessMonitor _eyeXInteractionProcessMonitor;
        private readonly IProcessTerminatorFactory _processTerminatorFactory;
        private readonly object _eyeXInteractionStateLock = new object();
        private readonly object _eyeXEngineStateLock = new object();
        /// <summary>
        /// Process names, without extension, that StopUIApplications kills; each name gets its own
        /// terminator.
        /// </summary>
        private readonly string[] _eyeXuiApplications = {
            "Tobii.EyeX.Diagnostics",
            "EyeXInteractiveIntro",
            "Tobii.EyeX.Configuration",
            "Tobii.EyeX.TestEyeTracking",
            "Tobii.EyeX.Interaction.Settings.UI"
        };
        private ApplicationState _eyeXEngineState;
        private ApplicationState _eyeXInteractionState;
        /// <summary>
        /// Last connection state seen from the context. The engine start path reads it, not the
        /// launcher's result, to choose between Running and NotRunning.
        /// </summary>
        private ConnectionState _connectionState;

        public event EventHandler<ApplicationState> EyeXInteractionStateChanged;
        public event EventHandler<ApplicationState> EyeXEngineStateChanged;

        public ApplicationManager(IContext context, IApplicationLauncher applicationLauncher, IEyeXInteractionProcessMonitor eyeXInteractionProcessMonitor, IProcessTerminatorFactory processTerminatorFactory)
        {
            _context = context;
            _applicationLauncher = applicationLauncher;
            _eyeXInteractionProcessMonitor = eyeXInteractionProcessMonitor;
            _processTerminatorFactory = processTerminatorFactory;
            EyeXEngineState = ApplicationState.Unknown;
            EyeXInteractionState = ApplicationState.Unknown;
        }

        public void Run()
        {
            this.LogInfo("ApplicationManager Run");

            // Subscribes before reading the current state so a change that arrives in between is
            // still handled.
            _context.ConnectionStateChanged += ContextOnConnectionStateChanged;
            lock (_eyeXEngineStateLock)
            {
                _connectionState = _context.ConnectionState;

                if (_connectionState == ConnectionState.Connected)
                {
                    EyeXEngineState = ApplicationState.Running;
                }
                else
                {
                    // StartEyeXEngine takes this same lock again. C# locks are reentrant on one
                    // thread, so this does not deadlock, and its code up to the first await runs
                    // while the lock is still held here.
                    StartEyeXEngine();
                }
            }
            _eyeXInteractionProcessMonitor.ProcessExited += EyeXInteractionProcessOnExited;
            lock (_eyeXInteractionStateLock)
            {
                if (_eyeXInteractionProcessMonitor.IsRunning)
                {
                    EyeXInteractionState = ApplicationState.Running;
                }
                else
                {
                    StartEyeXInteraction();
                }
            }
        }

        public void Halt()
        {
            _context.ConnectionStateChanged -= ContextOnConnectionStateChanged;
            _eyeXInteractionProcessMonitor.ProcessExited -= EyeXInteractionProcessOnExited;
        }

        public void Refresh()
        {
            lock(_eyeXInteractionStateLock)
            {
                // Before Run has set a state, or while a start is in progress, a refresh must not
                // overwrite Restarting with NotRunning.
                if (EyeXInteractionState == ApplicationState.Restarting || EyeXInteractionState == ApplicationState.Unknown)
                {
                    return;
                }

                EyeXInteractionState = _eyeXInteractionProcessMonitor.IsRunning ? ApplicationState.Running : ApplicationState.NotRunning;
            }
        }

        public ApplicationState EyeXInteractionState
        {
            get
            {
                return _eyeXInteractionState;
            }
            private set
            {
                // The event fires only when the value actually changes. Callers that hold a state
                // lock keep holding it while subscribers run.
                if (value == _eyeXInteractionState)
                {
                    return;
                }

                _eyeXInteractionState = value;
                this.LogInfo("Set EyeXInteractionState to " + value);
                EyeXInteractionStateChanged?.Invoke(this, _eyeXInteractionState);
            }
        }

        public ApplicationState EyeXEngineState
        {
            get { return _eyeXEngineState; }
            private set
            {
                if (_eyeXEngineState == value)
                {
                    return;
                }

                _eyeXEngineState = value;
                this.LogInfo("Set EyeXEngineState to " + value);
                EyeXEngineStateChanged?.Invoke(this, _eyeXEngineState);
            }
        }

        public async void StartEyeXEngine()
        {
            lock(_eyeXEngineStateLock)
            {
                if (EyeXEngineState == ApplicationState.Running)
                {
                    return;
                }
                // Restarting makes the connection handler ignore disconnects until this start
                // attempt finishes.
                EyeXEngineState = ApplicationState.Restarting;
            }
            this.LogInfo("Start eyeX Engine");
            // Because the method is async void, callers cannot await it; control returns to them
            // at this await while the launch task runs.
            var result = await _applicationLauncher.TryStartEyeXEngine();
            this.LogInfo("Start eyex engine gave result " + result);
            lock (_eyeXEngineStateLock)
            {
                // The launcher's result is only logged. For example, a true result with
                // _connectionState still not Connected gives NotRunning.
                EyeXEngineState = _connectionState == ConnectionState.Connected ? ApplicationState.Running : ApplicationState.NotRunning;
            }
        }

        public async void StartEyeXInteraction()
        {
            lock(_eyeXInteractionStateLock)
            {
                if (_eyeXInteractionState == ApplicationState.Running)
                {
                    return;
                }
                EyeXInteractionState = ApplicationState.Restarting;
            }
            this.LogInfo("Start eyeX Interaction");
            var result = await _applicationLauncher.TryStartEyeXInteraction();
            this.LogInfo("Start eyex interaction gave result " + result);
            lock (_eyeXInteractionStateLock)
            {
                // The monitor's fresh process check decides the final state, not the launcher's
                // result.
                EyeXInteractionState = _eyeXInteractionProcessMonitor.IsRunning ? ApplicationState.Running : ApplicationState.NotRunning;
            }
        }

        public void StopEyeXInteraction()
        {
            this.LogInfo("StopEyeXInteraction");
            var terminator = _processTerminatorFactory.CreateInteractionTerminator();
            // The id 0 is not used: the factory's terminators look up processes by name and kill
            // each match.
            terminator.Stop(processId: 0);
        }

        public void StopEyeXEngine()
        {
            this.LogInfo("StopEyeXEngine");
            var terminator = _processTerminatorFactory.CreateEngineTerminator();
            terminator.Stop(processId: 0);
        }

        public void StopUIApplications()
        {
            this.LogInfo("Shut down external UI processes");
            // Select runs lazily, so each terminator is created as the loop reaches it and is
            // stopped before the next name is taken.
            foreach (var terminator in _eyeXuiApplications.Select(_processTerminatorFactory.CreateFor))
            {
                terminator.Stop(processId: 0);
            }
        }

        private void ContextOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            this.LogInfo("EyeX Engine connection state changed to " + e.State);
            lock (_eyeXEngineStateLock)
            {
                _connectionState = e.State;
                // A Connected notice always sets Running. Other states change it to NotRunning
                // only when no start is in progress and Run has already set a state.
                if (_connectionState == ConnectionState.Connected)
                {
                    EyeXEngineState = ApplicationState.Running;
                }
                else if (EyeXEngineState != ApplicationState.Restarting && EyeXEngineState != ApplicationState.Unknown)
                {
                    EyeXEngineState = ApplicationState.NotRunning;
                }
            }
        }

        private void EyeXInteractionProcessOnExited(object sender, EventArgs eventArgs)
        {
            this.LogInfo("EyeX Interaction process exited");
            lock (_eyeXInteractionStateLock)
            {
                // An exit during a start is left for the start method's final check. An exit while
                // Unknown comes before Run has set the state.
                if (EyeXInteractionState == ApplicationState.Restarting || EyeXInteractionState == ApplicationState.Unknown)
                {
                    return;
                }

                EyeXInteractionState = ApplicationState.NotRunning;
            }
        }
    }
}
