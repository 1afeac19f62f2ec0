using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
    /// <summary>
    /// Turns engine screen signals into notifications while running: Run starts listening to the
    /// signals and Halt stops it.
    /// </summary>
    public interface ISignalNotificationsManager : ITrayModule, INotificationProvider
    {
    }
}
