/*
 * Turns signalled notification events into tray notifications and handles the user's response to
 * them. Run subscribes to the state observer. For each signal, the handler picks a localized
 * heading and body from three things: the kind of notification, whether the device type is Lite,
 * and whether the OOB info storage reports HasRunOob. It then records in persistent user settings
 * that the matching toast was shown, and raises NotificationSent with a UserNotification under the
 * ExternalMessage identity. Responses for that identity come back through HandleNotification,
 * which opens the tray when the response is ActedOn. Halt removes the subscription.
 */
namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
    using System;

    using Tobii.Common.Logging;
    using Tobii.EyeX.Interaction.Core.InterProcessUtils;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Settings.Configuration;
    using Tobii.EyeX.Interaction.Tray.Foundation;
    using Tobii.EyeX.Interaction.Tray.Oob;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Utils;
    using Tobii.EyeX.Interaction.UI.Common.Localization;

    public class SignalNotificationsManager : ISignalNotificationsManager
    {
        private readonly ISignalNotificationStateObserver _signalNotificationStateObserver;
        private readonly ITrackingDeviceTypeProvider _deviceInformation;
        private readonly IUserSettings _userSettings;
        private readonly IOobInfoStorage _oobInfoStorage;

        public SignalNotificationsManager(ISignalNotificationStateObserver signalNotificationStateObserver, ITrackingDeviceTypeProvider deviceInformation, IUserSettings userSettings, IOobInfoStorage oobInfoStorage)
        {
            _signalNotificationStateObserver = signalNotificationStateObserver;
            _deviceInformation = deviceInformation;
            _userSettings = userSettings;
            _oobInfoStorage = oobInfoStorage;
        }

        /// <summary>
        /// Each call adds one more handler, so calling Run twice without Halt makes every signal
        /// produce two notifications. Pair each Run with one Halt.
        /// </summary>
        public void Run()
        {
            _signalNotificationStateObserver.SignalledNotification += SignalNotificationStateObserver_SignalledNotification;
        }

        private void SignalNotificationStateObserver_SignalledNotification(object sender, SignalledNotificationType e)
        {
            // Lite devices get the _Lite body whether or not OOB has run. Only other device types
            // switch between the BeforeOOB and AfterOOB bodies. Example: a non-Lite device after
            // OOB that receives DimScreenNotification gets the _Default heading and the
            // _DefaultAfterOOB body.
            var deviceTypeIsLite = _deviceInformation.DeviceType == TrackingDeviceType.Lite;
            var notificationMessageHeading = string.Empty;
            var notificationMessageBody = string.Empty;
            
            switch (e)
            {
                case SignalledNotificationType.DimScreenNotification:
                    notificationMessageHeading = deviceTypeIsLite
                        ? LanguageResources.DimScreenFeatureNotification_MessageHeading_Lite
                        : LanguageResources.DimScreenFeatureNotification_MessageHeading_Default;

                    if (_oobInfoStorage.HasRunOob)
                    {
                        notificationMessageBody = deviceTypeIsLite
                            ? LanguageResources.DimScreenFeatureNotification_MessageBody_Lite
                            : LanguageResources.DimScreenFeatureNotification_MessageBody_DefaultAfterOOB;
                    }
                    else
                    {
                        notificationMessageBody = deviceTypeIsLite
                            ? LanguageResources.DimScreenFeatureNotification_MessageBody_Lite
                            : LanguageResources.DimScreenFeatureNotification_MessageBody_DefaultBeforeOOB;
                    }
                    
                    // The shown flag is set as soon as the text is chosen, before the notification
                    // is sent.
                    _userSettings.PersistentSettings.UnDimScreenToastShown = true;
                    break;
                case SignalledNotificationType.TurnOnScreenNotification:
                    notificationMessageHeading = deviceTypeIsLite
                        ? LanguageResources.TurnOnScreenFeatureNotification_MessageHeading_Lite
                        : LanguageResources.TurnOnScreenFeatureNotification_MessageHeading_Default;

                    if (_oobInfoStorage.HasRunOob)
                    {
                        notificationMessageBody = deviceTypeIsLite
                            ? LanguageResources.TurnOnScreenFeatureNotification_MessageBody_Lite
                            : LanguageResources.TurnOnScreenFeatureNotification_MessageBody_DefaultAfterOOB;
                    }
                    else
                    {
                        notificationMessageBody = deviceTypeIsLite
                            ? LanguageResources.TurnOnScreenFeatureNotification_MessageBody_Lite
                            : LanguageResources.TurnOnScreenFeatureNotification_MessageBody_DefaultBeforeOOB;
                    }
                    
                    _userSettings.PersistentSettings.TurnOnScreenToastShown = true;
                    break;
            }

            // Any other SignalledNotificationType value matches no case and leaves heading and
            // body empty, yet still reaches this point, so a notification with empty text is sent.
            var notification = new UserNotification(
                                NotificationIdentity.ExternalMessage,
                               notificationMessageHeading,
                               notificationMessageBody,
                               null,
                               NotificationType.Info,
                               null,
                               false,
                               NotificationResponseType.ActedOn,
                               "");

            SendNotification(notification);
        }

        public void Halt()
        {
            _signalNotificationStateObserver.SignalledNotification -= SignalNotificationStateObserver_SignalledNotification;
        }

        public event EventHandler<UserNotification> NotificationSent;
        public event EventHandler<NotificationIdentity> NotificationRemoved;

        /// <summary>
        /// Only ExternalMessage is claimed, which is the identity every notification built here
        /// carries. Responses for notifications with any other identity are declined.
        /// </summary>
        public bool CanHandleNotifications(NotificationIdentity notificationIdentity)
        {
            return notificationIdentity == NotificationIdentity.ExternalMessage;
        }

        /// <summary>
        /// Only an ActedOn response does anything; other response types fall through the switch.
        /// Any exception is logged with its message and source and is not rethrown. This includes
        /// the one from a null argument, because the argument is first used inside the try.
        /// </summary>
        public void HandleNotification(NotificationResponseEventArgs notificationArgs)
        {
            try
            {
                switch (notificationArgs.ResponseType)
                {
                    case NotificationResponseType.ActedOn:
                        OpenTrayEventHandler.OpenTray();
                        break;
                }
            }
            catch (Exception exception)
            {
                this.LogError(
                    string.Format(
                        "Could not handle notification in HandleNotification: {0}, {1}",
                        exception.Message,
                        exception.Source),
                    exception);
            }
        }

        /// <summary>
        /// Raises NotificationSent only when something is subscribed; with no subscriber the
        /// notification is dropped silently.
        /// </summary>
        public void SendNotification(UserNotification notification)
        {
            if (NotificationSent != null)
            {
                NotificationSent(this, notification);
            }
        }

        /// <summary>
        /// Counterpart of SendNotification for removal. Nothing in this class calls it, so removals
        /// come only from outside callers.
        /// </summary>
        public void RemoveNotification(NotificationIdentity identity)
        {
            if (NotificationRemoved != null)
            {
                NotificationRemoved(this, identity);
            }
        }
    }
}
