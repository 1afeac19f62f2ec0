/*
 * Decides when non-critical notifications may start, by waiting out a configured period since the
 * first launch ever and another since the current launch. Start computes the wait, and a delayed
 * task then sets CanShowNotifications, which raises CanShowNotificationsChanged. The first launch
 * time is read from a string value under HKLM, or written there when it is missing. Nothing in
 * this class sets the flag back to false.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public class NonCriticalNotificationScheduler: INonCriticalNotificationScheduler
    {
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Starts false and becomes true only through the task that Start schedules.
        /// </summary>
        private bool _shouldShowNonCriticalNotifications;

        public NonCriticalNotificationScheduler(IUserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        public bool CanShowNotifications
        {
            get
            {
                return _shouldShowNonCriticalNotifications;
            }
            private set
            {
                if (_shouldShowNonCriticalNotifications == value)
                {
                    return;
                }

                _shouldShowNonCriticalNotifications = value;
                // Raised only on a real change, with null event args, from the delay's
                // continuation rather than from the caller of Start.
                CanShowNotificationsChanged?.Invoke(this, null);
            }
        }

        public void Start()
        {
            // Moment when the first-launch period ends.
            var minDelayFromFirstLaunch = GetFirstLaunchTime() +
                                          TimeSpan.FromMinutes(_userSettings.Tray.TrayNotitifcationSettings.MinDelaySinceFirstLaunchMinutes);

            var minDelayFromLaunchTime = TimeSpan.FromMinutes(_userSettings.Tray.TrayNotitifcationSettings.MinDelaySinceLastLaunchMinutes);

            var launchDelayTime = DateTime.Now + minDelayFromLaunchTime;

            TimeSpan delayTime;
            // Example with 60 minutes since first launch and 10 since last launch. A first launch
            // two hours ago gives 10 minutes. At 55 minutes ago, the period ends in 5 minutes,
            // before the 10, so the wait is 10 minutes. At 20 minutes ago, it ends in 40 minutes,
            // after the 10, so the wait is 40 minutes.
            if (DateTime.Now >= minDelayFromFirstLaunch)
            {
                // The tray app is started after the "first-launch" period. Use min app start delay time.
                delayTime = minDelayFromLaunchTime;
            }
            else if (launchDelayTime >= minDelayFromFirstLaunch)
            {
                // The "first-launch" period will end before the app start delay time, so we use that instead.
                delayTime = minDelayFromLaunchTime;
            }
            else
            {
                // The "first-launch" period will end after the app start delay time, so to appear consistent to the user
                // we use the latter.
                delayTime = minDelayFromFirstLaunch - DateTime.Now;
            }

            this.LogInfo($"Will enable notifications in {delayTime.TotalMinutes} minutes");
            // If Start is called again, the second task finds the value already true and the
            // setter raises nothing.
            Task.Delay(delayTime).ContinueWith(task =>
            {
                CanShowNotifications = true;
            });
        }

        private DateTime GetFirstLaunchTime()
        {
            // Null when the key or the value is missing, which counts as a first launch.
            var storedFirstLaunchTimeUtcString = (string)GetRegistryValue(FirstLaunchTimeUtcValue);

            if (string.IsNullOrEmpty(storedFirstLaunchTimeUtcString))
            {
                // First launch ever, persist it to registry
                storedFirstLaunchTimeUtcString = DateTime.Now.ToString("O", CultureInfo.InvariantCulture);
                // If the key can't be opened for writing, nothing is stored, and the next start
                // again counts from its own launch.
                SetRegistryValue(FirstLaunchTimeUtcValue, storedFirstLaunchTimeUtcString);
            }
            // Should hopefully never throw.
            var utcFirstLaunchTime = DateTime.Parse(storedFirstLaunchTimeUtcString, null, DateTimeStyles.RoundtripKind);
            // A value written above keeps its local offset in the "O" format, so it parses back as
            // Local; SpecifyKind keeps it Local, and ToLocalTime then returns it unchanged.
            utcFirstLaunchTime = DateTime.SpecifyKind(utcFirstLaunchTime, DateTimeKind.Local);
            return utcFirstLaunchTime.ToLocalTime();
        }

        private void SetRegistryValue(string key, object value)
        {
            // Opens the existing key for writing; OpenSubKey returns null when the key doesn't
            // exist, and nothing is created here.
            using (var registryKey = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey, true))
            {
                if (registryKey == null)
                {
                    this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
                    return;
                }

                registryKey.SetValue(key, value, RegistryValueKind.String);
            }
        }

        private object GetRegistryValue(string key)
        {
            // Read-only open of the same key.
            using (var registryKey = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey))
            {
                if (registryKey == null)
                {
                    this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
                    return null;
                }

                return registryKey.GetValue(key);
            }
        }

        public event EventHandler CanShowNotificationsChanged;

        private readonly string
        TobiiEyeXRegistryKey
        = @"Software\Tobii\EyeX";

        private readonly string
        FirstLaunchTimeUtcValue
        = "FirstLaunchTimeUtc";
    }
}
