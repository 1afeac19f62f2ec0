/*
 * Marker type whose attribute ties availability to the current device having gaze capability.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    [DeviceCapabilityConstraint(DeviceCapability= DeviceCapability.Gaze)]
    public class CurrentDeviceGazeCapability
    {
    }
}
