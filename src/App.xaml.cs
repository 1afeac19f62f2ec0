/*
 * Starts the tray as a single instance. The first process reads its command-line flags into static
 * TrayBootstrapper settings, then builds and runs the WPF application. A later process forwards
 * its protocol-URL arguments to the running instance, or asks it to open its tray, and then exits.
 * On exit, the bootstrapper held in the application resources is disposed.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Common.Application;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Tray.Bootstrap;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.Common.Logging;
using Application = System.Windows.Application;

namespace Tobii.EyeX.Interaction.Tray {
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private const string ApplicationGuid = "84202336-F620-4057-86D3-A743B401936E";

        private static SingleInstanceApplicationMutex _singleInstanceMutex;

        [STAThread]
        public static void Main() {
            // The using block ends only when Run returns, so the mutex is held for the whole
            // application lifetime, and any process started meanwhile sees IsFirstInstance as
            // false.
            using (_singleInstanceMutex = new SingleInstanceApplicationMutex(ApplicationGuid, false)) {
                if (!_singleInstanceMutex.IsFirstInstance) {
                    CheckArguments();
                    return;
                }

                // Runs before the App is created and before InitializeComponent, so the static
                // TrayBootstrapper flags are already set when the XAML resources load.
                ProcessArguments();

                var app = new App();              
                AppHelper.MakeAppClosableByInstallers(app);
                AppHelper.DisableWindowsErrorMessages();

                app.InitializeComponent();
                app.Run();
            }
        }

        /// <summary>
        /// Matching is case-insensitive and unmatched arguments are ignored; if several protocol
        /// URLs are passed, the last one ends up in ProtocolActivationArgs.
        /// </summary>
        private static void ProcessArguments() {
            foreach (var arg in Environment.GetCommandLineArgs()) {
                if (string.Equals(arg, "--useSimulator", StringComparison.OrdinalIgnoreCase)) {
                    TrayBootstrapper.UseSimulator = true;
                } else if (string.Equals(arg, "--enableIntegrationTests", StringComparison.OrdinalIgnoreCase)) {
                    TrayBootstrapper.EnableIntegrationTests = true;
                }
                else if (arg.IsProtocolUrl()) {
                    TrayBootstrapper.ProtocolActivation = true;
                    TrayBootstrapper.ProtocolActivationArgs = arg;
                }
            }
        }

        /// <summary>
        /// Runs in a secondary instance: each protocol URL is stored and the running instance is
        /// told to read it; with none found, the running instance is asked to open its tray
        /// instead.
        /// </summary>
        private static void CheckArguments() {
            var foundArguments = false;
            foreach (var arg in Environment.GetCommandLineArgs()) {
                if (arg.IsProtocolUrl()) {
                    ToastNotificationsStorage.SetLastActivatedNotificationArgs(arg);
                    PassToastArgumentsEventHandler.NotifyToReadStoredToastActivation();

                    foundArguments = true;
                }
            }

            if (!foundArguments) {
                OpenTrayEventHandler.OpenTray();
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            // The as-cast plus null-conditional means a missing or differently typed
            // "Bootstrapper" resource is skipped rather than throwing during exit.
            var bootstrapper = Resources["Bootstrapper"] as TrayBootstrapper;
            bootstrapper?.Dispose();

            this.LogInfo("Application exited with code: " + e.ApplicationExitCode);
            base.OnExit(e);
        }
    }
}
