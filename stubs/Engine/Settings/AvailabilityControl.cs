// Stand-in for the interaction platform's availability control
// (Tobii.EyeX.Interaction.Settings.AvailabilityControl and .ConstraintAttributes): marker types
// carry constraint attributes (a device capability, a device type), and the availability
// controller answers, for such a type, the constraint level that the device's current capabilities
// and type give: Unconstrained when every constraint is met, Blocked otherwise, null for a type with
// no constraint. Subscribers are called when a level changes.
namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.Device;

    /// <summary>
    /// What a device can do, from least to most: presence only, gaze, the full data stream.
    /// </summary>
    public enum DeviceCapability
    {
        None,
        Presence,
        Gaze,
        FullStream
    }

    /// <summary>
    /// A constraint on a marker type, met or not by the device's state.
    /// </summary>
    public abstract class ConstraintAttribute : Attribute
    {
        internal abstract bool IsMet(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType);

        internal static bool HasCapability(DeviceCapability have, DeviceCapability need)
        {
            return have >= need;
        }
    }

    /// <summary>The connected device has the capability now.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DeviceCapabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        internal override bool IsMet(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType)
        {
            return capabilities != null && HasCapability(capabilities.CurrentDeviceCapability, DeviceCapability);
        }
    }

    /// <summary>The connected device can offer the capability (it may be off now).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AvailableDeviceCapabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        internal override bool IsMet(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType)
        {
            return capabilities != null && HasCapability(capabilities.AvailableDeviceCapability, DeviceCapability);
        }
    }

    /// <summary>Some device ever connected had the capability.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class HighestEverConnectedDeviceCapabilityConstraintAttribute : ConstraintAttribute
    {
        public DeviceCapability DeviceCapability { get; set; }

        internal override bool IsMet(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType)
        {
            return capabilities != null && HasCapability(capabilities.HighestEverConnectedDeviceCapability, DeviceCapability);
        }
    }

    /// <summary>The connected device is of the type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DeviceTypeConstraintAttribute : ConstraintAttribute
    {
        public TrackingDeviceType DeviceType { get; set; }

        internal override bool IsMet(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType)
        {
            return deviceType != null && deviceType.DeviceType == DeviceType;
        }
    }
}

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

    public enum ConstraintLevel
    {
        Blocked,
        Enabled,
        Unconstrained
    }

    public class ConstraintChangedEventArgs : EventArgs
    {
        public ConstraintChangedEventArgs(ConstraintLevel? newConstraintLevel)
        {
            NewConstraintLevel = newConstraintLevel;
        }

        public ConstraintLevel? NewConstraintLevel { get; private set; }
    }

    public interface IAvailabilityController
    {
        void Subscribe(Type constraintType, Action<ConstraintChangedEventArgs> callback);

        void Unsubscribe(Type constraintType, Action<ConstraintChangedEventArgs> callback);

        ConstraintLevel? GetConstraintLevel(Type constraintType);
    }

    public class AvailabilityController : IAvailabilityController, IDisposable
    {
        private readonly object _lock = new object();
        private readonly ITrackingDeviceCapabilityProvider _capabilities;
        private readonly ITrackingDeviceTypeProvider _deviceType;
        private readonly Dictionary<Type, List<Action<ConstraintChangedEventArgs>>> _subscribers =
            new Dictionary<Type, List<Action<ConstraintChangedEventArgs>>>();
        private readonly Dictionary<Type, ConstraintLevel?> _lastLevels = new Dictionary<Type, ConstraintLevel?>();

        public AvailabilityController(ITrackingDeviceCapabilityProvider capabilities, ITrackingDeviceTypeProvider deviceType)
        {
            _capabilities = capabilities;
            _deviceType = deviceType;
            _capabilities.AvailableCapabilityChanged += OnDeviceChanged;
            _capabilities.CurrentCapabilityChanged += OnDeviceChanged;
            _capabilities.HighestEverCapabilityChanged += OnDeviceChanged;
            _deviceType.DeviceTypeChanged += OnDeviceTypeChanged;
        }

        public void Subscribe(Type constraintType, Action<ConstraintChangedEventArgs> callback)
        {
            if (constraintType == null || callback == null)
            {
                return;
            }

            lock (_lock)
            {
                List<Action<ConstraintChangedEventArgs>> callbacks;
                if (!_subscribers.TryGetValue(constraintType, out callbacks))
                {
                    callbacks = new List<Action<ConstraintChangedEventArgs>>();
                    _subscribers[constraintType] = callbacks;
                    _lastLevels[constraintType] = Evaluate(constraintType);
                }

                callbacks.Add(callback);
            }
        }

        public void Unsubscribe(Type constraintType, Action<ConstraintChangedEventArgs> callback)
        {
            if (constraintType == null || callback == null)
            {
                return;
            }

            lock (_lock)
            {
                List<Action<ConstraintChangedEventArgs>> callbacks;
                if (!_subscribers.TryGetValue(constraintType, out callbacks))
                {
                    return;
                }

                callbacks.Remove(callback);
                if (callbacks.Count == 0)
                {
                    _subscribers.Remove(constraintType);
                    _lastLevels.Remove(constraintType);
                }
            }
        }

        public ConstraintLevel? GetConstraintLevel(Type constraintType)
        {
            return constraintType == null ? null : Evaluate(constraintType);
        }

        public void Dispose()
        {
            _capabilities.AvailableCapabilityChanged -= OnDeviceChanged;
            _capabilities.CurrentCapabilityChanged -= OnDeviceChanged;
            _capabilities.HighestEverCapabilityChanged -= OnDeviceChanged;
            _deviceType.DeviceTypeChanged -= OnDeviceTypeChanged;
        }

        private ConstraintLevel? Evaluate(Type constraintType)
        {
            var constraints = constraintType.GetCustomAttributes(typeof(ConstraintAttribute), true).Cast<ConstraintAttribute>().ToList();
            if (constraints.Count == 0)
            {
                return null;
            }

            return constraints.All(c => c.IsMet(_capabilities, _deviceType)) ? ConstraintLevel.Unconstrained : ConstraintLevel.Blocked;
        }

        private void OnDeviceTypeChanged(object sender, TrackingDeviceType e)
        {
            Reevaluate();
        }

        private void OnDeviceChanged(object sender, EventArgs e)
        {
            Reevaluate();
        }

        private void Reevaluate()
        {
            var notifications = new List<KeyValuePair<Action<ConstraintChangedEventArgs>, ConstraintChangedEventArgs>>();
            lock (_lock)
            {
                foreach (var entry in _subscribers)
                {
                    var oldLevel = _lastLevels[entry.Key];
                    var newLevel = Evaluate(entry.Key);
                    if (oldLevel == newLevel)
                    {
                        continue;
                    }

                    _lastLevels[entry.Key] = newLevel;
                    var args = new ConstraintChangedEventArgs(newLevel);
                    notifications.AddRange(entry.Value.Select(c => new KeyValuePair<Action<ConstraintChangedEventArgs>, ConstraintChangedEventArgs>(c, args)));
                }
            }

            foreach (var notification in notifications)
            {
                notification.Key(notification.Value);
            }
        }
    }
}
