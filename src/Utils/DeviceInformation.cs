/*
 * Decides whether the tray should present a gaze or a presence device, using three availability
 * constraints and the installed product bundle. Run subscribes to each constraint, reads its
 * current level and computes the initial type without raising DeviceTypeChanged. After that, each
 * constraint callback updates its flag and recomputes the type under one shared lock. Halt removes
 * the three subscriptions.
 */
using System;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class DeviceInformation : IDeviceInformation, ITrayModule
    {
        private readonly IAvailabilityController _availabilityController;
        private readonly IProductInformation _productInformation;
        /// <summary>
        /// Each flag is true only when its constraint level is Enabled; any other level, or none at
        /// all, makes it false.
        /// </summary>
        private bool _eyeXLiteDeviceConnected;
        private bool _hasHadGazeDeviceConnected;
        private bool _hasHadPresenceDeviceConnected;
        private DeviceType _deviceType;
        private readonly object _lockObject = new object();

        public DeviceInformation(IAvailabilityController availabilityController, IProductInformation productInformation)
        {
            _availabilityController = availabilityController;
            _productInformation = productInformation;
        }

        public event EventHandler<DeviceType> DeviceTypeChanged;

        public DeviceType DeviceType
        {
            get { return _deviceType; }
            set
            {
                // DeviceTypeChanged is raised only on a real change. When the type is set from a
                // callback, the lock is still held while handlers run.
                if (_deviceType == value)
                {
                    return;
                }
                _deviceType = value;
                this.LogInfo($"DeviceType changed to: {value}");
                DeviceTypeChanged?.Raise(this, value);
            }
        }

        public bool IsEyeXLiteConnected => _eyeXLiteDeviceConnected;

        public void Run()
        {
            _availabilityController.Subscribe(typeof(IsEyeXLiteConnected), LiteConnectedConstraintLevelChangedAction);
            var constraintLevel = _availabilityController.GetConstraintLevel(typeof(IsEyeXLiteConnected));
            // A level without a value counts as not enabled.
            _eyeXLiteDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Enabled;

            _availabilityController.Subscribe(typeof(HighestEverDeviceGazeCapability), HasHadGazeConstraintLevelChangedAction);
            constraintLevel = _availabilityController.GetConstraintLevel(typeof(HighestEverDeviceGazeCapability));
            _hasHadGazeDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Enabled;

            _availabilityController.Subscribe(typeof(HighestEverDevicePresenceCapability), HasHadPresenceConstraintLevelChangedAction);
            constraintLevel = _availabilityController.GetConstraintLevel(typeof(HighestEverDevicePresenceCapability));
            _hasHadPresenceDeviceConnected = constraintLevel.HasValue && constraintLevel.Value == ConstraintLevel.Enabled;

            // Assigns the field rather than the property, so the initial value produces no change
            // event or log entry.
            _deviceType = GetDeviceType();
        }

        public void Halt()
        {
            _availabilityController.Unsubscribe(typeof(IsEyeXLiteConnected), LiteConnectedConstraintLevelChangedAction);
            _availabilityController.Unsubscribe(typeof(HighestEverDeviceGazeCapability), HasHadGazeConstraintLevelChangedAction);
            _availabilityController.Unsubscribe(typeof(HighestEverDevicePresenceCapability), HasHadPresenceConstraintLevelChangedAction);
        }
        
        /// <summary>
        /// Traced priority: a true _eyeXLiteDeviceConnected gives Presence. Otherwise a gaze
        /// history gives Gaze, even if presence was also seen. Otherwise a presence history gives
        /// Presence, and with no history the product bundle decides. For example, flags false,
        /// true, true yield Gaze.
        /// </summary>
        private DeviceType GetDeviceType()
        {
            // The lock is reentrant, so callbacks that already hold it can call this method.
            lock (_lockObject)
            {
                // Always show presence icon if the EyeX Lite is connected.
                if (_eyeXLiteDeviceConnected)
                {
                    return DeviceType.Presence;
                }
                // Then check for settings for the highest capability gotten.
                if (_hasHadGazeDeviceConnected)
                {
                    return DeviceType.Gaze;
                }
                if (_hasHadPresenceDeviceConnected)
                {
                    return DeviceType.Presence;
                }
                // Otherwise fall back on the installed product bundle.
                return _productInformation.LiteSoftwareInstalled ? DeviceType.Presence : DeviceType.Gaze;
            }
        }

        private void LiteConnectedConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;
            lock (_lockObject)
            {
                // Only Enabled counts as connected, and the type is recomputed from all three
                // flags, not just this one.
                _eyeXLiteDeviceConnected = newConstraintLevel == ConstraintLevel.Enabled;
                DeviceType = GetDeviceType();
            }
        }

        private void HasHadGazeConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;
            lock (_lockObject)
            {
                _hasHadGazeDeviceConnected = newConstraintLevel == ConstraintLevel.Enabled;
                DeviceType = GetDeviceType();
            }
        }

        private void HasHadPresenceConstraintLevelChangedAction(ConstraintChangedEventArgs constraintChangedEventArgs)
        {
            var newConstraintLevel = constraintChangedEventArgs.NewConstraintLevel;
            lock (_lockObject)
            {
                _hasHadPresenceDeviceConnected = newConstraintLevel == ConstraintLevel.Enabled;
                DeviceType = GetDeviceType();
            }
        }
    }
}
