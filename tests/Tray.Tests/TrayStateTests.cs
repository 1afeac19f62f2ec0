// Job 9 (tray state): TrayStateProvider from the program's container turns the engine stand-in's
// states (device status, enabled flag, configuration status, profiles, profile name, firmware
// update) into one TrayState, raised on change. The application manager runs as TrayManager runs
// it: the engine stand-in is connected and a process of the interaction service's name runs.
namespace Tray.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Applications;
    using Tobii.EyeX.Interaction.Tray.Timers;
    using Tobii.Interaction.Client;
    using Xunit;
    using Firmware = Tobii.EyeX.Common.FirmwareUpdateContract.FirmwareUpdateInformation.UpdateState;

    /// <summary>
    /// Put in the FakeProcess collection so tests that start and stop a process with the
    /// interaction service's name never overlap.
    /// </summary>
    [Collection(FakeProcess.Collection)]
    public class TrayStateTests : IDisposable
    {
        private const string DeviceStatus = "eyeTracking.deviceStatus";
        private const string Enabled = "eyeTracking.enabled";

        /// <summary>
        /// Started for each test and disposed last; stopping it makes the provider report Error, as
        /// EngineOrInteractionNotRunning shows.
        /// </summary>
        private readonly FakeProcess _interaction = new FakeProcess(FakeProcess.InteractionName);
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        /// <summary>
        /// The concrete EngineContext is resolved instead of IContext because the tests need
        /// SetConnectionState.
        /// </summary>
        private readonly EngineContext _engine;
        private readonly IApplicationManager _applications;
        private readonly ITrayStateProvider _provider;
        /// <summary>
        /// TrayStateChanged fills this in raise order, so the first test can check both which
        /// states were raised and that none were repeated.
        /// </summary>
        private readonly List<TrayState> _raised = new List<TrayState>();
        /// <summary>
        /// This timer replaces the reboot wait, which then ends only when a test calls Elapse.
        /// </summary>
        private readonly ManualTimer _rebootTimer = new ManualTimer();

        public TrayStateTests()
        {
            // Registered as the default before anything is resolved, so the provider gets this
            // factory; resolving the provider first would leave it on the container's own timers.
            _container.Register(Component.For<ITimerFactory>().Instance(_rebootTimer).IsDefault());
            _engine = _container.Resolve<EngineContext>();
            _applications = _container.Resolve<IApplicationManager>();
            // The application manager runs before the provider is resolved, as TrayManager orders
            // them.
            _applications.Run();
            _provider = _container.Resolve<ITrayStateProvider>();
            // The handler is subscribed before Run, so a change raised while the provider starts
            // is recorded.
            _provider.TrayStateChanged += (s, state) => _raised.Add(state);
            _provider.Run();
        }

        public void Dispose()
        {
            // Components are halted in the reverse of their start order, before the container is
            // disposed.
            _provider.Halt();
            _applications.Halt();
            _container.Dispose();
            _interaction.Dispose();
        }

        [Fact]
        public void DeviceTrackingThenTrackingTurnedOff_TrackingThenTrackingDisabledRaised()
        {
            // The starting Initializing state is not counted as a raise, because _raised later
            // holds exactly two entries.
            Assert.Equal(TrayState.Initializing, _provider.TrayState);

            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);
            // Writing Tracking a second time raises nothing, since only one Tracking is expected;
            // unchanged states are not raised again.
            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);
            // With the device still tracking, turning Enabled off changes the state to
            // TrackingDisabled.
            Set(Enabled, false);

            Assert.Equal(new[] { TrayState.Tracking, TrayState.TrackingDisabled }, _raised.ToArray());
        }

        [Fact]
        public void DeviceStatus_StateByEnabledFlag()
        {
            // Each case holds a status, the expected state while enabled, and the expected state
            // once Enabled is false. For example, DeviceValid gives Initializing, then
            // TrackingDisabled. BackgroundMode, DeviceNotConnected, TrackingOtherApp and Pending
            // give the same state in both columns, so the enabled flag does not override them.
            var cases = new[]
            {
                (EyeTrackingDeviceStatus.DeviceValid, TrayState.Initializing, TrayState.TrackingDisabled),
                (EyeTrackingDeviceStatus.ConfiguringDevice, TrayState.Configuring, TrayState.TrackingDisabled),
                (EyeTrackingDeviceStatus.ColdStart, TrayState.Initializing, TrayState.TrackingDisabled),
                (EyeTrackingDeviceStatus.Recovery, TrayState.Initializing, TrayState.TrackingDisabled),
                (EyeTrackingDeviceStatus.BackgroundMode, TrayState.Strobe, TrayState.Strobe),
                (EyeTrackingDeviceStatus.DeviceNotConnected, TrayState.Error, TrayState.Error),
                (EyeTrackingDeviceStatus.TrackingOtherApp, TrayState.Error, TrayState.Error),
                (EyeTrackingDeviceStatus.Pending, TrayState.Initializing, TrayState.Initializing),
            };

            // Enabled until the engine says otherwise (turning it on would start the reboot wait).
            foreach (var (status, enabled, _) in cases)
            {
                Set(DeviceStatus, status);
                // The status is part of both tuples, so a failed case names its status in the
                // assertion message.
                Assert.Equal((status, enabled), (status, _provider.TrayState));
            }

            // Enabled is written once, and the second loop then runs through the same statuses in
            // the same order.
            Set(Enabled, false);
            foreach (var (status, _, disabled) in cases)
            {
                Set(DeviceStatus, status);
                Assert.Equal((status, disabled), (status, _provider.TrayState));
            }
        }

        [Fact]
        public void ConfigurationRequired_StateFromConfigurationStatusProfilesAndProfileName()
        {
            Set(DeviceStatus, EyeTrackingDeviceStatus.ConfigurationRequired);
            // With UserNotPresent and no profiles the state is NoCalibrationProfile; once the
            // profile list has an entry it becomes InvalidCalibration.
            Set("eyeTracking.configurationStatus", EyeTrackingConfigurationStatus.UserNotPresent);
            Assert.Equal(TrayState.NoCalibrationProfile, _provider.TrayState);
            Set("eyeTracking.profiles", new List<string> { "Anna" });
            Assert.Equal(TrayState.InvalidCalibration, _provider.TrayState);

            // With UserNotCalibrated, a profile list that is still non-empty gives
            // NoCalibrationProfile again. Only setting the current profile name gives
            // InvalidCalibration.
            Set("eyeTracking.configurationStatus", EyeTrackingConfigurationStatus.UserNotCalibrated);
            Assert.Equal(TrayState.NoCalibrationProfile, _provider.TrayState);
            Set("eyeTracking.profiles.current", "Anna");
            Assert.Equal(TrayState.InvalidCalibration, _provider.TrayState);

            Set("eyeTracking.configurationStatus", EyeTrackingConfigurationStatus.WrongTrackerCalibrationState);
            // WrongTrackerCalibrationState gives Error even though a profile and a current profile
            // name are already set.
            Assert.Equal(TrayState.Error, _provider.TrayState);
            Set("eyeTracking.configurationStatus", EyeTrackingConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker);
            Assert.Equal(TrayState.TrackedMonitorNotAvailableForBuiltInTracker, _provider.TrayState);

            // Turning Enabled off overrides any state derived from the configuration.
            Set(Enabled, false);
            Assert.Equal(TrayState.TrackingDisabled, _provider.TrayState);
        }

        [Fact]
        public void EngineOrInteractionNotRunning_ErrorOverDeviceState()
        {
            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);

            // A disconnected engine gives Error over a Tracking device. On reconnect the state is
            // Tracking again without the status being rewritten, so the last device status is kept
            // across the disconnection.
            _engine.SetConnectionState(ConnectionState.Disconnected);
            Assert.Equal(TrayState.Error, _provider.TrayState);
            _engine.SetConnectionState(ConnectionState.Connected);
            Assert.Equal(TrayState.Tracking, _provider.TrayState);

            _interaction.Stop();
            // The stopped process is noticed asynchronously, so the test polls for up to 5 s
            // instead of asserting at once.
            Assert.True(SpinWait.SpinUntil(() => _provider.TrayState == TrayState.Error, 5000));
        }

        [Fact]
        public void FirmwareUpdate_InProgressOverDeviceState_FailedIsError()
        {
            Set(DeviceStatus, EyeTrackingDeviceStatus.Tracking);

            // UpdateInProgress overrides the Tracking device status, and a firmware Error state
            // makes the whole state Error.
            Set("firmwareUpdate.state", Firmware.UpdateInProgress);
            Assert.Equal(TrayState.FirmwareUpdateInProgress, _provider.TrayState);
            Set("firmwareUpdate.state", Firmware.Error);
            Assert.Equal(TrayState.Error, _provider.TrayState);
        }

        [Fact]
        public void FirmwareUpdateDone_DeviceGoneWhileItRestarts_InitializingUntilTheWaitEndsThenError()
        {
            // The firmware state goes from UpdateInProgress to Done, and that Done is what starts
            // the reboot wait.
            Set("firmwareUpdate.state", Firmware.UpdateInProgress);
            Set("firmwareUpdate.state", Firmware.Done);

            Set(DeviceStatus, EyeTrackingDeviceStatus.DeviceNotConnected);
            // During the wait, a missing device shows as Initializing and not as Error.
            Assert.Equal(TrayState.Initializing, _provider.TrayState);
            // Elapse raises Tick only if StartTimer was called, so the Error that follows also
            // shows that the provider started the timer.
            _rebootTimer.Elapse();
            Assert.Equal(TrayState.Error, _provider.TrayState);
        }

        private void Set(string path, object value)
        {
            // The write is awaited with Wait, so the state can be read straight afterwards.
            _engine.SetStateAsync(path, value).Wait();
        }

        /// <summary>The provider's reboot-wait timer, elapsed by the test instead of after 15 s.</summary>
        private class ManualTimer : ITimer, ITimerFactory
        {
            /// <summary>
            /// One instance serves as the factory and as every timer it creates, so all of them
            /// share this Tick, IsEnabled and Interval; Interval is stored but never used.
            /// </summary>
            public event EventHandler Tick;

            public TimeSpan Interval { get; set; }

            public bool IsEnabled { get; private set; }

            public void StartTimer() => IsEnabled = true;

            public void StopTimer() => IsEnabled = false;

            public void Elapse()
            {
                // A timer that was never started, or has been stopped, raises nothing when Elapse
                // is called.
                if (IsEnabled)
                    Tick?.Invoke(this, EventArgs.Empty);
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Both factory methods return this same instance.
            /// </summary>
            public ITimer CreateDispatcherTimer() => this;

            public ITimer CreateSystemTimer() => this;
        }
    }
}
