namespace Tobii.EyeX.Interaction.Tray.Bootstrap
{
    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Core;
    using Tobii.EyeX.Interaction.Core.Constraints;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Core.InterProcessUtils;
    using Tobii.EyeX.Interaction.Foundation;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Tray.Foundation;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TobiiBackend;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Tobii.EyeX.Interaction.Tray.Updates;
    using Tobii.EyeX.Interaction.Tray.Updates.Poc;
    using Tobii.UpdateService.Interface;

    /// <summary>
    /// EyeX Interaction Tool simulated tray installer.
    /// </summary>
    public class TrayStateSimulatorInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Creates all components associated with the tray but also 
        /// registers simulated state providers for the foundation dependencies.
        ///
        /// Being a windowsinstaller method, this method ignores the store parameter.
        /// </summary>
        /// <param name="container">The Castle Windsor container where the components should be present.</param>
        /// <param name="store">The configuration store.</param>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The simulated services are registered without IsFallback, so they override the
            // matching fallback registrations in TrayInstaller whichever installer runs first.
            RegisterSimulatedFoundation(container);
        }

        /// <summary>
        /// Each call swaps in a simulated state source so the tray can run without an eye tracker.
        /// All of them get Windsor's default singleton lifestyle.
        /// </summary>
        private static void RegisterSimulatedFoundation(IWindsorContainer container)
        {
            // TrayInstaller registers ITrayStateProvider as a fallback, so this simulated provider
            // becomes the default.
            container.Register(
                Component.For<ITrayStateProvider>().ImplementedBy<SimulatedTrayStateProvider>());
            // Here and below, any service that TrayInstaller also registers only as a fallback
            // resolves to the simulated version.
            container.Register(
                Component.For<IEyeTrackingEnabledStateObserver>().ImplementedBy<SimulatedEyetrackingEnabledStateProvider>());
            container.Register(
                Component.For<IFirmwareUpdateStateObserver>().ImplementedBy<SimulatedFirmwareUpdateStateObserver>());
            container.Register(
                Component.For<INonNativeAspectRatioAdaptionActiveStateObserver>().ImplementedBy<SimulatedNonNativeAspectRatioAdaptionActiveStateObserver>());
            container.Register(
                Component.For<IUseBlackBarsStateObserver>().ImplementedBy<SimulatedUseBlackBarsStateObserver>());
            container.Register(
                Component.For<IEyeTrackerIntegrationTypeStateObserver>().ImplementedBy<SimulatedEyeTrackerIntegrationTypeStateObserver>());
            container.Register(
                Component.For<ITrackingDeviceCapabilityProvider>().ImplementedBy<SimulatedTrackingDeviceCapabilityProvider>());
            container.Register(
                Component.For<IETSerialNumberStateObserver>().ImplementedBy<SimulatedETSerialNumberObserver>());
            // The simulated tracker is an Et4C, the device the voucher check asks for.
            container.Register(
                Component.For<ITrackingDeviceTypeProvider>().ImplementedBy<TrackingDeviceTypeProvider>().Named("SimulatedEt4CDeviceType")
                    .OnCreate((kernel, provider) => kernel.Resolve<Tobii.Interaction.Model.IContext>().SetStateAsync("eyeTracking.info.deviceType", TrackingDeviceType.Et4C)));
            // The real scheduler and client are fallbacks, so the simulated ones replace the
            // backend checks that would otherwise run.
            container.Register(
                Component.For<ITobiiBackendCheckScheduler>().ImplementedBy<SimulatedTobiiBackendCheckScheduler>(),
                Component.For<IVoucherClient>().ImplementedBy<SimulatedClient>());
            container.Register(
                Component.For<INonCriticalNotificationScheduler>().ImplementedBy<SimulatedNonCriticalNotificationsScheduler>());
            container.Register(
                Component.For<IGetDeviceOptionsStrategy>().ImplementedBy<SimulatedGetDeviceOptionsStrategy>());
            container.Register(
                Component.For<ISignalNotificationStateObserver>().ImplementedBy<SimulatedSignalledNotificationStateObserver>());
            container.Register(
                Component.For<IUpdateManager>().ImplementedBy<SimulatedUpdateManager>(),
                Component.For<IUpdateCheckClient>().ImplementedBy<SimulatedUpdateCheckClient>());
        }
    }
}
