/*
 * Shows one pre-setup tray notification while out-of-box mode is active and the OEM settings allow
 * pre-setup messages. Activation subscribes to the scheduler's can-show changes and the backend's
 * periodic notification checks. Each check picks a notification and shows it only when the
 * scheduler allows it and its text differs from the last text stored in the registry. Leaving
 * out-of-box mode deactivates, which removes the notification and unsubscribes. Notifications
 * leave through the NotificationSent and NotificationRemoved events, and acting on one opens the
 * tray.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.Oob;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
	public class PreSetupNotificationManager : IPreSetupNotificationsManager, INotificationProvider, IDisposable
	{
		private const string PresetupMessageTypeName = "presetup";
		private readonly IOobManager _oobManager;
		private readonly INonCriticalNotificationScheduler _nonCriticalNotificationScheduler;
		private readonly IRegistryExtNotificationsProvider _extNotificationsProvider;
		private readonly ITobiiBackendCheckScheduler _tobiiBackendCheckScheduler;
		private readonly IOemIntegrationInfo _oemIntegrationInfo;
		private readonly PreSetupNotification _defaultPreSetupNotification;
		private readonly object _stateLock = new object();
		private PreSetupNotification _latestNotification;
		private bool _active;

		public PreSetupNotificationManager(IOobManager oobManager, INonCriticalNotificationScheduler nonCriticalNotificationScheduler, IRegistryExtNotificationsProvider extNotificationsProvider, ITobiiBackendCheckScheduler tobiiBackendCheckScheduler, IOemIntegrationInfo oemIntegrationInfo)
		{
			_oobManager = oobManager;
			_nonCriticalNotificationScheduler = nonCriticalNotificationScheduler;
			_extNotificationsProvider = extNotificationsProvider;
			_tobiiBackendCheckScheduler = tobiiBackendCheckScheduler;
			_oemIntegrationInfo = oemIntegrationInfo;
			_defaultPreSetupNotification = new PreSetupNotification(LanguageResources.TrayNotification_MessageHeading_TryEyeTracking, LanguageResources.TrayNotification_MessageBody_TryEyeTracking, null);
			// Subscribed in the constructor so activation follows later mode changes. Dispose
			// removes this subscription.
			_oobManager.IsOobModeActiveChanged += OobManagerOnIsOobModeActiveChanged;
		}

		public void TryActivate()
		{
			// These checks run outside the lock; only the activation flag and subscriptions are
			// guarded.
			if (!_oobManager.IsOobModeActive)
			{
				this.LogInfo("Not enabling notifications, because IsOobModeActive is false.");
				return;
			}

			if (!_oemIntegrationInfo.ShowPreSetupMessages)
			{
				this.LogInfo("Not enabling notifications, because of ShowPreSetupMessages in IOemIntegrationInfo");
				return;
			}

			lock (_stateLock)
			{
				// This flag keeps repeated activation from subscribing the handlers twice.
				if (_active)
				{
					return;
				}

				_active = true;
				_nonCriticalNotificationScheduler.CanShowNotificationsChanged += NotificationSchedulerOnCanShowNotificationsChanged;
				_tobiiBackendCheckScheduler.NotificationsCheck += TobiiBackendCheckSchedulerOnNotificationsCheck;
				_tobiiBackendCheckScheduler.EnableForNotifications();
			}
		}

		private void Deactivate()
		{
			lock (_stateLock)
			{
				if (!_active)
				{
					return;
				}

				_active = false;
				RemoveNotification(NotificationIdentity.PreSetupMessage);
				_nonCriticalNotificationScheduler.CanShowNotificationsChanged -= NotificationSchedulerOnCanShowNotificationsChanged;
				_tobiiBackendCheckScheduler.NotificationsCheck -= TobiiBackendCheckSchedulerOnNotificationsCheck;
				_tobiiBackendCheckScheduler.DisableForNotifications();
			}
		}

		private void OobManagerOnIsOobModeActiveChanged(object sender, bool oobModeActive)
		{
			if (oobModeActive)
			{
				TryActivate();
			}
			else
			{
				Deactivate();
			}
		}

		private void TobiiBackendCheckSchedulerOnNotificationsCheck(object sender, EventArgs eventArgs)
		{
			// The backend check always passes null, so this path shows the latest notification, or
			// the default one if there is none.
			HandleExternalNotification(null);
		}

		private void NotificationSchedulerOnCanShowNotificationsChanged(object sender, EventArgs eventArgs)
		{
			TryShowLatestNotification();
		}

		private void HandleExternalNotification(ExternalNotification externalNotification)
		{
			lock (_stateLock)
			{
				// The type is compared after ToLower, so "PreSetup" matches. Any other type reuses
				// the latest notification, and the default is used only until one has been chosen.
				var preSetupNotification = externalNotification != null && externalNotification.MessageType.ToLower() == PresetupMessageTypeName
					? new PreSetupNotification(externalNotification.Title, externalNotification.Message, externalNotification.IconImgUri)
					: _latestNotification ?? _defaultPreSetupNotification;
				_latestNotification = preSetupNotification;
				// The lock is taken again inside TryShowLatestNotification, which works because
				// Monitor locks are reentrant on the same thread.
				TryShowLatestNotification();
			}
		}

		private void TryShowLatestNotification()
		{
			lock (_stateLock)
			{
				if (_latestNotification == null)
				{
					return;
				}

				// Nothing is queued when showing is not allowed. A later
				// CanShowNotificationsChanged event retries with the latest notification.
				if (!_nonCriticalNotificationScheduler.CanShowNotifications)
				{
					this.LogInfo("Not ready to show notifications, the least time since last launch time has not passed yet");
					return;
				}

				// Only the message text is compared. Because it is kept in the registry, the same
				// text is not shown again, even after a restart.
				if (_extNotificationsProvider.GetLastStoredMessage() == _latestNotification.Message)
				{
					return;
				}

				// The text is stored first, and any previous pre-setup notification is removed so
				// only one is shown at a time.
				_extNotificationsProvider.StoreLastShownMessage(_latestNotification.Message);
				RemoveNotification(NotificationIdentity.PreSetupMessage);
				ShowPreSetupNotification();
			}
		}

		private void ShowPreSetupNotification()
		{
			var preSetupNotification = new UserNotification(
				NotificationIdentity.PreSetupMessage,
				_latestNotification.Title,
				_latestNotification.Message,
				null,
				NotificationType.Info,
				null,
				false,
				NotificationResponseType.ActedOn,
				"");

			SendNotification(preSetupNotification);
		}

		public void Dispose()
		{
			_oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
			Deactivate();
		}

		public event EventHandler<UserNotification> NotificationSent;
		public event EventHandler<NotificationIdentity> NotificationRemoved;

		public bool CanHandleNotifications(NotificationIdentity notificationIdentity)
		{
			return notificationIdentity == NotificationIdentity.PreSetupMessage;
		}

		public void HandleNotification(NotificationResponseEventArgs notificationArgs)
		{
			// Acting on the notification opens the tray; any other response is only logged.
			if (notificationArgs.ResponseType == NotificationResponseType.ActedOn)
			{
				this.LogInfo("PRESETUP calling OPEN TRAY");
				OpenTrayEventHandler.OpenTray();
			}
			else
			{
				this.LogInfo(notificationArgs.NotificationIdentity + " notification was " + notificationArgs.ResponseType + " ticket: " + notificationArgs.NotificationTicket + " arguments: " + notificationArgs.Arguments);
			}
		}

		public void SendNotification(UserNotification notification)
		{
			NotificationSent?.Invoke(this, notification);
		}

		public void RemoveNotification(NotificationIdentity identity)
		{
			NotificationRemoved?.Invoke(this, identity);
		}
	}
}
