// Job 15 (black bars): BlackBarsSelectionManager from the program's container, with the tray state
// from the program's TrayStateProvider (the engine stand-in reports a tracking device and a process
// of the interaction service's name runs, as in TrayStateTests) and the engine stand-in's
// aspect-ratio adaption and screen bounds. The OOB manager is not run, so OOB mode is off (set-up
// done). The black-bars dialog is WPF: the window manager is a recorder, and the test drives the
// dialog's view model as its buttons do.
namespace Tray.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Caliburn.Micro;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Applications;
    using Tobii.EyeX.Interaction.Tray.BlackBars;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.ViewModels;
    using Tobii.Interaction.Client;
    using Tobii.Interaction.Model;
    using Xunit;

    [Collection(FakeProcess.Collection)]
    public class BlackBarsTests : IDisposable
    {
        private const string AdaptionActive = "eyeTracking.nonnativeaspectratioadaption.active";
        private const string UseBlackBars = "eyeTracking.nonnativeaspectratioadaption.useblackbars";
        private const string DeviceStatus = "eyeTracking.deviceStatus";

        private readonly FakeProcess _interaction = new FakeProcess(FakeProcess.InteractionName);
        private readonly ShownWindows _windows = new ShownWindows();
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        private readonly BlockingCollection<UserNotification> _sent = new BlockingCollection<UserNotification>();
        private readonly List<NotificationIdentity> _removed = new List<NotificationIdentity>();
        private readonly EngineContext _engine;
        private readonly IApplicationManager _applications;
        private readonly ITrayStateProvider _trayState;
        private readonly IBlackBarsSelectionManager _blackBars;

        public BlackBarsTests()
        {
            _container.Register(Component.For<IWindowManager>().Instance(_windows).IsDefault());
            _engine = _container.Resolve<EngineContext>();
            _applications = _container.Resolve<IApplicationManager>();
            _applications.Run();
            _trayState = _container.Resolve<ITrayStateProvider>();
            _trayState.Run();
            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);
            var bounds = new PropertyBag();
            bounds.Populate(new { X = 0.0, Y = 0.0, Width = 1920.0, Height = 1080.0 });
            Set("eyeTracking.screen.bounds", bounds);

            _blackBars = _container.Resolve<IBlackBarsSelectionManager>();
            _blackBars.DelayTimeMsBeforeShowingDuplicateDisplayNotification = 0;
            _blackBars.NotificationSent += (s, n) => _sent.Add(n);
            _blackBars.NotificationRemoved += (s, id) => _removed.Add(id);
            _blackBars.Run();
        }

        public void Dispose()
        {
            _blackBars.Halt();
            _trayState.Halt();
            _applications.Halt();
            _container.Dispose();
            _interaction.Dispose();
        }

        [Fact]
        public void AdaptionActive_NoticeThenApplyWritesUseBlackBars()
        {
            Set(AdaptionActive, true);
            Assert.True(_sent.TryTake(out var notice, 5000));
            Assert.Equal(NotificationIdentity.DuplicatedDisplay, notice.Id);

            // Acting on the notice opens the dialog, set to black bars while the engine has no
            // choice yet; the user picks full screen and applies.
            _blackBars.HandleNotification(Response(NotificationResponseType.ActedOn));
            var dialog = Assert.IsType<BlackBarsViewModel>(_windows.Next());
            Assert.True(dialog.BlackBarsChecked);
            dialog.FullScreenSelected();
            dialog.Apply();

            bool? useBlackBars = null;
            _engine.GetStateAsync(UseBlackBars, data =>
            {
                if (data.GetDataAs<StateBag>().TryGetStateValue(UseBlackBars, out bool value)) useBlackBars = value;
            });
            Assert.False(useBlackBars);
        }

        [Fact]
        public void Confirmation_NeededWhileAdaptionActiveUnconfirmedAndTrayStateValid()
        {
            Set(AdaptionActive, true);
            Assert.True(_blackBars.NeedUserConfirmation);

            // An error state withdraws the notice until the device tracks again.
            Set(DeviceStatus, EyeTrackingDeviceStatus.DeviceNotConnected);
            Assert.False(_blackBars.NeedUserConfirmation);
            Assert.Equal(NotificationIdentity.DuplicatedDisplay, Assert.Single(_removed));
            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);
            Assert.True(_blackBars.NeedUserConfirmation);

            // A timed-out notice leaves it pending; dismissing it confirms without the dialog.
            _blackBars.HandleNotification(Response(NotificationResponseType.TimedOut));
            Assert.True(_blackBars.NeedUserConfirmation);
            _blackBars.HandleNotification(Response(NotificationResponseType.Dissmissed));
            Assert.False(_blackBars.NeedUserConfirmation);
            Assert.Null(_windows.Next(500));

            // Adaption turning on again asks again.
            Set(AdaptionActive, false);
            Set(AdaptionActive, true);
            Assert.True(_blackBars.NeedUserConfirmation);
        }

        private static NotificationResponseEventArgs Response(NotificationResponseType type)
        {
            return new NotificationResponseEventArgs { NotificationIdentity = NotificationIdentity.DuplicatedDisplay, ResponseType = type };
        }

        private void Set(string path, object value)
        {
            _engine.SetStateAsync(path, value).Wait();
        }
    }

    /// <summary>Records the windows the program asks Caliburn's window manager to show (WPF does not run here).</summary>
    internal sealed class ShownWindows : IWindowManager
    {
        public BlockingCollection<object> Shown { get; } = new BlockingCollection<object>();

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Shown.Add(rootModel);
        }

        /// <summary>The next window shown, or null when none is shown within the time.</summary>
        public object Next(int timeoutMs = 5000)
        {
            return Shown.TryTake(out var window, timeoutMs) ? window : null;
        }
    }
}
