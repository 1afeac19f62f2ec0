/*
 * Caliburn.Micro screen that drives the tray from a simulator window. Its bindable properties read
 * and write the simulated observers, providers, voucher client and schedulers it is given. Its
 * methods fire signalled notifications, or voucher and notification checks, on demand. The
 * constructor fills the choice lists from enum values and fixed constants, seeds the device
 * capability, serial number and tray state, and starts the voucher manager. Setters that write to
 * engine-state observers raise NotifyOfPropertyChange; the pass-through voucher and notification
 * settings do not.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Caliburn.Micro;

    using Tobii.EyeX.Common.FirmwareUpdateContract;
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Core.InterProcessUtils;
    using Tobii.EyeX.Interaction.Foundation.Device;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Tray.BlackBars;
    using Tobii.EyeX.Interaction.Tray.Foundation;
    using Tobii.EyeX.Interaction.Tray.TobiiBackend;
    using Tobii.EyeX.Interaction.Tray.TrayNotifications;
    using Tobii.EyeX.Interaction.Tray.Updates.Flow;
    using Tobii.EyeX.Interaction.Tray.Updates.Poc;
    using Tobii.EyeX.Interaction.Tray.Vouchers;
    using Tobii.Interaction;
    using Tobii.UpdateService.Interface;

    public partial class SimulatedTrayStateViewModel : Screen
    {
        private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;

        private readonly SimulatedSignalledNotificationStateObserver _signalNotificationStateObserver;
        private readonly SimulatedETSerialNumberObserver _simulatedSerialNumberStateObserver;
        private readonly SimulatedTrackingDeviceCapabilityProvider _trackingDeviceCapabilityProvider;

        private readonly SimulatedEyeTrackerIntegrationTypeStateObserver _eyeTrackerIntegrationTypeStateObserver;
        private readonly SimulatedNonNativeAspectRatioAdaptionActiveStateObserver
            _nonNativeAspectRatioAdaptionActiveStateObserver;

        private readonly SimulatedTrayStateProvider _trayStateProvider;

        private readonly IVoucherManager _voucherManager;
        private readonly SimulatedClient _simulatedClient;
        private readonly SimulatedNonCriticalNotificationsScheduler _simulatedNonCriticalNotificationsScheduler;
        private readonly SimulatedTobiiBackendCheckScheduler _simulatedTobiiBackendCheckScheduler;

        /// <summary>
        /// Last serial number pushed into the simulated serial number observer; SentSerialNumber
        /// reads this copy, not the observer.
        /// </summary>
        string _sentSerialNumber;

        public SimulatedTrayStateViewModel(
            ITrayStateProvider trayStateProvider,
            IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver,
            INonNativeAspectRatioAdaptionActiveStateObserver nonNativeAspectRatioAdaptionActiveStateObserver,
            IEyeTrackerIntegrationTypeStateObserver eyeTrackerIntegrationTypeStateObserver,
            ITrackingDeviceCapabilityProvider trackingDeviceCapabilityProvider,
            IBlackBarsSelectionManager blackBarsSelectionManager,
            IVoucherManager voucherManager,
            IETSerialNumberStateObserver serialNumberStateObserver,
            INonCriticalNotificationScheduler nonCriticalNotificationScheduler,
            ITobiiBackendCheckScheduler tobiiBackendCheckScheduler,
            IVoucherClient voucherClient,
            ISignalNotificationStateObserver signalNotificationStateObserver,
            IUpdateManager updateManager,
            ISoftwareUpdateFlow softwareUpdateFlow)
        {
            _eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;

            // Each `as` cast keeps the simulated type so that its extra members can be called. The
            // constructor expects the simulated implementations: `as` yields null for any other
            // type, and later calls through these fields would then throw NullReferenceException.
            _signalNotificationStateObserver = signalNotificationStateObserver as SimulatedSignalledNotificationStateObserver;
            _simulatedSerialNumberStateObserver = serialNumberStateObserver as SimulatedETSerialNumberObserver;
            _trackingDeviceCapabilityProvider = trackingDeviceCapabilityProvider as SimulatedTrackingDeviceCapabilityProvider;
            _eyeTrackerIntegrationTypeStateObserver = eyeTrackerIntegrationTypeStateObserver as SimulatedEyeTrackerIntegrationTypeStateObserver;
            _nonNativeAspectRatioAdaptionActiveStateObserver = nonNativeAspectRatioAdaptionActiveStateObserver as SimulatedNonNativeAspectRatioAdaptionActiveStateObserver;
            _voucherManager = voucherManager;
            _simulatedClient = voucherClient as SimulatedClient;
            _simulatedNonCriticalNotificationsScheduler = nonCriticalNotificationScheduler as SimulatedNonCriticalNotificationsScheduler;
            _simulatedTobiiBackendCheckScheduler = tobiiBackendCheckScheduler as SimulatedTobiiBackendCheckScheduler;
            _updateManager = updateManager as SimulatedUpdateManager;
            _softwareUpdateFlow = softwareUpdateFlow;

            // Engine-side changes to the enabled state also refresh the EyeTrackingEnabled
            // binding, not only changes made through the setter.
            _eyeTrackingEnabledStateObserver.Changed += (sender, value) => NotifyOfPropertyChange(() => EyeTrackingEnabled);
            // Subscribing here lets the TrayState assignment at the end of the constructor already
            // reach TrayStateChanged if the provider raises it.
            _trayStateProvider = trayStateProvider as SimulatedTrayStateProvider;
            _trayStateProvider.TrayStateChanged += TrayStateChanged;

            // Enum.GetValues returns the values sorted by their underlying numbers, so the list
            // shows every TrayState in that order.
            var listTrayState = Enum.GetValues(typeof(TrayState)).Cast<TrayState>();
            TrayStates = new ObservableCollection<TrayState>();

            foreach (var stateItem in listTrayState)
            {
                TrayStates.Add(stateItem);
            }

            var listCapabilities = Enum.GetValues(typeof(DeviceCapability)).Cast<DeviceCapability>();
            ConnectedDeviceCapabilities = new ObservableCollection<DeviceCapability>();
            HighestEverConnectedDeviceCapabilities = new ObservableCollection<DeviceCapability>();

            // Both capability lists get every DeviceCapability value, so either property can be
            // set to any of them.
            foreach (var capability in listCapabilities)
            {
                HighestEverConnectedDeviceCapabilities.Add(capability);
                ConnectedDeviceCapabilities.Add(capability);
            }

            // Six fixed integration type strings. EyeTrackerIntegrationType can still hold a value
            // that is not in this list, such as its empty-string default.
            EyeTrackerIntegrationTypes = new ObservableCollection<string>
                                             {
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypeUnknown,
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypePeripheral,
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypeExternalDisplay,
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypeInternalBase,
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypeInternalDisplay,
                                                 EyetrackerIntegrationTypeStateExtensions
                                                     .EyetrackerIntegrationTypeHeadMounted,
                                             };

            // Only these two kinds can be triggered, matching the two cases
            // SignalNotificationsManager handles.
            SignalledNotificationTypes = new ObservableCollection<SignalledNotificationType>
                                             {
                                                 SignalledNotificationType.TurnOnScreenNotification,
                                                 SignalledNotificationType.DimScreenNotification
                                             };

            // Assigning through the properties rather than the fields runs their setters.
            // FullStream is therefore written as both the available and the current capability,
            // and change notifications are raised.
            this.CurrentDeviceCapability = DeviceCapability.FullStream;
            this.HighestEverConnectedDeviceCapability = DeviceCapability.FullStream;

            // The simulated serial number starts equal to the simulated client's
            // VoucherValidSerialNumber, and the setter pushes it into the serial number observer.
            this.SentSerialNumber = _simulatedClient.VoucherValidSerialNumber;
            // Sets to 500 ms the delay the black bars selection manager waits before showing its
            // duplicate display notification.
            blackBarsSelectionManager.DelayTimeMsBeforeShowingDuplicateDisplayNotification = 500;

            // The voucher manager starts here, before the initial tray state is set.
            _voucherManager.Run();

            // Set last, through the setter, so that the provider starts in Initializing and the
            // binding is notified once every other field is ready.
            this.TrayState = TrayState.Initializing;
        }

        /// <summary>
        /// Reads as enabled while the engine has not yet supplied a value.
        /// </summary>
        public bool EyeTrackingEnabled 
        { 
            get
            {
                return _eyeTrackingEnabledStateObserver.GetValueOrDefault(true);
            }

            set
            {
                _eyeTrackingEnabledStateObserver.SetValue(value);
                NotifyOfPropertyChange("EyeTrackingEnabled");
            }
        }

        public ObservableCollection<TrayState> TrayStates { get; private set; }

        public ObservableCollection<DeviceCapability> ConnectedDeviceCapabilities { get; private set; }

        public ObservableCollection<DeviceCapability> HighestEverConnectedDeviceCapabilities { get; private set; }

        public ObservableCollection<string> EyeTrackerIntegrationTypes { get; private set; }

        public ObservableCollection<SignalledNotificationType> SignalledNotificationTypes { get; private set; }

        public TrayState TrayState
        {
            get
            {
                return _trayStateProvider.TrayState;
            }

            set
            {
                // Choosing TrackingDisabled also turns eye tracking off before the provider's
                // state changes. Choosing any other state leaves eye tracking as it was, so it is
                // not turned back on.
                if (value == TrayState.TrackingDisabled)
                {
                    this.EyeTrackingEnabled = false;
                }

                _trayStateProvider.TrayState = value;
                NotifyOfPropertyChange("TrayState");
            }
        }

        public DeviceCapability CurrentDeviceCapability
        {
            get { return _trackingDeviceCapabilityProvider.CurrentDeviceCapability; }
            set
            {
                // Available and current capability are always set together to the same value,
                // while the getter reads only the current one.
                _trackingDeviceCapabilityProvider.AvailableDeviceCapability = value;
                _trackingDeviceCapabilityProvider.CurrentDeviceCapability = value;
                NotifyOfPropertyChange("CurrentDeviceCapability");
            }
        }

        public DeviceCapability HighestEverConnectedDeviceCapability
        {
            get { return _trackingDeviceCapabilityProvider.HighestEverConnectedDeviceCapability; }
            set
            {
                _trackingDeviceCapabilityProvider.HighestEverConnectedDeviceCapability = value;
                NotifyOfPropertyChange("HighestEverConnectedDeviceCapability");
            }
        }

        public System.Collections.Generic.IEnumerable<FirmwareUpdateInformation.UpdateState> FirmwareUpdateStates { get; set; }

        /// <summary>
        /// Reads as true until the engine-state observer has a value; the setter replaces the
        /// observer's CurrentValue directly.
        /// </summary>
        public bool BlackBarsModeActive
        {
            get
            {
                return _nonNativeAspectRatioAdaptionActiveStateObserver.GetValueOrDefault(true);
            }

            set
            {
                _nonNativeAspectRatioAdaptionActiveStateObserver.CurrentValue = new EngineStateValue<bool>(value);
                NotifyOfPropertyChange("BlackBarsModeActive");
            }
        }

        /// <summary>
        /// Defaults to an empty string when no value is set. Any string is accepted, not only the
        /// entries in EyeTrackerIntegrationTypes.
        /// </summary>
        public string EyeTrackerIntegrationType
        {
            get
            {
                return _eyeTrackerIntegrationTypeStateObserver.GetValueOrDefault(string.Empty);
            }

            set
            {
                _eyeTrackerIntegrationTypeStateObserver.CurrentValue = new EngineStateValue<string>(value);
                NotifyOfPropertyChange("EyeTrackerIntegrationType");
            }
        }

        /// <summary>
        /// Selected kind for TriggerSignalledNotification. It raises no change notification, so
        /// code that sets it does not update the view.
        /// </summary>
        public SignalledNotificationType SignalledNotificationType
        {
            get; 
            set;
        }

        /// <summary>
        /// Fires the currently selected kind through the simulated signal observer.
        /// </summary>
        public void TriggerSignalledNotification()
        {
            _signalNotificationStateObserver.SimulateNotificationSignal(this.SignalledNotificationType);
        }

        /// <summary>
        /// This and the voucher and external notification properties below pass straight through to
        /// the simulated client or scheduler without NotifyOfPropertyChange.
        /// </summary>
        public bool ShowVoucher
        {
            get { return _simulatedClient.ShowVoucher; }
            set { _simulatedClient.ShowVoucher = value; }
        }

        public bool ShouldShowNonCriticalNotifications
        {
            get { return _simulatedNonCriticalNotificationsScheduler.CanShowNotifications; }
            set { _simulatedNonCriticalNotificationsScheduler.CanShowNotifications = value; }
        }
        
        public string VoucherCampaignId
        {
            get { return _simulatedClient.VoucherCampaignId; }
            set { _simulatedClient.VoucherCampaignId = value; }
        }

        public string VoucherValidSerialNumber
        {
            get { return _simulatedClient.VoucherValidSerialNumber; }
            set { _simulatedClient.VoucherValidSerialNumber = value; }
        }
        
        /// <summary>
        /// The setter stores the value and pushes it to the simulated serial number observer;
        /// setting the same value again pushes it again.
        /// </summary>
        public string SentSerialNumber
        {
            get
            {
                return _sentSerialNumber;
            }
            set
            {
                _sentSerialNumber = value;
                _simulatedSerialNumberStateObserver.SetSerialNumber(value);
            }
        }

        /// <summary>
        /// Asks the simulated backend check scheduler to raise a voucher check now.
        /// </summary>
        public void CheckVouchers()
        {
            _simulatedTobiiBackendCheckScheduler.RaiseVoucherCheck();
        }

        /// <summary>
        /// Title of the external notification held by the simulated client.
        /// </summary>
        public string ExternalNotificationTitle
        {
            get { return _simulatedClient.ExternalNotificationTitle; }
            set { _simulatedClient.ExternalNotificationTitle = value; }
        }

        public string ExternalNotificationMessage
        {
            get { return _simulatedClient.ExternalNotificationMessage; }
            set { _simulatedClient.ExternalNotificationMessage = value; }
        }

        public string ExternalNotificationMessageType
        {
            get { return _simulatedClient.ExternalNotificationMessageType; }
            set { _simulatedClient.ExternalNotificationMessageType = value; }
        }

        /// <summary>
        /// Asks the simulated backend check scheduler to raise a notifications check now.
        /// </summary>
        public void CheckNotifications()
        {
            _simulatedTobiiBackendCheckScheduler.RaiseNotificationsCheck();
        }
    }
}
