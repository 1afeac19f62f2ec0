/*
 * States the tray can be in, from tracking and its paused or disabled forms to setup, calibration,
 * firmware and error conditions; Tracking is the zero default.
 */
namespace Tobii.EyeX.Interaction.Tray
{
    public enum TrayState
    {
        Tracking,
        TrackingPaused,
        TrackingDisabled,
        Disconnected,
        Initializing,
        InvalidMonitorSetup,
        NoCalibrationProfile,
        InvalidCalibration,
        TrackedMonitorNotAvailableForBuiltInTracker,
        Configuring,
        Error,
        Strobe,
        FirmwareUpdateInProgress,
        NoDisplaySetupAndNoCalibrationProfile
    }
}
