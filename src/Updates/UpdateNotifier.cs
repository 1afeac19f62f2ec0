/*
 * Decides when to tell the user that software updates are available and tracks which updates the
 * user has already seen. Statuses arrive from the update manager's event and from the continuous
 * check. ValidateStatus drops updates already stored in the registry, compares the rest with
 * CheckedUpdates and sets UnattendedUpdatesAvailable, whose setter raises
 * UnattendedUpdatesAvailableChanged and shows or removes the tray notification.
 * MarkUpdatesAsChecked records the current set in memory and merges it into an XML list in the
 * registry. Run subscribes to all four sources and starts the continuous check; Halt undoes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Tray.Updates.Flow;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
	public class UpdateNotifier : IUpdateNotifier, INotificationProvider, ITrayModule
	{
		/// <summary>
		/// Registry value holding the XML-serialized array of updates the user has marked as
		/// checked; unlike CheckedUpdates, it survives restarts.
		/// </summary>
		private const string CheckForUpdatesValue = "CheckedUpdates";
		private const string TobiiEyeXRegistryKey = "Software\\Tobii\\EyeX";
		private readonly ISoftwareUpdateFlow _softwareUpdateFlow;
		private readonly UpdateService.Interface.IUpdateManager _updateManager;
		private readonly IContinuousUpdateCheck _continuousUpdateCheck;
		private readonly INonCriticalNotificationScheduler _nonCriticalNotificationScheduler;
		private readonly IStatisticsRecorder _statisticsRecorder;

		/// <summary>
		/// Updates marked as checked in this session; null until MarkUpdatesAsChecked assigns the
		/// present set.
		/// </summary>
		private Update[] CheckedUpdates { get; set; }
		/// <summary>
		/// The latest status's updates after registry filtering; every ValidateStatus replaces
		/// this, even when the filtered list is empty.
		/// </summary>
		private Update[] _presentUpdates = null;

		private bool _unattendedUpdatesAvailable;

		public event EventHandler<bool> UnattendedUpdatesAvailableChanged;

		public UpdateNotifier(ISoftwareUpdateFlow softwareUpdateFlow,
		                      UpdateService.Interface.IUpdateManager updateManager,
		                      IContinuousUpdateCheck continuousUpdateCheck,
		                      INonCriticalNotificationScheduler nonCriticalNotificationScheduler,
		                      IStatisticsRecorder statisticsRecorder)
		{
			_softwareUpdateFlow = softwareUpdateFlow;
			_updateManager = updateManager;
			_continuousUpdateCheck = continuousUpdateCheck;
			_nonCriticalNotificationScheduler = nonCriticalNotificationScheduler;
			_statisticsRecorder = statisticsRecorder;

			// Init is called once, at construction, before Run subscribes to the manager and reads
			// IsFaulted.
			_updateManager.Init();
		}

		public void Run()
		{
			_updateManager.GetAvailableUpdatesCompleted += OnGetAvailableUpdatesCompleted;
			_continuousUpdateCheck.UpdateFound += OnUpdateFoundByContinuousUpdateCheck;
			_nonCriticalNotificationScheduler.CanShowNotificationsChanged += NotificationSchedulerOnCanShowNotificationsChanged;
			_softwareUpdateFlow.UpdatesChecked += SoftwareUpdateFlowOnUpdatesChecked;
			_continuousUpdateCheck.Start();

			if (_updateManager.IsFaulted)
			{
				DisplayUpdaterIsFaultedWarning();
			}
		}

		public void Halt()
		{
			_updateManager.GetAvailableUpdatesCompleted -= OnGetAvailableUpdatesCompleted;
			_continuousUpdateCheck.UpdateFound -= OnUpdateFoundByContinuousUpdateCheck;
			_nonCriticalNotificationScheduler.CanShowNotificationsChanged -= NotificationSchedulerOnCanShowNotificationsChanged;
			_softwareUpdateFlow.UpdatesChecked -= SoftwareUpdateFlowOnUpdatesChecked;
			_continuousUpdateCheck.Stop();
		}

		public bool UnattendedUpdatesAvailable
		{
			get { return _unattendedUpdatesAvailable; }
			private set
			{
				// Only a real change raises the event and touches the notification.
				if (_unattendedUpdatesAvailable == value)
				{
					return;
				}
				_unattendedUpdatesAvailable = value;
				UnattendedUpdatesAvailableChanged.Raise(this, _unattendedUpdatesAvailable);

				// If notifications cannot be shown yet, the flag stays true and
				// NotificationSchedulerOnCanShowNotificationsChanged shows the notification once
				// they can.
				if (_unattendedUpdatesAvailable && _nonCriticalNotificationScheduler.CanShowNotifications)
				{
					ShowUpdatesAvailableNotification();
				}
				else if (!_unattendedUpdatesAvailable)
				{
					RemoveNotification(NotificationIdentity.UpdateFound);
				}
			}
		}

		public void MarkUpdatesAsChecked()
		{
			// Stores the filtered set from the last status. The registry list is merged with this
			// set rather than replaced; see UpdatePersistedUpdates.
			CheckedUpdates = _presentUpdates;
			UnattendedUpdatesAvailable = false;
			UpdatePersistedUpdates(_presentUpdates);
		}

		public void CheckForAvailableUpdates()
		{
			try
			{
				// Clearing the flag first removes any notification already shown; the result
				// arrives later through OnGetAvailableUpdatesCompleted.
				UnattendedUpdatesAvailable = false;
				_updateManager.BeginGetAvailableUpdatesAsync();
			}
			catch (Exception e) // Catch all exceptions, we don't want to crash just because we can't get updates.
			{
				this.LogWarning("Failed to connect to Tobii Updater Service: " + e);
			}
		}

		private void ShowUpdatesAvailableNotification()
		{
			DisplayNewUpdatesAvailableNotification();
		}

		private void DisplayNewUpdatesAvailableNotification()
		{
			var notification = new UserNotification(
				NotificationIdentity.UpdateFound,
				LanguageResources.TrayNotification_MessageHeading_UpdateAvailableTitle,
				LanguageResources.TrayNotification_MessageBody_UpdateAvailableMessage,
				null,
				NotificationType.Info,
				null,
				false,
				NotificationResponseType.ActedOn,
				string.Empty)
			{
				ForceDisplay = false
			};

			SendNotification(notification);
		}

		private void SoftwareUpdateFlowOnUpdatesChecked(object sender, EventArgs eventArgs)
		{
			MarkUpdatesAsChecked();
		}

		private void OnGetAvailableUpdatesCompleted(object sender, Common.Events.GenericEventArgs<UpdateStatus> e)
		{
			var status = e.Value;
			ValidateStatus(status);
		}

		private void ValidateStatus(UpdateStatus status)
		{
			_presentUpdates = status.Updates;
			// Updates already persisted as checked are removed here, so each name and version
			// raises a notification only once, even across restarts.
			_presentUpdates = DoNotShowUpdateNotificationMoreThanOnceForEachUpdate(_presentUpdates);

			// An empty or missing list leaves the flag unchanged, so a notification already shown
			// stays up.
			if (_presentUpdates == null || !_presentUpdates.Any())
			{
				return;
			}

			if (!PresentUpdatesHasBeenCheckedByUser())
			{
				UnattendedUpdatesAvailable = true;
			}
		}

		/// <summary>
		/// Returns true only when CheckedUpdates holds a name-and-version-string match for every
		/// present update. For example, checked {A 1.0} with present {A 1.0, B 2.0} fails on B and
		/// returns false.
		/// </summary>
		private bool PresentUpdatesHasBeenCheckedByUser()
		{
			if (CheckedUpdates == null)
			{
				return false;
			}

			foreach (var update in _presentUpdates)
			{
				if (!CheckedUpdates.Any(u => u.Name == update.Name && u.Version == update.Version))
				{
					return false;
				}
			}
			return true;
		}

		private void OnUpdateFoundByContinuousUpdateCheck(object sender, UpdateStatus status)
		{
			ValidateStatus(status);
		}

		private void UpdatePersistedUpdates(Update[] presentUpdates)
		{
			if (presentUpdates == null)
			{
				return;
			}

			var persistedUpdates = GetPersistedUpdates<Update[]>();

			// This branch is also reached when the stored XML could not be read; the list is then
			// overwritten with the present updates alone.
			if (persistedUpdates == null)
			{
				PersistUpdates(presentUpdates);
				return;
			}

			// Merges by name: persisted entries that share a name with any present update are
			// dropped, then the present ones are appended. For example, persisted {A 1.0, C 3.0}
			// plus present {A 1.1} gives {C 3.0, A 1.1}.
			var updatesToBePersisted = persistedUpdates.ToList();

			foreach (var present in presentUpdates)
			{
				updatesToBePersisted.RemoveAll(p => p.Name == present.Name);
			}
			updatesToBePersisted.AddRange(presentUpdates);

			PersistUpdates(updatesToBePersisted.ToArray());
		}

		private Update[] DoNotShowUpdateNotificationMoreThanOnceForEachUpdate(Update[] presentUpdates)
		{
			if (presentUpdates == null)
			{
				return null;
			}

			var persistedUpdates = GetPersistedUpdates<Update[]>();

			if (persistedUpdates == null)
			{
				return presentUpdates;
			}

			var persistedList = persistedUpdates.ToList();
			var presentList = presentUpdates.ToList();

			foreach (var persisted in persistedList)
			{
				// Matches on name plus the parsed Version, not the raw string that
				// PresentUpdatesHasBeenCheckedByUser compares. A version that Version.Parse
				// rejects makes this throw out of ValidateStatus.
				presentList.RemoveAll(p => (p.Name == persisted.Name) && (Version.Parse(p.Version) == Version.Parse(persisted.Version)));
			}

			return presentList.ToArray();
		}

		private void PersistUpdates<T>(IList<T> updates)
		{
			using (var regKey = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey, true))
			{
				if (regKey == null)
				{
					this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
					return;
				}

				try
				{
					// SerializeToString<T> serializes as T[]. This fits callers that pass Update[]
					// with T as Update, and matches GetPersistedUpdates<Update[]>, which
					// deserializes typeof(Update[]).
					regKey.SetValue(CheckForUpdatesValue, SerializeToString<T>(updates), RegistryValueKind.String);
				}
				catch (Exception e)
				{
					this.LogError("PersistUpdates - unable to serialize", e);
				}
			}
		}

		private static string SerializeToString<T>(object value)
		{
			var serializer = new XmlSerializer(typeof(T[]));
			using (var textWriter = new StringWriter())
			{
				serializer.Serialize(textWriter, value);
				return textWriter.ToString();
			}
		}

		private T GetPersistedUpdates<T>()
		{
			using (var regKey = Registry.LocalMachine.OpenSubKey(TobiiEyeXRegistryKey, true))
			{
				if (regKey == null)
				{
					this.LogError("Failed to create key " + TobiiEyeXRegistryKey);
					return default(T);
				}

				try
				{
					// A missing key, a missing value and unreadable XML all yield default(T),
					// which callers treat as nothing persisted.
					var value = (string)regKey.GetValue(CheckForUpdatesValue);
					if (value == null)
					{
						return default(T);
					}

					return DeserializeFromString<T>(value);
				}
				catch (Exception e)
				{
					this.LogError("GetPersistedUpdates - unable to deserialize", e);
				}
				return default(T);
			}
		}

		private void NotificationSchedulerOnCanShowNotificationsChanged(object sender, EventArgs eventArgs)
		{
			// Shows the deferred notification once the scheduler allows it, provided the flag is
			// still set.
			if (_nonCriticalNotificationScheduler.CanShowNotifications && _unattendedUpdatesAvailable)
			{
				ShowUpdatesAvailableNotification();
			}
		}

		private static T DeserializeFromString<T>(string xml)
		{
			var serializer = new XmlSerializer(typeof(T));
			using (var strReader = new StringReader(xml))
			{
				return (T)serializer.Deserialize(strReader);
			}
		}

		private void DisplayUpdaterIsFaultedWarning()
		{
			var notification = new UserNotification(
				NotificationIdentity.AutoUpdaterFault,
				LanguageResources.TrayNotification_MessageHeading_AutoupdateBrokenHeader,
				LanguageResources.TrayNotification_MessageBody_AutoupdateBrokenText,
				null,
				NotificationType.Warning,
				null,
				false,
				NotificationResponseType.ActedOn,
				string.Empty);

			SendNotification(notification);
		}

		public event EventHandler<UserNotification> NotificationSent;

		public event EventHandler<NotificationIdentity> NotificationRemoved;

		public bool CanHandleNotifications(NotificationIdentity notificationIdentity)
		{
			return notificationIdentity == NotificationIdentity.AutoUpdaterFault
			       || notificationIdentity == NotificationIdentity.UpdateFound;
		}

		public void HandleNotification(NotificationResponseEventArgs notificationArgs)
		{
			// Acting on the fault warning records a statistic and opens the support link. Acting
			// on the update notice marks the updates as checked and then starts the update flow.
			// Other responses are only logged.
			if (notificationArgs.ResponseType == NotificationResponseType.ActedOn)
			{
				if (notificationArgs.NotificationIdentity == NotificationIdentity.AutoUpdaterFault)
				{
					_statisticsRecorder.Record("tray.gotosupport");
					var link = SupportLinkHelper.GetSupportLink();
					System.Diagnostics.Process.Start(link);
				}
				else if (notificationArgs.NotificationIdentity == NotificationIdentity.UpdateFound)
				{
					MarkUpdatesAsChecked();
					_softwareUpdateFlow.RunCheckForUpdates();
				}
			}
			else
			{
				this.LogInfo(notificationArgs.NotificationIdentity + " notification was " + notificationArgs.ResponseType + " ticket: " + notificationArgs.NotificationTicket + " arguments: " + notificationArgs.Arguments);
			}
		}

		public void SendNotification(UserNotification notification)
		{
			// Both events are raised only when a handler is attached; otherwise the notification
			// goes nowhere.
			if (NotificationSent != null)
			{
				NotificationSent(this, notification);
			}
		}

		public void RemoveNotification(NotificationIdentity identity)
		{
			if (NotificationRemoved != null)
			{
				NotificationRemoved(this, identity);
			}
		}
	}
}
