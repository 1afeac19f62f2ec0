/*
 * A notification is informational or a warning; Info is the default.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public enum NotificationType
    {
        Info,
        Warning
    }
}
