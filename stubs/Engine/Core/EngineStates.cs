// Stand-in for the interaction platform's engine state types (Tobii.EyeX.Interaction.Core.EngineStates):
// the eye tracking enabled observer, the device and configuration status values, and the screen
// manager that tells the bounds of the screen the eye tracker is set up on.
namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    using System;
    using System.Threading.Tasks;
    using Tobii.EyeX.Common.Mathematics;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public enum EyeTrackingDeviceStatus
    {
        Pending,
        Tracking,
        DeviceValid,
        ConfigurationRequired,
        ConfiguringDevice,
        ColdStart,
        Recovery,
        DeviceNotConnected,
        TrackingOtherApp,
        BackgroundMode
    }

    public enum EyeTrackingConfigurationStatus
    {
        Unknown,
        UserNotPresent,
        UserNotCalibrated,
        WrongTrackerCalibrationState,
        TrackedMonitorNotAvailableForBuiltInTracker,
        Ok
    }

    /// <summary>
    /// Whether eye tracking is enabled; setting it asks the engine to turn eye tracking on or off.
    /// </summary>
    public interface IEyeTrackingEnabledStateObserver : IEngineStateObserver<bool>
    {
        Task SetValue(bool value);
    }

    public class EyeTrackingEnabledStateObserver : ExtendedEngineStateObserver<bool>, IEyeTrackingEnabledStateObserver
    {
        public EyeTrackingEnabledStateObserver(IContext context)
            : base(context, StatePaths.EyeTrackingEnabled)
        {
        }
    }

    public class ScreenBoundsChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A screen as the eye tracker sees it: its bounds in device pixels.
    /// </summary>
    public class TrackedScreen
    {
        public TrackedScreen(Rectangle deviceBounds)
        {
            DeviceBounds = deviceBounds;
        }

        public Rectangle DeviceBounds { get; private set; }
    }

    /// <summary>
    /// Follows the engine state that holds the bounds of the tracked screen (a property bag with X,
    /// Y, Width and Height in device pixels). Until the engine sets it, the bounds are the primary
    /// screen's, as an engine on this machine reports them.
    /// </summary>
    public class EyeTrackingScreenManager : IDisposable
    {
        internal const string TrackedScreenBoundsStatePath = "eyeTracking.screen.bounds";

        private readonly object _lock = new object();
        private readonly Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<PropertyBag> _boundsObserver;
        private TrackedScreen _trackedScreen = new TrackedScreen(Rectangle.Empty);

        public EyeTrackingScreenManager(IContext context)
        {
            _boundsObserver = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<PropertyBag>(context, TrackedScreenBoundsStatePath);
            _boundsObserver.Changed += OnBoundsChanged;
            Update(_boundsObserver.CurrentValue, false);
        }

        public event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;

        public TrackedScreen TrackedScreen
        {
            get { lock (_lock) { return _trackedScreen; } }
        }

        public void Dispose()
        {
            _boundsObserver.Changed -= OnBoundsChanged;
            _boundsObserver.Dispose();
        }

        private void OnBoundsChanged(object sender, EngineStateValue<PropertyBag> value)
        {
            Update(value, true);
        }

        private void Update(EngineStateValue<PropertyBag> value, bool raise)
        {
            var bag = value.GetValueOrDefault();
            var screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            var bounds = bag == null
                ? new Rectangle(screen.X, screen.Y, screen.Width, screen.Height)
                : new Rectangle(bag.GetPropertyValue<double>("X"), bag.GetPropertyValue<double>("Y"),
                    bag.GetPropertyValue<double>("Width"), bag.GetPropertyValue<double>("Height"));

            Rectangle oldBounds;
            lock (_lock)
            {
                oldBounds = _trackedScreen.DeviceBounds;
                _trackedScreen = new TrackedScreen(bounds);
            }

            if (raise && !oldBounds.Equals(bounds))
            {
                TrackedScreenBoundsChanged?.Invoke(this, new ScreenBoundsChangedEventArgs());
            }
        }
    }
}
