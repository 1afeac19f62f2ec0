// Job 3 (tray icon): TrayIconManager from the program's container in simulator mode picks, per tray
// state, the image and tooltip of the program's TrayIcon (a WinForms NotifyIcon, under xvfb-run),
// and the voucher badge while a voucher is active. Tray state, black bars, serial number and voucher
// checks come from the simulator's providers, the device type from the engine stand-in. Drawing an
// icon needs WPF resources (TrayIconUtils reads pack resources and an App.xaml brush), so the two
// parts that draw, the icon repository and the spinner, are replaced by a recorder of what the
// program asks them for; the drawing is not tested.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Common.Mathematics;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.BlackBars;
    using Tobii.EyeX.Interaction.Tray.Foundation;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TobiiBackend;
    using Tobii.EyeX.Interaction.Tray.TrayEdi;
    using Tobii.EyeX.Interaction.Tray.TrayIcon;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;
    using Xunit;

    public class TrayIconTests : IDisposable
    {
        private readonly IconRecorder _icons = new IconRecorder();
        private readonly IWindsorContainer _container = TestProgram.CreateContainer(simulator: true);
        private readonly SimulatedTrayStateProvider _trayState;
        private ITrayIcon _trayIcon;
        private readonly TrayIconManager _manager;

        public TrayIconTests()
        {
            _container.Register(Component.For<ITrayIconRepository, ISpinnerIconUpdater>().Instance(_icons));
            _trayState = (SimulatedTrayStateProvider)_container.Resolve<ITrayStateProvider>();
            TestProgram.KeepingSynchronizationContext(() => _trayIcon = _container.Resolve<ITrayIcon>());
            _manager = _container.Resolve<TrayIconManager>();
        }

        public void Dispose()
        {
            _manager.Halt();
            _trayIcon.Halt();
            _container.Dispose();
        }

        [Fact]
        public void TrayState_PicksIconAndTooltip()
        {
            Run();
            Assert.True(_icons.Spinning);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Loading);

            _trayState.TrayState = TrayState.Error;
            Assert.False(_icons.Spinning);
            Assert.Equal((TrayIconImage.Attentive, false), _icons.Last);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Error);

            _trayState.TrayState = TrayState.Strobe;
            Assert.Equal((TrayIconImage.Greeting, false), _icons.Last);
            AssertTooltip(string.Empty);

            // The eye-position icon: no eyes reported yet.
            _trayState.TrayState = TrayState.Tracking;
            Assert.Equal((TrayIconImage.NoGaze, false), _icons.Last);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Tracking);
        }

        [Fact]
        public async Task EyePositionIcon_OnePerEyePair()
        {
            TestProgram.KeepingSynchronizationContext(_trayIcon.Run);
            // Started as TrayIconManager starts it while tracking; not halted, as freeing its icons
            // needs user32.
            var edi = new EdiUpdater(_container.Resolve<IEdiEyePositionStateObserver>(), _trayIcon, _icons, _container.Resolve<IVoucherManager>());
            edi.StartUpdating(false);
            var shown = _trayIcon.Icon;
            // Eye pairs on the 128-pixel icon: the left eye at (60, 60), then at (61, 37), the right
            // eye at (80, 80); the two pairs' hash codes are equal.
            foreach (var left in new[] { new Vector2(1 - 60 / 128.0, 60 / 128.0), new Vector2(1 - 61 / 128.0, 37 / 128.0) })
            {
                var eyes = new PropertyBag();
                eyes.Populate(new { Left = left, Right = new Vector2(1 - 80 / 128.0, 80 / 128.0) });
                await _container.Resolve<IContext>().SetStateAsync("status.edi.eyepositions", eyes);
                var before = shown;
                SpinWait.SpinUntil(() => !ReferenceEquals(_trayIcon.Icon, before), 2000);
                Assert.NotSame(before, shown = _trayIcon.Icon);
            }
            edi.StopUpdating();
        }

        [Fact]
        public void Tracking_BlackBarsToConfirmShownAsNotConfigured()
        {
            _trayState.TrayState = TrayState.Tracking;
            Run();
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Tracking);
            var blackBars = _container.Resolve<IBlackBarsSelectionManager>();
            blackBars.Run();
            try
            {
                ((SimulatedNonNativeAspectRatioAdaptionActiveStateObserver)_container.Resolve<INonNativeAspectRatioAdaptionActiveStateObserver>())
                    .CurrentValue = new EngineStateValue<bool>(true);
                Assert.Equal((TrayIconImage.Attentive, false), _icons.Last);
                AssertTooltip(LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);

                blackBars.ConfirmBlackBarsSelection(showView: false);
                Assert.Equal((TrayIconImage.NoGaze, false), _icons.Last);
                AssertTooltip(LanguageResources.TrayIcon_ToolTip_Tracking);
            }
            finally
            {
                blackBars.Halt();
            }
        }

        [Fact]
        public async Task DeviceType_DecidesBeforeTrayState()
        {
            _trayState.TrayState = TrayState.Error;
            Run();
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Error);
            var engine = _container.Resolve<IContext>();

            await engine.SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.PCHeyeVRHeadset);
            Assert.Equal((TrayIconImage.Attentive, false), _icons.Last);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_VRHeadsetConnected);

            await engine.SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.PCEyeDisplay);
            Assert.Equal((TrayIconImage.TobiiApp, false), _icons.Last);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Tracking);
        }

        [Fact]
        public void ShuttingDown_SpinnerAndTooltipStayOverLaterStates()
        {
            _trayState.TrayState = TrayState.Error;
            Run();
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_Error);

            _manager.ShowShuttingDown();
            _trayState.TrayState = TrayState.Strobe;

            Assert.True(_icons.Spinning);
            AssertTooltip(LanguageResources.TrayIcon_ToolTip_ShuttingDown);
        }

        [Fact]
        public async Task ActiveVoucher_BadgeUntilSeenInTray()
        {
            const string regKey = @"SOFTWARE\Tobii\TrayIconTestsVouchers";
            _container.Resolve<IUserSettings>().Vouchers.VouchersRegKey = regKey;
            await _container.Resolve<IContext>().SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.Et4C);
            ((SimulatedETSerialNumberObserver)_container.Resolve<IETSerialNumberStateObserver>())
                .SetSerialNumber(((SimulatedClient)_container.Resolve<IVoucherClient>()).VoucherValidSerialNumber);
            _trayState.TrayState = TrayState.Error;
            Run();
            var vouchers = _container.Resolve<IVoucherManager>();
            vouchers.Run();
            try
            {
                var changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                vouchers.ActiveVoucherChanged += (s, v) => changed.TrySetResult(true);
                // As the simulator window's CheckVouchers button does.
                ((SimulatedTobiiBackendCheckScheduler)_container.Resolve<ITobiiBackendCheckScheduler>()).RaiseVoucherCheck();

                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
                Assert.Equal((TrayIconImage.Attentive, true), _icons.Last);
                Assert.True(_icons.Cleared);

                vouchers.MarkActiveVoucherAsSeenInTray();
                Assert.Equal((TrayIconImage.Attentive, false), _icons.Last);
            }
            finally
            {
                vouchers.Halt();
                Registry.CurrentUser.DeleteSubKeyTree(regKey, false);
            }
        }

        /// <summary>TrayIcon hands the text to the NotifyIcon through Execute.OnUIThreadAsync, which
        /// without the program's dispatcher runs on a pool thread: each text is awaited before the
        /// next input, so two are never under way at once.</summary>
        private void AssertTooltip(string expected)
        {
            SpinWait.SpinUntil(() => _trayIcon.Text == expected, 2000);
            Assert.Equal(expected, _trayIcon.Text);
        }

        /// <summary>As TrayManager does once the taskbar is there.</summary>
        private void Run()
        {
            TestProgram.KeepingSynchronizationContext(_trayIcon.Run);
            _manager.Run();
        }

        /// <summary>Records the icons asked for and whether the spinner runs; hands out one plain icon.</summary>
        internal sealed class IconRecorder : ITrayIconRepository, ISpinnerIconUpdater
        {
            private readonly List<(TrayIconImage, bool)> _asked = new List<(TrayIconImage, bool)>();

            public (TrayIconImage, bool) Last
            {
                get { lock (_asked) return _asked[_asked.Count - 1]; }
            }

            public bool Cleared { get; private set; }

            public bool Spinning { get; private set; }

            public Icon GetIconFor(TrayIconImage trayIconImage, bool addBadge)
            {
                lock (_asked) _asked.Add((trayIconImage, addBadge));
                return SystemIcons.Application;
            }

            public void ClearCache() => Cleared = true;

            public void StartUpdating() => Spinning = true;

            public void StopUpdating() => Spinning = false;

            public bool IconIsSpinner(Icon icon) => false;
        }
    }
}
