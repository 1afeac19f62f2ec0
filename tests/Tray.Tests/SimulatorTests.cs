// Job 19 (simulator): the program's container in simulator mode, the simulator window's view model
// from it, and the program's own parts that its choices reach: the tray icon's tooltip (drawing
// replaced by TrayIconTests' recorder), a feature's availability and the voucher notification (the
// simulated voucher client answers; the notification hold is lifted from the window).
namespace Tray.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TrayFeatures;
    using Tobii.EyeX.Interaction.Tray.TrayIcon;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Tobii.EyeX.Interaction.UI.Common.Localization;
    using Xunit;

    /// <summary>
    /// Uses its own vouchers key under HKCU, deleted both before the container is built and in
    /// finally, so voucher values left by an earlier run can't make a voucher active or already
    /// seen here.
    /// </summary>
    public class SimulatorTests
    {
        private const string RegKey = @"SOFTWARE\Tobii\SimulatorTestsVouchers";

        [Fact]
        public void WindowChoices_ReachIconFeaturesAndVoucherNotification()
        {
            // false lets the delete pass quietly when the key is absent, as it is on a first run.
            Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
            var container = TestProgram.CreateContainer(simulator: true);
            // Registered before anything resolves the icon, so the recorder stands in for both the
            // repository and the spinner; drawing would need WPF resources.
            container.Register(Component.For<ITrayIconRepository, ISpinnerIconUpdater>().Instance(new TrayIconTests.IconRecorder()));
            container.Resolve<IUserSettings>().Vouchers.VouchersRegKey = RegKey;
            ITrayIcon trayIcon = null;
            // Built inside KeepingSynchronizationContext, as TrayIconTests builds it, so the
            // WinForms control keeps the test thread's context in place.
            TestProgram.KeepingSynchronizationContext(() => trayIcon = container.Resolve<ITrayIcon>());
            var iconManager = container.Resolve<TrayIconManager>();
            var features = container.Resolve<ITrayFeatureAvailabilityManager>();
            var vouchers = container.Resolve<IVoucherManager>();
            var sent = new BlockingCollection<UserNotification>();
            vouchers.NotificationSent += (s, n) => sent.Add(n);
            // Everything started below is halted in finally, the last started first, even when an
            // assertion fails.
            try
            {
                // Resolved from the same container, so its setters reach the simulator providers
                // that the icon manager and the feature manager read.
                var window = container.Resolve<SimulatedTrayStateViewModel>();
                TestProgram.KeepingSynchronizationContext(trayIcon.Run);
                iconManager.Run();
                features.Run();

                window.TrayState = TrayState.Tracking;
                window.CurrentDeviceCapability = DeviceCapability.Gaze;
                // The tooltip reaches the NotifyIcon through a UI-thread hand-off, so it is polled
                // for up to 2 s rather than read at once.
                Assert.True(SpinWait.SpinUntil(() => trayIcon.Text == LanguageResources.TrayIcon_ToolTip_Tracking, 2000));
                Assert.Equal(TrayFeatureState.Enabled, features.GetTrayFeatureState(TrayFeature.CreateNewProfile));

                // Held notifications: the voucher becomes active, its notification waits for the lift.
                window.ShouldShowNonCriticalNotifications = false;
                window.CheckVouchers();
                // ActiveVoucher turning non-null shows the check has finished, so an empty sent
                // list right after shows the hold kept the notification back.
                Assert.True(SpinWait.SpinUntil(() => vouchers.ActiveVoucher != null, 5000));
                Assert.Empty(sent);
                window.ShouldShowNonCriticalNotifications = true;
                Assert.True(sent.TryTake(out var notice, 5000));
                // The ticket equals the window's campaign id, so the notice belongs to the voucher
                // this window's check made active.
                Assert.Equal((NotificationIdentity.Voucher, window.VoucherCampaignId), (notice.Id, notice.Ticket));
            }
            finally
            {
                vouchers.Halt();
                features.Halt();
                iconManager.Halt();
                trayIcon.Halt();
                container.Dispose();
                Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
            }
        }
    }
}
