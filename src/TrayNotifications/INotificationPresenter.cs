/*
 * Shows and removes user notifications, can be disabled and enabled, reports user responses
 * through an event, and handles startup activation arguments.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface INotificationPresenter
    {
        void AddNotification(UserNotification notification);
        void RemoveNotification(NotificationIdentity notificationIdentity);
        void Disable();
        void Enable();
        event EventHandler<NotificationResponseEventArgs> NotificationResponded;
        void HandleStartupActivation(string args);
        
    }
}
