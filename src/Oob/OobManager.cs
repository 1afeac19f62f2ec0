using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Tray.Applications;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.Tray.Utils;

namespace Tobii.EyeX.Interaction.Tray.Oob
{
    /// <summary>
    /// Runs the first-run (OOB) flow. OOB mode is active while first-run setup has not run, or the
    /// installed EULA is not accepted, unless the integration skips the flow. While it is active,
    /// opening the tray shows the first-run wizard instead of the panel. When the wizard is done, the
    /// display and calibration setup is started if the tray state asks for it, setup is stored as
    /// run, and the intro is opened, or the tray when the intro can't be started.
    /// </summary>
    public class OobManager : IOobManager
    {
        private readonly IOobInfoStorage _oobInfoStorage;
        private readonly IEulaManager _eulaManager;
        private readonly IOemIntegrationInfo _oemIntegrationInfo;
        private readonly IOobFirstStepViewModel _oobFirstStepViewModel;
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly IConfigurationFlowLauncher _configurationFlowLauncher;
        private readonly IApplicationHandler _applicationHandler;
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private bool _isOobModeActive;

        public OobManager(IOobInfoStorage oobInfoStorage,
                          IEulaManager eulaManager,
                          IOemIntegrationInfo oemIntegrationInfo,
                          IOobFirstStepViewModel oobFirstStepViewModel,
                          ITrayStateProvider trayStateProvider,
                          IConfigurationFlowLauncher configurationFlowLauncher,
                          IApplicationHandler applicationHandler,
                          ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager,
                          IStatisticsRecorder statisticsRecorder)
        {
            _oobInfoStorage = oobInfoStorage;
            _eulaManager = eulaManager;
            _oemIntegrationInfo = oemIntegrationInfo;
            _oobFirstStepViewModel = oobFirstStepViewModel;
            _trayStateProvider = trayStateProvider;
            _configurationFlowLauncher = configurationFlowLauncher;
            _applicationHandler = applicationHandler;
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _statisticsRecorder = statisticsRecorder;
        }

        public event EventHandler<bool> IsOobModeActiveChanged;

        /// <summary>
        /// Raised with the wizard's Visible value whenever it changes.
        /// </summary>
        public event EventHandler<bool> OobVisibleChanged;

        public bool IsOobModeActive
        {
            get { return _isOobModeActive; }
            private set
            {
                if (_isOobModeActive == value)
                {
                    return;
                }

                _isOobModeActive = value;
                this.LogInfo("IsOobModeActive changed to " + value);
                IsOobModeActiveChanged?.Invoke(this, value);
            }
        }

        public void Run()
        {
            _oobFirstStepViewModel.PropertyChanged += OobFirstStepViewModelOnPropertyChanged;

            IsOobModeActive = !_oemIntegrationInfo.SkipOobFlow &&
                              (!_oobInfoStorage.HasRunOob || !_eulaManager.IsInstalledEulaAccepted);
            this.LogInfo("OobManager run, IsOobModeActive " + IsOobModeActive);
        }

        public void Halt()
        {
            _oobFirstStepViewModel.PropertyChanged -= OobFirstStepViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Shows the wizard, or brings it to the front when it is already shown, while OOB mode is
        /// active. Returns false, and shows nothing, otherwise.
        /// </summary>
        public bool TryStartOobFlow()
        {
            if (!IsOobModeActive)
            {
                return false;
            }

            this.LogInfo("Starting OOB flow");
            if (!_oobFirstStepViewModel.Visible)
            {
                _statisticsRecorder.Record(TrayStatisticsKeys.OOBE.Start);
            }

            _oobFirstStepViewModel.RunNextPartOfOobFlowAction = RunNextPartOfOobFlow;
            _oobFirstStepViewModel.ShowOrBringToFront();
            return true;
        }

        /// <summary>
        /// Called by the wizard when it is done, while its buttons are disabled.
        /// </summary>
        private async Task RunNextPartOfOobFlow()
        {
            if (NeedsConfiguration(_trayStateProvider.TrayState))
            {
                _statisticsRecorder.Record(TrayStatisticsKeys.OOBE.StartConfiguration);
                try
                {
                    await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.FirstTimeSetup);
                }
                catch (Exception exception)
                {
                    this.LogError("Failed to launch the first time setup", exception);
                }
            }
            else
            {
                _statisticsRecorder.Record(TrayStatisticsKeys.OOBE.ConfigurationExists);
            }

            _oobInfoStorage.SetHasRunOob();
            IsOobModeActive = false;

            if (TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.Intro, _trayFeatureAvailabilityManager) &&
                await _applicationHandler.TryStart(TobiiApplication.Intro))
            {
                _statisticsRecorder.Record(TrayStatisticsKeys.OOBE.OpenIntro);
                return;
            }

            _statisticsRecorder.Record(TrayStatisticsKeys.OOBE.OpenTray);
            OpenTrayEventHandler.OpenTray();
        }

        /// <summary>
        /// The states for which the wizard leads on to setup: display setup or a calibration
        /// profile is missing.
        /// </summary>
        private static bool NeedsConfiguration(TrayState trayState)
        {
            return trayState == TrayState.InvalidMonitorSetup ||
                   trayState == TrayState.NoCalibrationProfile ||
                   trayState == TrayState.NoDisplaySetupAndNoCalibrationProfile;
        }

        private void OobFirstStepViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IOobFirstStepViewModel.Visible))
            {
                OobVisibleChanged?.Invoke(this, _oobFirstStepViewModel.Visible);
            }
        }
    }
}
