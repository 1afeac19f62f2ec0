using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    /// <summary>
    /// Marker type that carries a gaze requirement on what the connected device can offer, even
    /// when that capability is not in use now.
    /// </summary>
    [AvailableDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
    public class AvailableDeviceGazeCapability
    {
    }
}
