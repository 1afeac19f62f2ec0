// Job 11 (notifications): a left click on the balloon counts as acting on it anywhere inside the
// primary working area, also when that area does not start at 0 (taskbar at the left). Mono keeps
// the primary screen's working area in a private field, set here and restored.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Core.InterProcessUtils;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
    using Tobii.EyeX.Interaction.Tray.Foundation;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Utils;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Xunit;
    using Screen = System.Windows.Forms.Screen;

    public class BalloonClickTests
    {
        [Fact]
        public void ClickRightOfWorkingAreaWidth_WithTaskbarAtLeft_IsActedOn()
        {
            var screen = Screen.PrimaryScreen;
            var workArea = typeof(Screen).GetField("workarea", BindingFlags.NonPublic | BindingFlags.Instance);
            var original = screen.WorkingArea;
            var bounds = screen.Bounds;
            workArea.SetValue(screen, new Rectangle(bounds.X + 100, bounds.Y, bounds.Width - 100, bounds.Height));
            TrayBootstrapper.UseSimulator = false;
            TrayBootstrapper.EnableIntegrationTests = false;
            try
            {
                using (var container = TrayBootstrapper.CreateContainer())
                {
                    var presenter = container.Resolve<INotificationPresenterFactory>().CreateNotificationPresenter();
                    var responses = new List<NotificationResponseType>();
                    presenter.NotificationResponded += (s, e) => responses.Add(e.ResponseType);
                    presenter.AddNotification(new UserNotification(NotificationIdentity.PreSetupMessage, "Title", "Message", null));

                    // Inside the working area, but right of its width.
                    Cursor.Position = new Point(bounds.Right - 20, bounds.Y + bounds.Height / 2);
                    typeof(NotifyIcon).GetMethod("OnBalloonTipClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(container.Resolve<NotifyIcon>(), new object[] { EventArgs.Empty });

                    Assert.Equal(NotificationResponseType.ActedOn, Assert.Single(responses));
                }
            }
            finally
            {
                workArea.SetValue(screen, original);
            }
        }
    }

    // Job 11 (notifications): TrayNotificationManager from the program's container in simulator mode
    // (the tray state is set as the simulator window sets it) routes a provider's notification to the
    // balloon presenter, the program's WinForms NotifyIcon under xvfb-run, and the response back. The
    // provider is the screen-signal manager, signalled through the simulator's observer. Signals set
    // flags in the settings file, so they are put back.
    [Collection(RegistryValues.Collection)]
    public class NotificationTests : IDisposable
    {
        private readonly RegistryValues _registry = new RegistryValues();
        private readonly IWindsorContainer _container = TestProgram.CreateContainer(simulator: true);
        private readonly SimulatedTrayStateProvider _trayState;
        private readonly SimulatedSignalledNotificationStateObserver _signals;
        private readonly NotifyIcon _balloon;
        private readonly ITrayNotificationManager _manager;
        private readonly ISignalNotificationsManager _provider;

        public NotificationTests()
        {
            _trayState = (SimulatedTrayStateProvider)_container.Resolve<ITrayStateProvider>();
            _signals = (SimulatedSignalledNotificationStateObserver)_container.Resolve<ISignalNotificationStateObserver>();
            _balloon = _container.Resolve<NotifyIcon>();
            _manager = _container.Resolve<ITrayNotificationManager>();
            _provider = _container.Resolve<ISignalNotificationsManager>();
            _provider.Run();
        }

        public void Dispose()
        {
            _provider.Halt();
            _manager.Halt();
            var flags = _container.Resolve<IUserSettings>().PersistentSettings;
            flags.UnDimScreenToastShown = flags.TurnOnScreenToastShown = false;
            _container.Dispose();
            _registry.Dispose();
        }

        [Fact]
        public void ProviderNotification_ShownInBalloon()
        {
            _signals.SimulateNotificationSignal(SignalledNotificationType.DimScreenNotification);

            Assert.Equal(LanguageResources.DimScreenFeatureNotification_MessageHeading_Default, _balloon.BalloonTipTitle);
        }

        [Fact]
        public void Held_WhileAnyBlockReasonStandsOrTheTrayStateIsInvalid()
        {
            // Run follows the tray state; Dispose's Halt ends its toast-event loop.
            _manager.Run();
            _manager.Block(NotificationBlockReason.TrayOpen);
            _manager.Block(NotificationBlockReason.ContextMenuOpen);
            _signals.SimulateNotificationSignal(SignalledNotificationType.DimScreenNotification);

            _manager.CancelBlock(NotificationBlockReason.TrayOpen);
            Assert.Equal("", _balloon.BalloonTipTitle ?? "");
            _trayState.TrayState = TrayState.Strobe;
            _manager.CancelBlock(NotificationBlockReason.ContextMenuOpen);
            Assert.Equal("", _balloon.BalloonTipTitle ?? "");

            _trayState.TrayState = TrayState.Tracking;
            Assert.Equal(LanguageResources.DimScreenFeatureNotification_MessageHeading_Default, _balloon.BalloonTipTitle);

            // A balloon on screen when the tray opens shows again when it closes, before the next.
            _manager.Block(NotificationBlockReason.TrayOpen);
            _signals.SimulateNotificationSignal(SignalledNotificationType.TurnOnScreenNotification);
            _manager.CancelBlock(NotificationBlockReason.TrayOpen);
            Assert.Equal(LanguageResources.DimScreenFeatureNotification_MessageHeading_Default, _balloon.BalloonTipTitle);
        }

        [Fact]
        public void BalloonClicked_ResponseGoesToItsProvider_ThenTheNextIsShown()
        {
            var trayOpened = WaitForOpenTrayEvent();
            _signals.SimulateNotificationSignal(SignalledNotificationType.DimScreenNotification);
            _signals.SimulateNotificationSignal(SignalledNotificationType.TurnOnScreenNotification);
            Assert.Equal(LanguageResources.DimScreenFeatureNotification_MessageHeading_Default, _balloon.BalloonTipTitle);

            var area = Screen.PrimaryScreen.WorkingArea;
            Cursor.Position = new Point(area.X + area.Width / 2, area.Y + area.Height / 2);
            typeof(NotifyIcon).GetMethod("OnBalloonTipClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_balloon, new object[] { EventArgs.Empty });

            // The screen-signal manager handles its notices by opening the tray.
            Assert.True(trayOpened.Wait(5000) && trayOpened.Result);
            Assert.Equal(LanguageResources.TurnOnScreenFeatureNotification_MessageHeading_Default, _balloon.BalloonTipTitle);
        }

        [Fact]
        public void NonCriticalNotifications_HeldUntilTheFirstLaunchPeriodEnds()
        {
            const string firstLaunch = "FirstLaunchTimeUtc";

            // The program's own scheduler holds them (the simulator's is switched from its window), so
            // both launches are in normal mode, with the settings file's 60 minutes. The first launch
            // ever is stored, and its period starts then.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, firstLaunch, null);
            using (var first = TestProgram.CreateContainer())
            {
                first.Resolve<IUserSettings>().Tray.TrayNotitifcationSettings.MinDelaySinceLastLaunchMinutes = 0;
                var scheduler = first.Resolve<INonCriticalNotificationScheduler>();
                scheduler.Start();
                Assert.False(scheduler.CanShowNotifications);
            }
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryValues.EyeX))
            {
                var stored = DateTime.Parse((string)key.GetValue(firstLaunch), null, DateTimeStyles.RoundtripKind);
                Assert.InRange(DateTime.Now - stored, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }

            // A later launch, 2 s before the period ends, waits for its end.
            _registry.Set(Registry.LocalMachine, RegistryValues.EyeX, firstLaunch,
                DateTime.Now.AddMinutes(-60).AddSeconds(2).ToString("O", CultureInfo.InvariantCulture));
            using (var later = TestProgram.CreateContainer())
            {
                later.Resolve<IUserSettings>().Tray.TrayNotitifcationSettings.MinDelaySinceLastLaunchMinutes = 0;
                var laterScheduler = later.Resolve<INonCriticalNotificationScheduler>();
                var allowed = new ManualResetEventSlim();
                laterScheduler.CanShowNotificationsChanged += (s, e) => allowed.Set();
                var clock = Stopwatch.StartNew();
                laterScheduler.Start();

                Assert.True(allowed.Wait(10000));
                Assert.InRange(clock.ElapsedMilliseconds, 1500, 10000);
            }
        }

        /// <summary>Waits on the suite's open-panel event, as the running tray does, once the wait has begun.</summary>
        private static Task<bool> WaitForOpenTrayEvent()
        {
            var opened = OpenTrayEventHandler.StartWaitingForOpenTrayEvent();
            var name = InterProcessWaitEvent.GetEventName(new Guid("DE0B5195-D2EA-41AC-9CD8-BE3067676611"));
            Assert.True(SpinWait.SpinUntil(() =>
            {
                if (!EventWaitHandle.TryOpenExisting(name, out var handle))
                {
                    return false;
                }
                handle.Dispose();
                return true;
            }, 10000));
            return opened;
        }
    }

    /// <summary>
    /// Registry values a test sets (Mono's file registry), put back as they were on Dispose; keys it
    /// had to create are deleted again (parents only when left empty). A null value removes the
    /// value. Tests that use it share one collection, since the program reads these values from every
    /// container.
    /// </summary>
    internal sealed class RegistryValues : IDisposable
    {
        public const string Collection = "Tray registry values";
        public const string EyeX = @"Software\Tobii\EyeX";
        public const string Branding = @"SOFTWARE\Tobii\Branding";

        private readonly List<Action> _undo = new List<Action>();

        public void Set(RegistryKey root, string path, string name, object value)
        {
            var parts = path.Split('\\');
            var created = new List<string>();
            for (var i = 1; i <= parts.Length; i++)
            {
                var prefix = string.Join("\\", parts, 0, i);
                using (var key = root.OpenSubKey(prefix))
                {
                    if (key == null || created.Count > 0)
                    {
                        created.Add(prefix);
                    }
                }
            }
            _undo.Add(() =>
            {
                for (var i = created.Count - 1; i >= 0; i--)
                {
                    using (var key = root.OpenSubKey(created[i]))
                    {
                        if (key == null) continue;
                        if (i < created.Count - 1 && (key.SubKeyCount > 0 || key.ValueCount > 0)) break;
                    }
                    root.DeleteSubKeyTree(created[i], false);
                }
            });

            using (var key = root.CreateSubKey(path))
            {
                var old = key.GetValue(name);
                if (old != null)
                {
                    var kind = key.GetValueKind(name);
                    _undo.Add(() => { using (var k = root.OpenSubKey(path, true)) k?.SetValue(name, old, kind); });
                }
                else
                {
                    _undo.Add(() => { using (var k = root.OpenSubKey(path, true)) k?.DeleteValue(name, false); });
                }

                if (value == null) key.DeleteValue(name, false);
                else key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            for (var i = _undo.Count - 1; i >= 0; i--)
            {
                _undo[i]();
            }
        }
    }
}
