// Part of the eye-tracking engine stand-in: the engine state paths that the platform's state
// observers and the context's profile calls share.
namespace Tobii.Interaction
{
    internal static class StatePaths
    {
        public const string EyeTrackingEnabled = "eyeTracking.enabled";
        public const string CurrentProfileName = "eyeTracking.profiles.current";
        public const string Profiles = "eyeTracking.profiles";
        public const string DeviceStatus = "eyeTracking.deviceStatus";
        public const string ConfigurationStatus = "eyeTracking.configurationStatus";
        public const string IntegrationType = "eyeTracking.info.integrationType";
        public const string InfoGeneration = "eyeTracking.info.generation";
        public const string GazeTrackingCapabilityEnabled = "eyeTracking.capabilities.gazeTracking.enabled";
        public const string StartFirmwareUpdate = "firmwareUpdate.start";
        public const string GuestCalibrationBinding = "eyeTracking.guestCalibration.binding";
    }
}
