/*
 * Simulates the eye tracker serial number state. SetSerialNumber stores a string and raises
 * Changed, and CurrentValue wraps the stored string in a new EngineStateValue on each read.
 */
using System;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedETSerialNumberObserver : IETSerialNumberStateObserver
    {
        private string _serialNumber;

        public void Dispose()
        {
        }

        public void WhenChanged(Action<EngineStateValue<string>> callback)
        {
            // Calls the callback once, immediately, and does not keep it, so later SetSerialNumber
            // calls reach only Changed subscribers.
            callback(CurrentValue);
        }

        public void SetSerialNumber(string serialNumber)
        {
            _serialNumber = serialNumber;

            Changed?.Invoke(this, CurrentValue);
        }

        public EngineStateValue<string> CurrentValue
        {
            get { return new EngineStateValue<string>(_serialNumber); }
        }

        public event EventHandler<EngineStateValue<string>> Changed;
    }
}
