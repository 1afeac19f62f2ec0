/*
 * Once started, reports whether non-critical notifications may be shown and raises an event when
 * that changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface INonCriticalNotificationScheduler
    {
        event EventHandler CanShowNotificationsChanged;
        bool CanShowNotifications { get; }
        void Start();
    }
}
