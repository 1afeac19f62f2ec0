/*
 * Marker type whose attribute requires that a device with presence capability has ever been
 * connected.
 */
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    [HighestEverConnectedDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Presence)]
    public class HighestEverDevicePresenceCapability
    {
    }
}
