// Stand-in for the interaction platform's constraint helpers (Tobii.EyeX.Interaction.Core.Constraints):
// the "EyeX Lite connected" constraint marker, the device options strategy interface (implemented by
// the tray's simulator; nothing in the tray takes it, so no implementation is registered here) and the
// Windows version strategy (answered from the real OS version).
namespace Tobii.EyeX.Interaction.Core.Constraints
{
    using System;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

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

    public enum WindowsVersionEnum
    {
        Windows8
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
                case WindowsVersionEnum.Windows8:
                    return new Version(6, 2);
                default:
                    throw new ArgumentOutOfRangeException(nameof(windowsVersion));
            }
        }
    }
}
