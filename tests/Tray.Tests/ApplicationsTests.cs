// Job 17 (applications), JOBTESTS-A: the application manager from the program's container reports
// the engine from the engine stand-in's connection state and the interaction service from a process
// of its name that the test starts and stops (FakeProcess); the handler's starters cover every
// application the program's callers ask for.
namespace Tray.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Foundation.Applications;
    using Tobii.EyeX.Interaction.Tray.Applications;
    using Tobii.EyeX.Interaction.Tray.Bootstrap;
    using Tobii.Interaction.Client;
    using Xunit;

    [Collection(FakeProcess.Collection)]
    public class ApplicationManagerTests : IDisposable
    {
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        private readonly IApplicationManager _manager;

        public ApplicationManagerTests()
        {
            _manager = _container.Resolve<IApplicationManager>();
        }

        public void Dispose()
        {
            _manager.Halt();
            _container.Dispose();
        }

        [Fact]
        public void InteractionProcessStartedAndStopped_StateFollowsIt()
        {
            using (var interaction = new FakeProcess(FakeProcess.InteractionName))
            {
                _manager.Run();
                Assert.Equal(ApplicationState.Running, _manager.EyeXEngineState);
                Assert.Equal(ApplicationState.Running, _manager.EyeXInteractionState);

                interaction.Stop();
                Assert.True(SpinWait.SpinUntil(() => _manager.EyeXInteractionState == ApplicationState.NotRunning, 5000));
            }

            // Each panel open refreshes the state.
            using (new FakeProcess(FakeProcess.InteractionName))
            {
                _manager.Refresh();
                Assert.Equal(ApplicationState.Running, _manager.EyeXInteractionState);
            }
        }

        [Fact]
        public void InteractionMissingAtRun_FoundByTheStarterWhileItWaits()
        {
            _manager.Run();
            Assert.Equal(ApplicationState.Restarting, _manager.EyeXInteractionState);

            using (new FakeProcess(FakeProcess.InteractionName))
            {
                // The starter looks for the process for 5 s; found before then, it is Running at once.
                Assert.True(SpinWait.SpinUntil(() => _manager.EyeXInteractionState == ApplicationState.Running, 3000));
            }
        }

        [Fact]
        public void EngineNotConnected_NotRunningUntilItConnects()
        {
            var engine = _container.Resolve<EngineContext>();
            engine.SetConnectionState(ConnectionState.Disconnected);

            _manager.Run();
            // No engine service to wake here: the start fails.
            Assert.True(SpinWait.SpinUntil(() => _manager.EyeXEngineState == ApplicationState.NotRunning, 5000));

            engine.SetConnectionState(ConnectionState.Connected);
            Assert.Equal(ApplicationState.Running, _manager.EyeXEngineState);
            engine.SetConnectionState(ConnectionState.Disconnected);
            Assert.Equal(ApplicationState.NotRunning, _manager.EyeXEngineState);
        }
    }

    [Collection(FakeProcess.Collection)]
    public class ApplicationHandlerTests
    {
        [Fact]
        public async Task StopAll_KillsTheEngineUnlessStartedAsService()
        {
            var name = TobiiApplicationUtils.GetProcessNameForTobiiApplication(TobiiApplication.EngineCore);
            using (var container = TestProgram.CreateContainer())
            using (var engine = new FakeProcess(name))
            using (var service = new FakeProcess(name, "-start-as-service"))
            {
                await Task.WhenAll(container.Resolve<IApplicationHandler>().StopAllApplications());

                Assert.True(engine.HasExited);
                Assert.False(service.HasExited);
            }
        }

        [Fact]
        public async Task Starters_CoverEveryApplicationCallersStart()
        {
            using (var container = TestProgram.CreateContainer())
            {
                var handler = container.Resolve<IApplicationHandler>();
                // Panel: Settings; games and apps: Intro, ProductOverview; the manager: EngineCore.
                // Nothing is installed here, so those do not start; the engine is connected, so its
                // start succeeds at once. An application without a starter throws.
                Assert.False(await handler.TryStart(TobiiApplication.Settings));
                Assert.False(await handler.TryStart(TobiiApplication.Intro));
                Assert.False(await handler.TryStart(TobiiApplication.ProductOverview));
                Assert.True(await handler.TryStart(TobiiApplication.EngineCore));
            }
        }
    }

    internal static class TestProgram
    {
        /// <summary>
        /// The program's container in normal, simulator or integration-test mode. The mode is a
        /// static flag, so it is set and read under a lock and put back to normal.
        /// </summary>
        public static IWindsorContainer CreateContainer(bool simulator = false, bool integrationTests = false)
        {
            lock (typeof(TrayBootstrapper))
            {
                TrayBootstrapper.UseSimulator = simulator;
                TrayBootstrapper.EnableIntegrationTests = integrationTests;
                try
                {
                    return TrayBootstrapper.CreateContainer();
                }
                finally
                {
                    TrayBootstrapper.UseSimulator = false;
                    TrayBootstrapper.EnableIntegrationTests = false;
                }
            }
        }

        /// <summary>
        /// Mono's WinForms puts its own synchronization context on a thread that makes a control
        /// (the NotifyIcon, the menu); no message loop runs on a test's thread, so what is posted
        /// to it would never run: the test's context is put back.
        /// </summary>
        public static void KeepingSynchronizationContext(Action action)
        {
            var context = SynchronizationContext.Current;
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }

    /// <summary>
    /// A copy of /bin/sh under a process name of the suite, waiting on its input until the test
    /// stops it. Tests that use one share a collection, so they do not see each other's.
    /// </summary>
    internal sealed class FakeProcess : IDisposable
    {
        public const string Collection = "Suite processes";

        /// <summary>The name EyeXInteractionProcessMonitor looks for.</summary>
        public const string InteractionName = "Tobii.EyeX.Interaction";

        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly Process _process;

        public FakeProcess(string name, string arguments = "")
        {
            var exe = Path.Combine(_folder, name);
            File.Copy("/bin/sh", exe);
            _process = Process.Start(new ProcessStartInfo(exe, "-c \"read x\" " + arguments) { UseShellExecute = false, RedirectStandardInput = true });
        }

        public bool HasExited => _process.HasExited;

        public void Stop()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            _process.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
