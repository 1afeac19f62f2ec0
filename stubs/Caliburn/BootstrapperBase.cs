// Stand-in for Caliburn.Micro's BootstrapperBase (platform part; not served, only
// Caliburn.Micro.Core is). Only what TrayBootstrapper uses: Initialize, the overridable container
// hooks, start-up, DisplayRootViewFor. WPF types stay inside method bodies, so a
// bootstrapper can be built where PresentationFramework cannot load (Mono).
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows;

    public abstract class BootstrapperBase
    {
        private bool _isInitialized;

        /// <summary>
        /// With a WPF Application: hooks its Startup to OnStartup and makes Execute run work on its
        /// Dispatcher. Then points IoC at GetInstance and GetAllInstances, and calls Configure. Runs
        /// once.
        /// </summary>
        protected void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;

            if (WpfApplicationExists())
            {
                HookApplication();
            }

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;

            Configure();
        }

        protected virtual void Configure()
        {
        }

        /// <summary>
        /// The instance of a service; key is null when asked by type only.
        /// </summary>
        protected abstract object GetInstance(Type service, string key);

        protected abstract IEnumerable<object> GetAllInstances(Type service);

        /// <summary>
        /// Application.Startup; e is the StartupEventArgs.
        /// </summary>
        protected virtual void OnStartup(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the view model of the given type (from IoC) in a window, through IWindowManager.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>()
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(typeof(TViewModel), null));
        }

        private static bool WpfApplicationExists()
        {
            try
            {
                return CurrentApplicationExists();
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is TypeLoadException)
            {
                // PresentationFramework cannot be loaded here, so there is no WPF Application.
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CurrentApplicationExists()
        {
            return Application.Current != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HookApplication()
        {
            var application = Application.Current;
            PlatformProvider.Current = new DispatcherPlatformProvider(application.Dispatcher);
            application.Startup += OnStartup;
        }
    }
}
