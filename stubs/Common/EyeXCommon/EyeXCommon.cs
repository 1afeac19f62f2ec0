// Stand-ins for small parts of the maker's common library (Tobii.EyeX.Common and sub-namespaces):
// EyeXInteractionConstants, SingleInstanceApplicationMutex, GenericEventArgs<T>, SupportLinkHelper,
// DelegateCommand, FirmwareUpdateInformation, EnvironmentHelper.
namespace Tobii.EyeX.Common
{
    using System;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Where the interaction process is installed and how to wake it. Read from the registry:
    /// HKLM\SOFTWARE\Tobii\EyeXInteraction, value ExePath (the same layout the tray reads for the
    /// intro under SOFTWARE\Tobii\EyeXIntro). Waking sets the named event Global\WakeupEyeXInteraction
    /// when the interaction process has created it.
    /// </summary>
    public static class EyeXInteractionConstants
    {
        private const string RegistryKey = @"SOFTWARE\Tobii\EyeXInteraction";
        private const string WakeupEventName = @"Global\WakeupEyeXInteraction";

        /// <summary>Full path of the interaction executable, or null when it is not installed.</summary>
        public static string GetExePath()
        {
            return new Tobii.EyeX.Interaction.Core.Utils.RegistryHelper(RegistryHive.LocalMachine, RegistryKey).ReadKey("ExePath");
        }

        /// <summary>False when no process waits on the wake-up event.</summary>
        public static bool TryWakeEyeXInteraction()
        {
            if (!EventWaitHandle.TryOpenExisting(WakeupEventName, out var wakeup))
            {
                return false;
            }
            using (wakeup)
            {
                return wakeup.Set();
            }
        }
    }
}

namespace Tobii.EyeX.Common.Application
{
    using System;
    using System.Threading;

    /// <summary>
    /// A named mutex that tells whether this is the first running copy of an application. Held
    /// until Dispose. With global false the name is per logon session, as Windows does by default.
    /// </summary>
    public sealed class SingleInstanceApplicationMutex : IDisposable
    {
        private readonly Mutex _mutex;
        private bool _disposed;

        public SingleInstanceApplicationMutex(string applicationId, bool global)
        {
            var name = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? (global ? @"Global\" : @"Local\") + applicationId
                : applicationId;
            _mutex = new Mutex(true, name, out var createdNew);
            IsFirstInstance = createdNew;
        }

        public bool IsFirstInstance { get; }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (IsFirstInstance)
            {
                try
                {
                    _mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Released from another thread than the one that took it; closing frees it.
                }
            }
            _mutex.Dispose();
        }
    }
}

namespace Tobii.EyeX.Common.Events
{
    using System;

    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace Tobii.EyeX.Common.WindowsRegistry
{
    using Microsoft.Win32;
    using Tobii.EyeX.Interaction.Core.Utils;

    /// <summary>
    /// Support and FAQ links: read from the registry (HKCU, then HKLM) under SOFTWARE\Tobii\Support,
    /// values SupportLink and FaqLink; when they are not set, the local fallbacks below.
    /// </summary>
    public static class SupportLinkHelper
    {
        private const string RegistryKey = @"SOFTWARE\Tobii\Support";
        private const string FallbackSupportLink = "https://support.example/";
        private const string FallbackFaqLink = "https://support.example/faq";

        public static string GetSupportLink() => Read("SupportLink") ?? FallbackSupportLink;

        public static string GetFaqLink() => Read("FaqLink") ?? FallbackFaqLink;

        private static string Read(string valueName)
        {
            var value = new RegistryHelper(RegistryHive.CurrentUser, RegistryKey).ReadKey(valueName)
                        ?? new RegistryHelper(RegistryHive.LocalMachine, RegistryKey).ReadKey(valueName);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }
    }
}

namespace Tobii.EyeX.Common.Commands
{
    using System;
    using System.Windows.Input;

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace Tobii.EyeX.Common.FirmwareUpdateContract
{
    /// <summary>The firmware update state the engine publishes.</summary>
    public class FirmwareUpdateInformation
    {
        public enum UpdateState
        {
            NoUpdateAvailable,
            Downloading,
            UpdateInProgress,
            Done,
            Error,
            Corrupt
        }

        public UpdateState State { get; set; }
    }
}

namespace Tobii.EyeX.Common.Configuration
{
    using System;
    using Microsoft.Win32;

    /// <summary>Facts about the running OS, read from the OS itself.</summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// True on Windows 10 and later. Read from the registry value CurrentMajorVersionNumber, which
        /// only Windows 10 and later have (Environment.OSVersion reports 6.2 to programs without a
        /// compatibility manifest). False on any other OS.
        /// </summary>
        public static bool IsWindows10OrHigher
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return false;
                }
                try
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", false))
                    {
                        return key?.GetValue("CurrentMajorVersionNumber") is int major && major >= 10;
                    }
                }
                catch (Exception)
                {
                    return Environment.OSVersion.Version.Major >= 10;
                }
            }
        }
    }
}
