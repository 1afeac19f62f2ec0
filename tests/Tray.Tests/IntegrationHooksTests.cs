// Job 20 (integration-test hooks): the program's container with --enableIntegrationTests, the
// command messenger started with the test modules as TrayBootstrapper starts it, and an outside
// test runner's commands sent over its listener on 127.0.0.1. The menu module opens the program's
// TrayContextMenu (WinForms, under xvfb-run), filled by the TrayMenuBuilder, reads it and closes it
// again; its Open item raises the builder's Open, which TrayManager.Run subscribes to its panel-open
// handler (WPF).
namespace Tray.Tests
{
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Tobii.EyeX.Integration.Framework;
    using Tobii.EyeX.Integration.Framework.TestModule;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.TrayMenu;
    using Xunit;

    public class IntegrationHooksTests
    {
        [Fact]
        public void CommandsOverTheListener_ReachTheMenuModule()
        {
            using (var container = TestProgram.CreateContainer(integrationTests: true))
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = container.Resolve<IUserSettings>().Tray.IntegrationTestPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                ITrayContextMenu menu = null;
                TestProgram.KeepingSynchronizationContext(() => menu = container.Resolve<ITrayContextMenu>());
                var closings = 0;
                menu.ContextMenuClosed += (s, e) => closings++;
                var builder = container.Resolve<TrayMenuBuilder>();
                builder.Run();
                var opened = false;
                builder.Open += (s, e) => opened = true;
                var messenger = container.Resolve<ICommandMessenger>();
                messenger.Start(container.ResolveAll<ITestModule>());
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                    {
                        string Send(string command)
                        {
                            writer.WriteLine(command);
                            return reader.ReadLine();
                        }

                        Assert.Equal(IntegrationIds.ButtonState_Enabled, Send("TestModuleId_TrayMenu state " + TrayMenuBuilder.OpenTrayId));
                        Assert.Equal("ok", Send("TestModuleId_TrayMenu click " + TrayMenuBuilder.OpenTrayId));
                        Assert.Equal(nameof(Result.ItemIdNotExisting), Send("TestModuleId_TrayMenu state NoSuchItem"));
                    }
                    Assert.True(SpinWait.SpinUntil(() => opened, 2000));
                    // Each reading closes the menu again, which lifts its notification block.
                    Assert.Equal(2, closings);
                }
                finally
                {
                    messenger.Stop();
                    builder.Halt();
                }
            }
        }
    }
}
