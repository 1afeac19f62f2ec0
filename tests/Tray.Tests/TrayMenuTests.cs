// Job 4 (right-click menu): the program's TrayContextMenu (a WinForms ContextMenuStrip, under
// xvfb-run) opened as a right click opens it, filled by the TrayMenuBuilder from the program's
// container. Its Open and Quit items raise the builder's Open and Quit, which TrayManager.Run
// subscribes to its panel-open and quit handlers (those need WPF: busy cursor, Shutdown).
namespace Tray.Tests
{
    using System;
    using Castle.Windsor;
    using Tobii.EyeX.Interaction.Tray.TrayMenu;
    using Xunit;

    public class TrayMenuTests : IDisposable
    {
        private readonly IWindsorContainer _container = TestProgram.CreateContainer();
        private ITrayContextMenu _menu;
        private readonly TrayMenuBuilder _builder;

        public TrayMenuTests()
        {
            TestProgram.KeepingSynchronizationContext(() => _menu = _container.Resolve<ITrayContextMenu>());
            _builder = _container.Resolve<TrayMenuBuilder>();
            _builder.Run();
        }

        public void Dispose()
        {
            _builder.Halt();
            _container.Dispose();
        }

        [Fact]
        public void OpenAndQuitItems_RaiseOpenAndQuit()
        {
            var raised = "";
            _builder.Open += (s, e) => raised += "Open ";
            _builder.Quit += (s, e) => raised += "Quit ";

            _menu.SimulateOpen();
            _menu.ClickOnMenuItem(TrayMenuBuilder.OpenTrayId);
            _menu.ClickOnMenuItem(TrayMenuBuilder.QuitId);

            Assert.Equal("Open Quit ", raised);
        }

        [Fact]
        public void EachOpening_FillsTheItemsOnce_OnlyWhileTheBuilderRuns()
        {
            _menu.SimulateOpen();
            _menu.SimulateOpen();
            Assert.Equal(2, ((System.Windows.Forms.ContextMenuStrip)_menu).Items.Count);

            _builder.Halt();
            _menu.SimulateOpen();
            Assert.False(_menu.IsMenuItemAvailable(TrayMenuBuilder.OpenTrayId));
        }
    }
}
