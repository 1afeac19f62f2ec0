// Stand-in for the interaction platform's older device capability provider
// (Tobii.EyeX.Interaction.Core.Capabilities): the connected device's current and highest-ever
// capability, followed from the same engine states as Foundation.Device's provider. None until the
// engine sets them.
namespace Tobii.EyeX.Interaction.Core.Capabilities
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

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

    public class DeviceCapabilityProvider : IDeviceCapabilityProvider, IDisposable
    {
        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability> _current;
        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability> _highestEver;

        public DeviceCapabilityProvider(IContext context)
        {
            _current = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability>(context, "eyeTracking.capabilities.current");
            _highestEver = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability>(context, "eyeTracking.capabilities.highestEver");
            _current.Changed += OnCurrentChanged;
            _highestEver.Changed += OnHighestEverChanged;
        }

        public DeviceCapability CurrentDeviceCapability
        {
            get { return _current.GetValueOrDefault(DeviceCapability.None); }
        }

        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get { return _highestEver.GetValueOrDefault(DeviceCapability.None); }
        }

        public event EventHandler CurrentCapabilityChanged;

        public event EventHandler HighestEverCapabilityChanged;

        public void Dispose()
        {
            _current.Dispose();
            _highestEver.Dispose();
        }

        private void OnCurrentChanged(object sender, EngineStateValue<DeviceCapability> e)
        {
            CurrentCapabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnHighestEverChanged(object sender, EngineStateValue<DeviceCapability> e)
        {
            HighestEverCapabilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
