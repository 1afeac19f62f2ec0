/*
 * Tracks whether the engine and the interaction process are running as ApplicationState values,
 * and raises an event on each real change. Run starts either back end that is not already up. From
 * then on, the engine state follows the context's connection state and the interaction state
 * follows the process monitor. Each state has its own lock. Restarting and Unknown count as
 * in-between states, so disconnects, process exits and refreshes that arrive during a start leave
 * them alone until the start settles. Halt unsubscribes both handlers and disposes the monitor.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
	public class ApplicationManager : IApplicationManager, ITrayModule
	{
		private readonly IContext _context;
		private readonly IApplicationHandler _applicationHandler;
		private readonly IEyeXInteractionProcessMonitor _eyeXInteractionProcessMonitor;

		public event EventHandler<ApplicationState> EyeXInteractionStateChanged;
		public event EventHandler<ApplicationState> EyeXEngineStateChanged;

		private readonly object _eyeXInteractionStateLock = new object();
		private readonly object _eyeXEngineStateLock = new object();
		private ApplicationState _eyeXEngineState;
		private ApplicationState _eyeXInteractionState;
		private ConnectionState _connectionState;

		public ApplicationManager(
			IContext context,
			IApplicationHandler applicationHandler,
			IEyeXInteractionProcessMonitor eyeXInteractionProcessMonitor)
		{
			_context = context;
			_applicationHandler = applicationHandler;
			_eyeXInteractionProcessMonitor = eyeXInteractionProcessMonitor;
			// Starting in Unknown makes Refresh and both event handlers ignore input until Run or
			// a start sets a real state.
			EyeXEngineState = ApplicationState.Unknown;
			EyeXInteractionState = ApplicationState.Unknown;
		}

		public void Run()
		{
			this.LogInfo("ApplicationManager Run");

			// The handler is subscribed before ConnectionState is read. It takes the same lock, so
			// a change that arrives meanwhile waits until Run's initial decision is made.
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
					// StartEyeXEngine is async void and re-enters this lock on the same thread
					// before its first await to set Restarting. Its remainder runs after TryStart
					// completes, possibly on another thread.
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
			_eyeXInteractionProcessMonitor.Dispose();
		}

		public void Refresh()
		{
			lock (_eyeXInteractionStateLock)
			{
				if (EyeXInteractionState == ApplicationState.Restarting ||
					EyeXInteractionState == ApplicationState.Unknown)
				{
					return;
				}

				// Polls the monitor directly, which catches an exit that produced no ProcessExited
				// event.
				EyeXInteractionState = _eyeXInteractionProcessMonitor.IsRunning ? ApplicationState.Running : ApplicationState.NotRunning;
			}
		}

		public ApplicationState EyeXInteractionState
		{
			get { return _eyeXInteractionState; }
			private set
			{
				// The event is raised only on a real change, and it is raised while the caller
				// still holds the matching lock, so subscribers run inside that lock.
				if (value == _eyeXInteractionState)
				{
					return;
				}
				_eyeXInteractionState = value;
				this.LogInfo($"Set EyeXInteractionState to {value}");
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
				this.LogInfo($"Set EyeXEngineState to {value}");
				EyeXEngineStateChanged?.Invoke(this, _eyeXEngineState);
			}
		}

		/// <summary>
		/// Returns to the caller at the first await. The final state comes from the connection
		/// state, not from the started result.
		/// </summary>
		public async void StartEyeXEngine()
		{

			lock (_eyeXEngineStateLock)
			{
				if (EyeXEngineState == ApplicationState.Running)
					return;

				EyeXEngineState = ApplicationState.Restarting;
			}

			this.LogInfo("Start eyeX Engine");
			var started = await _applicationHandler.TryStart(TobiiApplication.EngineCore);
			this.LogInfo("Start eyex engine gave result " + started);
			lock (_eyeXEngineStateLock)
			{
				// For example, if TryStart returns true but the context is not yet Connected, the
				// state becomes NotRunning. A later Connected event then sets Running.
				EyeXEngineState = _connectionState != ConnectionState.Connected ?
					ApplicationState.NotRunning : ApplicationState.Running;
			}
		}

		public async void StartEyeXInteraction()
		{
			lock (_eyeXInteractionStateLock)
			{
				if (_eyeXInteractionState == ApplicationState.Running)
					return;

				EyeXInteractionState = ApplicationState.Restarting;
			}

			this.LogInfo("Start eyeX Interaction");
			var started = await _applicationHandler.TryStart(TobiiApplication.EyeXInteraction);
			this.LogInfo("Start eyex interaction gave result " + started);
			lock (_eyeXInteractionStateLock)
			{
				// The monitor decides the outcome, so a process that starts after the 5 s starter
				// timeout can still be reported as Running here.
				EyeXInteractionState = _eyeXInteractionProcessMonitor.IsRunning ? ApplicationState.Running : ApplicationState.NotRunning;
			}
		}

		private void ContextOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			this.LogInfo($"EyeX Engine connection state changed to {e.State}");
			lock (_eyeXEngineStateLock)
			{
				_connectionState = e.State;
				if (_connectionState == ConnectionState.Connected)
				{
					EyeXEngineState = ApplicationState.Running;
				}
				else
				{
					// A disconnect while a start is in progress keeps Restarting;
					// StartEyeXEngine's final step settles the state instead.
					if (EyeXEngineState == ApplicationState.Restarting || EyeXEngineState == ApplicationState.Unknown)
					{
						return;
					}

					EyeXEngineState = ApplicationState.NotRunning;
				}
			}
		}

		private void EyeXInteractionProcessOnExited(object sender, EventArgs eventArgs)
		{
			this.LogInfo("EyeX Interaction process exited");
			lock (_eyeXInteractionStateLock)
			{
				// Exits seen during a restart or before Run settles are ignored, for the same
				// reason as the engine disconnect case.
				if (EyeXInteractionState == ApplicationState.Restarting ||
					EyeXInteractionState == ApplicationState.Unknown)
				{
					return;
				}

				EyeXInteractionState = ApplicationState.NotRunning;
			}
		}
	}
}
