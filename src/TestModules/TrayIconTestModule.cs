using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Integration.Framework;
using Tobii.EyeX.Interaction.Tray.TrayEdi;
using Tobii.EyeX.Interaction.Tray.TrayIcon;

namespace Tobii.EyeX.Interaction.Tray.TestModules
{
    /// <summary>
    /// Test hook for the tray icon: a click opens and closes its right-click menu, and the state is
    /// the eye pair of the eye-position icon (while tracking), else the icon's image, or its tooltip text.
    /// </summary>
    public class TrayIconTestModule : ITestModule
    {
        private readonly ITrayIcon _trayIcon;
        private readonly IEdiUpdater _ediUpdater;

        public TrayIconTestModule(ITrayIcon trayIcon, IEdiUpdater ediUpdater)
        {
            _trayIcon = trayIcon;
            _ediUpdater = ediUpdater;
        }

        public void ClickItem(string item)
        {
            this.LogInfo("IntegrationTests: ClickItem " + item);
            // Only the icon itself can be clicked.
            if (item != IntegrationIds.TrayIcon_Icon)
            {
                throw new IntegrationException(Result.ItemIdNotExisting);
            }

            // The menu is attached to the icon once the icon has been created.
            var trayContextMenu = _trayIcon.TrayContextMenu;
            if (trayContextMenu == null)
            {
                throw new IntegrationException(Result.NotPossibleInCurrentState);
            }

            // Closed again at once: an open menu blocks notifications.
            Execute.OnUIThreadAsync(async () => { trayContextMenu.SimulateOpen(); trayContextMenu.SimulateClose(); });
        }

        public string GetTestModuleState(string item)
        {
            this.LogInfo("IntegrationTests: GetTestModuleState of " + item);
            if (item == IntegrationIds.TrayIcon_Icon)
            {
                return _ediUpdater.TryGetEyePairFromImage(_trayIcon.Icon, out var hasRightEye, out var hasLeftEye)
                    ? "EyePair Right=" + hasRightEye + " Left=" + hasLeftEye
                    : _trayIcon.TrayIconImage.ToString();
            }

            if (item == IntegrationIds.TrayIcon_ToolTip)
            {
                return _trayIcon.Text;
            }

            throw new IntegrationException(Result.ItemIdNotExisting);
        }

        public string TestModuleId { get { return IntegrationIds.TestModuleId_TrayIcon; } }
        public void Dispose() { }
    }
}
