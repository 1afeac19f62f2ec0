/*
 * Holds one notification's content and how it may be answered. The full constructor fills every
 * property, defaults the tooltip to the title and gives each instance a new UniqueIdentifier. The
 * parameterless constructor leaves the privately set properties at their defaults.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public class UserNotification
    {
        public NotificationType Type { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string ToolTipMessage { get; set; }
        public NotificationIdentity Id { get; set; }
        public bool ForceDisplay { get; set; }
        /// <summary>
        /// Flags. The balloon presenter reacts to clicks only when ActedOn is set and to closes
        /// only when Dissmissed is set; the full constructor defaults to ActedOn.
        /// </summary>
        public NotificationResponseType AcceptedNotificationResponseType { get; set; }
        public string Ticket { get; set; }

        public Guid UniqueIdentifier { get; private set; }
        public string Arguments { get; private set; }

        public UserNotification()
        {
        }

        public UserNotification(NotificationIdentity id, string title, string message, string arguments, NotificationType type = NotificationType.Info, string toolTipMessage = null, bool forceDisplay = false, NotificationResponseType acceptedNotificationResponseType = NotificationResponseType.ActedOn, string ticket = "")
        {
            Id = id;
            Title = title;
            Message = message;
            Arguments = arguments;
            ForceDisplay = forceDisplay;

            Type = type;
            // A null tooltip falls back to the title.
            ToolTipMessage = toolTipMessage ?? title;
            AcceptedNotificationResponseType = acceptedNotificationResponseType;
            Ticket = ticket;

            // New for each instance, so two notifications with the same Id still differ here.
            UniqueIdentifier = Guid.NewGuid();
        }
    }
}
