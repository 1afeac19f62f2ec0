/*
 * Maps the tray's current state to at most one tray panel message and publishes it through
 * TrayPanelMessageChanged. Run subscribes to black bars confirmation, device type and feature
 * availability changes, seeds the confirmation flag and refreshes; tray state changes from the
 * base class also refresh. Each Refresh builds a new message from the tray state, device type,
 * feature availability and confirmation flag, or null when nothing should be shown. Clickable
 * messages launch configuration flows, open the support link or confirm the black bars selection.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Tray.BlackBars;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelMessageManager : TrayModuleBase, ITrayPanelMessageManager
    {
        private readonly IBlackBarsSelectionManager _blackBarsSelectionManager;
        /// <summary>
        /// Mirrors the black bars manager's NeedUserConfirmation and is read only in the Tracking
        /// state.
        /// </summary>
        private bool _showConfirmScreenAdjustmentsMessage;
        private readonly IConfigurationFlowLauncher _configurationFlowLauncher;
        private readonly ITrackingDeviceTypeProvider _deviceInformation;
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private TrayPanelMessage _trayPanelMessage;
        /// <summary>
        /// Resolved once at construction; LaunchSupport opens this link.
        /// </summary>
        private readonly string _supportLink;

        public event EventHandler<TrayPanelMessage> TrayPanelMessageChanged;

        public TrayPanelMessageManager(ITrayStateProvider trayStateProvider, IBlackBarsSelectionManager blackBarsSelectionManager, IConfigurationFlowLauncher configurationFlowLauncher, ITrackingDeviceTypeProvider deviceInformation, ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager, IStatisticsRecorder statisticsRecorder) : base(trayStateProvider)
        {
            _blackBarsSelectionManager = blackBarsSelectionManager;
            _configurationFlowLauncher = configurationFlowLauncher;
            _deviceInformation = deviceInformation;
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _statisticsRecorder = statisticsRecorder;
            _supportLink = SupportLinkHelper.GetSupportLink();
        }

        public override void Run()
        {
            base.Run();

            _blackBarsSelectionManager.NeedUserConfirmationChanged += BlackBarsSelectionManagerOnNeedUserConfirmationChanged;
            // Seeded right after subscribing so the Refresh below already reflects a pending
            // confirmation.
            _showConfirmScreenAdjustmentsMessage = _blackBarsSelectionManager.NeedUserConfirmation;
            _deviceInformation.DeviceTypeChanged += DeviceInformationOnDeviceTypeChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged += OnTrayFeatureAvailabilityChanged;
            Refresh();
        }

        public override void Halt()
        {
            _deviceInformation.DeviceTypeChanged -= DeviceInformationOnDeviceTypeChanged;
            _blackBarsSelectionManager.NeedUserConfirmationChanged -= BlackBarsSelectionManagerOnNeedUserConfirmationChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged -= OnTrayFeatureAvailabilityChanged;
            base.Halt();
        }

        public TrayPanelMessage TrayPanelMessage
        {
            get
            {
                return _trayPanelMessage;
            }
            set
            {
                // There is no equality check, so every assignment raises TrayPanelMessageChanged,
                // even null replacing null or an identical message.
                _trayPanelMessage = value;
                TrayPanelMessageChanged?.Invoke(this, _trayPanelMessage);
            }
        }

        protected override void OnTrayStateChanged()
        {
            this.LogInfo($"Tray Panel Message Manager: TrayStateChanged to {TrayState}");
            Refresh();
        }

        private void Refresh()
        {
            // Stays null for tray states not handled below and for Tracking without a pending
            // confirmation, which clears the panel message.
            TrayPanelMessage trayPanelMessage = null;

            switch (TrayState)
            {
                case TrayState.Configuring:
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.Configuring, LanguageResources.TrayPanel_TrayPanelMessage_Configuring, TrayPanelMessageType.Waiting);
                    break;

                case TrayState.Initializing:
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.Loading, LanguageResources.TrayPanel_TrayPanelMessage_Loading, TrayPanelMessageType.Waiting);
                    break;

                case TrayState.FirmwareUpdateInProgress:
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.UpdatingFirmware, LanguageResources.TrayPanel_TrayPanelMessage_UpdatingFirmware, TrayPanelMessageType.Waiting);
                    break;

                case TrayState.Disconnected:
                    // Disconnected depends on device type: a VR headset gets its own warning, a
                    // controller is shown as still loading, and any other device reports that no
                    // eye tracker is connected.
                    if (_deviceInformation.DeviceType == TrackingDeviceType.IntegratedVRHeadset)
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.VRHeadsetConnected, LanguageResources.TrayPanel_TrayPanelMessage_VRHeadsetConnected, TrayPanelMessageType.WarningOrError);
                    }
                    else if (_deviceInformation.DeviceType == TrackingDeviceType.Controller)
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.Loading, LanguageResources.TrayPanel_TrayPanelMessage_Loading, TrayPanelMessageType.Waiting);
                    }
                    else
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.NoEyeTrackerConnected, LanguageResources.TrayPanel_TrayPanelMessage_NoEyeTrackerConnected, TrayPanelMessageType.WarningOrError);
                    }
                    break;

                case TrayState.InvalidMonitorSetup:
                    // The click launches tracker setup and records the display-setup statistic
                    // once the launch task completes, whether it succeeded, faulted or was
                    // cancelled.
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.InvalidMonitorSetup, LanguageResources.TrayPanel_TrayPanelMessage_PleaseSetupYourDisplay, TrayPanelMessageType.WarningOrError, () => _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.TrackerSetup)
                        .ContinueWith(t => _statisticsRecorder?.Record("usages.systemtray.message.displaysetup")));
                    break;

                case TrayState.NoDisplaySetupAndNoCalibrationProfile:
                    // Reuses the InvalidMonitorSetup id and statistic name but shows different
                    // text and launches first-time setup instead.
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.InvalidMonitorSetup, LanguageResources.TrayPanel_TrayPanelMessage_PleaseConfigureYourEyeTracker, TrayPanelMessageType.WarningOrError, () => _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.FirstTimeSetup)
                        .ContinueWith(t => _statisticsRecorder?.Record("usages.systemtray.message.displaysetup")));
                    break;

                case TrayState.TrackedMonitorNotAvailableForBuiltInTracker:
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.TrackedMonitorNotAvailableForBuiltInTracker, LanguageResources.TrayPanel_TrayPanelMessage_PleaseEnableTrackedMonitor, TrayPanelMessageType.WarningOrError);
                    break;

                case TrayState.NoCalibrationProfile:
                    // Offers a clickable profile creator only when that feature is enabled;
                    // otherwise the message is informational, worded for a controller or for an
                    // eye tracker.
                    if (TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.CreateNewProfile, _trayFeatureAvailabilityManager))
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.NoCalibrationProfile, LanguageResources.TrayPanel_TrayPanelMessage_PleaseCreateAUserProfile, TrayPanelMessageType.WarningOrError, () => _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.ProfileCreator));
                    }
                    else
                    {
                        trayPanelMessage = new TrayPanelMessage(
                            TrayPanelMessageId.NoCalibrationProfile,
                            _deviceInformation.DeviceType == TrackingDeviceType.Controller
                            ? LanguageResources.TrayIcon_ToolTip_AwareNotConfigured
                            : LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured,
                            TrayPanelMessageType.WarningOrError);
                    }
                    break;

                case TrayState.InvalidCalibration:
                    // Same split as NoCalibrationProfile, but the enabled case launches
                    // calibration.
                    if (TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.CreateNewProfile, _trayFeatureAvailabilityManager))
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.InvalidCalibration, LanguageResources.TrayPanel_TrayPanelMessage_PleaseImproveCalibration, TrayPanelMessageType.WarningOrError, () => _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.Calibration));
                    }
                    else
                    {
                        trayPanelMessage = new TrayPanelMessage(
                            TrayPanelMessageId.InvalidCalibration,
                            _deviceInformation.DeviceType == TrackingDeviceType.Controller
                            ? LanguageResources.TrayIcon_ToolTip_AwareNotConfigured
                            : LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured,
                            TrayPanelMessageType.WarningOrError);
                    }
                    break;

                case TrayState.Error:
                    // Task.Run moves LaunchSupport, which records a statistic and starts the
                    // support link, off the calling thread; ClickAction returns that task.
                    trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.Error, LanguageResources.TrayPanel_TrayPanelMessage_ClickToContactSupport, TrayPanelMessageType.WarningOrError, () => Task.Run(() => {
                        LaunchSupport();
                    }));
                    break;

                case TrayState.TrackingDisabled:
                    trayPanelMessage = new TrayPanelMessage(
                            TrayPanelMessageId.EyeTrackerDisabled,
                            _deviceInformation.DeviceType == TrackingDeviceType.Controller
                            ? LanguageResources.TrayPanel_TrayPanelMessage_AwareIsDisabled
                            : LanguageResources.TrayPanel_TrayPanelMessage_EyeTrackerIsDisabled,
                            TrayPanelMessageType.WarningOrError);
                    break;

                case TrayState.Tracking:
                    // The only state whose message depends on the black bars flag: clicking
                    // confirms the selection on a worker task, and dismissing rejects it
                    // synchronously.
                    if (_showConfirmScreenAdjustmentsMessage)
                    {
                        trayPanelMessage = new TrayPanelMessage(TrayPanelMessageId.ConfirmScreenAdjustments, LanguageResources.TrayPanel_TrayPanelMessage_ConfirmScreenAdjustments, TrayPanelMessageType.WarningOrError, () => Task.Run(() => {
                            _blackBarsSelectionManager.ConfirmBlackBarsSelection(true);
                        }), () => { _blackBarsSelectionManager.ConfirmBlackBarsSelection(false); });
                    }
                    break;
            }

            // Published once after the switch, so each Refresh raises exactly one change event.
            TrayPanelMessage = trayPanelMessage;
        }

        private void OnTrayFeatureAvailabilityChanged(object sender, EventArgs e)
        {
            // Feature availability decides whether the profile and calibration messages are
            // clickable.
            Refresh();
        }

        private void DeviceInformationOnDeviceTypeChanged(object sender, TrackingDeviceType deviceType)
        {
            // Device type changes the Disconnected, NoCalibrationProfile, InvalidCalibration and
            // TrackingDisabled messages.
            Refresh();
        }

        private void LaunchSupport()
        {
            _statisticsRecorder.Record("tray.gotosupport");
            Process.Start(_supportLink);
        }

        private void BlackBarsSelectionManagerOnNeedUserConfirmationChanged(object sender, bool needUserConfirmation)
        {
            // Holds the base class's HandleStateChangedLock while updating the flag and
            // refreshing; the other Refresh callers in this class take no lock themselves.
            lock (HandleStateChangedLock)
            {
                _showConfirmScreenAdjustmentsMessage = needUserConfirmation;
                Refresh();
            }
        }
    }
}
