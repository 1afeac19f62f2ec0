/*
 * Tray module that blocks notifications for a given reason, cancels that block, and handles
 * startup activation arguments; the possible reasons are listed in the enum below.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface ITrayNotificationManager : ITrayModule
    {
        void Block(NotificationBlockReason reason);
        void CancelBlock(NotificationBlockReason reason);
        void HandleStartupActivations(string arguments);
    }

    public enum NotificationBlockReason
    {
        TrayOpen,
        ContextMenuOpen,
        OobWindowVisible
    }
}
