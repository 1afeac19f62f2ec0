/*
 * Registers the tray application's services, state observers, view models and views with a Castle
 * Windsor container when Install is called. Install calls six private helpers, and each adds one
 * group of Component registrations. Nothing is created here, because Windsor builds each component
 * only when it, or something that depends on it, is first resolved. Most registrations are marked
 * IsFallback, so any non-fallback registration of the same service becomes the default instead,
 * such as the simulated ones another installer adds. Singletons are shared by every consumer for
 * the container's lifetime, while transient components give a new instance per resolve, and a
 * component listed under several interfaces serves all of them from one instance.
 */
namespace Tobii.EyeX.Interaction.Tray.Bootstrap
{
    using Applications;

    using Caliburn.Micro;

    using Castle.MicroKernel.Registration;
    using Castle.MicroKernel.SubSystems.Configuration;
    using Castle.Windsor;

    using EyeX.Interaction.Foundation;
    using EyeX.Interaction.Foundation.Device;
    using EyeX.Interaction.Tray.BlackBars;
    using EyeX.Interaction.Tray.ExternalNotifications;
    using EyeX.Interaction.Tray.Foundation;
    using EyeX.Interaction.Tray.Oob;
    using EyeX.Interaction.Tray.Timers;
    using EyeX.Interaction.Tray.TobiiBackend;
    using EyeX.Interaction.Tray.TrayEdi;
    using EyeX.Interaction.Tray.TrayExtensions;
    using EyeX.Interaction.Tray.TrayFeatures;
    using EyeX.Interaction.Tray.TrayIcon;
    using EyeX.Interaction.Tray.TrayMenu;
    using EyeX.Interaction.Tray.TrayNotifications;
    using EyeX.Interaction.Tray.TrayPanel;
    using EyeX.Interaction.Tray.TrayPanel.EyePositioning;
    using EyeX.Interaction.Tray.TrayPanel.Feedback;
    using EyeX.Interaction.Tray.TrayPanel.TraceGaze;
    using EyeX.Interaction.Tray.Updates;
    using EyeX.Interaction.Tray.Updates.Flow;
    using EyeX.Interaction.Tray.Utils;
    using EyeX.Interaction.Tray.ViewModels;
    using EyeX.Interaction.Tray.Vouchers;
    using EyeX.Interaction.Tray.Views;
    using EyeX.Interaction.UI.Common.Utils;

    using Tobii.EyeX.Interaction.Core;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Core.Win32;

    /// <summary>
    /// EyeX Interaction Tool tray installer.
    /// </summary>
    public class TrayInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Creates all components associated with the tray
        /// Being a windowsinstaller method, this method ignores the store parameter.
        /// <param name="container">The Castle Windsor container where the components should be present.</param>
        /// <param name="store">The configuration store.</param>
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The helpers only add registrations, so their order does not change which
            // dependencies can be satisfied. It only decides which of two non-fallback
            // registrations for the same service comes first, and that one becomes the default.
            RegisterTrayFoundation(container);
            RegisterTray(container);
            RegisterTrayPanel(container);
            RegisterApplicationTerminatorsAndStarters(container);
            RegisterViewModels(container);
            RegisterViews(container);
        }

        private void RegisterViewModels(IWindsorContainer container)
        {
            // EdiViewModel is transient, so each resolve or injection gets a fresh instance
            // instead of sharing state with other consumers.
            container.Register(
                Component.For<EdiViewModel>().LifestyleTransient());
            // Scans the assembly that contains TrayPanelViewModel and registers every class
            // deriving from Caliburn.Micro's Screen under its own concrete type as a singleton, so
            // consumers ask for the view model class itself and all receive the same instance.
            container.Register(
                Classes.FromAssemblyContaining<TrayPanelViewModel>().BasedOn<Screen>().WithServiceSelf().LifestyleSingleton());
            // A second scan of the same assembly, this time for BaseTrayPanelScreen subclasses,
            // again registered by concrete type as singletons.
            container.Register(
                Classes.FromAssemblyContaining<TrayPanelViewModel>().BasedOn<BaseTrayPanelScreen>().WithServiceSelf().LifestyleSingleton());
        }

        private void RegisterTrayPanel(IWindsorContainer container)
        {
            // Components with no lifestyle call (TimerFactory, StreamProvider, GazeTraceManager,
            // FeedbackService and TrayPanel) take Windsor's default singleton lifestyle.
            // TrayPanelCloseManager is transient, so every consumer gets its own instance.
            // GazeTraceManager and FeedbackService are registered only as themselves, so they are
            // requested by class. The process monitor and message manager are fallbacks, but the
            // application manager is not.
            container.Register(
                Component.For<ITimerFactory>().ImplementedBy<TimerFactory>(),
                Component.For<Applications.IApplicationManager>().ImplementedBy<Applications.ApplicationManager>().LifestyleSingleton(),
                Component.For<Applications.IEyeXInteractionProcessMonitor>().ImplementedBy<Applications.EyeXInteractionProcessMonitor>().LifestyleSingleton().IsFallback(),
                Component.For<IStreamProvider>().ImplementedBy<StreamProvider>(),
                Component.For<GazeTraceManager>(),
                Component.For<FeedbackService>(),
                Component.For<TrayPanelCloseManager>().LifestyleTransient(),
                Component.For<ITrayPanelMessageManager>().ImplementedBy<TrayPanelMessageManager>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayPanel>().ImplementedBy<TrayPanel>());
        }

        private void RegisterTray(IWindsorContainer container)
        {
            // Registers the tray icon, menu, notification, positioning and out-of-box components.
            // The Windows Forms NotifyIcon is registered by its own type as a singleton, so one
            // icon object is shared by everything that injects it.
            // IEyesPositioningParametersCalculator is transient, giving each consumer a separate
            // calculator, while the EDI calculator is a shared singleton. OobManager,
            // BlackBarsModeSelector, TrayFeatureAvailabilityManager and TrayPanelHeightAdjustor
            // have no lifestyle call, so they are singletons by default. BlackBarsSelectionManager
            // is one instance serving both of its interfaces.
            container.Register(
                Component.For<IOobManager>().ImplementedBy<OobManager>(),
                Component.For<ITrayStateProvider>().ImplementedBy<TrayStateProvider>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayIconRepository>().ImplementedBy<TrayIconRepository>().LifestyleSingleton().IsFallback(),
                Component.For<System.Windows.Forms.NotifyIcon>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayContextMenu>().ImplementedBy<TrayContextMenu>().LifestyleSingleton().IsFallback(),
                Component.For<TrayMenuBuilder>().LifestyleSingleton().IsFallback(),
                Component.For<IEdiEyesPositioningParametersCalculator>().ImplementedBy<EdiEyesPositioningParametersCalculator>().LifestyleSingleton().IsFallback(),
                Component.For<IEyesPositioningParametersCalculator>().ImplementedBy<EyesPositioningParametersCalculator>().LifestyleTransient().IsFallback(),
                Component.For<INotificationPresenterFactory>().ImplementedBy<NotificationPresenterFactory>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayNotificationManager>().ImplementedBy<TrayNotificationManager>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayIcon>().ImplementedBy<TrayIcon>().LifestyleSingleton().IsFallback(),
                Component.For<TrayIconManager>().LifestyleSingleton().IsFallback(),
                Component.For<IEdiUpdater>().ImplementedBy<EdiUpdater>().LifestyleSingleton().IsFallback(),
                Component.For<ISpinnerIconUpdater>().ImplementedBy<SpinnerIconUpdater>().LifestyleSingleton().IsFallback(),
                Component.For<TrayManager>().LifestyleSingleton().IsFallback(),
                Component.For<IBlackBarsSelectionManager, INotificationProvider>()
                    .ImplementedBy<BlackBarsSelectionManager>()
                    .LifestyleSingleton()
                    .IsFallback(),
                Component.For<IBlackBarsModeSelector>().ImplementedBy<BlackBarsModeSelector>().IsFallback(),
                Component.For<ITrayFeatureAvailabilityManager>().ImplementedBy<TrayFeatureAvailabilityManager>().IsFallback(),
                Component.For<ITrayPanelHeightAdjustor>().ImplementedBy<TrayPanelHeightAdjustor>().IsFallback(),
                Component.For<IEdiStreamProvider>().ImplementedBy<EdiStreamProvider>().LifestyleSingleton().IsFallback(),
                Component.For<IWindowForegrounder>().ImplementedBy<WindowForegrounder>().LifestyleSingleton().IsFallback(),
                Component.For<IOobFirstStepViewModel>().ImplementedBy<OobFirstStepViewModel>().LifestyleSingleton().IsFallback(),
                Component.For<IOobInfoStorage>().ImplementedBy<OobInfoStorage>().LifestyleSingleton().IsFallback(),
                Component.For<IOemIntegrationInfo>().ImplementedBy<OemIntegrationInfo>().LifestyleSingleton().IsFallback(),
                Component.For<ITaskBarInformation>().ImplementedBy<TaskBarInformation>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayPositionManager>().ImplementedBy<TrayPositionManager>().LifestyleSingleton().IsFallback(),
                Component.For<ICultureHelper>().ImplementedBy<CultureHelper>().LifestyleSingleton().IsFallback(),
                Component.For<IExtensionsListItemViewModelFactory>().ImplementedBy<ExtensionsListItemViewModelFactory>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayPanelMessageBoardManager>().ImplementedBy<TrayPanelMessageBoardManager>().LifestyleSingleton().IsFallback(),
                Component.For<INonCriticalNotificationScheduler>().ImplementedBy<NonCriticalNotificationScheduler>().LifestyleSingleton().IsFallback(),
                Component.For<IRegistryTobiiDataProvider>().ImplementedBy<RegistryTobiiDataProvider>().LifestyleSingleton().IsFallback(),
                Component.For<IRegistryExtNotificationsProvider>().ImplementedBy<RegistryExtNotificationsProvider>().LifestyleSingleton().IsFallback(),
                Component.For<IProcessUtil>().ImplementedBy<ProcessUtil>().LifestyleSingleton().IsFallback(),
                Component.For<ITrayExtensionsConfigurationReader>().ImplementedBy<TrayExtensionsConfigurationReader>().LifestyleSingleton().IsFallback());
            // UpdateNotifier likewise serves IUpdateNotifier and INotificationProvider from one
            // instance. Every update component here is a fallback singleton, so a non-fallback
            // IUpdateCheckClient registered elsewhere replaces UpdateCheckClient as the default.
            container.Register(
                Component.For<IUpdateNotifier, INotificationProvider>().ImplementedBy<UpdateNotifier>().LifestyleSingleton().IsFallback(),
                Component.For<IContinuousUpdateCheck>().ImplementedBy<ContinuousUpdateCheck>().LifestyleSingleton().IsFallback(),
                Component.For<IUpdateCheckClient>().ImplementedBy<UpdateCheckClient>().LifestyleSingleton().IsFallback(),
                Component.For<IWaitHandleUpdateCheck>().ImplementedBy<WaitHandleUpdateCheck>().LifestyleSingleton().IsFallback(),
                Component.For<ISoftwareUpdateFlow>().ImplementedBy<SoftwareUpdateFlow>().LifestyleSingleton().IsFallback());
            // The backend and voucher registrations are added as the last step of RegisterTray.
            RegisterTobiiBackend(container);
        }

        /// <summary>
        /// Registers the voucher and backend services. Several managers are also registered as
        /// INotificationProvider, so that service ends up with several implementations. Of these,
        /// only the voucher, black bars and update managers are fallbacks; the others compete for
        /// the default.
        /// </summary>
        private static void RegisterTobiiBackend(IWindsorContainer container)
        {
            // PreSetupNotificationManager and SignalNotificationsManager are not fallbacks, so the
            // first of them registered, PreSetupNotificationManager, becomes the default
            // INotificationProvider. A single resolve of that service returns only it, while
            // ResolveAll returns every provider, including the five registered in this installer.
            container.Register(
                Component.For<IVoucherClient>().ImplementedBy<Client>().LifestyleSingleton().IsFallback(),
                Component.For<IPackager>().ImplementedBy<Packager>().LifestyleSingleton().IsFallback(),
                Component.For<IVoucherData>().ImplementedBy<VoucherData>().LifestyleSingleton().IsFallback(),
                Component.For<IPreSetupNotificationsManager, INotificationProvider>().ImplementedBy<PreSetupNotificationManager>().LifestyleSingleton(),
                Component.For<ISignalNotificationsManager, INotificationProvider>().ImplementedBy<SignalNotificationsManager>().LifestyleSingleton(),
                Component.For<IVoucherManager, INotificationProvider>().ImplementedBy<VoucherManager>().LifestyleSingleton().IsFallback(),
                Component.For<ITobiiBackendCheckScheduler>().ImplementedBy<TobiiBackendCheckScheduler>().LifestyleSingleton().IsFallback(),
                Component.For<IServiceTagProvider>().ImplementedBy<ServiceTagProvider>().LifestyleSingleton().IsFallback(),
                Component.For<IScrambleStringBuilder>().ImplementedBy<ScrambleStringBuilder>().LifestyleSingleton().IsFallback());
        }

        /// <summary>
        /// Starters and terminators have no lifestyle set, so they are Windsor singletons and each
        /// is resolved by its concrete type, the troubleshoot starter by its interface.
        /// </summary>
        private static void RegisterApplicationTerminatorsAndStarters(IWindsorContainer container)
        {
            container.Register(Component.For<InteractionEngineStarter>());
            container.Register(Component.For<EyeXInteractionStarter>());
            container.Register(Component.For<NonUITobiiApplicationTerminator>());
            container.Register(Component.For<UIApplicationTerminator>());
            container.Register(Component.For<ITroubleshootStarter>().ImplementedBy<TroubleshootStarter>());
            // ApplicationHandler is the only fallback in this group, so an IApplicationHandler
            // registered by another installer can replace it as the default.
            container.Register(Component.For<IApplicationHandler>().ImplementedBy<ApplicationHandler>().LifestyleSingleton().IsFallback());
        }

        private static void RegisterTrayFoundation(IWindsorContainer container)
        {
            // The serial-number, platform and sub-platform observers have no lifestyle call, so
            // like the rest they are singletons by Windsor's default. Every observer here is a
            // fallback, which lets simulated observers take over as defaults, such as those the
            // simulator installer registers for the firmware, aspect-ratio, black-bars,
            // serial-number and signal-notification services.
            container.Register(
                Component.For<IFirmwareUpdateStateObserver>().ImplementedBy<FirmwareUpdateStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<INonNativeAspectRatioAdaptionActiveStateObserver>().ImplementedBy<NonNativeAspectRatioAdaptionActiveStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IUseBlackBarsStateObserver>().ImplementedBy<UseBlackBarsStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEulaManager>().ImplementedBy<EulaManager>().LifestyleSingleton().IsFallback(),
                Component.For<IETSerialNumberStateObserver>().ImplementedBy<ETSerialNumberStateObserver>().IsFallback(),
                Component.For<IETPlatformStateObserver>().ImplementedBy<EtPlatformStateObserver>().IsFallback(),
                Component.For<IEtSubPlatformStateObserver>().ImplementedBy<EtSubPlatformStateObserver>().IsFallback(),
                Component.For<IEdiEyePositionStateObserver>().ImplementedBy<EdiEyePositionStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<ISignalNotificationStateObserver>().ImplementedBy<SignalNotificationStateObserver>().LifestyleSingleton().IsFallback());
        }

        private void RegisterViews(IWindsorContainer container)
        {
            // Registers every WPF Window subclass in the assembly containing TrayPanelView under
            // its own type as a singleton, so each view is built once and later resolves return
            // that same window object with whatever state it holds.
            container.Register(Classes.FromAssemblyContaining<TrayPanelView>().BasedOn<System.Windows.Window>().WithServiceSelf().LifestyleSingleton());
        }
    }
}
