// Stand-in for the interaction platform's device information (Tobii.EyeX.Interaction.Foundation.Device):
// the connected device's type and capabilities, followed from engine states on the engine context.
// Until the engine sets them, the type is Unknown and the capabilities are None.
namespace Tobii.EyeX.Interaction.Foundation.Device
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public enum TrackingDeviceType
    {
        Unknown,
        EyeTracker,
        Et4C,
        Lite,
        Mouse,
        Controller,
        IntegratedVRHeadset,
        PCEyeDisplay,
        PCHeyeVRHeadset,
        EyeXMini,
        SeeBox
    }

    public interface ITrackingDeviceTypeProvider
    {
        TrackingDeviceType DeviceType { get; }

        event EventHandler<TrackingDeviceType> DeviceTypeChanged;
    }

    public interface ITrackingDeviceCapabilityProvider
    {
        DeviceCapability AvailableDeviceCapability { get; }

        DeviceCapability CurrentDeviceCapability { get; }

        DeviceCapability HighestEverConnectedDeviceCapability { get; }

        event EventHandler AvailableCapabilityChanged;

        event EventHandler CurrentCapabilityChanged;

        event EventHandler HighestEverCapabilityChanged;
    }

    /// <summary>
    /// The device type from the engine state "eyeTracking.info.deviceType".
    /// </summary>
    public class TrackingDeviceTypeProvider : ITrackingDeviceTypeProvider, IDisposable
    {
        internal const string DeviceTypeStatePath = "eyeTracking.info.deviceType";

        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<TrackingDeviceType> _observer;

        public TrackingDeviceTypeProvider(IContext context)
        {
            _observer = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<TrackingDeviceType>(context, DeviceTypeStatePath);
            _observer.Changed += OnChanged;
        }

        public TrackingDeviceType DeviceType
        {
            get { return _observer.GetValueOrDefault(TrackingDeviceType.Unknown); }
        }

        public event EventHandler<TrackingDeviceType> DeviceTypeChanged;

        public void Dispose()
        {
            _observer.Changed -= OnChanged;
            _observer.Dispose();
        }

        private void OnChanged(object sender, EngineStateValue<TrackingDeviceType> value)
        {
            DeviceTypeChanged?.Invoke(this, value.GetValueOrDefault(TrackingDeviceType.Unknown));
        }
    }

    /// <summary>
    /// The device capabilities from the engine states "eyeTracking.capabilities.available",
    /// ".current" and ".highestEver".
    /// </summary>
    public class TrackingDeviceCapabilityProvider : ITrackingDeviceCapabilityProvider, IDisposable
    {
        internal const string AvailableStatePath = "eyeTracking.capabilities.available";
        internal const string CurrentStatePath = "eyeTracking.capabilities.current";
        internal const string HighestEverStatePath = "eyeTracking.capabilities.highestEver";

        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability> _available;
        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability> _current;
        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability> _highestEver;

        public TrackingDeviceCapabilityProvider(IContext context)
        {
            _available = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability>(context, AvailableStatePath);
            _current = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability>(context, CurrentStatePath);
            _highestEver = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<DeviceCapability>(context, HighestEverStatePath);
            _available.Changed += OnAvailableChanged;
            _current.Changed += OnCurrentChanged;
            _highestEver.Changed += OnHighestEverChanged;
        }

        public DeviceCapability AvailableDeviceCapability
        {
            get { return _available.GetValueOrDefault(DeviceCapability.None); }
        }

        public DeviceCapability CurrentDeviceCapability
        {
            get { return _current.GetValueOrDefault(DeviceCapability.None); }
        }

        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get { return _highestEver.GetValueOrDefault(DeviceCapability.None); }
        }

        public event EventHandler AvailableCapabilityChanged;

        public event EventHandler CurrentCapabilityChanged;

        public event EventHandler HighestEverCapabilityChanged;

        public void Dispose()
        {
            _available.Dispose();
            _current.Dispose();
            _highestEver.Dispose();
        }

        private void OnAvailableChanged(object sender, EngineStateValue<DeviceCapability> e)
        {
            AvailableCapabilityChanged?.Invoke(this, EventArgs.Empty);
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
