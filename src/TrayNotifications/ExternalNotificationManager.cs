/*
 * Turns notification requests that arrive from the engine as property bags into tray user
 * notifications, and sends the user's response back the same way. Run subscribes the handler to
 * the notification state observer and Halt removes it, so nothing is handled before Run or after
 * Halt. The handler checks the bag field by field and returns early, logging, when a required
 * field is missing; a complete request becomes a UserNotification given to the presenter. When the
 * request asks for a callback, HandleNotificationResponse is attached, and it writes the response
 * and ticket into the callback state observer.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Client;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface IExternalNotificationManager
    {
        void Halt();
        void Run();
    }

    /// <summary>
    /// Identifies the external notification; read from the bag's "id" field.
    /// </summary>
    public enum ExternalNotificationId
    {
        Unknown = 0
    }

    /// <summary>
    /// Read from the bag's "kind" field; the handler logs Dialog requests and drops them.
    /// </summary>
    public enum NotificationKind
    {
        Notification,
        Dialog
    }

    public class ExternalNotificationManager : ITrayModule, IExternalNotificationManager
    {
        /// <summary>
        /// Used only to create the property bag that carries a response back.
        /// </summary>
        private readonly IContext _context;
        private readonly INotificationStateObserver _notificationStateObserver;
        /// <summary>
        /// Written to each time the user responds, rather than subscribed to.
        /// </summary>
        private readonly INotificationCallbackStateObserver _notificationCallbackStateObserver;
        private readonly INotificationPresenter _notificationPresenter;

        public ExternalNotificationManager(
            IContext context,
            INotificationStateObserver notificationStateObserver,
            INotificationCallbackStateObserver notificationCallbackStateObserver,
            INotificationPresenter notificationPresenter)
        {
            _context = context;
            _notificationStateObserver = notificationStateObserver;
            _notificationCallbackStateObserver = notificationCallbackStateObserver;
            _notificationPresenter = notificationPresenter;
        }

        public void Run()
        {
            // Halt must remove the same delegate; calling Run twice without Halt in between
            // subscribes twice, and each notification is then handled twice.
            _notificationStateObserver.Changed += NotificationStateObserverOnChanged;
        }

        public void Halt()
        {
            _notificationStateObserver.Changed -= NotificationStateObserverOnChanged;
        }

        private void NotificationStateObserverOnChanged(object sender, EngineStateValue<PropertyBag> engineStateValue)
        {
            this.LogInfo("Notification state observer signalled new notification from engine");

            // A missing or null value ends handling quietly, without a warning.
            PropertyBag notificationPropertyBag = engineStateValue.GetValueOrDefault();
            if (notificationPropertyBag == null)
            {
                return;
            }

            NotificationKind notificationKind = NotificationKind.Notification;
            // Later field reads follow the same pattern: a failed read logs and drops the request.
            // Metadata and acceptableResponses are the exceptions, because they are optional.
            if (!notificationPropertyBag.TryGetPropertyValue("kind", out notificationKind))
            {
                this.LogWarning("Failed to get kind from notification property bag");
                return;
            }

            if (notificationKind == NotificationKind.Dialog)
            {
                // Will not handle this kind of external notification
                this.LogWarning(
                    "Got request to display dialog but this is unsupported, will be skipped");
                return;
            }

            ExternalNotificationId externalNotificationId = ExternalNotificationId.Unknown;
            if (!notificationPropertyBag.TryGetPropertyValue("id", out externalNotificationId))
            {
                this.LogWarning(
                    "Failed to get id from notification property bag, ignore notification");
                return;
            }
            this.LogWarning($"Unhandled notification {externalNotificationId} received");

            // NotificationIdentity.None means the id has no tray notification, so the request is
            // dropped without a warning.
            NotificationIdentity notificationIdentity = GetNotificationId(externalNotificationId);
            if (notificationIdentity == NotificationIdentity.None)
            {
                return;
            }

            string notificationTitle = GetNotificationTitle(externalNotificationId);

            PropertyBag metaData = null;
            // Metadata is optional; a null bag is passed on to the message builder, which checks
            // for it.
            if (!notificationPropertyBag.TryGetPropertyValue("metadata", out metaData))
            {
                this.LogInfo("Can not get metadata from notification property bag");
            }

            string notificationMessage = GetNotificationMessage(externalNotificationId, metaData);
            // When no message is built, messageFallback is used; if that is also missing or empty,
            // nothing is shown. For example, a built message of "" and a fallback of "Update
            // ready" shows "Update ready".
            if (string.IsNullOrEmpty(notificationMessage))
            {
                string messageFallback;
                if (!notificationPropertyBag.TryGetPropertyValue("messageFallback", out messageFallback) || string.IsNullOrEmpty(messageFallback))
                {
                    this.LogWarning("Failed to get messageFallback from notification property bag, ignore notification");
                    return;
                }

                notificationMessage = messageFallback;
            }

            int ticket = 0;
            // The ticket ties a later response to this request; without one the request is
            // dropped.
            if (!notificationPropertyBag.TryGetPropertyValue("ticket", out ticket))
            {
                this.LogWarning("Failed to get ticket from notification property bag, ignore notification");
                return;
            }

            // Check if this notification requires a response callback
            // If it does, check what the acceptable responses for this notification are
            Action<NotificationResponseType, int> handleNotificationResponse = null;
            var acceptableResponseType = NotificationResponseType.None;
            bool requireCallback = false;
            // A missing requireCallback field counts as false, which leaves the callback null and
            // the response type None. If a callback is wanted but acceptableResponses is missing,
            // the notification is still shown with None.
            if (notificationPropertyBag.TryGetPropertyValue("requireCallback", out requireCallback) && requireCallback)
            {
                handleNotificationResponse = HandleNotificationResponse;
                if (
                    !notificationPropertyBag.TryGetPropertyValue("acceptableResponses",
                        out acceptableResponseType))
                {
                    this.LogWarning(
                        "Failed to get acceptableResponseType from notification property bag");
                }
            }

            this.LogInfo(
                $"Enqueue external notification with Id : {notificationIdentity}, Message {notificationMessage}, ResponseTypes {acceptableResponseType}, Ticket {ticket}");

            // Always of Info type; the ticket and the callback go to the presenter together.
            var userNotification = new UserNotification(
                notificationIdentity,
                notificationTitle,
                notificationMessage,
                handleNotificationResponse,
                NotificationType.Info,
                null,
                true, // Set Notification as external
                acceptableResponseType,
                ticket);
            _notificationPresenter.AddNotification(userNotification);
        }

        /// <summary>
        /// Maps an engine id to a tray identity; None makes the handler drop the request.
        /// </summary>
        private static NotificationIdentity GetNotificationId(ExternalNotificationId notificationId)
        {
            return NotificationIdentity.None;
        }

        private static string GetNotificationTitle(ExternalNotificationId notificationId)
        {
            return "";
        }

        /// <summary>
        /// Reads url, app, company and expiryDate from the metadata when it is present, and skips
        /// the reads when metadata is null. An empty result sends the handler on to
        /// messageFallback.
        /// </summary>
        private static string GetNotificationMessage(ExternalNotificationId notificationId, PropertyBag metaData)
        {
            string url = null;
            string appName = null;
            string companyName = null;
            string expiryDate = null;

            if (metaData != null)
            {
                metaData.TryGetPropertyValue("url", out url);
                metaData.TryGetPropertyValue("app", out appName);
                metaData.TryGetPropertyValue("company", out companyName);
                metaData.TryGetPropertyValue("expiryDate", out expiryDate);
            }

            return "";
        }

        /// <summary>
        /// Handles notification response received locally from the Tray notification
        /// Constructs notification property bag to send to client through engine
        /// </summary>
        /// <param name="responseTypeValue"></param>
        /// <param name="ticketId"></param>
        private void HandleNotificationResponse(NotificationResponseType responseTypeValue,
            int ticketId)
        {
            this.LogInfo($"Notification acted on with action {responseTypeValue} and ticket {ticketId}");

            var propertyBag = _context.CreatePropertyBag(PropertyBagType.Object);
            propertyBag.Populate(new
            {
                notificationResponseType = responseTypeValue,
                ticket = ticketId
            });
            
            // Setting the callback observer's value is how the response is delivered; nothing is
            // returned to the caller.
            _notificationCallbackStateObserver.SetValue(propertyBag);
        }
    }
}
