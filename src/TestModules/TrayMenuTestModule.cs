using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Integration.Framework;
using Tobii.EyeX.Interaction.Tray.TrayMenu;
using System.Linq;

namespace Tobii.EyeX.Interaction.Tray.TestModules
{
    /// <summary>
    /// Test hook for the tray's right-click menu. Items are addressed by the menu builder's item
    /// names.
    /// </summary>
    public class TrayMenuTestModule : ITestModule
    {
        private static readonly string[] MenuItems = { TrayMenuBuilder.OpenTrayId, TrayMenuBuilder.QuitId };

        private readonly ITrayContextMenu _trayContextMenu;

        public TrayMenuTestModule(ITrayContextMenu trayContextMenu)
        {
            _trayContextMenu = trayContextMenu;
        }

        public void ClickItem(string item)
        {
            this.LogInfo("IntegrationTests: ClickItem " + item);
            var state = GetTestModuleState(item);
            if (state == IntegrationIds.ButtonState_NotAvailable)
            {
                throw new IntegrationException(Result.ItemNotFound);
            }

            if (state == IntegrationIds.ButtonState_Disabled)
            {
                throw new IntegrationException(Result.TestFailed);
            }

            // The click is queued to the UI thread, as in the panel test module.
            Execute.OnUIThreadAsync(async () => _trayContextMenu.ClickOnMenuItem(item));
        }

        public string GetTestModuleState(string item)
        {
            this.LogInfo("IntegrationTests: GetTestModuleState of " + item);
            if (!MenuItems.Contains(item))
            {
                throw new IntegrationException(Result.ItemIdNotExisting);
            }

            var available = false;
            var enabled = false;
            // The menu is filled on every opening, so it is opened first, as a right click does,
            // and closed after reading, since an open menu blocks notifications.
            Execute.OnUIThread(() =>
            {
                _trayContextMenu.SimulateOpen();
                available = _trayContextMenu.IsMenuItemAvailable(item);
                enabled = _trayContextMenu.IsMenuItemEnabled(item);
                _trayContextMenu.SimulateClose();
            });

            if (!available)
            {
                return IntegrationIds.ButtonState_NotAvailable;
            }

            return enabled ? IntegrationIds.ButtonState_Enabled : IntegrationIds.ButtonState_Disabled;
        }

        public string TestModuleId { get { return IntegrationIds.TestModuleId_TrayMenu; } }
        public void Dispose() { }
    }
}
