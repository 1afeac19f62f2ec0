namespace Tobii.EyeX.Interaction.Tray.Bootstrap
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Caliburn.Micro;

    using Castle.MicroKernel.Resolvers.SpecializedResolvers;
    using Castle.Windsor;

    using Tobii.Common.Logging;
    using Tobii.EyeX.Integration.Framework;
    using Tobii.EyeX.Integration.Framework.TestModule;
    using Tobii.EyeX.Interaction.Tray.Simulator;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.ViewModels;
    using Tobii.Stubs;

    /// <summary>
    /// Starts the tray. App.xaml creates it as a resource after App.Main has set the static flags;
    /// it builds the container, runs TrayManager on start-up and shows the windows. App.OnExit
    /// disposes it.
    /// </summary>
    public class TrayBootstrapper : BootstrapperBase, IDisposable
    {
        public static bool UseSimulator;
        public static bool EnableIntegrationTests;
        public static bool ProtocolActivation;
        public static string ProtocolActivationArgs;

        private IWindsorContainer _container;
        private TrayManager _trayManager;

        public TrayBootstrapper()
        {
            Initialize();
        }

        /// <summary>
        /// Builds the program's container for the mode the static flags select. The simulator
        /// installer goes first, since Windsor keeps the first registration that is no fallback.
        /// </summary>
        public static IWindsorContainer CreateContainer()
        {
            var container = new WindsorContainer();
            container.Kernel.Resolver.AddSubResolver(new CollectionResolver(container.Kernel, true));
            if (UseSimulator)
            {
                container.Install(new TrayStateSimulatorInstaller());
            }
            container.Install(new TrayInstaller());
            if (EnableIntegrationTests)
            {
                container.Install(new TrayIntegrationTestInstaller());
            }
            container.Install(new StubsInstaller());
            return container;
        }

        protected override void Configure()
        {
            _container = CreateContainer();
        }

        protected override object GetInstance(Type service, string key)
        {
            return string.IsNullOrEmpty(key) ? _container.Resolve(service) : _container.Resolve(key, service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.ResolveAll(service).Cast<object>();
        }

        protected override void OnStartup(object sender, EventArgs e)
        {
            this.LogInfo("Tray starting");
            _trayManager = _container.Resolve<TrayManager>();
            // Subscribed before Run, which raises it at once unless started with --Hidden.
            _trayManager.DisplayRootView += (s, a) => Execute.OnUIThread(() => DisplayRootViewFor<TrayPanelViewModel>());
            _trayManager.Run();

            if (ProtocolActivation)
            {
                _container.Resolve<ITrayNotificationManager>().HandleStartupActivations(ProtocolActivationArgs);
            }
            if (UseSimulator)
            {
                _container.Resolve<IWindowManager>().ShowWindow(_container.Resolve<SimulatedTrayStateViewModel>());
            }
            if (EnableIntegrationTests)
            {
                _container.Resolve<ICommandMessenger>().Start(_container.ResolveAll<ITestModule>());
            }
        }

        public void Dispose()
        {
            _trayManager?.Halt();
            _container?.Dispose();
        }
    }
}
