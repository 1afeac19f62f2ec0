/*
 * Wraps the tray panel view model as a tray module and exposes it through the tray panel
 * interface. Show and Hide return the view model's window tasks unchanged. The view model's opened
 * and closed events are re-raised with this panel as sender. Run starts the message manager before
 * the view model. Halt stops the message manager first, then halts and disposes the view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanel : ITrayPanel, ITrayModule
    {
        private readonly TrayPanelViewModel _trayPanelViewModel;
        private readonly ITrayPanelMessageManager _trayPanelMessageManager;

        public event EventHandler OnClosed;
        public event EventHandler OnOpened;


        public TrayPanel(TrayPanelViewModel trayPanelViewModel, ITrayPanelMessageManager trayPanelMessageManager)
        {
            _trayPanelViewModel = trayPanelViewModel;
            _trayPanelMessageManager = trayPanelMessageManager;

            // Subscribers receive this panel as sender, not the view model, while the original
            // event args pass through untouched.
            _trayPanelViewModel.OnClosed += (sender, args) =>
            {
                OnClosed?.Invoke(this, args);
            };
            _trayPanelViewModel.OnOpened += (sender, args) =>
            {
                OnOpened?.Invoke(this, args);
            };
        }

        public Task Show()
        {
            return _trayPanelViewModel.ShowWindow();
        }

        public Task Hide()
        {
            return _trayPanelViewModel.HideWindow();
        }

        public void Run()
        {
            this.LogInfo("TrayPanel Run");
            _trayPanelMessageManager.Run();
            _trayPanelViewModel.Run();
        }

        public void Halt()
        {
            _trayPanelMessageManager.Halt();
            // A view model that already reports itself disposed is neither halted nor disposed
            // again, so a repeated Halt only stops the message manager.
            if (_trayPanelViewModel.IsDisposed)
            {
                return;
            }
            _trayPanelViewModel.Halt();
            _trayPanelViewModel.Dispose();
        }
    }
}
