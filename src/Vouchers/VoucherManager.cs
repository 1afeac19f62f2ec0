/*
 * Asks a voucher service about the current eye tracker and turns the answer into one active
 * voucher, a single user notification and a per-user registry record. Run tracks the serial
 * number, loads the stored voucher info and enables the backend scheduler, whose VoucherCheck
 * events drive CheckForNewVouchers; Halt undoes this and clears the active voucher. Each reply
 * goes through HandleVoucher, which clears the old voucher when none is to be shown or a different
 * campaign arrives, drops links that are not absolute http or https, and carries over the stored
 * Notified flag. TryNotify announces the voucher once, when the scheduler allows it, and persists
 * that it did. Responses to the notification come back through HandleNotification.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.Oob;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
	public class VoucherManager : IVoucherManager, INotificationProvider, ITrayModule
	{
		private readonly IServiceTagProvider _serviceTagProvider;
		private readonly IOobManager _oobManager;
		private readonly IUserSettings _userSettings;
		private readonly ITrackingDeviceTypeProvider _trackingDeviceTypeProvider;
		private readonly IETSerialNumberStateObserver _serialNumberStateObserver;
		private readonly IETPlatformStateObserver _platformStateObserver;
		private readonly IEtSubPlatformStateObserver _subplatformStateObserver;
		private readonly INonCriticalNotificationScheduler _nonCriticalNotificationScheduler;
		private readonly IRegistryTobiiDataProvider _registryTobiiDataProvider;
		private readonly IStatisticsRecorder _statisticsRecorder;
		private readonly ITobiiBackendCheckScheduler _tobiiBackendCheckScheduler;
		private readonly IVoucherClient _voucherClient;
		private readonly IVoucherData _voucherData;
		/// <summary>
		/// The voucher currently offered, or null when there is none. Assigning it through
		/// ActiveVoucher raises ActiveVoucherChanged.
		/// </summary>
		private VoucherMessage _activeVoucher;
		/// <summary>
		/// The last valid serial number, or null after an invalid value arrives; voucher checks are
		/// skipped while it is null or empty.
		/// </summary>
		private string _serialNumber;
		/// <summary>
		/// Voucher info read from the registry in Run. It is used only to copy the Notified flag
		/// onto a reply for the same campaign.
		/// </summary>
		private VoucherMessage _storedVoucher;
	    /// <summary>
	    /// Guards clearing and notifying, which are reached both from voucher checks and from the
	    /// notification scheduler's event.
	    /// </summary>
	    private readonly object _lockObject = new object();

		public VoucherManager(IOobManager oobManager, IUserSettings userSettings, IServiceTagProvider serviceTagProvider, ITrackingDeviceTypeProvider trackingDeviceTypeProvider,
			IETSerialNumberStateObserver serialNumberStateObserver, IETPlatformStateObserver platformStateObserver, IEtSubPlatformStateObserver subplatformStateObserver,
			INonCriticalNotificationScheduler nonCriticalNotificationScheduler, IRegistryTobiiDataProvider registryTobiiDataProvider, IStatisticsRecorder statisticsesRecorder,
			ITobiiBackendCheckScheduler tobiiBackendCheckScheduler, IVoucherClient voucherClient, IVoucherData voucherData)
		{
			_oobManager = oobManager;
			_userSettings = userSettings;
			_serviceTagProvider = serviceTagProvider;
			_trackingDeviceTypeProvider = trackingDeviceTypeProvider;
			_serialNumberStateObserver = serialNumberStateObserver;
			_platformStateObserver = platformStateObserver;
			_subplatformStateObserver = subplatformStateObserver;
			_nonCriticalNotificationScheduler = nonCriticalNotificationScheduler;
			_registryTobiiDataProvider = registryTobiiDataProvider;
			_statisticsRecorder = statisticsesRecorder;
			_tobiiBackendCheckScheduler = tobiiBackendCheckScheduler;
			_voucherClient = voucherClient;
			_voucherData = voucherData;
			// Voucher checks run on the backend scheduler's VoucherCheck event, and a pending
			// notification is retried whenever permission to show notifications changes.
			_tobiiBackendCheckScheduler.VoucherCheck += (sender, args) => CheckForNewVouchers();
            _nonCriticalNotificationScheduler.CanShowNotificationsChanged += (sender, args) => TryNotify();
		}

		public event EventHandler<VoucherMessage> ActiveVoucherChanged;

		public bool ShowBadgeForVoucher
		{
			// True only while a voucher is active and the tray has not yet shown it;
			// MarkActiveVoucherAsSeenInTray makes it false.
			get { return ActiveVoucher != null && !ActiveVoucher.SeenInTray; }
		}

		public void Run()
		{
			_serialNumberStateObserver.Changed += OnSerialNumberChanged;
			// Reads the current value at once, so a serial number known before subscribing is not
			// missed until the next change.
			OnSerialNumberChanged(null, _serialNumberStateObserver.CurrentValue);
			_storedVoucher = _registryTobiiDataProvider.GetStoredVoucherInfo();
			// Enabling comes last, after the serial number and stored voucher that later checks
			// rely on have been loaded.
			_tobiiBackendCheckScheduler.EnableForVouchers();
		}

		public void Halt()
		{
			_serialNumberStateObserver.Changed -= OnSerialNumberChanged;
			_tobiiBackendCheckScheduler.DisableForVouchers();
			// Setting null through the property raises ActiveVoucherChanged; the registry values
			// and any notification already shown are left as they are.
			ActiveVoucher = null;
		}

		public void MarkActiveVoucherAsSeenInTray()
		{
			// Returns without raising the event when there is no voucher or it was already seen,
			// so listeners hear of a given voucher being seen at most once.
			if (_activeVoucher == null || _activeVoucher.SeenInTray)
			{
				return;
			}
			_activeVoucher.SeenInTray = true;
			ActiveVoucherChanged?.Invoke(this, _activeVoucher);
		}

		#region privates

		public VoucherMessage ActiveVoucher
		{
			get { return _activeVoucher; }
			private set
			{
				_activeVoucher = value;
				ActiveVoucherChanged?.Invoke(this, _activeVoucher);
			}
		}

		private async void CheckForNewVouchers()
		{
			// Only Et4C devices with a known serial number are checked; any other device type or a
			// missing serial number ends the check without a request.
			if (_trackingDeviceTypeProvider.DeviceType != TrackingDeviceType.Et4C || _serialNumber.IsNullOrEmpty())
			{
				return;
			}

			var serviceTag = _serviceTagProvider.GetServiceTag();
			var manufacturer = _serviceTagProvider.GetManufacturer();
			// Missing platform values are sent as empty strings.
			var platform = _platformStateObserver.GetValueOrDefault("");
			var subPlatform = _subplatformStateObserver.GetValueOrDefault("");

			Tobii.Common.Logging.LogExtensions.LogDebug(this, "VoucherManager.CheckForNewVouchers s/n " + _serialNumber + " manufacturer " + manufacturer + " serviceTag " + serviceTag);

			var request = new VoucherRequest(_serialNumber, serviceTag, manufacturer, platform, subPlatform);
			var uri = _userSettings.Vouchers.ServiceUri;
			// The client is initialized again before every request, so a changed service URI in
			// user settings takes effect on the next check.
			_voucherClient.Init(uri, _voucherData.SharedSeed, _voucherData.SharedKeyForEncryption);

			try
			{
				// Failures of the request or of handling its reply are logged as warnings and end
				// the check; a null reply changes nothing.
				var msg = await _voucherClient.RequestData<Voucher>(request);
                
				if( msg == null )
				    return;

				var vm = new VoucherMessage(msg);

				HandleVoucher(vm);
			}
			catch (Exception ex)
			{
				Tobii.Common.Logging.LogExtensions.LogWarning(this, "VoucherManager.CheckForNewVouchers" + ex.Message );
			}
		}

		private void HandleVoucher(VoucherMessage voucher)
		{
			if (voucher == null)
			{
				return;
			}

			// A reply with Show false means no voucher is offered. The active voucher is treated
			// as redeemed: it is cleared, a stored campaign is recorded as redeemed, and the
			// notification is withdrawn.
			if (!voucher.Show)
			{
				LogExtensions.LogDebug(this, "HandleVoucher - No voucher available");
				HandleVoucherWasRedeemed();
				return;
			}
			else
			{
				// A different campaign ID replaces the active voucher, so the old one is cleared
				// first and the new one becomes active below. A reply for the same campaign keeps
				// the existing ActiveVoucher and its flags.
				if (ActiveVoucher != null && voucher.CampaignId != ActiveVoucher.CampaignId)
				{
					LogExtensions.LogDebug(this, "HandleVoucher - new voucher received before active was cleared");
					HandleVoucherWasRedeemed();
				}
				
			}

			// The link check runs after any clearing, so a new campaign with an invalid link still
			// removes the old voucher but activates nothing.
			if (!ValidateUri(voucher.Link))
			{
				var badUri = voucher.Link ?? string.Empty;
				LogExtensions.LogError(this, "Voucher uri is not a valid URI, voucher will be ignored. " + badUri);
				return;
			}

			// Copies Notified from the stored record of the same campaign, so a voucher already
			// announced when the record was saved is not announced again.
			SetStoredVoucherInformation(voucher);

			if (ActiveVoucher == null)
			{
				LogExtensions.LogDebug(this, "HandleVoucher - New voucher with campaign id " + voucher.CampaignId);
				ActiveVoucher = voucher;
				// Writing to the registry here records a new.voucher.received statistic only if no
				// campaign ID was stored yet.
				StoreVoucherInfoToRegistry(ActiveVoucher);
			}

			// Called for every reply that is shown, so a voucher whose notification was deferred
			// is retried on each check.
			TryNotify();
		}

		private void HandleVoucherWasRedeemed()
		{
		    lock (_lockObject)
		    {
		        ActiveVoucher = null;
		        ClearVoucherInfoFromRegistry();
		        RemoveNotification(NotificationIdentity.Voucher);
		    }

		}

		private void SetStoredVoucherInformation(VoucherMessage voucher)
		{
			// Example: a stored campaign 5 with Notified true and a reply for campaign 5 gives the
			// reply Notified true, so TryNotify skips it; a reply for campaign 6 keeps its own
			// flag.
			if (_storedVoucher != null && _storedVoucher.CampaignId == voucher.CampaignId)
			{
				voucher.Notified = _storedVoucher.Notified;
			}
		}

		private void TryNotify()
		{
			lock (_lockObject)
			{
				// Notifies at most once per voucher. A missing voucher, one already notified, or a
				// scheduler that forbids notifications returns without any change.
				if (ActiveVoucher == null || ActiveVoucher.Notified || !_nonCriticalNotificationScheduler.CanShowNotifications)
				{
					return;
				}
				Tobii.Common.Logging.LogExtensions.LogDebug(this, "HandleVoucher - Notify voucher with campaign id " + ActiveVoucher.CampaignId);
				ShowVoucherNotification(ActiveVoucher);
				// The flag is set and persisted inside the lock right after sending, so a
				// concurrent call from the scheduler's event cannot send a second notification.
				ActiveVoucher.Notified = true;
				StoreVoucherInfoToRegistry(ActiveVoucher);
			}
			
		}

		private void ShowVoucherNotification(VoucherMessage voucher)
		{
			// The voucher's message, link and campaign ID go with the notification;
			// HandleNotification treats the response's Arguments as the link to open.
			var userNotification = new UserNotification(NotificationIdentity.Voucher, "Tobii", voucher.Message, voucher.Link, NotificationType.Info, null, false,
				NotificationResponseType.ActedOn, voucher.CampaignId);
			SendNotification(userNotification);
		}

		private void OnSerialNumberChanged(object sender, EngineStateValue<string> e)
		{
			// A missing or invalid value clears the serial number, which stops voucher checks
			// until a valid one arrives.
			if (e == null || !e.IsValid)
			{
				LogExtensions.LogInfo(this, "TobiiBackendCheckScheduler.SerialNumberStateObserver_Changed - Value is not valid.");
				_serialNumber = null;
				return;
			}
			_serialNumber = e.Value;
		}

		private void ClearVoucherInfoFromRegistry()
		{
			try
			{
				using var subkey = Registry.CurrentUser.OpenSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
				if (subkey == null) return;
				// A stored campaign ID is recorded as voucher.redeemed before it is deleted; with
				// no key or no value nothing is recorded. Any exception is logged and ignored.
				if (subkey.GetValue("CampaignId") != null)
				{
					_statisticsRecorder.Record("voucher.redeemed", subkey.GetValue("CampaignId"));
					subkey.DeleteValue("CampaignId");
				}
				if (subkey.GetValue("Notified") != null)
				{
					subkey.DeleteValue("Notified");
				}
			}
			catch (Exception ex)
			{
				Tobii.Common.Logging.LogExtensions.LogWarning(this, "VoucherManager.ClearVoucherInfoFromRegistry - Exception while deleting vouchers" + ex.Message);
			}
		}

		private void StoreVoucherInfoToRegistry(VoucherMessage voucher)
		{
			try
			{
				// Opens the key for writing, or creates it when it does not exist yet.
				using var subkey = Registry.CurrentUser.OpenSubKey(_userSettings.Vouchers.VouchersRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree)
							 ?? Registry.CurrentUser.CreateSubKey(_userSettings.Vouchers.VouchersRegKey);
				if (subkey == null)
				{
					return;
				}
				// With no campaign stored yet, this voucher is counted as new once; later writes
				// only update the two values.
				if (subkey.GetValue("CampaignId") == null)
				{
					_statisticsRecorder.Record("new.voucher.received", voucher.CampaignId);
				}
				subkey.SetValue("CampaignId", voucher.CampaignId);
				subkey.SetValue("Notified", voucher.Notified);
			}
			catch (UnauthorizedAccessException ex)
			{
				Tobii.Common.Logging.LogExtensions.LogWarning(this, "VoucherManager.StoreVoucherToRegistry" + ex.Message);
			}
		}

		/// <summary>
		/// Accepts only non-empty absolute URIs with an http or https scheme. A relative path or a
		/// mailto URI returns false, and malformed text is caught and also returns false.
		/// </summary>
		private static bool ValidateUri(string uri)
		{
			try
			{
				if (uri.IsNullOrEmpty())
				{
					return false;
				}
				var u = new Uri(uri, UriKind.Absolute);
				return u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps;
			}
			catch (UriFormatException)
			{
			}
			return false;
		}

		#endregion

		#region Implementation of INotificationProvider

		public event EventHandler<UserNotification> NotificationSent;
		public event EventHandler<NotificationIdentity> NotificationRemoved;

		public bool CanHandleNotifications(NotificationIdentity notificationIdentity)
		{
			// Only voucher notifications are routed to this provider.
			return notificationIdentity == NotificationIdentity.Voucher;
		}

		public void HandleNotification(NotificationResponseEventArgs notificationArgs)
		{
			if (notificationArgs.ResponseType == NotificationResponseType.ActedOn)
			{
				if (_oobManager.IsOobModeActive)
				{
					// click action only opens EDI in oob mode.
					OpenTrayEventHandler.OpenTray();
				}
				else if (ValidateUri(notificationArgs.Arguments))
				{
					// The link is checked again before it is started, so only http or https
					// addresses are opened.
					Process.Start(notificationArgs.Arguments);
				}
				else
				{
					LogExtensions.LogError(this, "Voucher uri is not a valid URI, voucher link will not be opened. " + (notificationArgs.Arguments ?? string.Empty));
				}

			}
			else
			{
				// Responses other than ActedOn are only logged.
				LogExtensions.LogInfo(this, notificationArgs.NotificationIdentity + " notification was " + notificationArgs.ResponseType + " ticket: "
					+ notificationArgs.NotificationTicket + " arguments: " + notificationArgs.Arguments);
			}
		}

		private void SendNotification(UserNotification userNotification)
		{
			NotificationSent?.Invoke(this, userNotification);
		}

		private void RemoveNotification(NotificationIdentity notificationIdentity)
		{
			NotificationRemoved?.Invoke(this, notificationIdentity);
		}

		#endregion
	}
}
