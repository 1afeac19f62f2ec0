/*
 * Reads and writes the argument string of the last activated toast as a string value under HKLM,
 * so another process can hand it to the running tray. When the key is absent, the getter returns
 * null and the setter writes nothing.
 */
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public static class ToastNotificationsStorage
    {
        public static string LastActivatedNotificationArgs
        {
            get
            {
                using (var data = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey))
                {
                    // Null when the key or the value is missing.
                    return (string)data?.GetValue(LastNotificationArgsValue);
                }
            }
        }

        public static void SetLastActivatedNotificationArgs(string arguments)
        {
            using (var data = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey, true))
            {
                data?.SetValue(LastNotificationArgsValue, arguments, RegistryValueKind.String);
            }
        }

        private static readonly string
        TobiiEyeXRegistryKey
        = @"Software\Tobii\EyeX";

        private static readonly string
        LastNotificationArgsValue
        = "LastToastArgs";
    }
}
