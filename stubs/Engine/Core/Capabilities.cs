// Stand-in for the interaction platform's older device capability provider
// (Tobii.EyeX.Interaction.Core.Capabilities): the capability values and the provider interface that
// the tray's simulator implements. Nothing in the tray takes the interface, so no implementation is
// registered here.
namespace Tobii.EyeX.Interaction.Core.Capabilities
{
    using System;

    public enum DeviceCapability
    {
        None,
        Presence,
        Gaze,
        FullStream
    }

    public interface IDeviceCapabilityProvider
    {
        DeviceCapability CurrentDeviceCapability { get; }

        DeviceCapability HighestEverConnectedDeviceCapability { get; }

        event EventHandler CurrentCapabilityChanged;

        event EventHandler HighestEverCapabilityChanged;
    }
}
