/*
 * Shows notifications as Windows toasts through ToastHelper and turns toast activations and
 * dismissals into NotificationResponded events. Each toast carries its notification's identity,
 * unique id, ticket and arguments as one comma-joined string, which is parsed back when the toast
 * responds; activations passed in at startup take the same path. While disabled, new notifications
 * are dropped rather than queued, and a response equal to one already raised is not raised again.
 */
using System;
using System.Collections.Generic;
using Tobii.Common.Logging;
using Windows.UI.Notifications;
using Tobii.EyeX.Interaction.Core.Utils;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public class ToastNotificationPresenter : INotificationPresenter
    {
        private readonly object _enabledLock = new object();
        private readonly object _notificationLock = new object();
        private bool _enabled = true;

        /// <summary>
        /// Grows with every distinct response and is never cleared.
        /// </summary>
        private readonly List<NotificationResponseEventArgs>
            _processedResponses = new List<NotificationResponseEventArgs>();

        public event EventHandler<NotificationResponseEventArgs> NotificationResponded;

        public void HandleStartupActivation(string args)
        {
            // A startup activation goes through the same path as a click, so it reports ActedOn.
            HandleActivation(args);
        }

        public void AddNotification(UserNotification notification)
        {
            lock (_enabledLock)
            {
                // Dropped, not queued, so Enable does not bring it back.
                if (!_enabled)
                {
                    // Notifications are disabled
                    return;
                }

                // The helper calls back into HandleActivation, HandleDismissal, HandleFailure and
                // HandleLog, and passes the string built by BuildArguments back to them.
                ToastHelper.ShowToaster(
                    notification.Title,
                    notification.Message,
                    HandleLog,
                    HandleActivation,
                    HandleDismissal,
                    HandleFailure,
                    BuildArguments(notification));
            }
        }

        public void RemoveNotification(NotificationIdentity notificationIdentity)
        {
        }

        public void Disable()
        {
            lock (_enabledLock)
            {
                this.LogInfo("Disable notifications");
                _enabled = false;
            }
        }

        public void Enable()
        {
            lock (_enabledLock)
            {
                this.LogInfo("Enable notifications");
                _enabled = true;
            }
        }

        private string BuildArguments(UserNotification notification)
        {
            // Example: UpdateFound, a GUID, ticket T1 and arguments "a,b" give
            // "UpdateFound,<guid>,T1,a,b".
            return $"{notification.Id}," +
                   $"{notification.UniqueIdentifier}," +
                   $"{notification.Ticket}," +
                   $"{notification.Arguments}";
        }

        private NotificationResponseEventArgs ParseNotificationArgs(string notificationArgs, NotificationResponseType responseType)
        {
            // The limit of four keeps commas in the last field: "UpdateFound,<guid>,T1,a,b" splits
            // into four parts with "a,b" as Arguments.
            var split = notificationArgs.Split(new []{','}, 4);
            if (split.Length == 4 && Enum.TryParse(split[0], out NotificationIdentity notificationIdentity) && Guid.TryParse(split[1], out Guid id))
            {
                return new NotificationResponseEventArgs {
                    NotificationIdentity = notificationIdentity,
                    Id = id,
                    NotificationTicket = split[2],
                    Arguments = split[3],
                    ResponseType = responseType
                };
            }
            // A malformed string yields args with no fields set, not even the response type.
            return new NotificationResponseEventArgs();
        }

        private void HandleLog(string message)
        {
            this.LogInfo(message);
        }

        private void HandleActivation(string parameters)
        {
            HandleNotificationResponded(parameters, NotificationResponseType.ActedOn);
        }

        private void HandleDismissal(ToastDismissalReason toastDismissalReason, string args)
        {
            // Any dismissal reason not listed below keeps None.
            var responseType = NotificationResponseType.None;

            switch (toastDismissalReason)
            {
                case ToastDismissalReason.TimedOut:
                    responseType = NotificationResponseType.TimedOut;
                    break;
                case ToastDismissalReason.UserCanceled:
                    responseType = NotificationResponseType.Dissmissed;
                    break;
                case ToastDismissalReason.ApplicationHidden:
                    responseType = NotificationResponseType.None;
                    break;
            }

            HandleNotificationResponded(args, responseType);
        }

        private void HandleFailure(Exception exception)
        {
            this.LogDebug("ToastNotificationPresenter: Notification toast could not be shown - " + exception?.Message);
        }

        private void HandleNotificationResponded(string parameters, NotificationResponseType responseType)
        {
            lock (_notificationLock)
            {
                // The response type is part of the parsed args, so it takes part in the duplicate
                // check below.
                var args = ParseNotificationArgs(parameters, responseType);

                Tobii.EyeX.Common.Extensions.LogExtensions.LogInfo(this, "NOTIFICATION ACTION " + responseType);

                // Compared with the Equals of NotificationResponseEventArgs against every response
                // raised so far.
                if (_processedResponses.Contains(args))
                {
                    // Any action on a notification is reported multiple times
                    return;
                }

                Tobii.EyeX.Common.Extensions.LogExtensions.LogInfo(this, "REACTING ON NOTIFICATION " + args.NotificationIdentity + " ID:" + args.Id);

                _processedResponses.Add(args);
                // Raised while _notificationLock is held.
                NotificationResponded?.Invoke(this, args);
            }
        }
    }
}
