// The tests share the program's static start flags, named events and registry: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tray.Tests
{
    using System.Linq;
    using Castle.MicroKernel;
    using Castle.Windsor;
    using Castle.Windsor.Diagnostics;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Applications;
    using Tobii.EyeX.Interaction.Tray.BlackBars;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
    using Tobii.EyeX.Interaction.Tray.Oob;
    using Tobii.EyeX.Interaction.Tray.TrayFeatures;
    using Tobii.EyeX.Interaction.Tray.TrayMenu;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.TrayPanel;
    using Tobii.EyeX.Interaction.Tray.Updates;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Xunit;

    /// <summary>Job 1: the container TrayBootstrapper builds, in each start mode, and the modules TrayManager runs.</summary>
    public class StartTests
    {
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void EveryRegisteredComponentResolvesInEachMode(bool useSimulator, bool enableIntegrationTests)
        {
            TrayBootstrapper.UseSimulator = useSimulator;
            TrayBootstrapper.EnableIntegrationTests = enableIntegrationTests;
            try
            {
                using (var container = TrayBootstrapper.CreateContainer())
                {
                    var host = (IDiagnosticsHost)container.Kernel.GetSubSystem(SubSystemConstants.DiagnosticsKey);
                    // Screens made with their data by a caller (only text parameters) are no services to resolve.
                    var misconfigured = host.GetDiagnostic<IPotentiallyMisconfiguredComponentsDiagnostic>().Inspect()
                        .Where(h => h.ComponentModel.Constructors.Any(c => c.Dependencies.Any(d => d.TargetItemType != typeof(string))));
                    Assert.Empty(misconfigured.Select(h => h.ComponentModel.Name));
                    Assert.NotNull(container.Kernel.GetHandler(typeof(TrayManager)));
                }
            }
            finally
            {
                TrayBootstrapper.UseSimulator = false;
                TrayBootstrapper.EnableIntegrationTests = false;
            }
        }

        [Fact]
        public void TrayManagersModulesRunAndHalt()
        {
            using (var container = TrayBootstrapper.CreateContainer())
            {
                var modules = new ITrayModule[]
                {
                    container.Resolve<IApplicationManager>(),
                    container.Resolve<ITrayFeatureAvailabilityManager>(),
                    container.Resolve<ITrayStateProvider>(),
                    container.Resolve<IOobManager>(),
                    container.Resolve<TrayMenuBuilder>(),
                    container.Resolve<ITrayNotificationManager>(),
                    container.Resolve<IBlackBarsSelectionManager>(),
                    container.Resolve<IVoucherManager>(),
                    container.Resolve<ITrayPanelMessageBoardManager>(),
                    container.Resolve<ISignalNotificationsManager>(),
                    container.Resolve<IUpdateNotifier>(),
                };
                foreach (var module in modules)
                {
                    module.Run();
                }
                container.Resolve<INonCriticalNotificationScheduler>().Start();
                container.Resolve<IPreSetupNotificationsManager>().TryActivate();
                foreach (var module in modules.Reverse())
                {
                    module.Halt();
                }
            }
        }
    }
}
