// The tests share the program's static start flags, named events and registry: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("Tray.Tests.RunningTrayManagerLast", "Tray.Tests")]

namespace Tray.Tests
{
    using System.Collections.Generic;
    using System.Linq;
    using Castle.MicroKernel;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Castle.Windsor.Diagnostics;
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Tray;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.EyeX.Interaction.Tray.TrayIcon;
    using Tobii.EyeX.Interaction.Tray.TrayMenu;
    using Xunit;
    using Xunit.Abstractions;
    using Xunit.Sdk;

    /// <summary>Job 1: the container TrayBootstrapper builds, in each start mode, and TrayManager's start and halt.</summary>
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
    }

    [Collection(RunningTrayManagerLast.Collection)]
    public class TrayManagerStartTests
    {
        [Fact]
        public void TrayManagerRun_OpensThePanelAndFillsTheMenu_HaltEmptiesIt()
        {
            using (var registry = new RegistryValues())
            using (var container = TestProgram.CreateContainer())
            {
                // Set-up has run and the licence is accepted, so the first open is the panel, not the
                // wizard. The icon waits for a Windows taskbar, so it is not awaited here.
                registry.Set(Registry.LocalMachine, RegistryValues.EyeX, "HasRunOOBFlow", "True");
                registry.Set(Registry.LocalMachine, @"SOFTWARE\Tobii\License", "InstalledEulaVersion", "1.0");
                registry.Set(Registry.LocalMachine, @"SOFTWARE\Tobii\License", "AcknowledgedEulaVersion", "1.0");
                // Drawing icons needs WPF resources: TrayIconTests' recorder takes the repository's place.
                container.Register(Component.For<ITrayIconRepository, ISpinnerIconUpdater>().Instance(new TrayIconTests.IconRecorder()));
                TrayManager manager = null;
                TestProgram.KeepingSynchronizationContext(() => manager = container.Resolve<TrayManager>());
                var panelOpened = 0;
                manager.DisplayRootView += (s, e) => panelOpened++;
                var menu = container.Resolve<ITrayContextMenu>();

                TestProgram.KeepingSynchronizationContext(manager.Run);

                Assert.Equal(1, panelOpened);
                menu.SimulateOpen();
                Assert.True(menu.IsMenuItemAvailable(TrayMenuBuilder.QuitId));
                menu.SimulateClose();

                manager.Halt();
                menu.SimulateOpen();
                Assert.False(menu.IsMenuItemAvailable(TrayMenuBuilder.QuitId));
            }
        }
    }

    /// <summary>
    /// A TrayManager that ran keeps waiting for the open-tray event for the rest of the process (as
    /// the tray does for its lifetime) and would take that signal from later tests: it runs last.
    /// </summary>
    public class RunningTrayManagerLast : ITestCollectionOrderer
    {
        public const string Collection = "Running TrayManager";

        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return new DefaultTestCollectionOrderer().OrderTestCollections(testCollections).OrderBy(c => c.DisplayName == Collection);
        }
    }
}
