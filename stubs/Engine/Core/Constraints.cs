// Stand-in for the interaction platform's constraint helpers (Tobii.EyeX.Interaction.Core.Constraints):
// the "EyeX Lite connected" constraint marker, the device options strategy (followed from engine
// states on the engine context) and the Windows version strategy (answered from the real OS version).
namespace Tobii.EyeX.Interaction.Core.Constraints
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Constraint marker: the connected device is an EyeX Lite.
    /// </summary>
    [DeviceTypeConstraint(DeviceType = TrackingDeviceType.Lite)]
    public sealed class IsEyeXLiteConnected
    {
    }

    public class DeviceOptions
    {
        public DeviceOptions(bool supportsWakeOnGaze, bool supportsPowerSave)
        {
            SupportsWakeOnGaze = supportsWakeOnGaze;
            SupportsPowerSave = supportsPowerSave;
        }

        public bool SupportsWakeOnGaze { get; private set; }

        public bool SupportsPowerSave { get; private set; }
    }

    public interface IGetDeviceOptionsStrategy
    {
        event EventHandler DeviceOptionsChanged;

        bool SupportsWakeOnGaze { get; }

        bool SupportsPowerSave { get; }

        void Start();

        DeviceOptions GetDeviceOptions();
    }

    /// <summary>
    /// Device options from the engine states "eyeTracking.deviceOptions.wakeOnGaze" and
    /// ".powerSave", followed from Start on; both are false until the engine sets them.
    /// </summary>
    public class GetDeviceOptionsStrategy : IGetDeviceOptionsStrategy, IDisposable
    {
        internal const string WakeOnGazeStatePath = "eyeTracking.deviceOptions.wakeOnGaze";
        internal const string PowerSaveStatePath = "eyeTracking.deviceOptions.powerSave";

        private readonly object _lock = new object();
        private readonly IContext _context;
        private Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<bool> _wakeOnGaze;
        private Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<bool> _powerSave;

        public GetDeviceOptionsStrategy(IContext context)
        {
            _context = context;
        }

        public event EventHandler DeviceOptionsChanged;

        public bool SupportsWakeOnGaze
        {
            get { lock (_lock) { return _wakeOnGaze != null && _wakeOnGaze.GetValueOrDefault(false); } }
        }

        public bool SupportsPowerSave
        {
            get { lock (_lock) { return _powerSave != null && _powerSave.GetValueOrDefault(false); } }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_wakeOnGaze != null)
                {
                    return;
                }

                _wakeOnGaze = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<bool>(_context, WakeOnGazeStatePath);
                _powerSave = new Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<bool>(_context, PowerSaveStatePath);
                _wakeOnGaze.Changed += OnChanged;
                _powerSave.Changed += OnChanged;
            }
        }

        public DeviceOptions GetDeviceOptions()
        {
            return new DeviceOptions(SupportsWakeOnGaze, SupportsPowerSave);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _wakeOnGaze?.Dispose();
                _powerSave?.Dispose();
            }
        }

        private void OnChanged(object sender, EngineStateValue<bool> e)
        {
            DeviceOptionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum WindowsVersionEnum
    {
        Windows7,
        Windows8,
        Windows81,
        Windows10
    }

    public interface IGetWindowsVersionStrategy
    {
        bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion);
    }

    /// <summary>
    /// Compares the running OS version (Environment.OSVersion) with the Windows version. A
    /// non-Windows OS is never at or above a Windows version.
    /// </summary>
    public class GetWindowsVersionStrategy : IGetWindowsVersionStrategy
    {
        public bool IsWindowsVersionOrHigher(WindowsVersionEnum windowsVersion)
        {
            var os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            return os.Version >= ToVersion(windowsVersion);
        }

        private static Version ToVersion(WindowsVersionEnum windowsVersion)
        {
            switch (windowsVersion)
            {
                case WindowsVersionEnum.Windows7:
                    return new Version(6, 1);
                case WindowsVersionEnum.Windows8:
                    return new Version(6, 2);
                case WindowsVersionEnum.Windows81:
                    return new Version(6, 3);
                default:
                    return new Version(10, 0);
            }
        }
    }
}
