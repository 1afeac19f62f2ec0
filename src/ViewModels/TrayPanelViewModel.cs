/*
 * Backs the eye-tracking tray panel: it exposes bindable visibility and enable flags for each
 * panel feature, forwards clicks to launchers, managers and the gaze trace manager, and keeps the
 * panel's profile, message and eye-tracking state in step with engine and manager events. Run
 * subscribes to those sources and reads their initial values, and Halt removes the subscriptions
 * Run added. Showing and hiding go through a handshake: ShowWindow or HideWindow raises
 * ShowTrayPanel or HideTrayPanel on the UI thread and returns a task that completes only when the
 * view calls HandleShowWindowCompleted or HandleHideWindowCompleted. Profile and games sub-views
 * open as owned windows placed beside the panel, and a busy marker stays in place while each one
 * is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Microsoft.Win32;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Applications;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.Tray.TrayPanel;
using Tobii.EyeX.Interaction.Tray.TrayPanel.CalibrationProfile;
using Tobii.EyeX.Interaction.Tray.TrayPanel.TraceGaze;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.EyeX.Interaction.UI.Common.Utils;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Thread = System.Threading.Thread;
using Screen = System.Windows.Forms.Screen;
using Point = System.Windows.Point;
using Action = System.Action;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public partial class TrayPanelViewModel : BaseTrayPanelScreen, IClosableViewModel
    {
        /// <summary>
        /// Holds true until Run reads the engine value, and afterwards changes only when the engine
        /// reports a new value.
        /// </summary>
        private bool _eyeTrackingEnabled = true;
        /// <summary>
        /// Placeholder with an empty name, shown until Run reads a valid profile name from the
        /// engine.
        /// </summary>
        private CalibrationProfileListItem _currentProfileListItem = new CalibrationProfileListItem(string.Empty);
        /// <summary>
        /// Serializes ShowWindow and HideWindow, so one of them cannot start its handshake while
        /// the other is checking the window's visibility.
        /// </summary>
        private readonly object _lock = new object();
        private object _gazeTraceEnabledLock = new object();
        /// <summary>
        /// Name of the element in the panel view that ShowSubView looks up to get its screen
        /// position.
        /// </summary>
        private const string TrayPanelContainer = "TrayPanelContainer";
        private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;
        private readonly IProfileNameStateObserver _profileNameStateObserver;
        private readonly IWindowManager _windowManager;
        private readonly GazeTraceManager _gazeTraceManager;
        private readonly IConfigurationFlowLauncher _configurationFlowLauncher;
        private readonly IApplicationHandler _applicationHandler;
        private Rect _screenBounds;
        /// <summary>
        /// Reset before each show or hide request and set by the completion handlers; the task
        /// returned by WaitForHideOrShowTrayPanel blocks on it.
        /// </summary>
        private readonly ManualResetEvent _waitForHideShowTrayPanel;
        private readonly ActionCommand _dismissSubviewCommand;
        private readonly TrayPanelCloseManager _windowAutoCloseManager;
        private readonly ITrayPanelMessageManager _trayPanelMessageManager;
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly ITrayPanelHeightAdjustor _trayPanelHeightAdjustor;
        private readonly ITrayPositionManager _trayPositionManager;
        private readonly ICultureHelper _cultureHelper;
        private readonly IVoucherManager _voucherManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly ITrayPanelMessageBoardManager _trayPanelMessageBoardManager;
        private readonly ProfilesViewModel _profilesViewModel;
        private readonly GamesAndAppsViewModel _gamesAndAppsViewModel;
        private bool _profilesViewIsExpanded;
        private bool _gamesAndAppsViewIsExpanded;
        /// <summary>
        /// Primary screen working area, stored in pixels; it stays at the default empty rectangle
        /// until Run sets it, and ShowWindow refuses to show while it is empty.
        /// </summary>
        private Rectangle _workingRectangle;

        public event EventHandler ShowTrayPanel;
        public event EventHandler HideTrayPanel;
        public event EventHandler ResizeTrayPanel;
        public event EventHandler OnClosed;
        public event EventHandler OnOpened;
        /// <summary>
        /// Set from the tray position: a bottom-left tray gives RightToLeft and any other position
        /// gives LeftToRight.
        /// </summary>
        public FlowDirection ArrowFlowDirecion { get; set; }

        public bool EyeTrackingEnabled
        {
            get { return _eyeTrackingEnabled; }
            // An equal value returns at once; any other value starts an asynchronous engine write,
            // and the field changes only when the engine confirms the new value.
            set
            {
                if (value.Equals(_eyeTrackingEnabled))
                    return;

                SetEyeTrackingEnabledAndWaitForStateChange(value);
            }
        }

        /// <summary>
        /// Because this is async void, the setter returns before the engine confirms, and
        /// exceptions thrown here are not returned to the caller.
        /// </summary>
        private async void SetEyeTrackingEnabledAndWaitForStateChange(bool eyeTrackingEnabled)
        {
            using (new TrayPanelBusyMarker(this, false))
            {
                var autoResetEvent = new AutoResetEvent(false);
                // The requested value is written to the engine, then this waits up to one second
                // for the engine to report it, and the busy marker covers that wait.
                EventHandler<EngineStateValue<bool>> valueChangedHandler = (sender, value) =>
                {
                    // Reports of the opposite value are ignored, so a stale event cannot complete
                    // the wait.
                    if (value.Value == eyeTrackingEnabled)
                    {
                        _eyeTrackingEnabled = value.Value;
                        autoResetEvent.Set();
                    }
                };

                _eyeTrackingEnabledStateObserver.Changed += valueChangedHandler;
                await Task.Run(() =>
                {
                    _eyeTrackingEnabledStateObserver.SetValue(eyeTrackingEnabled);
                    // Disabling waits an extra 500 ms before the confirmation wait, so turning
                    // tracking off takes at least half a second and at most about 1.5 s in total.
                    if (!eyeTrackingEnabled)
                    {
                        Thread.Sleep(500);
                    }
                    autoResetEvent.WaitOne(1000);
                });
                // The handler is removed whether or not confirmation arrived within the timeout,
                // and in that case the field keeps its old value.
                _eyeTrackingEnabledStateObserver.Changed -= valueChangedHandler;
            }
        }

        public FlowDirection CombineTextFlowDirectionAndArrowFlowDirecion
        {
            get
            {
                // Right-to-left text mirrors the whole layout, so the arrow direction is flipped
                // to keep the arrow at the same screen side: RTL text with an RTL arrow gives
                // LeftToRight, and RTL text with an LTR arrow gives RightToLeft. With
                // left-to-right text the arrow direction is returned unchanged.
                if (TextFlowDirection == FlowDirection.RightToLeft)
                {
                    return ArrowFlowDirecion == FlowDirection.RightToLeft ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
                }
                return ArrowFlowDirecion;
            }
        }

        public bool GazeTraceEnabled
        {
            get
            {
                // Reports true only when no streaming overlay path is configured and the gaze
                // trace manager is running, so it stays false while the streaming overlay is used.
                return InstallPathHelper.GetStreamingGazeOverlayPath().IsNullOrEmpty() && _gazeTraceManager.IsRunning;
            }

            set
            {
                lock (_gazeTraceEnabledLock)
                {
                    // When a streaming overlay path exists, enabling starts that overlay and
                    // returns early, without the session-switch hook and without a change
                    // notification.
                    if (!InstallPathHelper.GetStreamingGazeOverlayPath().IsNullOrEmpty() && value)
                    {
                        _gazeTraceManager.StartStreamGazeOverlay();
                        return;
                    }

                    if (value.Equals(_gazeTraceManager.IsRunning))
                        return;

                    if (value)
                    {
                        this.LogInfo("Start gaze trace");
                        _gazeTraceManager.Run();
                        // The session-switch subscription lasts as long as the trace runs, so
                        // locking or switching users turns the trace off.
                        SystemEvents.SessionSwitch += OnSessionSwitch;
                    }
                    else
                    {
                        this.LogInfo("Stop gaze trace");
                        _gazeTraceManager.Halt();
                        SystemEvents.SessionSwitch -= OnSessionSwitch;
                    }
                }

                NotifyOfPropertyChange(() => GazeTraceEnabled);
            }
        }

        /// <summary>
        /// Any session switch turns gaze trace off; the explicit removal after DisableGazeTrace
        /// covers the case where the setter returned early and did not unsubscribe.
        /// </summary>
        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            DisableGazeTrace();

            SystemEvents.SessionSwitch -= OnSessionSwitch;
        }

        public Rect ScreenBounds
        {
            get { return _screenBounds; }
            set
            {
                // Only a real change repositions the panel, because UpdateView hides and reshows a
                // visible window.
                if (_screenBounds.Equals(value))
                    return;

                _screenBounds = value;
                UpdateView();
            }
        }

        public override double WindowHeight
        {
            // Read from the height adjustor, which raises TrayPanelHeightChanged so the view can
            // re-read this value.
            get { return _trayPanelHeightAdjustor.Height; }
        }

        public override double WindowWidth
        {
            get { return 350; }
        }

        public bool ShowTrayPanelMessage
        {
            // An invalid-calibration message is shown as inline text through
            // ShowInvalidcalibrationText, not as a banner, so this flag and that one are never
            // both true.
            get { return TrayPanelMessage != null && TrayPanelMessage.Id != TrayPanelMessageId.InvalidCalibration; }
        }

        public bool ShowGazeEdi
        {
            get
            {
                return _trayFeatureAvailabilityManager.GetTrayFeatureState(TrayFeature.GazeEdi) == TrayFeatureState.Enabled;
            }
        }

        public bool ShowInvalidcalibrationText
        {
            get { return TrayPanelMessage != null && TrayPanelMessage.Id == TrayPanelMessageId.InvalidCalibration; }
        }

        public bool ShowOpenProfilesView
        {
            // The profiles entry is hidden while a message banner occupies the panel, and
            // ShowOpenGamesAndAppsView below follows the same rule.
            get { return !ShowTrayPanelMessage; }
        }

        public bool ShowOpenGamesAndAppsView
        {
            get { return !ShowTrayPanelMessage; }
        }

        public bool ShowPresenceEdi
        {
            get
            {
                // The presence indicator appears only when there is no banner and the gaze
                // indicator is not shown, so at most one of the two indicators is visible.
                return !ShowTrayPanelMessage && !ShowGazeEdi && _trayFeatureAvailabilityManager.GetTrayFeatureState(TrayFeature.PresenceEdi) == TrayFeatureState.Enabled;
            }
        }

        public bool ShowSetupDisplay
        {
            get { return TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.SetupDisplay, _trayFeatureAvailabilityManager); }
        }

        public bool ShowEnableDisableEyeTracker
        {
            get { return TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.EnableDisableEyeTracker, _trayFeatureAvailabilityManager); }
        }

        public bool ShowGazeTrace
        {
            get { return TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.GazeTrace, _trayFeatureAvailabilityManager); }
        }

        public bool ShowCalibrationProfile
        {
            // Uses the enabled state of the profile feature, not its visibility, unlike the other
            // Show properties that follow.
            get { return CanOpenProfilesView; }
        }

        public bool ShowVoucherIcon
        {
            get { return _voucherManager.ActiveVoucher != null; }
        }

        public bool CanSetupDisplay
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.SetupDisplay, _trayFeatureAvailabilityManager); }
        }

        public bool CanLaunchSettings
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.Settings, _trayFeatureAvailabilityManager); }
        }

        public bool CanEnableGazeTrace
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.GazeTrace, _trayFeatureAvailabilityManager); }
        }

        public bool CanDisableGazeTrace
        {
            // Turning gaze trace off is always allowed, even when the GazeTrace feature is
            // disabled.
            get { return true; }
        }

        public bool CanEnableDisableEyeTracking
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.EnableDisableEyeTracker, _trayFeatureAvailabilityManager); }
        }

        public bool CanOpenProfilesView
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.ChangeCalibrationProfile, _trayFeatureAvailabilityManager); }
        }

        public bool CanOpenGamesAndAppsView
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.GamesAndApps, _trayFeatureAvailabilityManager); }
        }

        public bool CanDismissTrayPanelMessage
        {
            // Following the Caliburn.Micro convention, each Can property guards the action method
            // of the matching name; these two read the backing field directly.
            get { return _trayPanelMessage?.DismissAction != null; }
        }

        public bool CanClickTrayPanelMessage
        {
            get { return _trayPanelMessage?.ClickAction != null; }
        }

        public CalibrationProfileListItem CurrentProfile
        {
            get { return _currentProfileListItem; }
            set
            {
                if (_currentProfileListItem.Equals(value))
                    return;

                _currentProfileListItem = value;
                NotifyOfPropertyChange(() => CurrentProfile);
            }
        }

        public FlowDirection TextFlowDirection { get; set; }

        private TrayPanelMessage _trayPanelMessage;
        public TrayPanelMessage TrayPanelMessage
        {
            get
            {
                return _trayPanelMessage;
            }
            set
            {
                // Refresh raises change notifications for every property, so all the
                // banner-dependent Show and Can flags are re-evaluated at once.
                _trayPanelMessage = value;
                Refresh();
            }
        }

        public bool ProfilesViewIsExpanded
        {
            get { return _profilesViewIsExpanded; }
            set
            {
                if (_profilesViewIsExpanded == value)
                {
                    return;
                }

                _profilesViewIsExpanded = value;
                NotifyOfPropertyChange(() => ProfilesViewIsExpanded);
            }
        }

        public bool GamesandAppsViewIsExpanded
        {
            get { return _gamesAndAppsViewIsExpanded; }
            set
            {
                if (_gamesAndAppsViewIsExpanded == value)
                {
                    return;
                }

                _gamesAndAppsViewIsExpanded = value;
                NotifyOfPropertyChange(() => GamesandAppsViewIsExpanded);
            }
        }

        /// <summary>
        /// Also decides what OpenGamesAndAppsView does: a sub-view when extensions are visible, and
        /// a web link otherwise.
        /// </summary>
        public bool GamesandAppsViewCanExpand
        {
            get { return TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.Extensions, _trayFeatureAvailabilityManager); }
        }

        public TrayPanelViewModel(
            ProfilesViewModel profilesViewModel,
            GamesAndAppsViewModel gamesAndAppsViewModel,
            IWindowManager windowManager,
            IConfigurationFlowLauncher configurationFlowLauncher,
            IApplicationHandler applicationHandler,
            GazeTraceManager gazeTraceManager,
            IProfileNameStateObserver profileNameStateObserver,
            IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver,
            IContext context,
            IWindowForegrounder windowForegrounder,
            TrayPanelCloseManager windowAutoCloseManager,
            ITrayPanelMessageManager trayPanelMessageManager,
            ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager,
            ITrayPanelHeightAdjustor trayPanelHeightAdjustor,
            ITrayPositionManager trayPositionManager,
            ICultureHelper cultureHelper,
            IVoucherManager voucherManager,
            IStatisticsRecorder statisticsRecorder,
            ITrayPanelMessageBoardManager trayPanelMessageBoardManager)
            : base(context, windowForegrounder)
        {
            _windowManager = windowManager;
            _configurationFlowLauncher = configurationFlowLauncher;
            _applicationHandler = applicationHandler;
            _gazeTraceManager = gazeTraceManager;
            _profileNameStateObserver = profileNameStateObserver;
            _profilesViewModel = profilesViewModel;
            _gamesAndAppsViewModel = gamesAndAppsViewModel;

            DisplayName = Properties.Resources.WindowTitle;

            _windowAutoCloseManager = windowAutoCloseManager;
            // The close manager receives this view model so it can close the panel; it is started
            // after each show and stopped at the start of each hide.
            _windowAutoCloseManager.ClosableViewModel = this;

            _trayPanelMessageManager = trayPanelMessageManager;
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _trayPanelHeightAdjustor = trayPanelHeightAdjustor;
            _trayPositionManager = trayPositionManager;
            _cultureHelper = cultureHelper;
            _voucherManager = voucherManager;
            _statisticsRecorder = statisticsRecorder;
            _trayPanelMessageBoardManager = trayPanelMessageBoardManager;

            _eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;
            _waitForHideShowTrayPanel = new ManualResetEvent(false);
            // Registered sub-views are hidden together by HideWindow and DismissSubView.
            SubViewModels.Add(_profilesViewModel);
            SubViewModels.Add(_gamesAndAppsViewModel);
            _dismissSubviewCommand = new ActionCommand(DismissSubView);

            var cultureInfoName = Thread.CurrentThread.CurrentUICulture.Name;
            // Text direction is fixed from the UI culture at construction time; culture changes
            // made later are not picked up here.
            TextFlowDirection = _cultureHelper.GetTextFlowDirectionForCulture(cultureInfoName);
        }

        public ICommand DismissSubViewCommand
        {
            get { return _dismissSubviewCommand; }
        }

        protected override void DisposeManagedResources()
        {

        }

        private void ProfileNameStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            UpdateCurrentProfile(engineStateValue);
        }

        private void UpdateCurrentProfile(EngineStateValue<string> engineStateValue)
        {
            // Null or invalid engine values are ignored, so the last known profile stays
            // displayed.
            if (engineStateValue == null || !engineStateValue.IsValid) { return; }
            CurrentProfile = new CalibrationProfileListItem(engineStateValue.Value);
            // For a guest profile, the raw engine name is replaced with the localized guest
            // heading, and the item is flagged as a guest.
            if (CalibrationProfileParser.IsGuest(engineStateValue.Value))
            {
                CurrentProfile.DisplayName = LanguageResources.ProfileView_PrimaryHeading_Guest;
                CurrentProfile.IsGuest = true;
            }
        }

        private void UpdateView()
        {
            // Hiding and then reshowing a visible panel makes ShowWindow place it again using the
            // new bounds; a hidden panel is left alone, because the next show uses the new bounds
            // anyway.
            Execute.OnUIThreadAsync(async () =>
            {
                var mainWindow = (Window)GetView();
                if (mainWindow == null || !mainWindow.IsVisible) { return; }

                await HideWindow();
                await ShowWindow();
            });
        }

        private Task WaitForHideOrShowTrayPanel(Action showOrHideAction = null)
        {
            // The reset happens before the action runs, so a completion that arrives quickly sets
            // the event after the reset and is not lost.
            _waitForHideShowTrayPanel.Reset();

            showOrHideAction?.Invoke();

            // The wait has no timeout, so the returned task completes only after the matching
            // completion handler is called; it blocks a thread-pool thread and not the UI thread.
            return Task.Run(() =>
            {
                this.LogInfo("Waiting to show or hide trayPanel.");
                _waitForHideShowTrayPanel.WaitOne();
                this.LogInfo("Continuing to show or hide trayPanel.");
            });
        }

        public async void ClickTrayPanelMessage()
        {
            this.LogInfo("Clicked tray panel message");
            // When there is no click action nothing happens, and the panel is not hidden.
            if (TrayPanelMessage?.ClickAction == null) { return; }
            using (new TrayPanelBusyMarker(this, canDismissViewWithClickOnOwner: true))
            {
                // The busy marker stays in place for the whole awaited click action, and the panel
                // hides only after that action completes.
                await TrayPanelMessage?.ClickAction?.Invoke();
            }
            Hide();
        }

        public void DismissTrayPanelMessage()
        {
            this.LogInfo("Dismiss tray panel message");
            TrayPanelMessage?.DismissAction?.Invoke();
        }

        public TrayPanelMessageBoardItem TrayPanelMessageBoardItem => _trayPanelMessageBoardManager.CurrentTrayPanelMessageBoardItem;

        public void ClickTrayPanelMessageBoardButton(TrayPanelMessageBoardItem trayPanelMessageBoardItem)
        {
            using (new TrayPanelBusyMarker(this, canDismissViewWithClickOnOwner: true))
            {
                // The board item's action is invoked synchronously and not awaited, so the busy
                // marker covers only the call itself.
                trayPanelMessageBoardItem?.ClickAction?.Invoke();
            }
            Hide();
        }

        public void SetupDisplay()
        {
            this.LogInfo("Setup display clicked");
            _statisticsRecorder.Record("usages.systemtray.launchconfiguration");
            LaunchConfigurationFlow(ConfigurationTool.LaunchDisplayArrangement);
        }

        public async void LaunchSettings()
        {
            this.LogInfo("Settings clicked");

            bool success;
            using (TrayPanelBusyMarker busyMarker = new TrayPanelBusyMarker(this, canDismissViewWithClickOnOwner: true))
            {
                success = await _applicationHandler.TryStart(TobiiApplication.Settings);
            }
            // When the settings application cannot be started, the panel stays open.
            if (success)
            {
                Hide();
            }
        }

        public void EnableGazeTrace()
        {
            GazeTraceEnabled = true;
        }

        public void DisableGazeTrace()
        {
            GazeTraceEnabled = false;
        }

        public void EnableDisableEyeTracking()
        {
            // The setter returns before the engine confirms the change, and the statistics call
            // below reads the field as it stands right after the setter returns.
            EyeTrackingEnabled = !_eyeTrackingEnabled;

            _statisticsRecorder.Record(_eyeTrackingEnabled ? "tray.eyetracking.disable.click"
                                                           : "tray.eyetracking.enable.click");
        }

        public void OpenProfilesView()
        {
            _statisticsRecorder.Record("usage.traypaneledied.click");
            ShowSubView(_profilesViewModel);
        }

        public void OpenGamesAndAppsView()
        {
            this.LogInfo("Tobii apps clicked");

            // With extensions visible, the sub-view opens and the panel stays open; otherwise the
            // apps link opens through the shell and the panel hides.
            if (TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.Extensions, _trayFeatureAvailabilityManager))
            {
                ShowSubView(_gamesAndAppsViewModel);
            }
            else
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Properties.Resources.TobiiAppsUrl));
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    this.LogWarning("Link to Games and Experiences could not be opened.");
                }
                Hide();
            }

        }

        private async void LaunchConfigurationFlow(ConfigurationTool configurationTool)
        {
            // The busy marker covers the launch, and the panel hides after the launcher's task
            // completes.
            using (new TrayPanelBusyMarker(this, canDismissViewWithClickOnOwner: true))
            {
                await _configurationFlowLauncher.LaunchConfigurationFlow(configurationTool);
            }
            Hide();
        }

        public void HideTopMostView()
        {
            // Hides only the top-most visible sub-view, and does nothing when no sub-view is
            // visible.
            var topViewModel = GetTopMostVisibleSubView();
            topViewModel?.Hide();
        }

        private void ShowSubView(BaseTrayPanelScreen viewModel)
        {
            var mainWindow = (Window)GetView();

            var trayPanelContainer = (FrameworkElement)mainWindow.FindName(TrayPanelContainer);
            // Without the container element there is no anchor point, so the sub-view is not
            // opened.
            if (trayPanelContainer == null)
                return;

            var position = trayPanelContainer.PointToScreen(new Point(0, 0));
            // PointToScreen gives device pixels, which are converted to device-independent units
            // so they match WPF window coordinates.
            var positionInDiu = ScreenManager.PixelsToDiu(mainWindow, position);

            // With a bottom-right tray, the sub-view goes to the left of the container: a
            // container at X = 1500 with a sub-view 350 wide gives Left = 1150. With any other
            // tray position, it goes to the right of the panel, at the container's X plus the
            // panel window's width.
            double left = _trayPositionManager.GeTrayPosition() == TrayPosition.BottomRight
                ? positionInDiu.X - viewModel.WindowWidth
                : positionInDiu.X + mainWindow.Width;

            if (_cultureHelper.GetTextFlowDirectionForCulture(Thread.CurrentThread.CurrentUICulture.Name) == FlowDirection.RightToLeft)
            {
                // Under a right-to-left UI culture, the left edge is moved further left by the
                // container's actual width to allow for the mirrored layout.
                left -= trayPanelContainer.ActualWidth;
            }

            var settings = new Dictionary<string, object>
            {
                {"WindowStartupLocation", WindowStartupLocation.Manual},
                {"Left", left},
                {"Top", positionInDiu.Y},
                {"Width", viewModel.WindowWidth},
                {"Height", viewModel.WindowHeight},
                {"Owner", mainWindow}
            };

            //show busyMarker while window is visible
            TrayPanelBusyMarker busyMarker = new TrayPanelBusyMarker(this, false, true);
            // Each open adds a handler that removes itself on the hide.
            EventHandler<bool> hidden = null;
            hidden = (sender, visible) =>
            {
                if (!visible)
                {
                    viewModel.VisibilityChanged -= hidden;
                    // The marker is disposed on the UI thread, which ends the busy state that was
                    // started when the sub-view opened.
                    Execute.OnUIThreadAsync(async () => busyMarker.Dispose());
                }
            };
            viewModel.VisibilityChanged += hidden;
            
            // Owner is the panel window, so the sub-view stays tied to it; the dictionary keys are
            // applied as properties of the created window.
            _windowManager.ShowWindow(viewModel, settings: settings);
        }

        public override void Hide()
        {
            // The returned task is discarded, so Hide returns before the hide completes.
            HideWindow();
        }

        public void HandleShowWindowCompleted()
        {
            // Auto-close timing begins only once the panel is actually shown, and then the waiting
            // show task is released.
            _windowAutoCloseManager.Start();
            _waitForHideShowTrayPanel.Set();
        }

        public void HandleHideWindowCompleted()
        {
            _waitForHideShowTrayPanel.Set();
        }

        #region Window showing & hiding
        public Task ShowWindow()
        {
            lock (_lock)
            {
                // Run sets the working area, so a show before Run, or one made while the primary
                // screen reports an empty area, logs an error and returns a completed task.
                if (_workingRectangle.Equals(default(Rectangle)))
                {
                    this.LogError("No screen bounds for primary screen found, can't display jalmeTro trayPanel");
                    return Task.FromResult(false);
                }

                var window = (Window)GetView();
                // With no view attached yet, there is nothing to show, and a completed task is
                // returned.
                if (window == null)
                    return Task.FromResult(true);

                if (window.IsVisible)
                {
                    // An already visible panel is only brought to the foreground; no show event
                    // and no handshake take place.
                    SetAsForegroundWindow();
                    return Task.FromResult(true);
                }

                // The tray position is read again on every show, because the taskbar may have
                // moved since Run.
                ArrowFlowDirecion = _trayPositionManager.GeTrayPosition() == TrayPosition.BottomLeft
                    ? FlowDirection.RightToLeft
                    : FlowDirection.LeftToRight;
                Refresh();

                // The show event is raised on the UI thread, and the returned task completes when
                // HandleShowWindowCompleted is called.
                return WaitForHideOrShowTrayPanel(() => Execute.OnUIThreadAsync(async () =>
                {
                    ShowTrayPanel.Raise(this);
                }));
            }
        }

        public Task HideWindow()
        {
            // Auto-close is stopped before the lock and before the visibility check, so it stops
            // even when the panel is already hidden.
            _windowAutoCloseManager.Stop();

            lock (_lock)
            {
                var window = (Window)GetView();
                if (window == null || !window.IsVisible)
                    return Task.FromResult(true);

                // Sub-views are hidden before the panel hide event is raised, so their busy
                // markers and expanded flags are cleared too.
                foreach (var viewModel in this.SubViewModels)
                {
                    viewModel.Hide();
                }

                return WaitForHideOrShowTrayPanel(() => Execute.OnUIThreadAsync(async () =>
                {
                    HideTrayPanel.Raise(this);
                }));
            }
        }

        public void DismissSubView()
        {
            // Bound through DismissSubViewCommand; it hides every registered sub-view, including
            // ones that are already hidden.
            foreach (var viewModel in SubViewModels)
            {
                viewModel.Hide();
            }
        }

        private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
        {
            // SystemEvents may raise this on another thread, so the update is moved onto the UI
            // thread, where the bound properties are changed.
            Execute.OnUIThreadAsync(async () =>
            {
                var workingRectangle = Screen.PrimaryScreen.WorkingArea;
                // An empty working area is ignored, and so is an unchanged one, so only a real
                // change reaches ScreenBounds and repositions the panel.
                if (workingRectangle.Equals(default(Rectangle)))
                    return;

                if (workingRectangle.Equals(_workingRectangle))
                    return;

                _workingRectangle = workingRectangle;
                ScreenBounds = new Rect(_workingRectangle.Left, _workingRectangle.Top, _workingRectangle.Width, _workingRectangle.Height);

                this.LogInfo("Display Settings Changed, new screen bounds " + ScreenBounds);
            });
        }
        #endregion

        #region Initialization and disposal

        public override void Run()
        {
            this.LogInfo("Tray panel view model run");

            // Each handler is attached before its initial value is read, so a change made between
            // the two steps is still delivered.
            _eyeTrackingEnabledStateObserver.Changed += EyeTrackingEnabledStateObserverOnChanged;
            // When the engine has no value yet, tracking is assumed to be enabled.
            _eyeTrackingEnabled = _eyeTrackingEnabledStateObserver.GetValueOrDefault(true);

            _trayPanelMessageManager.TrayPanelMessageChanged += TrayPanelMessageManagerOnTrayPanelMessageChanged;
            TrayPanelMessage = _trayPanelMessageManager.TrayPanelMessage;

            _trayPanelMessageBoardManager.CurrentTrayPanelMessageBoardItemChanged += TrayPanelMessageBoardManagerOnCurrentTrayPanelMessageBoardItemChanged;

            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged += OnTrayFeatureAvailabilityChanged;

            _trayPanelHeightAdjustor.TrayPanelHeightChanged += TrayPanelHeightAdjustorOnTrayPanelHeightChanged;

            CurrentProfile = new CalibrationProfileListItem(String.Empty);
            _profileNameStateObserver.Changed += ProfileNameStateObserverOnChanged;
            UpdateCurrentProfile(_profileNameStateObserver.CurrentValue);
            // The expanded flags follow each sub-view's visibility and are set on the UI thread,
            // because visibility can be reported from other threads.
            _profilesViewModel.VisibilityChanged += (sender, visible) =>
                                                    {
                                                        Execute.OnUIThreadAsync(async () =>
                                                        {
                                                            ProfilesViewIsExpanded = visible;
                                                        });
                                                    };

            _gamesAndAppsViewModel.VisibilityChanged += (sender, visible) =>
                                                        {
                                                            Execute.OnUIThreadAsync(async () =>
                                                            {
                                                                GamesandAppsViewIsExpanded = visible;
                                                            });
                                                        };

            // This working area becomes the baseline that display-change events are compared
            // against, and ShowWindow needs it before the panel can be shown.
            _workingRectangle = Screen.PrimaryScreen.WorkingArea;
            ScreenBounds = new Rect(_workingRectangle.Left, _workingRectangle.Top, _workingRectangle.Width, _workingRectangle.Height);
            SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;

            VisibilityChanged += OnVisibilityChanged;

            _voucherManager.ActiveVoucherChanged += OnActiveVoucherChanged;

            ArrowFlowDirecion = _trayPositionManager.GeTrayPosition() == TrayPosition.BottomLeft
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

            base.Run();
        }

        private void TrayPanelMessageBoardManagerOnCurrentTrayPanelMessageBoardItemChanged(object sender, TrayPanelMessageBoardItem trayPanelMessageBoardItem)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                NotifyOfPropertyChange(() => TrayPanelMessageBoardItem);
            });
        }

        private void OnVisibilityChanged(object sender, bool isVisible)
        {
            if (isVisible)
            {
                // Each time the panel becomes visible, the message board manager is told that its
                // current item has been displayed.
                _trayPanelMessageBoardManager.TrayPanelMessageBoardItemDisplayed();
                // Opened and closed events are raised on the UI thread after the visibility
                // change, not during it.
                Execute.OnUIThreadAsync(async () => OnOpened?.Invoke(this, null));
            }
            else
            {
                Execute.OnUIThreadAsync(async () => OnClosed?.Invoke(this, null));
            }
        }

        public override void Halt()
        {
            // Removes the handlers that Run attached to external sources, so events they raise no
            // longer reach a halted panel.
            VisibilityChanged -= OnVisibilityChanged;
            _eyeTrackingEnabledStateObserver.Changed -= EyeTrackingEnabledStateObserverOnChanged;
            _profileNameStateObserver.Changed -= ProfileNameStateObserverOnChanged;
            SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;
            _trayPanelMessageManager.TrayPanelMessageChanged -= TrayPanelMessageManagerOnTrayPanelMessageChanged;
            _trayPanelMessageBoardManager.CurrentTrayPanelMessageBoardItemChanged -= TrayPanelMessageBoardManagerOnCurrentTrayPanelMessageBoardItemChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged -= OnTrayFeatureAvailabilityChanged;
            _trayPanelHeightAdjustor.TrayPanelHeightChanged -= TrayPanelHeightAdjustorOnTrayPanelHeightChanged;
            _voucherManager.ActiveVoucherChanged -= OnActiveVoucherChanged;

            base.Halt();
        }

        private void TrayPanelHeightAdjustorOnTrayPanelHeightChanged(object sender, EventArgs eventArgs)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                // The height notification comes first, so the view reads the new WindowHeight when
                // it handles ResizeTrayPanel.
                NotifyOfPropertyChange(() => WindowHeight);
                ResizeTrayPanel.Raise(this);
            });
        }
        #endregion

        #region Event handlers
        private void OnTrayFeatureAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                // When the GazeTrace feature is no longer enabled, a running trace is stopped, and
                // then every binding is re-evaluated.
                if (!TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.GazeTrace, _trayFeatureAvailabilityManager))
                {
                    DisableGazeTrace();
                }

                Refresh();
            });
        }

        private void EyeTrackingEnabledStateObserverOnChanged(object sender, EngineStateValue<bool> engineStateValue)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                // Invalid values and values equal to the current field are ignored, so Refresh
                // runs only on a real change of state.
                if (!engineStateValue.IsValid)
                    return;

                if (_eyeTrackingEnabled == engineStateValue.Value)
                    return;

                _eyeTrackingEnabled = engineStateValue.Value;
                Refresh();
            });
        }

        private void TrayPanelMessageManagerOnTrayPanelMessageChanged(object sender, TrayPanelMessage trayPanelMessage)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                // The setter calls Refresh, so the new message updates the banner, the inline text
                // and every flag that depends on them.
                TrayPanelMessage = trayPanelMessage;
            });
        }
        #endregion
    }
}
