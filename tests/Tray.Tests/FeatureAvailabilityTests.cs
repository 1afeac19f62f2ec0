// Job 10 (feature availability): TrayFeatureAvailabilityManager from the program's container in
// simulator mode. The simulator's providers set the device capabilities (through the program's
// availability controller stand-in), the integration type and the tray state, as the simulator
// window does; the engine stand-in sets the tracker generation. Each feature comes out
// NotAvailable, Disabled or Enabled.
namespace Tray.Tests
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TrayFeatures;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;
    using Xunit;
    using static Tobii.EyeX.Interaction.Tray.TrayFeatures.TrayFeature;
    using static Tobii.EyeX.Interaction.Tray.TrayFeatures.TrayFeatureState;

    /// <summary>
    /// xUnit makes a new instance of this class for each test and disposes it afterwards, so every
    /// test starts from its own container and from the baseline that the constructor sets.
    /// </summary>
    public class FeatureAvailabilityTests : IDisposable
    {
        /// <summary>
        /// Built in simulator mode; the casts in the constructor hold only while the simulator's
        /// providers win over the fallback providers, and without simulator mode they would throw
        /// InvalidCastException.
        /// </summary>
        private readonly IWindsorContainer _container = TestProgram.CreateContainer(simulator: true);
        private readonly SimulatedTrackingDeviceCapabilityProvider _capabilities;
        private readonly SimulatedEyeTrackerIntegrationTypeStateObserver _integrationType;
        private readonly SimulatedTrayStateProvider _trayState;
        private readonly ITrayFeatureAvailabilityManager _features;

        public FeatureAvailabilityTests()
        {
            // The concrete simulated types are needed because only they have setters; the tests
            // change the device through these objects and then read the manager's result.
            _capabilities = (SimulatedTrackingDeviceCapabilityProvider)_container.Resolve<ITrackingDeviceCapabilityProvider>();
            _integrationType = (SimulatedEyeTrackerIntegrationTypeStateObserver)_container.Resolve<IEyeTrackerIntegrationTypeStateObserver>();
            _trayState = (SimulatedTrayStateProvider)_container.Resolve<ITrayStateProvider>();
            _features = _container.Resolve<ITrayFeatureAvailabilityManager>();

            // A peripheral gaze tracker, tracking.
            _capabilities.AvailableDeviceCapability = DeviceCapability.Gaze;
            _capabilities.CurrentDeviceCapability = DeviceCapability.Gaze;
            _capabilities.HighestEverConnectedDeviceCapability = DeviceCapability.Gaze;
            _integrationType.CurrentValue = new EngineStateValue<string>(EyetrackerIntegrationTypeStateExtensions.EyetrackerIntegrationTypePeripheral);
            _trayState.TrayState = TrayState.Tracking;
        }

        /// <summary>
        /// Halt runs before the container is disposed, while the providers that the manager was
        /// given are still alive.
        /// </summary>
        public void Dispose()
        {
            _features.Halt();
            _container.Dispose();
        }

        [Fact]
        public void GazeTrackerTracking_AllEnabled_ErrorLeavesOnlyStateFreeFeaturesEnabled()
        {
            // Run comes before any state is read; tests that need different inputs set them before
            // this call.
            _features.Run();
            Assert.Equal(All(Enabled), States());

            var raised = 0;
            _features.TrayFeatureAvailabilityChanged += (s, e) => raised++;
            // The manager should raise one event for the whole change from Tracking to Error, even
            // though most features change state at once.
            _trayState.TrayState = TrayState.Error;

            Assert.Equal(1, raised);
            Assert.Equal(All(Disabled).With(Enabled, GamesAndApps, Extensions, Settings), States());
        }

        /// <summary>
        /// Presence ranks below Gaze in DeviceCapability, so each step below fails the checks that
        /// ask for Gaze of that one kind of capability, and the expected text grows by one layer at
        /// a time.
        /// </summary>
        [Fact]
        public void Capabilities_CurrentEnables_AvailableAndHighestEverShow()
        {
            _features.Run();

            // Gaze off now: the features that need gaze now are shown but disabled.
            _capabilities.CurrentDeviceCapability = DeviceCapability.Presence;
            var needGazeNow = new[] { TestEyeTracking, Intro, ProductOverview, Extensions, GazeEdi };
            Assert.Equal(All(Enabled).With(Disabled, needGazeNow), States());

            // The device cannot offer gaze: the features that need it offered are hidden.
            _capabilities.AvailableDeviceCapability = DeviceCapability.Presence;
            var needGazeOffered = new[] { CreateNewProfile, ChangeCalibrationProfile, ImproveCalibration, GuestCalibration, GazeTrace, SetupDisplay };
            // The later With wins where lists overlap; the two lists here share no feature, so the
            // features that need gaze now stay Disabled.
            Assert.Equal(All(Enabled).With(Disabled, needGazeNow).With(NotAvailable, needGazeOffered), States());

            // No gaze device was ever connected: the features that need gaze now are hidden too.
            _capabilities.HighestEverConnectedDeviceCapability = DeviceCapability.Presence;
            // Once no gaze device was ever connected, every feature except these four is hidden,
            // including the ones that were only disabled before.
            Assert.Equal(All(NotAvailable).With(Enabled, EnableDisableEyeTracker, GamesAndApps, Settings, PresenceEdi), States());
        }

        [Fact]
        public void SetupDisplay_ShownForPeripheralTracker_EmptyTypeIgnored()
        {
            // The integration type is set before Run, so the first state already reflects the
            // internal display.
            _integrationType.CurrentValue = new EngineStateValue<string>(EyetrackerIntegrationTypeStateExtensions.EyetrackerIntegrationTypeInternalDisplay);
            _features.Run();
            Assert.Equal(NotAvailable, _features.GetTrayFeatureState(SetupDisplay));

            _integrationType.CurrentValue = new EngineStateValue<string>(EyetrackerIntegrationTypeStateExtensions.EyetrackerIntegrationTypePeripheral);
            Assert.Equal(Enabled, _features.GetTrayFeatureState(SetupDisplay));
            // The assert expects the state from the previous peripheral value to remain, not a new
            // state from this value.
            _integrationType.CurrentValue = new EngineStateValue<string>(string.Empty);
            Assert.Equal(Enabled, _features.GetTrayFeatureState(SetupDisplay));
        }

        [Fact]
        public void TrayStateRules_WhichShownFeaturesAreEnabled()
        {
            _features.Run();
            var always = new[] { GamesAndApps, Extensions, Settings };
            // Each case pairs a tray state with the features that stay Enabled besides the three
            // in always; every other feature is expected Disabled.
            var cases = new[]
            {
                (TrayState.InvalidCalibration, new[] { CreateNewProfile, ChangeCalibrationProfile, ImproveCalibration, GuestCalibration, EnableDisableEyeTracker, SetupDisplay }),
                (TrayState.NoCalibrationProfile, new[] { CreateNewProfile, GuestCalibration, EnableDisableEyeTracker, SetupDisplay }),
                (TrayState.InvalidMonitorSetup, new[] { EnableDisableEyeTracker, SetupDisplay }),
                (TrayState.Disconnected, new[] { EnableDisableEyeTracker }),
            };

            foreach (var (state, enabled) in cases)
            {
                _trayState.TrayState = state;
                // Both sides carry the state name, so a failing assert shows which case broke as
                // well as the full list of feature states.
                Assert.Equal(state + ": " + All(Disabled).With(Enabled, enabled.Concat(always).ToArray()), state + ": " + States());
            }
        }

        [Fact]
        public async Task G5Tracker_ProfileCreationAndCalibrationHidden()
        {
            // The tracker generation is set on the engine before Run, so the manager reads it when
            // it starts.
            await _container.Resolve<IContext>().SetStateAsync("eyeTracking.info.generation", "G5");
            _features.Run();

            Assert.Equal(All(Enabled).With(NotAvailable, CreateNewProfile, GuestCalibration, ImproveCalibration), States());
        }

        /// <summary>
        /// Gives one Feature=State token per TrayFeature in enum order, joined by spaces, so a
        /// failing assert shows every feature at once.
        /// </summary>
        private string States()
        {
            return string.Join(" ", Enum.GetValues(typeof(TrayFeature)).Cast<TrayFeature>().Select(f => f + "=" + _features.GetTrayFeatureState(f)));
        }

        private static string All(TrayFeatureState state)
        {
            // Same format as States with one state for every feature, as the base that With edits.
            return string.Join(" ", Enum.GetValues(typeof(TrayFeature)).Cast<TrayFeature>().Select(f => f + "=" + state));
        }
    }

    internal static class FeatureStatesText
    {
        /// <summary>Puts the listed features in <paramref name="state"/>, in a text of feature states.</summary>
        public static string With(this string states, TrayFeatureState state, params TrayFeature[] features)
        {
            // Matching on the name followed by "=" keeps one feature name from matching another
            // that merely begins with it; for example "A=Enabled B=Enabled".With(Disabled, B)
            // gives "A=Enabled B=Disabled". Splitting on spaces works because enum names hold
            // none.
            return string.Join(" ", states.Split(' ').Select(s => features.Any(f => s.StartsWith(f + "=")) ? s.Substring(0, s.IndexOf('=') + 1) + state : s));
        }
    }
}
