/*
 * Runs two independent recurring checks, one for vouchers and one for external notifications, and
 * raises an event each time a check is due. Enabling a check creates its cancellation source and
 * waits a configured start delay. Each run then raises the event, stamps the current time into a
 * per-user registry key, and schedules the next run at last-check time plus the configured
 * interval minus now. Both runs share one lock, so this class never raises the two events at the
 * same time. Disabling only cancels the token, which stops pending delays and makes a run already
 * waiting on the lock return without raising.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public class TobiiBackendCheckScheduler : ITobiiBackendCheckScheduler
    {
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Name of the value, inside each check's registry key, that holds the invariant-culture
        /// text of the last check time.
        /// </summary>
        private const string LastUpdateCheckName = "LastCheck";
        private CancellationTokenSource _vouchersCancellation;
        private CancellationTokenSource _notificationsCancellation;
        private readonly object _lock = new object();

        public event EventHandler VoucherCheck;

        public event EventHandler NotificationsCheck;

        public TobiiBackendCheckScheduler(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        public void EnableForNotifications()
        {
            // Must run before any scheduling, because the schedule and run methods read this
            // field.
            _notificationsCancellation = new CancellationTokenSource();
            // Passing the token to both Task.Delay and ContinueWith means a cancel during the
            // delay skips the continuation instead of running it.
            Task.Delay(TimeSpan.FromSeconds(_userSettings.ExternalNotifications.DelayedFromStartTimeS), _notificationsCancellation.Token)
                .ContinueWith(_ => { CheckNotificationsAndReschedule(); }, _notificationsCancellation.Token);
        }

        public void EnableForVouchers()
        {
            _vouchersCancellation = new CancellationTokenSource();
            Task.Delay(TimeSpan.FromSeconds(_userSettings.Vouchers.DelayedFromStartTimeS), _vouchersCancellation.Token)
                .ContinueWith(_ => { CheckVouchersAndReschedule(); }, _vouchersCancellation.Token);
        }

        public void DisableForNotifications() => _notificationsCancellation?.Cancel();

        public void DisableForVouchers() => _vouchersCancellation?.Cancel();

        private void ScheduleNextVouchersUpdate()
        {
            // A run stamps the registry just before calling this, so the stored time is normally
            // now and the wait comes out near one interval. With 3600 seconds configured, the wait
            // is 3600 seconds or slightly less, because the stored text drops fractions of a
            // second.
            var lastUpdate = GetLastUpdateTimeForKey(_userSettings.Vouchers.VouchersRegKey);
            var timeToNextUpdate = GetTimeToNextUpdate(_userSettings.Vouchers.VouchersRegKey, lastUpdate,
                    _userSettings.Vouchers.UpdateIntervalS);
            
            // Task.Delay throws for negative spans other than infinite, so an overdue check, such
            // as a stored time older than one interval, runs immediately instead.
            if (timeToNextUpdate.TotalSeconds < 0)
            {
                timeToNextUpdate = TimeSpan.FromSeconds(0);
            }

            this.LogInfo($"Scheduled voucher check. Will be performed in {timeToNextUpdate}");

            Task.Delay(timeToNextUpdate, _vouchersCancellation.Token)
                .ContinueWith(_ => { CheckVouchersAndReschedule(); }, _vouchersCancellation.Token);
        }

        /// <summary>
        /// Mirrors ScheduleNextVouchersUpdate, using the notification key, interval and
        /// cancellation source.
        /// </summary>
        private void ScheduleNotifications()
        {
            var lastUpdate = GetLastUpdateTimeForKey(_userSettings.ExternalNotifications.ExternalNotificationsRegKey);
            var timeToNextUpdate = GetTimeToNextUpdate(_userSettings.ExternalNotifications.ExternalNotificationsRegKey, lastUpdate,
                    _userSettings.ExternalNotifications.UpdateIntervalS);

            if (timeToNextUpdate.TotalSeconds < 0)
            {
                timeToNextUpdate = TimeSpan.FromSeconds(0);
            }

            this.LogInfo($"Scheduled external notifications check. Will be performed in {timeToNextUpdate}");

            Task.Delay(timeToNextUpdate, _notificationsCancellation.Token)
                .ContinueWith(_ => { CheckNotificationsAndReschedule(); }, _notificationsCancellation.Token);
        }

        private void CheckNotificationsAndReschedule()
        {
            // The shared lock serializes voucher and notification runs, and the cancellation check
            // sits inside it, so a Disable issued while a run was waiting still stops that run.
            lock (_lock)
            {
                this.LogInfo("CheckNotificationsAndReschedule - Triggering check for notitifaction");
                if (_notificationsCancellation.IsCancellationRequested)
                {
                    this.LogDebug("CheckNotificationsAndReschedule is cancelled!");
                    return;
                }
                
                // Subscribers run synchronously under the lock, so a slow handler delays the
                // registry stamp, the next schedule and any pending run of the other check.
                NotificationsCheck?.Invoke(this, EventArgs.Empty);
                // Stamping before scheduling makes the next wait measured from this run rather
                // than from an older value.
                UpdateLastUpdateTimeInRegistry(_userSettings.ExternalNotifications.ExternalNotificationsRegKey);
                ScheduleNotifications();
            }
        }

        private void CheckVouchersAndReschedule()
        {
            lock (_lock)
            {
                this.LogInfo("CheckVouchersAndReschedule - Triggering check for vouchers");
                if (_vouchersCancellation.IsCancellationRequested)
                {
                    this.LogDebug("CheckVouchersAndReschedule is cancelled!");
                    return;
                }
                
                VoucherCheck?.Invoke(this, EventArgs.Empty);
                UpdateLastUpdateTimeInRegistry(_userSettings.Vouchers.VouchersRegKey);
                ScheduleNextVouchersUpdate();
            }

        }

        /// <summary>
        /// Opens or creates the per-user key; any failure is logged and ignored, and the next
        /// schedule then uses whatever time was stored before.
        /// </summary>
        private void UpdateLastUpdateTimeInRegistry(string registryKeyName)
        {
            try
            { 
                var lastUpdateRegKey = Registry.CurrentUser.OpenSubKey(registryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree) ?? 
                        Registry.CurrentUser.CreateSubKey(registryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

                using (lastUpdateRegKey)
                {
                    // Invariant-culture formatting gives month/day/year text regardless of the
                    // user's locale, matching the parse in GetTimeToNextUpdate.
                    lastUpdateRegKey?.SetValue(LastUpdateCheckName, 
                        DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }

            }
            catch (Exception e)
            {
                this.LogWarning($"{nameof(UpdateLastUpdateTimeInRegistry)} - Cannot set LastUpdateTime in registry for {registryKeyName}: {e}");
            }
        }

        private string GetLastUpdateTimeForKey(string registryKeyName)
        {
            try
            {
                var lastUpdateRegKey =
                    Registry.CurrentUser.OpenSubKey(registryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree) ??
                    Registry.CurrentUser.CreateSubKey(registryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

                using (lastUpdateRegKey)
                {
                    var lastUpdate = (string) lastUpdateRegKey?.GetValue(LastUpdateCheckName);

                    // A missing or empty value is seeded with now and returned, so the computed
                    // wait is a full interval rather than an overdue zero.
                    if (string.IsNullOrEmpty(lastUpdate))
                    {
                        lastUpdate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        lastUpdateRegKey?.SetValue(LastUpdateCheckName, lastUpdate);
                    }

                    return lastUpdate;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a value of non-string type failing the cast, falls back to
                // the current time, again giving a full interval.
                this.LogWarning(
                    $"{nameof(GetLastUpdateTimeForKey)} - Cannot get LastUpdateTime in registry for {registryKeyName}: {e}");
                return DateTime.Now.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns lastUpdate plus updateInterval seconds minus now, which can be negative. A
        /// stored time in the future, for example after the clock was set back, is reset to now in
        /// the registry, so the wait never exceeds one interval.
        /// </summary>
        private TimeSpan GetTimeToNextUpdate(string registryKeyName, string lastUpdate, int updateInterval)
        {
            DateTime lastUpdateDate = DateTime.Now;

            // Opened without creating, so when the key is absent the repair writes below are
            // skipped by the null-conditional calls.
            using (var lastUpdateRegKey = Registry.CurrentUser.OpenSubKey(registryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                try
                {
                    lastUpdateDate = DateTime.Parse(lastUpdate, CultureInfo.InvariantCulture);

                    var now = DateTime.Now;
                    if (now < lastUpdateDate)
                    {
                        this.LogWarning(
                            $"GetTimeToNextUpdate - future lastUpdate date in registry!");
                        lastUpdateDate = now;
                        lastUpdateRegKey?.SetValue(LastUpdateCheckName, now.ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (FormatException e)
                {
                    // Only a FormatException is handled here: the unparsable value is overwritten
                    // with now, and lastUpdateDate keeps the now it was initialised with.
                    this.LogWarning(
                        "GetTimeToNextUpdate - Wrong data in registry" + e.Message);
                    lastUpdateRegKey?.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }
            }
            
            lastUpdateDate = lastUpdateDate.AddSeconds(updateInterval);

            var currentTime = DateTime.Now;

            return lastUpdateDate - currentTime;
        }
    }
}
