// Stand-in for the outside libraries' own Windsor installers: registers every outside service
// that the tray's own classes take in their constructors, so the program's container is whole.
namespace Tobii.Stubs
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;

    public class StubsInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // == common helpers, OS and services ==
            container.Register(
                Component.For<Tobii.EyeX.Interaction.Settings.Configuration.IUserSettings>().ImplementedBy<Tobii.EyeX.Interaction.Settings.Configuration.UserSettings>().LifestyleSingleton(),
                Component.For<Tobii.EyeX.Branding.Framework.IBrandingManager>().ImplementedBy<Tobii.EyeX.Branding.Framework.BrandingManager>().LifestyleSingleton(),
                Component.For<Tobii.Common.Input.Keyboard.IKeyboard>().ImplementedBy<Tobii.Common.Input.Keyboard.Keyboard>().LifestyleSingleton(),
                Component.For<Tobii.EyeX.Common.Utils.INativeWindowUtils>().ImplementedBy<Tobii.EyeX.Common.Utils.NativeWindowUtils>().LifestyleSingleton(),
                Component.For<Tobii.Common.Interop.User32Facade>().ImplementedBy<Tobii.Common.Interop.User32>().LifestyleSingleton(),
                Component.For<Tobii.EyeX.Interaction.Core.Processes.IProcessManager>().ImplementedBy<Tobii.EyeX.Interaction.Core.Processes.ProcessManager>().LifestyleSingleton());
            // == engine and interaction platform ==
            // The simulator installer (--useSimulator) registers its own observers and providers
            // without IsFallback, so every engine stand-in here is a fallback and the simulator's wins.
            container.Register(
                Component.For<Tobii.Interaction.Client.EngineContext, Tobii.Interaction.Model.IContext, Tobii.EyeX.Model.IContext>()
                    .ImplementedBy<Tobii.Interaction.Client.EngineContext>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.Interaction.GlobalDataStreamAgent>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.Statistics.IStatisticsRecorder>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.Statistics.StatisticsRecorder>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.EngineStates.IEyeTrackingEnabledStateObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.EngineStates.EyeTrackingEnabledStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IProfileNameStateObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.ProfileNameStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IProfilesStateObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.ProfilesStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IEyeTrackerIntegrationTypeStateObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.EyeTrackerIntegrationTypeStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IEyeTrackerInfoGenerationObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.EyeTrackerInfoGenerationObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IGazeTrackingCapabilityEnabledObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.GazeTrackingCapabilityEnabledObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IEyeTrackingDeviceStatusObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.EyeTrackingDeviceStatusObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IEyetrackingConfigurationStatusObserver>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.EyetrackingConfigurationStatusObserver>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.IStartFirmwareUpdateStateProvider>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.States.Concrete.StartFirmwareUpdateStateProvider>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.States.GuestCalibrationBindingStateObserver>().LifestyleTransient().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.Device.ITrackingDeviceTypeProvider>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.Device.TrackingDeviceTypeProvider>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.Device.ITrackingDeviceCapabilityProvider>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.Device.TrackingDeviceCapabilityProvider>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Settings.AvailabilityControl.IAvailabilityController>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Settings.AvailabilityControl.AvailabilityController>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.Constraints.IGetWindowsVersionStrategy>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.Constraints.GetWindowsVersionStrategy>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Foundation.Applications.IConfigurationFlowLauncher>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Foundation.Applications.ConfigurationFlowLauncher>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.EngineStates.EyeTrackingScreenManager>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.Presence.IPresenceAggregator>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.Presence.PresenceAggregator>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.Gaze.IEyePositionProvider>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.Gaze.EyePositionProvider>().LifestyleSingleton().IsFallback(),
                Component.For<Tobii.EyeX.Interaction.Core.Input.Mouse.IMouseFactory>()
                    .ImplementedBy<Tobii.EyeX.Interaction.Core.Input.Mouse.MouseFactory>().LifestyleSingleton().IsFallback());
            // == Caliburn.Micro platform ==
            container.Register(Component.For<Caliburn.Micro.IWindowManager>().ImplementedBy<Caliburn.Micro.WindowManager>().LifestyleSingleton());
            // == updater service ==
            // The simulator installer registers its own update manager without IsFallback.
            container.Register(
                Component.For<Tobii.UpdateService.Interface.IUpdateManager>()
                    .ImplementedBy<Tobii.UpdateService.Interface.UpdateManager>().LifestyleSingleton().IsFallback());
            // == voucher ==
        }
    }
}
