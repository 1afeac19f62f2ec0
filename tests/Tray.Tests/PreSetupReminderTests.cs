// Job 13 (pre-setup reminder): PreSetupNotificationManager from the program's container, started as
// TrayManager.Run starts it: the OOB manager runs, the non-critical scheduler starts, then
// TryActivate. First-run set-up is pending while the machine key has no HasRunOOBFlow (and no EULA
// accepted); the OEM allows the reminder for an eye tracker (device type from the engine stand-in)
// outside the Peltemex brand. The settings' delays are set to 0 and the check interval to 1 s. The
// last text shown is kept in HKCU Software\Tobii\ExternalNotifications. Classes here share the
// registry collection.
namespace Tray.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
    using Tobii.EyeX.Interaction.Tray.Oob;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TobiiBackend;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Tobii.Interaction.Model;
    using Xunit;

    [Collection(RegistryValues.Collection)]
    public class PreSetupReminderTests : IDisposable
    {
        private const string CheckKey = @"Software\Tobii\PreSetupReminderTestsCheck";

        private readonly RegistryValues _registry = new RegistryValues();
        private readonly BlockingCollection<UserNotification> _sent = new BlockingCollection<UserNotification>();
        private IWindsorContainer _container;

        public PreSetupReminderTests()
        {
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "HasRunOOBFlow", null);
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "FirstLaunchTimeUtc", null);
            _registry.Set(Registry.CurrentUser, @"Software\Tobii\ExternalNotifications", "LastShownMessage", null);
            _registry.Set(Registry.CurrentUser, CheckKey, "LastCheck", null);
        }

        public void Dispose()
        {
            _container?.Dispose();
            _registry.Dispose();
        }

        [Fact]
        public void SetupPendingOnAnEyeTracker_TryEyeTrackingShownOncePerText()
        {
            Start(simulator: false, TrackingDeviceType.EyeTracker);
            var checks = 0;
            _container.Resolve<ITobiiBackendCheckScheduler>().NotificationsCheck += (s, e) => Interlocked.Increment(ref checks);

            Assert.True(_sent.TryTake(out var shown, 10000));
            Assert.Equal(
                (NotificationIdentity.PreSetupMessage, LanguageResources.TrayNotification_MessageHeading_TryEyeTracking, LanguageResources.TrayNotification_MessageBody_TryEyeTracking),
                (shown.Id, shown.Title, shown.Message));

            // Later checks find the same text, already shown.
            var shownAt = checks;
            Assert.True(SpinWait.SpinUntil(() => checks > shownAt, 5000));
            Assert.Empty(_sent);
        }

        [Fact]
        public void NoReminder_UnlessSetupPendingAndTheOemAllowsIt()
        {
            // The simulator's check scheduler checks when asked.
            Start(simulator: true, TrackingDeviceType.Mouse, waitForScheduler: true);
            var checks = (SimulatedTobiiBackendCheckScheduler)_container.Resolve<ITobiiBackendCheckScheduler>();
            checks.RaiseNotificationsCheck();

            // Set-up done: the flag stored and the installed EULA accepted.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "HasRunOOBFlow", "True");
            _registry.Set(Registry.LocalMachine, @"SOFTWARE\Tobii\License", "InstalledEulaVersion", "1.0");
            _registry.Set(Registry.LocalMachine, @"SOFTWARE\Tobii\License", "AcknowledgedEulaVersion", "1.0");
            _container.Dispose();
            Start(simulator: true, TrackingDeviceType.EyeTracker, waitForScheduler: true);
            ((SimulatedTobiiBackendCheckScheduler)_container.Resolve<ITobiiBackendCheckScheduler>()).RaiseNotificationsCheck();

            Assert.Empty(_sent);
        }

        /// <summary>
        /// Starts the reminder in a new program container as TrayManager.Run does. With
        /// waitForScheduler, TryActivate waits until non-critical notifications may show, so a
        /// check after it shows or skips at once.
        /// </summary>
        private void Start(bool simulator, TrackingDeviceType device, bool waitForScheduler = false)
        {
            _container = TestProgram.CreateContainer(simulator);
            var settings = _container.Resolve<IUserSettings>();
            settings.ExternalNotifications.DelayedFromStartTimeS = 0;
            settings.ExternalNotifications.UpdateIntervalS = 1;
            settings.ExternalNotifications.ExternalNotificationsRegKey = CheckKey;
            settings.Tray.TrayNotitifcationSettings.MinDelaySinceFirstLaunchMinutes = 0;
            settings.Tray.TrayNotitifcationSettings.MinDelaySinceLastLaunchMinutes = 0;
            _container.Resolve<IContext>().SetStateAsync("eyeTracking.info.deviceType", device).Wait();

            _container.Resolve<IOobManager>().Run();
            var scheduler = _container.Resolve<INonCriticalNotificationScheduler>();
            scheduler.Start();
            Assert.True(!waitForScheduler || SpinWait.SpinUntil(() => scheduler.CanShowNotifications, 5000));
            var reminder = _container.Resolve<IPreSetupNotificationsManager>();
            reminder.NotificationSent += (s, n) => _sent.Add(n);
            reminder.TryActivate();
        }
    }
}
