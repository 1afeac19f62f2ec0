/*
 * Source of user notifications: raises events to send or remove one, says which identities it
 * handles, and handles responses to them.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface INotificationProvider
    {
        event EventHandler<UserNotification> NotificationSent;

        event EventHandler<NotificationIdentity> NotificationRemoved;

        bool CanHandleNotifications(NotificationIdentity notificationIdentity);

        void HandleNotification(NotificationResponseEventArgs notificationArgs);
    }
}
