/*
 * Runs a native gaze helper process as a runnable: GazeNative8 on Windows 8 or higher, otherwise
 * GazeNative7, started from the application's base directory and killed on halt. A separate entry
 * point stops that helper and launches a streaming gaze overlay instead. Failures to start or stop
 * processes are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Tray.Utils;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel.TraceGaze
{
	public class GazeTraceManager : RunnableBase
    {
	    private readonly bool _isWindows8OrHigher;
	    private readonly object _ssOverlayObject = new object();

		public GazeTraceManager(IGetWindowsVersionStrategy getWindowsVersionStrategy)
		{
			_isWindows8OrHigher = getWindowsVersionStrategy.IsWindowsVersionOrHigher(WindowsVersionEnum.Windows8);
			var processes = ListRunningProcesses();
			if (processes.Any())
			{
				// A helper already running at construction counts as running.
				IsRunning = true;
			}
        }

		public void StartStreamGazeOverlay()
		{
			// The lock keeps two overlay starts from racing between the existence check and
			// Process.Start.
			lock(_ssOverlayObject)
			{
				try
				{
					// The native helper is killed first, even when an overlay is already running
					// and no new one is started.
					KillGazeNative();
					if (Process.GetProcessesByName("SSOverlay").Any() || Process.GetProcessesByName("TobiiStreamingGazeOverlay").Any())
					{
						this.LogInfo("GAZE TRACE: SSOverlay or TobiiStreamingGazeOverlay is already running");
						return;
					}
					var ssoverlayPath = InstallPathHelper.GetStreamingGazeOverlayPath();

					// If the install path is null or empty, ssPath stays empty. Process.Start then
					// fails, and the catch logs it as a warning.
					string ssPath = string.Empty;
					if (!ssoverlayPath.IsNullOrEmpty())
					{
                        ssPath = ssoverlayPath;
					}

					this.LogInfo("GAZE TRACE: trying to start: " + ssPath);
					if (Process.Start(ssPath) == null)
					{
						this.LogWarning("StartStreamGazeOverlay: Unable to start process");
					}
			
				}
				catch (Exception ex)
				{
					this.LogWarning("StartStreamGazeOverlay", ex.Message);
				}
			}

		}


		protected override void OnRun()
        {
	        var processes = ListRunningProcesses();
			// Returning early avoids a second helper instance when one is already running.
			if (processes.Any())
			{
				return;
			}

			try
			{
				var gazeNativeFilePath = _isWindows8OrHigher ? "GazeNative8.exe" : "GazeNative7.exe";
				if (Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, gazeNativeFilePath)) == null)
				{
					this.LogError("OnRun: Unable to start process");
				}
			}
			catch (Exception ex)
			{
				this.LogError("OnRun", ex);
			}

		}

		protected override void OnHalt()
		{
			KillGazeNative();
		}


	    private void KillGazeNative()
	    {
			var processes = ListRunningProcesses();

	        foreach (var proc in processes)
	        {
                try
                {
                    proc.Kill();
                    // Waits up to one second per process. A timeout is only logged, and an
                    // exception on one process is logged before moving to the next.
                    var exited = proc.WaitForExit(1000);
                    if (!exited)
                    {
	                    this.LogWarning("KillGazeNative: Timeout");
                    }
                }
                catch (Exception ex)
                {
	                this.LogError("KillGazeNative", ex);
                }
            }
        }

		private IEnumerable<Process> ListRunningProcesses()
		{
			return _isWindows8OrHigher ? Process.GetProcessesByName("GazeNative8") : Process.GetProcessesByName("GazeNative7");
		}
	}
}
