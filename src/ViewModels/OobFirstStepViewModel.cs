/*
 * Drives the first-step out-of-box wizard window by turning the tray state and EULA acceptance
 * into a current page, and exposes page-dependent button and section flags to the view. Init
 * subscribes to tray state changes, and each change re-runs RefreshPage on the UI thread under a
 * shared lock; RefreshPage shows the EULA, finishes the wizard for some device types, or picks a
 * page from the tray state. Entering the firmware upgrade page starts a 100 ms dispatcher timer
 * that fills a progress bar toward 325, and the success page appears only after the bar is full
 * and the tray has left the updating state. HandleDone unsubscribes, awaits the next part of the
 * flow and hides the window; a later ShowOrBringToFront initializes again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using Tobii.Common;
using Tobii.Common.Logging;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.EyeX.Interaction.Core.Diagnostics;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Tray.Timers;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.Views;

using Caliburn.Micro;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class OobFirstStepViewModel : Screen, Oob.IOobFirstStepViewModel
    {
        /// <summary>
        /// Guards _trayState and RefreshPage across the tray state event, the UI thread and the
        /// timer tick. Monitor locks are reentrant, so the tick handler can hold it while
        /// RefreshPage takes it again.
        /// </summary>
        private readonly object _lock = new object();

        private readonly ITrayStateProvider _trayStateProvider;
        private readonly ITrackingDeviceTypeProvider _deviceInformation;
        private readonly IWindowForegrounder _windowForegrounder;
        private readonly ITimerFactory _timerFactory;
        private readonly IWindowManager _windowManager;
        private readonly Oob.IEulaManager _eulaManager;
        private readonly IStatisticsRecorder _statisticsRecorder;

        private PageId _pageId;
        private bool _disabled;
        private int _firmwareUpdateProgress;
        private ITimer _firmwareUpdateProgressBarTimer;
        private TrayState _trayState;

        /// <summary>
        /// Amount added to the progress bar on each 100 ms tick: 1 while the update runs, and 10
        /// once the tray reports any post-update state.
        /// </summary>
        private int _firmwareUpdateprogressStep;
        /// <summary>
        /// True from entering the upgrade page until the bar reaches ProgressBarMaximum; while set,
        /// a finished update only speeds up the bar instead of showing the success page.
        /// </summary>
        private bool _waitForFirmwareUpdatingProgressBarToReachEnd;

        private readonly string _supportLink;

        /// <summary>
        /// Cleared by Reset, so the next ShowOrBringToFront subscribes to tray state changes again.
        /// </summary>
        private bool _initialized = false;
        private bool _agreeToEula;

        private bool _visible;

        public OobFirstStepViewModel(ITrayStateProvider trayStateProvider,
            ITrackingDeviceTypeProvider deviceInformation,
            IWindowForegrounder windowForegrounder,
            ITimerFactory timerFactory,
            IWindowManager windowManager,
            Oob.IEulaManager eulaManager,
            IStatisticsRecorder statisticsRecorder)
        {
            _trayStateProvider = trayStateProvider;
            _deviceInformation = deviceInformation;
            _windowForegrounder = windowForegrounder;
            _timerFactory = timerFactory;
            _windowManager = windowManager;
            _eulaManager = eulaManager;
            _statisticsRecorder = statisticsRecorder;

            // Read once at construction; NeedHelp and GetHelp both open this value.
            _supportLink = SupportLinkHelper.GetSupportLink();
        }

        /// <summary>
        /// Invoked by HandleDone; it may be null or return null, and a returned task is awaited
        /// before the window is hidden.
        /// </summary>
        public Oob.RunNextPartOfOobFlowAction RunNextPartOfOobFlowAction { get; set; }

        /// <summary>
        /// At step 1 and a 100 ms interval the bar needs 325 ticks, about 32.5 seconds, to fill.
        /// </summary>
        public int ProgressBarMaximum
        {
            // Set to 325 to match animation duration
            get { return 325; }
        }


        public bool AgreeToEula
        {
            get { return _agreeToEula; }
            // Only CanNext is notified, so the Next button's enabled state follows the checkbox.
            set
            {
                _agreeToEula = value;
                NotifyOfPropertyChange(() => CanNext);
            }
        }

        public PageId PageId 
        {
            get { return _pageId; }
           // The exit and enter hooks run before _pageId is assigned, because each checks PageId
           // to tell whether the upgrade page is really being left or entered. Refresh then
           // re-raises every property, so all Show flags and CanNext are re-evaluated.
           private set
            {
                if (_pageId == value) return;

                if (_pageId == PageId.UpgradingFirmwarePage)
                    ExitFirmwareUpdatePage();

                if (value == PageId.UpgradingFirmwarePage)
                    EnterFirmwareUpdatePage();

                _pageId = value;

                this.LogInfo(string.Format("Set page to {0}", _pageId));
                Refresh();
            }
        }

        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                // The change is marshalled to the UI thread, and the comparison happens there, so
                // the notification is raised only for a real change.
                Execute.OnUIThread(() =>
                {
                    if (_disabled == value)
                        return;

                    _disabled = value;
                    NotifyOfPropertyChange(() => Disabled);
                });
            }
        }

        public int FirmwareUpdateProgress
        {
            get { return _firmwareUpdateProgress; }
            set
            {
                _firmwareUpdateProgress = value;
                NotifyOfPropertyChange(() => FirmwareUpdateProgress);
            }
        }

        public bool ShowNextButton
        {
            get { return PageId == PageId.EulaPage; }
        }

        public bool ShowGetStartedButton
        {
            // GetStarted calls Next, which finishes the wizard from the success and connected
            // pages and checks the tray state from the welcome page.
            get { return PageId == PageId.FirmwareUpdateSuccessfulPage || PageId == PageId.WelcomePage || PageId == PageId.ConnnectedEyeTrackerPage; }
        }

        public bool ShowCloseButton
        {
            get { return PageId == PageId.EyexLitePage; }
        }

        public bool ShowNeedHelpButton
        {
            // On these pages there could be an issue with the hardware, and help may be needed
            get { return PageId == PageId.ConnectEyeTrackerPage || PageId == PageId.EnableTrackedMonitorPage; }
        }

        public bool ShowGetHelpButton
        {
            get { return PageId == PageId.ErrorPage; }
        }

        public bool ShowAgreeCheckBox
        {
            get { return PageId == PageId.EulaPage; }
        }

        public bool ShowFirmwareUpdate
        {
            get
            {
                return PageId == PageId.UpgradingFirmwarePage ||
                       PageId == PageId.FirmwareUpdateSuccessfulPage;
            }
        }

        public bool ShowFirmwareUpdateSuccess
        {
            get
            {
                return PageId == PageId.FirmwareUpdateSuccessfulPage;
            }
        }

        public bool CanNext
        {
            get
            {
                // True on every page except the EULA page, where it waits for the checkbox.
                return PageId != PageId.EulaPage || AgreeToEula;
            }
        }
        
        public void CloseOob()
        {
            // Done with Oob wizard.
            HandleDone();
        }

        public void NeedHelp()
        {
            // The statistic is recorded before Process.Start opens the support link.
            _statisticsRecorder.Record("tray.gotosupport");
            Process.Start(_supportLink);
        }

        public void GetHelp()
        {
            NeedHelp();
        }

        public void GetStarted()
        {
            Next();
        }

        public void Next()
        {
            this.LogInfo(string.Format("Next was pressed on page {0}", PageId));
            // Only the welcome, EULA, connected and firmware success pages handle Next; any other
            // page is logged as an error and left unchanged.
            switch (PageId)
            {
                case PageId.WelcomePage:
                    // Disconnected or initializing trays get the connect or initializing page, an
                    // update in progress gets the upgrade page, and any other state finishes the
                    // wizard.
                    if (_trayState == TrayState.Disconnected || _trayState == TrayState.Initializing)
                    {
                        SetPageBasedOnTrayState();
                    }
                    else if (_trayState == TrayState.FirmwareUpdateInProgress)
                    {
                        PageId = PageId.UpgradingFirmwarePage;
                    }
                    else
                    {
                        HandleDone();
                    }

                    break;

                case PageId.EulaPage:
                    // After acceptance, RefreshPage passes the EULA check and, from
                    // InitializingPage, chooses a page from the tray state with WelcomePage as the
                    // base.
                    _eulaManager.AcceptEula();
                    PageId = PageId.InitializingPage;
                    RefreshPage();
                    break;

                case PageId.ConnnectedEyeTrackerPage:
                    // Done with Oob wizard.
                    HandleDone();
                    break;

                case PageId.FirmwareUpdateSuccessfulPage:
                    // Done with Oob wizard.
                    HandleDone();
                    break;
                default:
                    this.LogError(string.Format("Next was pressed on page {0}, should not happen!", PageId));
                    break;
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The EULA is loaded only when the view attaches while the EULA page is current, and a
            // statistic is recorded for it.
            if (PageId == PageId.EulaPage)
            {
                _statisticsRecorder.Record("oobe.show.eulapage");

                LoadEula();
            }
        }

        private void RefreshPage()
        {
            // Decision order: the EULA comes first, then the device type check, then the current
            // page and tray state.
            lock (_lock)
            {
                if (!_eulaManager.IsInstalledEulaAccepted)
                {
                    PageId = PageId.EulaPage;
                }
                else 
                {
                    // For these device types the wizard finishes as soon as the EULA has been
                    // accepted, whatever the tray state.
                    if (_deviceInformation.DeviceType == TrackingDeviceType.EyeXMini || _deviceInformation.DeviceType == TrackingDeviceType.SeeBox)
                    {
                        HandleDone();
                    }
                    else
                    {
                        // Pages not listed here, such as welcome, EULA or success, are left as
                        // they are when the tray state changes.
                        switch (PageId)
                        {
                            case PageId.ErrorPage:
                                SetPageBasedOnTrayState(PageId.WelcomePage);
                                break;
                            case PageId.UpgradingFirmwarePage:
                                // Only refresh page in transition to and away from firmware update
                                RefreshFirmwareUpdatePage(_trayState);
                                break;
                            case PageId.InitializingPage:
                                SetPageBasedOnTrayState(PageId.WelcomePage);
                                break;
                            case PageId.ConnectEyeTrackerPage:
                            case PageId.EnableTrackedMonitorPage:
                                // Once the tracker is connected and reaches a setup state, the
                                // connect and monitor pages move on to the connected page instead
                                // of the welcome page.
                                SetPageBasedOnTrayState(PageId.ConnnectedEyeTrackerPage);
                                break;
                        }
                    }
                }
            }
        }

        private void LoadEula()
        {
            // A null path, a view that is not an OobFirstStepView, or an exception from the view
            // all set this flag, and the finally block acts on it.
            var loadEulaFailed = false;
            try
            {
                var wizardView = (OobFirstStepView)GetView();

                var installedEulaPath = _eulaManager.InstalledEulaPath;
                if (installedEulaPath != null)
                    wizardView.LoadEula(installedEulaPath);
                else
                {
                    this.LogWarning("EULA path is 'null'.");
                    loadEulaFailed = true;
                }
            }
            catch (Exception exception)
            {
                this.LogWarning("Loading EULA failed with exception: " + exception);
                loadEulaFailed = true;
            }
            finally
            {
                if (loadEulaFailed)
                {
                    // To not lock the user we transition with the error page
                    PageId = PageId.ErrorPage;
                    RefreshPage();
                }
            }
        }

        /// <summary>
        /// basePage is used only for monitor and calibration setup states. Tracking and any state
        /// not listed close the wizard, and Configuring or Strobe wait on the initializing page.
        /// </summary>
        private void SetPageBasedOnTrayState(PageId basePage = PageId.WelcomePage)
        {
            switch (_trayState)
            {
                case TrayState.Initializing:
                    PageId = PageId.InitializingPage;
                    break;
                case TrayState.Configuring:
                case TrayState.Strobe:
                    this.LogWarning(string.Format("Unexpected state for OOB {0}, treat as Initializing to wait for valid state", _trayState));
                    PageId = PageId.InitializingPage;
                    break;
                case TrayState.InvalidMonitorSetup:
                case TrayState.NoCalibrationProfile:
                case TrayState.NoDisplaySetupAndNoCalibrationProfile:
                    PageId = basePage;
                    break;
                case TrayState.TrackedMonitorNotAvailableForBuiltInTracker:
                    PageId = PageId.EnableTrackedMonitorPage;
                    break;
                case TrayState.Disconnected:
                    PageId = PageId.ConnectEyeTrackerPage;
                    break;
                case TrayState.Error:
                    PageId = PageId.ErrorPage;
                    break;
                case TrayState.FirmwareUpdateInProgress:
                    PageId = PageId.UpgradingFirmwarePage;
                    break;

                case TrayState.Tracking:
                default:
                    this.LogWarning(string.Format("Unhandled state {0}, no defined OOB start page for this state, closing OOB", _trayState));
                    HandleDone();
                    break;
            }
        }

        private void RefreshFirmwareUpdatePage(TrayState state)
        {
            // Initializing and update-in-progress keep the page and the timer running. Tracking,
            // paused, disabled, setup, calibration, Configuring and Strobe states count as a
            // finished update, while Disconnected and Error count as a failure.
            switch (state)
            {
                case TrayState.Initializing:
                case TrayState.FirmwareUpdateInProgress:
                    break;

                case TrayState.Tracking:
                case TrayState.TrackingPaused:
                case TrayState.TrackingDisabled:
                case TrayState.InvalidMonitorSetup:
                case TrayState.NoCalibrationProfile:
                case TrayState.InvalidCalibration:
                case TrayState.TrackedMonitorNotAvailableForBuiltInTracker:
                case TrayState.Configuring:
                case TrayState.Strobe:
                case TrayState.NoDisplaySetupAndNoCalibrationProfile:
                    if (_waitForFirmwareUpdatingProgressBarToReachEnd)
                    {
                        // fast forward progress bar
                        _firmwareUpdateprogressStep = 10;
                        this.LogInfo("Waiting for firmware update progress bar to reach end");
                    }
                    else
                    {
                        // Done with firmware update process - will show success page.
                        PageId = PageId.FirmwareUpdateSuccessfulPage;
                    }
                    break;

                case TrayState.Disconnected:
                case TrayState.Error:
                    this.LogInfo(string.Format("Firmware upgrade failed, reached state {0}", state));
                    // Leaving the upgrade page runs ExitFirmwareUpdatePage, which stops the timer.
                    PageId = PageId.ErrorPage;
                    break;
            }
        }

        private void Init()
        {
            if (_initialized)
                return;

            _initialized = true;

            // The initializing page is set before subscribing, so RefreshPage starts from the
            // InitializingPage branch.
            PageId = PageId.InitializingPage;

            _trayStateProvider.TrayStateChanged += TrayStateProviderOnTrayStateChanged;

            // The current state is read after subscribing, so a change between the two steps is
            // not missed; the first refresh is then run on the UI thread.
            _trayState = _trayStateProvider.TrayState;
            Execute.OnUIThread(RefreshPage);
        }

        private void EnterFirmwareUpdatePage()
        {
            if (PageId == PageId.UpgradingFirmwarePage)
                return;

            // Each visit restarts the bar from 0 at step 1.
            _firmwareUpdateprogressStep = 1;
            _waitForFirmwareUpdatingProgressBarToReachEnd = true;

            FirmwareUpdateProgress = 0;
            CreateAndStartTimer();
        }

        private void ExitFirmwareUpdatePage()
        {
            if (PageId != PageId.UpgradingFirmwarePage)
                return;

            DisposeTimer();
        }

        private void TrayStateProviderOnTrayStateChanged(object sender, TrayState trayState)
        {
            lock (_lock)
            {
                // The new state is stored under the lock, and the refresh is queued on the UI
                // thread without waiting.
                _trayState = trayState;

                Execute.OnUIThreadAsync(async () => RefreshPage());
            }
        }

        public void ShowOrBringToFront()
        {
            // Visible is set on the calling thread at once, while Init and the window work run
            // later on the UI thread.
            Visible = true;
            Execute.OnUIThreadAsync(async () =>
            {
                Init();

                var window = (Window) GetView();

                // With no view yet, the window manager creates and shows the window for this view
                // model, and it is not foregrounded here.
                if (window == null)
                {
                    this._windowManager.ShowWindow(this);
                    return;
                }

                if (window.Visibility != Visibility.Visible)
                {
                    window.Visibility = Visibility.Visible;
                }

                this._windowForegrounder.ForegroundWindow(window);
            });
        }

        public bool Visible
        {
            get { return _visible; }
            private set
            {
                _visible = value;
                NotifyOfPropertyChange(() => Visible);
            }
        }

        /// <summary>
        /// The window is hidden rather than closed, so ShowOrBringToFront can show the same view
        /// again.
        /// </summary>
        public void HideView()
        {
            var view = (Window)GetView();
            if (view != null && view.IsVisible)
            {
                view.Visibility = Visibility.Hidden;
            }

            Visible = false;
        }

        private void CreateAndStartTimer()
        {
            // Disposing first keeps a single timer and a single Tick subscription.
            DisposeTimer();

            _firmwareUpdateProgressBarTimer = _timerFactory.CreateDispatcherTimer();
            _firmwareUpdateProgressBarTimer.Interval = TimeSpan.FromMilliseconds(100);
            _firmwareUpdateProgressBarTimer.Tick += FirmwareUpdateProgressBarTimerOnTick;
            _firmwareUpdateProgressBarTimer.StartTimer();
        }

        private void DisposeTimer()
        {
            if (_firmwareUpdateProgressBarTimer != null)
            {
                _firmwareUpdateProgressBarTimer.Tick -= FirmwareUpdateProgressBarTimerOnTick;
                _firmwareUpdateProgressBarTimer.StopTimer();
                _firmwareUpdateProgressBarTimer = null;
            }
        }

        private void FirmwareUpdateProgressBarTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Example: at step 1 the bar reaches 325 on the 325th tick; at step 10 from 320 it
            // jumps to 330, so the check uses greater-or-equal.
            FirmwareUpdateProgress += _firmwareUpdateprogressStep;
            if (FirmwareUpdateProgress >= ProgressBarMaximum)
            {
                lock (_lock)
                {
                    // The wait flag is cleared before RefreshPage runs, so a finished tray state
                    // now leads to the success page. A tray still updating keeps the upgrade page
                    // without a running timer.
                    DisposeTimer();
                    _waitForFirmwareUpdatingProgressBarToReachEnd = false;
                    RefreshPage();
                }
            }
        }

        private void HandleDone()
        {
            // The whole sequence runs on the UI thread under a WaitingMarker. The screen is
            // disabled and the subscription and timer are released before the next part of the
            // flow runs, and it is re-enabled and hidden only after that part finishes.
            Execute.OnUIThread(async () =>
            {
                using (new WaitingMarker())
                {
                    Disabled = true;
                    Reset();
                    var runPartOfOobFlowTask = RunNextPartOfOobFlowAction?.Invoke();
                    if (runPartOfOobFlowTask != null)
                        await runPartOfOobFlowTask;
                    Disabled = false;
                    HideView();
                }
            });
        }

        private void Reset()
        {
            // Clearing the flag lets the next Init subscribe and refresh again, and unsubscribing
            // stops RefreshPage from running while the window is hidden.
            _initialized = false;

            DisposeTimer();
            _trayStateProvider.TrayStateChanged -= TrayStateProviderOnTrayStateChanged;
        }

        /// <summary>
        /// Queries the application's windows synchronously on the dispatcher. An empty name matches
        /// any window of type T; otherwise the window's Name must match exactly.
        /// </summary>
        private static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            bool toReturn = false;
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                toReturn =
                    string.IsNullOrEmpty(name)
                        ? Application.Current.Windows.OfType<T>().Any()
                        : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
            }));
            return toReturn;
        }
    }
}
