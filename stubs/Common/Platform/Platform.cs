// Stand-ins for the interaction platform's OS helpers:
// - Tobii.EyeX.Interaction.Core.Win32: TaskBarPosition.
// - Tobii.EyeX.Interaction.Core.InterProcessUtils: InterProcessWaitEvent (named, manual-reset
//   kernel events keyed by a GUID; a wait on them blocks until another process sets them),
//   CheckForUpdateSignaller (the pair of such events for "check for updates" and "done"),
//   SignalledNotificationType and SignalledNotificationStatePaths (the engine state path on which
//   screen notices are signalled).
// - Tobii.EyeX.Interaction.Core.Bootstrapping.AppHelper.
// - Tobii.EyeX.Interaction.Core.Extensions: IsProtocolUrl / GetArgumentsFromProtocolUrl.
// - Tobii.EyeX.Interaction.Core.Utils.ToastHelper (plain: no toast API here; it logs the toast).
namespace Tobii.EyeX.Interaction.Core.Win32
{
    public enum TaskBarPosition
    {
        Left,
        Top,
        Right,
        Bottom
    }
}

namespace Tobii.EyeX.Interaction.Core.InterProcessUtils
{
    using System;
    using System.Threading;

    public static class InterProcessWaitEvent
    {
        /// <summary>The kernel object name for a GUID (per logon session on Windows).</summary>
        public static string GetEventName(Guid id)
        {
            var name = "TobiiInterProcessEvent_" + id.ToString("D");
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? @"Local\" + name : name;
        }

        /// <summary>
        /// Creates, or opens when another process made it first, the manual-reset event for the
        /// GUID, initially unset. False when the OS refuses it.
        /// </summary>
        public static bool TryCreateEventWaitHandle(Guid id, out EventWaitHandle eventWaitHandle)
        {
            try
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, GetEventName(id));
                return true;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is WaitHandleCannotBeOpenedException || e is System.IO.IOException)
            {
                eventWaitHandle = null;
                return false;
            }
        }

        /// <summary>Sets the event for the GUID if some process is waiting on it; otherwise false.</summary>
        public static bool SignalEvent(Guid id)
        {
            try
            {
                if (!EventWaitHandle.TryOpenExisting(GetEventName(id), out var handle))
                {
                    return false;
                }
                using (handle)
                {
                    return handle.Set();
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    public static class CheckForUpdateSignaller
    {
        private static readonly Guid CheckForUpdatesEventId = new Guid("5D0F6C54-0C0B-4D4A-9E58-2B8D4E2F7A31");
        private static readonly Guid CheckForUpdatesDoneEventId = new Guid("A3B9E4B1-6E0D-4C1F-8D7A-3F5C2E9B1D42");

        /// <summary>The event another process sets to ask for an update check.</summary>
        public static bool TryCreateCheckForUpdatesEventWaitHandle(out EventWaitHandle eventWaitHandle)
        {
            return InterProcessWaitEvent.TryCreateEventWaitHandle(CheckForUpdatesEventId, out eventWaitHandle);
        }

        /// <summary>Tells the asking process, if it waits, that the check is over.</summary>
        public static bool SignalCheckForUpdatesDone()
        {
            return InterProcessWaitEvent.SignalEvent(CheckForUpdatesDoneEventId);
        }
    }

    public enum SignalledNotificationType
    {
        TurnOnScreenNotification,
        DimScreenNotification
    }

    public static class SignalledNotificationStatePaths
    {
        /// <summary>Engine state path whose value is a SignalledNotificationType.</summary>
        public const string ShowNotification = "eyeXInteraction.signalledNotification.show";
    }
}

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
    using System;
    using System.Runtime.InteropServices;

    public static class AppHelper
    {
        /// <summary>
        /// Lets an installer close the app: when Windows asks the app's windows to end the session
        /// (as the Restart Manager does for installers), the application shuts down.
        /// </summary>
        public static void MakeAppClosableByInstallers(System.Windows.Application application)
        {
            application.SessionEnding += (sender, args) => application.Shutdown();
        }

        /// <summary>Stops Windows from showing its own error dialogs for this process (SetErrorMode).</summary>
        public static void DisableWindowsErrorMessages()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            const uint SEM_FAILCRITICALERRORS = 0x0001;
            const uint SEM_NOGPFAULTERRORBOX = 0x0002;
            const uint SEM_NOOPENFILEERRORBOX = 0x8000;
            NativeMethods.SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX | SEM_NOOPENFILEERRORBOX);
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern uint SetErrorMode(uint uMode);
        }
    }
}

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A protocol URL is "scheme:rest" with a scheme of two or more characters (so a drive path such
    /// as C:\ is not one) other than file.
    /// </summary>
    public static class ProtocolUrlExtensions
    {
        private static readonly Regex SchemePattern = new Regex(@"^(?<scheme>[A-Za-z][A-Za-z0-9+.\-]+):(?<rest>.*)$", RegexOptions.Singleline);

        public static bool IsProtocolUrl(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            var match = SchemePattern.Match(value);
            return match.Success && !match.Groups["scheme"].Value.Equals("file", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The part after "scheme:", without leading "//" and a trailing "/", unescaped. A value that
        /// is not a protocol URL is returned as it is.
        /// </summary>
        public static string GetArgumentsFromProtocolUrl(this string value)
        {
            if (!value.IsProtocolUrl())
            {
                return value;
            }
            var rest = SchemePattern.Match(value).Groups["rest"].Value;
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                rest = rest.Substring(2);
            }
            if (rest.EndsWith("/", StringComparison.Ordinal))
            {
                rest = rest.Substring(0, rest.Length - 1);
            }
            return Uri.UnescapeDataString(rest);
        }
    }
}

namespace Tobii.EyeX.Interaction.Core.Utils
{
    using System;
    using Windows.UI.Notifications;

    public static class ToastHelper
    {
        /// <summary>
        /// Plain stand-in for the toast API: logs the toast; no toast appears, so none of the
        /// activation, dismissal or failure callbacks is called.
        /// </summary>
        public static void ShowToaster(string title, string message, Action<string> log, Action<string> activated,
            Action<ToastDismissalReason, string> dismissed, Action<Exception> failed, string arguments)
        {
            log?.Invoke("Toast: " + title + " - " + message + " [" + arguments + "]");
        }
    }
}

namespace Windows.UI.Notifications
{
    /// <summary>Stand-in for the WinRT toast dismissal reasons.</summary>
    public enum ToastDismissalReason
    {
        UserCanceled = 0,
        ApplicationHidden = 1,
        TimedOut = 2
    }
}
