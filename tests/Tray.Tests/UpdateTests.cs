// Job 18 (software updates): the update chain run from the program's container against the updater
// service stand-in, whose feed file (named in the settings) each test writes and restores.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Updates;
    using Tobii.UpdateService.Interface;
    using Tobii.UpdateService.Interface.UpdateServer;
    using Xunit;

    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The program's key under LocalMachine; Dispose either removes the whole key or only the
        /// CheckedUpdates value, depending on whether the key existed before the test.
        /// </summary>
        private const string EyeXKey = @"Software\Tobii\EyeX";
        private const string UpdaterKey = @"Software\Tobii\TobiiUpdater";
        /// <summary>
        /// A feed listing exactly one update, so each check that sends a notice sends one notice.
        /// </summary>
        private const string OneUpdate = "{\"updates\":[{\"name\":\"Sample update\",\"version\":\"2.1.0.0\",\"description\":\"Fixes\"}]}";

        /// <summary>
        /// The file name comes from the defaults of a new UserSettings and is resolved against the
        /// test's base directory.
        /// </summary>
        private readonly string _feedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, new UserSettings().Updater.FeedFile);
        /// <summary>
        /// Null when the file was missing, in which case Dispose deletes the file instead of
        /// restoring its text.
        /// </summary>
        private readonly string _originalFeed;
        private readonly bool _createdEyeXKey;
        private readonly List<IWindsorContainer> _containers = new List<IWindsorContainer>();
        private readonly List<IUpdateNotifier> _notifiers = new List<IUpdateNotifier>();

        public UpdateTests()
        {
            _originalFeed = File.Exists(_feedFile) ? File.ReadAllText(_feedFile) : null;
            using (var key = Registry.LocalMachine.OpenSubKey(EyeXKey))
            {
                // The key is checked before CreateSubKey below, because that call creates the key
                // when it is missing.
                _createdEyeXKey = key == null;
            }
            using (var key = Registry.LocalMachine.CreateSubKey(EyeXKey))
            {
                // CheckedUpdates is removed so updates marked as checked in an earlier run do not
                // stop the notices; false means a missing value is not an error.
                key.DeleteValue("CheckedUpdates", false);
            }
        }

        public void Dispose()
        {
            // Notifiers are halted before their containers are disposed.
            _notifiers.ForEach(n => n.Halt());
            _containers.ForEach(c => c.Dispose());
            if (_originalFeed != null) File.WriteAllText(_feedFile, _originalFeed);
            else File.Delete(_feedFile);
            // The updater key is deleted whether or not a test created it; false means a missing
            // key is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(UpdaterKey, false);
            if (_createdEyeXKey) Registry.LocalMachine.DeleteSubKeyTree(EyeXKey, false);
            else using (var key = Registry.LocalMachine.OpenSubKey(EyeXKey, true)) key.DeleteValue("CheckedUpdates", false);
        }

        [Fact]
        public async Task BackgroundCheck_FeedListsOneUpdate_UpdateAvailableSentOnce()
        {
            // The key is created empty and closed at once; Dispose deletes it again.
            Registry.LocalMachine.CreateSubKey(UpdaterKey).Dispose();
            var (container, sent) = RunNotifier(OneUpdate);
            // The check's first UpdateFound completes this task. TrySetResult ignores later raises
            // instead of throwing.
            var checkDone = new TaskCompletionSource<UpdateStatus>();
            container.Resolve<IContinuousUpdateCheck>().UpdateFound += (s, status) => checkDone.TrySetResult(status);

            // WhenAny returns the completion task only if the check finished within 15 s;
            // otherwise it returns the delay task and Assert.Same fails.
            Assert.Same(checkDone.Task, await Task.WhenAny(checkDone.Task, Task.Delay(15000)));
            // The same update reported again (as the dialog's check does) is not sent a second time.
            await container.Resolve<IUpdateManager>().BeginGetAvailableUpdatesAsync();

            // Single means two reports of the same update produced exactly one notice.
            Assert.Equal(NotificationIdentity.UpdateFound, Assert.Single(sent).Id);
        }

        [Fact]
        public async Task UpdateRecordedAsChecked_IsNotNotifiedAgain()
        {
            var (first, sentFirst) = RunNotifier(OneUpdate);
            await first.Resolve<IUpdateManager>().BeginGetAvailableUpdatesAsync();
            Assert.Single(sentFirst);
            // This records the update as checked in the registry, which the second container below
            // depends on.
            first.Resolve<IUpdateNotifier>().MarkUpdatesAsChecked();

            // A later run of the program knows the update only from the registry record.
            var (second, sentSecond) = RunNotifier(OneUpdate);
            // The second container is new and shares only the registry with the first, so an empty
            // list shows that the record was read back.
            await second.Resolve<IUpdateManager>().BeginGetAvailableUpdatesAsync();

            Assert.Empty(sentSecond);
        }

        [Fact]
        public void FaultedUpdater_AutoUpdateBrokenWarning()
        {
            // With no feed file, the warning is expected as soon as RunNotifier returns, with no
            // check call made.
            var (_, sent) = RunNotifier(null);

            var warning = Assert.Single(sent);
            Assert.Equal(NotificationIdentity.AutoUpdaterFault, warning.Id);
            Assert.Equal(NotificationType.Warning, warning.Type);
        }

        /// <summary>Writes the feed (none: the updater service is not there), lets notices show at once and runs the notifier.</summary>
        private (IWindsorContainer, List<UserNotification>) RunNotifier(string feed)
        {
            // A null feed deletes the file; any other feed overwrites it.
            if (feed == null) File.Delete(_feedFile);
            else File.WriteAllText(_feedFile, feed);
            var container = CreateContainer();
            var delays = container.Resolve<IUserSettings>().Tray.TrayNotitifcationSettings;
            // The minimum delays are changed only in this container's in-memory settings, and
            // before Start, so the scheduler can allow notices at once.
            delays.MinDelaySinceFirstLaunchMinutes = delays.MinDelaySinceLastLaunchMinutes = 0;
            var scheduler = container.Resolve<INonCriticalNotificationScheduler>();
            scheduler.Start();
            // This waits up to 5 s for the scheduler to allow notices.
            SpinWait.SpinUntil(() => scheduler.CanShowNotifications, 5000);

            var sent = new List<UserNotification>();
            var notifier = container.Resolve<IUpdateNotifier>();
            // Adds are made under a lock on the list itself.
            notifier.NotificationSent += (s, n) => { lock (sent) sent.Add(n); };
            // Recorded so Dispose halts it.
            _notifiers.Add(notifier);
            notifier.Run();
            return (container, sent);
        }

        private IWindsorContainer CreateContainer()
        {
            // These are static flags, so they are set again before every container is built.
            TrayBootstrapper.UseSimulator = false;
            TrayBootstrapper.EnableIntegrationTests = false;
            var container = TrayBootstrapper.CreateContainer();
            // Recorded so Dispose disposes it.
            _containers.Add(container);
            return container;
        }
    }
}
