/*
 * Marker type whose attribute requires that a gaze-capable device has ever been connected.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    [HighestEverConnectedDeviceCapabilityConstraint(DeviceCapability=DeviceCapability.Gaze)]
    public class HighestEverDeviceGazeCapability
    {
    }
}
