/*
 * Simulated device options source holding two toggleable capability flags. Each setter stores the
 * new value and raises DeviceOptionsChanged with null arguments, but only when the flag actually
 * changes.
 */
using System;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedGetDeviceOptionsStrategy : IGetDeviceOptionsStrategy
    {
        public event EventHandler DeviceOptionsChanged;

        /// <summary>
        /// Both flags start false, so a new instance reports neither capability.
        /// </summary>
        private bool _supportsWakeOnGaze = false;
        public bool SupportsWakeOnGaze
        {
            get { return _supportsWakeOnGaze; }
            set
            {
                if (_supportsWakeOnGaze == value)
                    return;

                _supportsWakeOnGaze = value;

                // Listeners receive null instead of EventArgs.Empty.
                DeviceOptionsChanged?.Invoke(this, null);
            }
        }

        private bool _supportsPowerSave = false;
        public bool SupportsPowerSave
        {
            get { return _supportsPowerSave; }
            set
            {
                if (_supportsPowerSave == value)
                    return;

                _supportsPowerSave = value;

                DeviceOptionsChanged?.Invoke(this, null);
            }

        }

        public void Start()
        {
        }

        public DeviceOptions GetDeviceOptions()
        {
            // Always throws NotSupportedException, so this simulation exposes options only through
            // the two flag properties.
            throw new NotSupportedException();
        }
    }
}
