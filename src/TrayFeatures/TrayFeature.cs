/*
 * Features the tray can offer, from calibration profiles and control of eye tracking to display
 * setup, intro, extensions and settings; each has its own TrayFeatureState.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    public enum TrayFeature
    {
        CreateNewProfile,
        ChangeCalibrationProfile,
        ImproveCalibration,
        GuestCalibration,
        TestEyeTracking,
        EnableDisableEyeTracker,
        GazeTrace,
        SetupDisplay,
        Intro,
        GamesAndApps,
        Extensions,
        Settings,
        GazeEdi,
        PresenceEdi,
        ProductOverview
    }
}
