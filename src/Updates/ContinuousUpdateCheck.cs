/*
 * Runs a background loop that asks an update client for available updates at most once a day and
 * raises UpdateFound with each non-null status. Every ten seconds the loop reads a timestamp from
 * the machine registry. When the timestamp is missing or over a day old, it is rewritten, any
 * check still running is aborted and a new check is awaited. Start and Stop share the _quit flag
 * and the _loop generation counter.
 */
using System;
using System.Security;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Tobii.UpdateService.Interface.UpdateServer;
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
	public class ContinuousUpdateCheck : IContinuousUpdateCheck
	{
		public event EventHandler<UpdateStatus> UpdateFound = (a, b) => { };

		private readonly IUpdateCheckClient _client;

		private const string LastUpdateRegKey = @"Software\Tobii\TobiiUpdater";
		private const string LastUpdateCheckName = "LastUpdateCheck";
		private const int DelayedStartTime = 2000;
		private const int CheckInterval = 1000 * 10;

		private bool _quit;
		/// <summary>
		/// Each Start increments this counter. A loop keeps running only while the value it
		/// captured is still current, so calling Start again makes the earlier loop exit at its
		/// next test.
		/// </summary>
		private int _loop;

		public ContinuousUpdateCheck(IUpdateCheckClient client)
		{
			_client = client;
		}

		public void Stop()
		{
			_quit = true;
		}

		public void Start()
		{
			_quit = false;
			var loop = ++_loop;
			Task.Factory.StartNew(async () =>
			{
				Thread.Sleep(DelayedStartTime);

				while (!_quit && loop == _loop)
				{
					try
					{
						if (IsTimeToUpdate())
						{
							if (_client.IsRunning)
							{
								_client.Abort();
							}

							var status = await _client.CheckAsync();
							if (status != null)
							{
								UpdateFound?.Invoke(this, status);
							}
						}
					}
					catch (SecurityException) // Catch security exceptions and ignore them.
					{
					}
					catch (Exception e) // Catch all exceptions, we don't want to crash just because we can't get updates.
					{
						this.LogInfo("Updater error: " + e.Message);
					}
					finally
					{
						if (!_quit)
						{
							Thread.Sleep(CheckInterval);
						}
					}
				}
			}, TaskCreationOptions.LongRunning);
		}

		private bool IsTimeToUpdate()
		{
			var regKey = Registry.LocalMachine.OpenSubKey(LastUpdateRegKey, true);

			if (regKey == null)
			{
				return false;
			}

			var lastUpdate = (string)regKey.GetValue(LastUpdateCheckName);

			var updateTime = lastUpdate == null || UpdateTimeIntervalReached(regKey, lastUpdate);

			if (updateTime)
			{
				// The timestamp is written before the check runs, so a failed check still waits
				// another day.
				regKey.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}
			regKey.Close();

			return updateTime;
		}

		private bool UpdateTimeIntervalReached(RegistryKey lastUpdateKey, string lastUpdate)
		{
			var lastUpdateTime = DateTime.Now;
			try
			{
				lastUpdateTime = DateTime.Parse(lastUpdate, CultureInfo.InvariantCulture);
			}
			catch (FormatException e)
			{
				this.LogError("UpdateTimeIntervalReached - " + e.Message);
				lastUpdateKey.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			var timeSpan = DateTime.Now - lastUpdateTime;
			// The interval must be strictly over one day: 25 hours gives 1.04 and true, while
			// exactly 24 hours gives false. An unparsable timestamp leaves lastUpdateTime at now,
			// so the result is false.
			return timeSpan.TotalDays > 1;
		}
	}
}
