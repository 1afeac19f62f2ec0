/*
 * Periodically asks the voucher manager to check for new vouchers for the current eye-tracker
 * serial number, and stores the time of the last check in a per-user registry value so the
 * interval carries over between runs. Start subscribes to serial-number and Oob-mode changes, then
 * either checks at once when a valid serial is known or schedules a delayed check. Each check
 * records the time and schedules the next one with Task.Delay on a shared token. CancelTask
 * cancels that token and swaps in a fresh one under a lock, so a serial change, leaving Oob mode
 * or Stop replaces any pending check. A check only runs while a non-empty serial number is held.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.Oob;
using Castle.Core.Internal;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class ContiniousVoucherCheck : IContiniousVoucherCheck
    {
        private readonly IETSerialNumberStateObserver _serialNumberStateObserver;
        private readonly IVoucherManager _voucherManager;
        private readonly IUserSettings _userSettings;
        private readonly IOobManager _oobManager;

        /// <summary>
        /// Name of the value, under the configured VouchersRegKey, that holds the last check time
        /// as an invariant-culture date string.
        /// </summary>
        private const string LastUpdateCheckName = "LastCheck";
        
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Starts empty, so checks are skipped until a valid serial arrives; it is set to null when
        /// the observer reports an invalid value.
        /// </summary>
        private string _serialNumber = String.Empty;
        /// <summary>
        /// Serialises checks against each other and against the token swap in CancelTask.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Copy of _tokenSource.Token; delays and checks read this field, so replacing it in
        /// CancelTask separates later work from earlier cancellations.
        /// </summary>
        private CancellationToken _cancellationToken;
        private Task _task;

        public ContiniousVoucherCheck(IETSerialNumberStateObserver serialNumberStateObserver, IVoucherManager voucherManager, IUserSettings userSettings, IOobManager oobManager)
        {
            _serialNumberStateObserver = serialNumberStateObserver;
            _voucherManager = voucherManager;
            _userSettings = userSettings;
            _oobManager = oobManager;
        }


        /// <summary>
        /// Unsubscribes from events and cancels a pending delayed check; Start schedules anew.
        /// </summary>
        public void Stop()
        {
            this.LogInfo("ContiniousVoucherCheck.Stop");
            _serialNumberStateObserver.Changed -= SerialNumberStateObserver_Changed;
            _oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
            CancelTask();
        }


        public void Start()
        {
            this.LogInfo("ContiniousVoucherCheck.Start");
            _tokenSource = new CancellationTokenSource();
            _cancellationToken = _tokenSource.Token;
            _serialNumberStateObserver.Changed += SerialNumberStateObserver_Changed;
            var currentValue = _serialNumberStateObserver.CurrentValue;
            // With a valid serial already known, the first check runs synchronously inside Start;
            // otherwise only the timer is armed, and the check it triggers does nothing unless a
            // serial has arrived by then.
            if (currentValue != null && currentValue.IsValid)
            {
                this.LogInfo($"ContiniousVoucherCheck.Start - Setting serialnumber: {currentValue}");
                _serialNumber = currentValue.Value;
                CheckForVouchersAndScheduleNewOne();
            }
            else
            {
                ScheduleNextVouchersUpdate();
            }
            _oobManager.IsOobModeActiveChanged += OobManagerOnIsOobModeActiveChanged;
        }

        private void OobManagerOnIsOobModeActiveChanged(object sender, bool isOobActive)
        {
            this.LogInfo($"ContiniousVoucherCheck.OobManagerOnIsOobModeActiveChanged - IsOobActive {isOobActive}");
            // Only leaving Oob mode reschedules; entering it leaves any pending check in place.
            if (!isOobActive)
            {
                CancelTask();
                ScheduleNextVouchersUpdate();
            }
        }

        /// <summary>
        /// The delay is the time until the last check plus UpdateIntervalS, raised to at least
        /// DelayedFromStartTimeS. Example with an 86400 s interval and a 60 s start delay: a check
        /// 10 hours ago leaves 14 hours, which is kept; a check 25 hours ago gives minus 1 hour,
        /// which is raised to 60 s.
        /// </summary>
        private void ScheduleNextVouchersUpdate()
        {
            var lastUpdate = GetLastVoucherUpdateTimeFromRegistry();
            this.LogDebug($"ContiniousVoucherCheck.ScheduleNextVouchersUpdate - LastVouchersUpdateTimeString {lastUpdate}");
            var timeToNewCheck = GetTimeToNextUpdate(lastUpdate);
            this.LogDebug($"ContiniousVoucherCheck.ScheduleNextVouchersUpdate - 1 TimeToNewCheck {timeToNewCheck}");
            if (timeToNewCheck.TotalSeconds < _userSettings.Vouchers.DelayedFromStartTimeS)
            {
                timeToNewCheck = TimeSpan.FromSeconds(_userSettings.Vouchers.DelayedFromStartTimeS);
            }
            this.LogDebug($"ContiniousVoucherCheck.ScheduleNextVouchersUpdate - 2 TimeToNewCheck {timeToNewCheck}");
            // Takes effect only if DelayedFromStartTimeS is itself negative; it keeps the span
            // non-negative for Task.Delay.
            if (timeToNewCheck.TotalSeconds < 0)
            {
                timeToNewCheck = TimeSpan.FromSeconds(0);
            }
            this.LogInfo($"ContiniousVoucherCheck.ScheduleNextVouchersUpdate - 3 TimeToNewCheck {timeToNewCheck}");
            
            // If the token is cancelled during the delay, the continuation is cancelled as well
            // and does not run. _task holds the continuation that CancelTask waits on.
            _task = Task.Delay(timeToNewCheck, _cancellationToken)
                .ContinueWith(_ =>
                {
                    CheckForVouchersAndScheduleNewOne();
                }, _cancellationToken);
        }

        private void CheckForVouchersAndScheduleNewOne()
        {
            lock (_lock)
            {
                this.LogInfo("ContiniousVoucherCheck.CheckForVouchersAndScheduleNewOne");
                // Reads the current token field, not the token the scheduling call captured.
                if (_cancellationToken.IsCancellationRequested)
                {
                    this.LogDebug("ContiniousVoucherCheck.CheckForVouchersAndScheduleNewOne - SerialNumber:" + _serialNumber + " Is cancelled!");
                    return;
                }
                this.LogDebug("ContiniousVoucherCheck.CheckForVouchersAndScheduleNewOne - SerialNumber:" + _serialNumber);

                // Without a serial the chain stops here with nothing rescheduled; the next serial
                // change or exit from Oob mode starts it again.
                if (!string.IsNullOrEmpty(_serialNumber))
                {
                    _voucherManager.CheckForNewVouchers(_serialNumber);
                    // Stored before scheduling, so the next delay is normally a full
                    // UpdateIntervalS from now.
                    UpdateLastUpdateTimeInRegistry();
                    ScheduleNextVouchersUpdate();
                }
            }
        }

        private void UpdateLastUpdateTimeInRegistry()
        {
            try
            {
                // Opens the key for writing and creates it if absent; any failure is logged as a
                // warning and the time is not stored.
                using var registryKey = Registry.CurrentUser.OpenSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree) ??
                                  Registry.CurrentUser.CreateSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (registryKey == null)
                    return;
                registryKey.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                this.LogWarning("ContiniousVoucherCheck.UpdateLastUpdateTimeInRegistry - Cannot set LastUpdateTime in registry: " + e);
            }
        }

        private string GetLastVoucherUpdateTimeFromRegistry()
        {
            var registryKey = Registry.CurrentUser.OpenSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree) ??
                              Registry.CurrentUser.CreateSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            var lastUpdateString = (string)registryKey?.GetValue(LastUpdateCheckName);
            // A missing or empty value is written and returned as now, so a first run waits a full
            // interval, or the start delay if that is longer.
            if (String.IsNullOrEmpty(lastUpdateString))
            {
                lastUpdateString = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                registryKey?.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            registryKey?.Close();
            return lastUpdateString;
        }
        
        
        /// <summary>
        /// Returns the time until the stored time plus UpdateIntervalS; the result is negative when
        /// a check is overdue. A stored time in the future is clamped to now and rewritten, and
        /// unparsable text is treated as now and overwritten with now.
        /// </summary>
        private TimeSpan GetTimeToNextUpdate(string lastUpdate)
        {
            // Opened without creating the key; if the key is missing, the corrections below are
            // not stored.
            var registryKey = Registry.CurrentUser.OpenSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            var nextUpdateTime = DateTime.Now;
            try
            {
                // Parsed with the invariant culture, matching how every writer in this class
                // formats the value.
                nextUpdateTime = DateTime.Parse(lastUpdate, CultureInfo.InvariantCulture);
                var now = DateTime.Now;
                if (now < nextUpdateTime) 
                {
                    this.LogWarning("ContiniousVoucherCheck.GetTimeToNextUpdate - future lastUpdate date in registry!");
                    nextUpdateTime = now;
                    registryKey?.SetValue(LastUpdateCheckName, now.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (FormatException e)
            {
                this.LogWarning("ContiniousVoucherCheck.GetTimeToNextUpdate - Wrong data in registry" +e.Message);
               registryKey?.SetValue(LastUpdateCheckName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
            registryKey?.Close();
            nextUpdateTime = nextUpdateTime.AddSeconds(_userSettings.Vouchers.UpdateIntervalS);
            var timeNow = DateTime.Now;
            return nextUpdateTime - timeNow;
        }

        /// <summary>
        /// Every notification cancels the pending check. An invalid value clears the serial and
        /// leaves nothing scheduled. A valid value, changed or not, triggers an immediate check
        /// that reschedules itself; a valid but empty value is stored and the check then does
        /// nothing.
        /// </summary>
        private void SerialNumberStateObserver_Changed(object sender, EngineStateValue<string> e)
        {
            this.LogInfo("ContiniousVoucherCheck.SerialNumberStateObserver_Changed");
            CancelTask();
            if (!e.IsValid)
            {
                this.LogInfo("ContiniousVoucherCheck.SerialNumberStateObserver_Changed - Value is not valid.");
                _serialNumber = null;
                return;
            }
            if (String.IsNullOrEmpty(e.Value))
            {
                this.LogInfo("ContiniousVoucherCheck.SerialNumberStateObserver_Changed - Value is null or empty.");
            }
            // Castle.Core.Internal extension; _serialNumber can be null here after an earlier
            // invalid value.
            if (_serialNumber.IsNullOrEmpty())
            {
                this.LogInfo($"ContiniousVoucherCheck.SerialNumberStateObserver_Changed - Setting serialnumber: {e.Value}");    
            }
            else if (_serialNumber.Equals(e.Value))
            {
                this.LogInfo($"ContiniousVoucherCheck.SerialNumberStateObserver_Changed - Serialnumber has not changed.");
            }
            _serialNumber = e.Value;
            CheckForVouchersAndScheduleNewOne();
        }

        /// <summary>
        /// Always ends with a fresh, uncancelled token, so scheduling right after it is not
        /// cancelled at once.
        /// </summary>
        private void CancelTask()
        {
            this.LogInfo("ContiniousVoucherCheck.CancelTask");
            if (_tokenSource != null)
            {
                // Waits at most 250 ms; a check already holding the lock still finishes and
                // schedules on the old, cancelled token, which is replaced under the lock after it.
                _tokenSource.Cancel(false);
                try
                {
                    // Wait throws an AggregateException when the continuation ended cancelled,
                    // which is the expected outcome here.
                    _task?.Wait(250);
                }
                catch (Exception)
                {
                    //Could Give Exception
                }
            }
            // Taken after the wait, so a check already in progress finishes before the token is
            // swapped.
            lock (_lock)
            {
                _tokenSource = new CancellationTokenSource();
                _cancellationToken = _tokenSource.Token;
            }
        }
    }
}
