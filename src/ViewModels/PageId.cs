/*
 * Pages of a flow, from welcome and eye tracker connection through initialization, errors,
 * firmware update, tracked monitor and EULA.
 */
namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public enum PageId
    {
        WelcomePage,
        ConnectEyeTrackerPage,
        ConnnectedEyeTrackerPage,
        InitializingPage,
        ErrorPage,
        UpgradingFirmwarePage,
        FirmwareUpdateSuccessfulPage,
        EyexLitePage,
        EnableTrackedMonitorPage,
        EulaPage
    }
}
