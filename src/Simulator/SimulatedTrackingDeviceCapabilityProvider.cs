/*
 * Simulated tracking device capabilities made of three independent settable values: available,
 * current and highest ever connected. Each setter compares with ==, and only on a change does it
 * store the value and raise its own event with null arguments. No setter updates another, so the
 * highest ever value never follows the current one on its own.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.States.Concrete;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedTrackingDeviceCapabilityProvider : ITrackingDeviceCapabilityProvider
    {
        public event EventHandler AvailableCapabilityChanged;
        public event EventHandler CurrentCapabilityChanged;
        public event EventHandler HighestEverCapabilityChanged;

        /// <summary>
        /// Holds default(DeviceCapability) until it is first set.
        /// </summary>
        private DeviceCapability _availableDeviceCapability;
        public DeviceCapability AvailableDeviceCapability
        {
            get { return _availableDeviceCapability; }
            set
            {
                if (_availableDeviceCapability == value)
                    return;

                _availableDeviceCapability = value;

                // Handlers receive null arguments, not EventArgs.Empty.
                AvailableCapabilityChanged?.Invoke(this, null);
            }
        }

        private DeviceCapability _currentDeviceCapability;
        public DeviceCapability CurrentDeviceCapability
        {
            get { return _currentDeviceCapability; }
            set
            {
                if (_currentDeviceCapability == value)
                    return;

                _currentDeviceCapability = value;

                CurrentCapabilityChanged?.Invoke(this, null);
            }
        }

        private DeviceCapability _highestEverConnectedDeviceCapability;
        /// <summary>
        /// Kept apart from CurrentDeviceCapability, so lowering the current capability leaves this
        /// value as it was.
        /// </summary>
        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get { return _highestEverConnectedDeviceCapability; }
            set
            {
                if (_highestEverConnectedDeviceCapability == value)
                    return;

                _highestEverConnectedDeviceCapability = value;

                HighestEverCapabilityChanged?.Invoke(this, null);
            }
        }
    }
}
