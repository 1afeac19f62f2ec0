/*
 * Holds the start and stop strategies that ApplicationHandler selects per application. The default
 * starter delegates to TobiiApplicationUtils. The EyeX Interaction starter wakes the process and
 * polls until it appears. The UI terminator asks each window to close before killing the process.
 * The non-UI terminator kills at once but leaves instances started as a service. Every start and
 * stop runs on the thread pool through Task.Run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
	public class DefaultTobiiApplicationStarter : IApplicationStarter
	{
		public DefaultTobiiApplicationStarter(TobiiApplication application)
		{
			TobiiApplication = application;
		}

		public TobiiApplication TobiiApplication { get; }

		public Task<bool> Start(bool waitForExit)
		{
			return TobiiApplicationUtils.TryStartTobiiApplication(TobiiApplication, string.Empty, waitForExit, false);
		}
	}
	
	public class UIApplicationTerminator : IApplicationTerminator
	{
		public Task Stop(TobiiApplication tobiiApplication)
		{
			return Task.Run(() =>
			{
				var applicationName = TobiiApplicationUtils.GetProcessNameForTobiiApplication(tobiiApplication);
				// Each matching process is handled in turn. A failure is logged and the loop moves
				// to the next process.
				foreach (var process in ProcessUtils.ListRunningProcesses(applicationName))
				{
					// The tray is on the stop list too: its own process is left to end through Shutdown.
					if (process.Id == System.Diagnostics.Process.GetCurrentProcess().Id) continue;
					try
					{
						CloseProcess(process, applicationName);
					}
					catch (Exception e)
					{
						this.LogWarning($"TryWaitForProcessToEnd {applicationName} error {e}");
					}
				}
			});
		}
		
		private void CloseProcess(System.Diagnostics.Process process, string applicationName)
		{
			// Close, wait 1 s, kill, wait 1 s, so a stubborn process can hold the loop for about 2
			// s.
			process.CloseMainWindow();

			// wait 1s to see if the process exits,
			if (process.WaitForExit(1000))
			{
				return;
			}

			// if not kill it.
			this.LogInfo("Failed end process " + applicationName + " with CloseMainWindow, killing it");
			process.Kill();
			if (process.WaitForExit(1000))
			{
				return;
			}
			this.LogWarning("Failed to kill process " + applicationName);
		}
	}
	
	public class EyeXInteractionStarter : IApplicationStarter
	{
		public TobiiApplication TobiiApplication => TobiiApplication.EyeXInteraction;

		public Task<bool> Start(bool waitForExit = false)
		{
			return Task.Run(() =>
			{
				try
				{
					var processName =
						TobiiApplicationUtils.GetProcessNameForTobiiApplication(TobiiApplication);
					// Returns true at once if the process is already running. Otherwise it wakes
					// the process and polls every 100 ms for up to 5000 ms, about 50 checks,
					// before giving up with false.
					var waitEvent = new AutoResetEvent(false);
					using (var cancellationTokenSource = new CancellationTokenSource())
					{
						var ct = cancellationTokenSource.Token;
						if (ProcessUtils.IsProcessRunning(processName))
						{
							return true;
						}

						WakeEyeXInteraction();
						// The token both ends the polling loop and is passed to Task.Run.
						// Cancelling on timeout stops the poller, so it does not outlive this
						// call.
						Task.Run(() =>
						{
							while (!ProcessUtils.IsProcessRunning(processName) && !ct.IsCancellationRequested)
							{
								Thread.Sleep(100);
							}

							waitEvent.Set();
						}, ct);

						if (!waitEvent.WaitOne(5000))
						{
							cancellationTokenSource.Cancel();
							this.LogWarning("Failed to start EyeX Interaction, maybe Tobii Service is not running.");
							return false;
						}

						return true;
					}
				}
				catch (Exception e)
				{
					this.LogError("Failed to start EyeX Interaction", e);
					return false;
				}
			});
		}

		/// <summary>
		/// Exceptions are swallowed here so the polling still runs, and a failed wake shows up as
		/// the 5 s timeout.
		/// </summary>
		private void WakeEyeXInteraction()
		{
			try
			{
				EyeXInteractionConstants.TryWakeEyeXInteraction();
			}
			catch (Exception e)
			{
				this.LogError("Failed to start EyeX Interaction process", e);
			}
		}
	}
	
	public class NonUITobiiApplicationTerminator : IApplicationTerminator
	{
		public Task Stop(TobiiApplication tobiiApplication)
		{
			return Task.Run(() =>
			{
				var applicationName = TobiiApplicationUtils.GetProcessNameForTobiiApplication(tobiiApplication);
				foreach (var process in ProcessUtils.ListRunningProcesses(applicationName))
				{
					if (process == null)
					{
						continue;
					}

					try
					{
						this.LogInfo("Service kill backends");
						// A process whose command line contains -start-as-service is left running;
						// only other instances are killed.
						if (ProcessUtils.QueryCommandLine(process).Contains("-start-as-service"))
						{
							this.LogInfo("Skip " + applicationName + " since it's started as a service");
							continue;
						}
						
						// These processes have no window to close, so they are killed without a
						// graceful close attempt.
						process.Kill();
						if (process.WaitForExit(1000))
						{
							continue;
						}

						this.LogWarning($"Failed to kill process {applicationName}");
					}
					catch (Exception e)
					{
						this.LogWarning($"TryWaitForProcessToEnd {applicationName} error {e}");
					}
				}
			});
		}
	}
}
