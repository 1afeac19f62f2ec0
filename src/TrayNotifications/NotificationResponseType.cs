/*
 * Bit flags for how a user responded; for example, ActedOn | TimedOut is 5.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    [Flags]
    public enum NotificationResponseType
    {
        None = 0,
        ActedOn = 1 << 0,
        Dissmissed = 1 << 1,
        TimedOut = 1 << 2
    }
}
