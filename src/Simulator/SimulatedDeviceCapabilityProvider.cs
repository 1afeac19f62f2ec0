/*
 * Lets the simulator set the current and highest-ever device capability by hand; each property
 * stores its value in its own field and raises its own event only when the assigned value differs
 * from the stored one.
 */
using System;
using Tobii.EyeX.Interaction.Core.Capabilities;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedDeviceCapabilityProvider : IDeviceCapabilityProvider
    {
        private DeviceCapability _currentDeviceCapability;
        private DeviceCapability _highestEverConnectedDeviceCapability;

        public event EventHandler CurrentCapabilityChanged;
        public event EventHandler HighestEverCapabilityChanged;

        public DeviceCapability CurrentDeviceCapability
        {
            get
            {
                return _currentDeviceCapability;
            }
            set
            {
                // Assigning the same value again does nothing, so listeners are not told twice
                // about one capability.
                if (_currentDeviceCapability == value)
                {
                    return;
                }

                _currentDeviceCapability = value;
                // The event passes null instead of EventArgs, so handlers must not read the
                // argument.
                this.CurrentCapabilityChanged?.Invoke(this, null);
            }
        }

        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get
            {
                return _highestEverConnectedDeviceCapability;
            }
            set
            {
                if (_highestEverConnectedDeviceCapability == value)
                {
                    return;
                }

                _highestEverConnectedDeviceCapability = value;
                this.HighestEverCapabilityChanged?.Invoke(this, null);
            }
        }
    }
}
