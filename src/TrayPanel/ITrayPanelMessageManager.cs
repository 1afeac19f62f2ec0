/*
 * Tray module holding a settable tray panel message, with an event raised when it changes; the two
 * enums below name the messages and their kinds.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public interface ITrayPanelMessageManager : ITrayModule
    {
        TrayPanelMessage TrayPanelMessage { get; set; }
        event EventHandler<TrayPanelMessage> TrayPanelMessageChanged;
    }

    /// <summary>
    /// Which message the panel can show, from monitor and calibration problems to firmware updates,
    /// connection state and a VR headset.
    /// </summary>
    public enum TrayPanelMessageId
    {
        InvalidMonitorSetup,
        NoCalibrationProfile,
        InvalidCalibration,
        NewUpdates,
        ConfirmScreenAdjustments,
        NoEyeTrackerConnected,
        EyeTrackerDisabled,
        Error,
        UpdatingFirmware,
        Loading,
        Configuring,
        NewFirmwareUpdateAvailable,
        NewFirmwareUpdateStarting,
        TrackedMonitorNotAvailableForBuiltInTracker,
        VRHeadsetConnected
    }

    /// <summary>
    /// How a message is presented: as waiting, as a warning or error, or as info.
    /// </summary>
    public enum TrayPanelMessageType
    {
        Waiting,
        WarningOrError,
        Info
    }
}
