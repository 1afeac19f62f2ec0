/*
 * Waits on a wait handle from CheckForUpdateSignaller on a long-running background task. Each time
 * the handle is signalled, it runs the software update flow and then signals that the check is
 * done. If the handle cannot be created, the loop never starts; the handle is disposed when the
 * loop ends.
 */
using System;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.InterProcessUtils;
using Tobii.EyeX.Interaction.Tray.Updates.Flow;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
	public class WaitHandleUpdateCheck : IWaitHandleUpdateCheck
	{
		private readonly ISoftwareUpdateFlow _softwareUpdateFlow;
		private bool _continue;

		public WaitHandleUpdateCheck(ISoftwareUpdateFlow softwareUpdateFlow)
		{
			_softwareUpdateFlow = softwareUpdateFlow;
		}

		public void Stop()
		{
			_continue = false;
		}

		public void Start()
		{
			_continue = true;
			Task.Factory.StartNew(WaitLoop, TaskCreationOptions.LongRunning);
		}

		private async void WaitLoop()
		{
			if (!CheckForUpdateSignaller.TryCreateCheckForUpdatesEventWaitHandle(out var waitHandle))
			{
				return;
			}

			try
			{
				while (_continue)
				{
					this.LogInfo("Waiting for check for updates to be called.");
					// Blocks with no timeout, so Stop ends the loop only after the next signal
					// wakes it.
					waitHandle.WaitOne();
					if (!_continue)
					{
						break;
					}
					// The handle is reset by hand before each run, so a signal that arrives during
					// the run starts one more check.
					waitHandle.Reset();
					this.LogInfo("Start check for updates");

					var didHaveToInstallUpdates = await _softwareUpdateFlow.RunCheckForUpdates();
					this.LogInfo("Checked for updates ended with result " + didHaveToInstallUpdates);
					CheckForUpdateSignaller.SignalCheckForUpdatesDone();
				}
			}
			finally
			{
				waitHandle.Dispose();
			}
		}
	}
}
