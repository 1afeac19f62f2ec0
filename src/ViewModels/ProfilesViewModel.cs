/*
 * Keeps a tray panel list of calibration profiles in step with engine state and turns clicks on it
 * into profile switches, soft deletes and launches of configuration flows. Run subscribes to the
 * state observers, reads each one's current value and calls RefreshAll(true), and Halt removes
 * each of those subscriptions. Observer events update the cached profile name and profile list
 * under _refreshLock and call RefreshUserProfiles, which rebuilds the list on the UI thread.
 * Deletions are only marks until DeleteProfilesMarkedForDeletionPermanently runs, which happens on
 * Hide and before any configuration flow is launched. Flow launches wait for the tray feature to
 * become enabled, up to WaitForStateChangeTimeout.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core;
using Tobii.EyeX.Common.Extensions;
using Tobii.Common.Input.BackparsingEngine;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Extensions;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.Tray.TrayPanel;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.TrayPanel.CalibrationProfile;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    /// <summary>
    /// Run and Halt bracket the active period: handlers attached in Run stay until Halt, so a Run
    /// without a matching Halt leaves every observer holding this instance.
    /// </summary>
    public class ProfilesViewModel : BaseTrayPanelScreen
    {
        /// <summary>
        /// Sentinel FullName for a placeholder guest row, added only when the profile list from the
        /// engine holds no guest profile; clicking it always starts guest calibration.
        /// </summary>
        private const string UncalibratedGuest = "UncalibratedGuest";
        private readonly IProfileNameStateObserver _profileNameStateObserver;
        private readonly IProfilesStateObserver _profilesStateObserver;
        private readonly GuestCalibrationBindingStateObserver _guestcalibrationBindingStateObserver;
        private readonly IConfigurationFlowLauncher _configurationFlowLauncher;
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly ITrayPanelHeightAdjustor _trayPanelHeightAdjustor;
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly IEyeTrackerInfoGenerationObserver _eyeTrackerInfoGenerationObserver;
        private readonly Core.Statistics.IStatisticsRecorder _statisticsesRecorder;
        private readonly IContext _context;
        /// <summary>
        /// Last profile list from the profiles observer; RefreshUserProfiles skips the rebuild of
        /// the main list while this is null.
        /// </summary>
        private IEnumerable<string> _profilesStateValue = new List<string>();
        /// <summary>
        /// Last current profile name from the engine, compared with CurrentProfile.FullName to
        /// decide whether a new CurrentProfile item is needed.
        /// </summary>
        private string _currentProfileStateValue;
        /// <summary>
        /// Cached TestEyeTracking feature state; RefreshAll rebuilds the list only when a fresh
        /// read differs from this, unless a rebuild is forced.
        /// </summary>
        private bool _canTestEyeTracking;
        private string _eyeTrackerGeneration;
        private string _guestCalibrationShortcut = string.Empty;
        /// <summary>
        /// Guards the cached state values against observer threads and the UI thread rebuild.
        /// </summary>
        private readonly object _refreshLock = new object();

        public ProfilesViewModel(
            IContext context,
            IProfilesStateObserver profilesStateObserver,
            IProfileNameStateObserver profileNameStateObserver,
            GuestCalibrationBindingStateObserver guestcalibrationBindingStateObserver,
            IConfigurationFlowLauncher configurationFlowLauncher,
            IWindowForegrounder windowForegrounder,
            ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager,
            ITrayPanelHeightAdjustor trayPanelHeightAdjustor,
            ITrayStateProvider trayStateProvider,
            IEyeTrackerInfoGenerationObserver eyeTrackerInfoGenerationObserver,
            Core.Statistics.IStatisticsRecorder statisticsesRecorder)
            : base(context, windowForegrounder)
        {
            _context = context;
            _configurationFlowLauncher = configurationFlowLauncher;
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _trayPanelHeightAdjustor = trayPanelHeightAdjustor;
            _trayStateProvider = trayStateProvider;
            _eyeTrackerInfoGenerationObserver = eyeTrackerInfoGenerationObserver;
            _statisticsesRecorder = statisticsesRecorder;

            // Gives the view non-null values before Run; Run replaces both.
            CalibrationProfiles = new ObservableCollection<CalibrationProfileListItem>();
            CurrentProfile = new CalibrationProfileListItem(string.Empty, null);

            _profileNameStateObserver = profileNameStateObserver;
            _profilesStateObserver = profilesStateObserver;
            _guestcalibrationBindingStateObserver = guestcalibrationBindingStateObserver;
        }

        /// <summary>
        /// Invalid values are ignored, so the last valid generation stays in effect. Unlike the
        /// other handlers this one is not dispatched to the UI thread.
        /// </summary>
        private void EyeTrackerInfoGenerationChanged(object sender, EngineStateValue<string> e)
        {
            if (e.IsValid)
            {
                EyeTrackerGeneration = e.Value;
            }
        }

        /// <summary>
        /// Run recreates the collection and current item, so a second Run starts from an empty
        /// list; the view sees the new instances once RefreshUserProfiles raises its change
        /// notifications.
        /// </summary>
        public override void Run()
        {
            this.LogInfo($"Profiles view model run");

            _trayPanelHeightAdjustor.TrayPanelHeightChanged += TrayPanelHeightAdjustorOnTrayPanelHeightChanged;
            CalibrationProfiles = new ObservableCollection<CalibrationProfileListItem>();
            CurrentProfile = new CalibrationProfileListItem(string.Empty);

            // Each observer is subscribed before its current value is read, so a change arriving
            // between the two steps still reaches the handler.
            _profileNameStateObserver.Changed += ProfileNameStateObserverOnChanged;
            _currentProfileStateValue = _profileNameStateObserver.CurrentValue.GetValueOrDefault("");

            _profilesStateObserver.Changed += ProfilesStateObserverOnChanged;
            _profilesStateValue = _profilesStateObserver.CurrentValue.GetValueOrDefault(new List<string>());

            _guestcalibrationBindingStateObserver.Changed += GuestcalibrationBindingStateObserverOnChanged;
            // An invalid or null initial binding leaves the shortcut as it was.
            UpdateGuestCalibrationShortcut(_guestcalibrationBindingStateObserver.CurrentValue);

            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged += TrayFeatureAvailabilityManagerOnTrayFeatureAvailabilityChanged;

            _eyeTrackerInfoGenerationObserver.Changed += EyeTrackerInfoGenerationChanged;
            EyeTrackerGeneration = _eyeTrackerInfoGenerationObserver.GetValueOrDefault("");

            // Forced, because the cached _canTestEyeTracking starts false and a comparison alone
            // would skip the first rebuild when the feature is disabled.
            RefreshAll(true);

            base.Run();
        }

        /// <summary>
        /// Removes exactly the six handlers Run attached.
        /// </summary>
        public override void Halt()
        {
            _trayPanelHeightAdjustor.TrayPanelHeightChanged -= TrayPanelHeightAdjustorOnTrayPanelHeightChanged;
            _profileNameStateObserver.Changed -= ProfileNameStateObserverOnChanged;
            _profilesStateObserver.Changed -= ProfilesStateObserverOnChanged;
            _guestcalibrationBindingStateObserver.Changed -= GuestcalibrationBindingStateObserverOnChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged -= TrayFeatureAvailabilityManagerOnTrayFeatureAvailabilityChanged;
            _eyeTrackerInfoGenerationObserver.Changed -= EyeTrackerInfoGenerationChanged;
            base.Halt();
        }

        /// <summary>
        /// Feature events may come from any thread, so the refresh runs on the UI thread.
        /// </summary>
        private void TrayFeatureAvailabilityManagerOnTrayFeatureAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            Execute.OnUIThreadAsync(async () => RefreshAll());
        }

        /// <summary>
        /// The list is rebuilt at Run and when the test-eye-tracking availability has actually
        /// flipped. Other feature changes only raise the Can* notifications.
        /// </summary>
        private void RefreshAll(bool rebuild = false)
        {
            NotifyOfPropertyChange(() => CanCreateNewProfile);
            NotifyOfPropertyChange(() => CanChangeCalibrationProfile);
            // Only TestEyeTracking affects list contents, through the ClickAction and
            // CanTestEyeTracking of the selected item; other features only need the Can*
            // notifications above.
            var enabled = TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.TestEyeTracking, _trayFeatureAvailabilityManager);
            if (enabled != _canTestEyeTracking || rebuild)
            {
                lock (_refreshLock)
                {
                    _canTestEyeTracking = enabled;
                    RefreshUserProfiles();
                }
            }
        }

        public CalibrationProfileListItem CurrentProfile { get; private set; }

        public ObservableCollection<CalibrationProfileListItem> CalibrationProfiles { get; private set; }

        /// <summary>
        /// Compared with the literal "G5"; a null or any other generation string gives true.
        /// </summary>
        public bool CanCalibrate
        {
            get
            {
                return _eyeTrackerGeneration != "G5";
            }
        }

        /// <summary>
        /// Also notified when EyeTrackerGeneration changes, although its value depends only on the
        /// feature manager.
        /// </summary>
        public bool CanCreateNewProfile
        {
            get
            {
                return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.CreateNewProfile, _trayFeatureAvailabilityManager);
            }
        }

        public bool CanChangeCalibrationProfile
        {
            get { return TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.ChangeCalibrationProfile, _trayFeatureAvailabilityManager); }
        }

        /// <summary>
        /// Read live from the adjustor; the height change handler raises the notification that
        /// makes the view read it again.
        /// </summary>
        public override double WindowHeight
        {
            get
            {
                return _trayPanelHeightAdjustor.Height;
            }
        }

        public override double WindowWidth { get { return 400d; } }

        /// <summary>
        /// Setting the generation raises CanCreateNewProfile and CanCalibrate. Item CanCalibrate
        /// flags are updated only on the next list rebuild.
        /// </summary>
        public string EyeTrackerGeneration
        {
            get { return _eyeTrackerGeneration; }
            set
            {
                _eyeTrackerGeneration = value;
                NotifyOfPropertyChange(() => CanCreateNewProfile);
                NotifyOfPropertyChange(() => CanCalibrate);
            }
        }

        /// <summary>
        /// The setter skips the notification when the value is unchanged, so repeated identical
        /// bindings do not refresh the view.
        /// </summary>
        public string GuestCalibrationShortcut
        {
            get => _guestCalibrationShortcut;
            set
            {
                if (value == _guestCalibrationShortcut) return;
                _guestCalibrationShortcut = value;
                NotifyOfPropertyChange(() => GuestCalibrationShortcut);
            }
        }

        /// <summary>
        /// The busy marker covers the deletion, the feature wait and the flow launch. When the
        /// feature wait fails, the method returns inside the using block and the panel is not
        /// hidden.
        /// </summary>
        public async void CreateNewProfile()
        {
            this.LogInfo("Clicked create new profile");
            _statisticsesRecorder.Record("profiles.create.profile");
            using (new TrayPanelBusyMarker(this, true, false))
            {
                // Must delete profiles marked for deletion before they're overwritten
                await DeleteProfilesMarkedForDeletionPermanently();

                // Polls up to 4000 ms; a false result logs and ends the click with no flow
                // launched.
                if (!await WaitForTrayFeatureToGetEnabled(TrayFeature.CreateNewProfile))
                {
                    this.LogError("Failed to launch CreateNewProfile as couldn't reach valid state within timeout");
                    return;
                }

                await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.EyeTrackingConfigurationFlow);
            }
            // Reached only after the flow launch task completes and the busy marker is disposed.
            HideTrayPanel();
        }

        /// <summary>
        /// Also set as the ClickAction of the UncalibratedGuest placeholder and of a selected guest
        /// item, so list clicks reach it through ClickProfileItem.
        /// </summary>
        public async void GuestCalibration()
        {
            this.LogInfo("Clicked guest calibration");
            _statisticsesRecorder.Record("profiles.guest.profile");
            using (new TrayPanelBusyMarker(this, true, false))
            {
                // Must delete profiles marked for deletion before they're overwritten
                await DeleteProfilesMarkedForDeletionPermanently();

                if (!await WaitForTrayFeatureToGetEnabled(TrayFeature.GuestCalibration))
                {
                    this.LogError("Failed to launch GuestCalibration as couldn't reach valid state within timeout");
                    return;
                }

                await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.GuestCalibrationFlow);
            }
            HideTrayPanel();
        }

        /// <summary>
        /// Clears the mark on every item with that name, including a selected one; nothing is sent
        /// to the engine because marked items are only removed later.
        /// </summary>
        public void UndoDeleteProfile(string profileName)
        {
            this.LogInfo($"Undo delete profile {profileName}");
            CalibrationProfiles.Where(x => x.FullName == profileName).ForEach(x => { x.IsDeleted = false; });
        }

        /// <summary>
        /// Only marks items; the engine delete happens in
        /// DeleteProfilesMarkedForDeletionPermanently.
        /// </summary>
        public void DeleteProfile(string profileName)
        {
            _statisticsesRecorder.Record("profiles.delete.profile");
            this.LogInfo($"delete profile {profileName}");
            // The selected item is excluded, so the current profile can never be marked for
            // deletion.
            CalibrationProfiles.Where(x => x.FullName == profileName && !x.IsSelected).ForEach(x => { x.IsDeleted = true; });
        }

        /// <summary>
        /// Items that carry a ClickAction run it instead of switching, so clicking the selected
        /// item or the placeholder guest starts a flow rather than re-selecting it.
        /// </summary>
        public async void ClickProfileItem(CalibrationProfileListItem profile)
        {
            this.LogInfo($"Set current profile {profile.FullName}");
            if (profile.ClickAction != null)
            {
                profile.ClickAction();
                return;
            }

            _statisticsesRecorder.Record("profiles.switch.profile");
            // The busy marker stays until the engine reports a profile name change or the set call
            // fails, plus the 200 ms delay below.
            using (new TrayPanelBusyMarker(this, true, true))
            {
                await SetCurrentProfileAndWaitForStateChange(profile.FullName);
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// The deletion task is started but not awaited, so the panel hides while marked profiles
        /// are still being deleted.
        /// </summary>
        public override void Hide()
        {
            DeleteProfilesMarkedForDeletionPermanently();
            base.Hide();
        }

        #region private

        /// <summary>
        /// Milliseconds; with the 100 ms poll interval this allows about 40 state checks.
        /// </summary>
        private const int WaitForStateChangeTimeout = 4000;

        /// <summary>
        /// Set as ClickAction of the selected non-guest item while TestEyeTracking is enabled.
        /// </summary>
        private async void TestEyeTracking()
        {
            _statisticsesRecorder.Record("profiles.test.and.recalibrate");
            using (new TrayPanelBusyMarker(this, true, false))
            {
                // Must delete profiles marked for deletion before they're overwritten
                await DeleteProfilesMarkedForDeletionPermanently();

                if (!await WaitForTrayFeatureToGetEnabled(TrayFeature.TestEyeTracking))
                {
                    this.LogError("Failed to launch Test Eye Tracking as couldn't reach valid state within timeout");
                    return;
                }

                await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.TestEyeTracking);
            }
            HideTrayPanel();
        }

        /// <summary>
        /// Set as ClickAction of the selected non-guest item while TestEyeTracking is disabled; the
        /// statistics key is the same as in TestEyeTracking.
        /// </summary>
        private async void ImproveCalibration()
        {
            _statisticsesRecorder.Record("profiles.test.and.recalibrate");
            using (new TrayPanelBusyMarker(this, true, false))
            {
                // Must delete profiles marked for deletion before they're overwritten
                await DeleteProfilesMarkedForDeletionPermanently();

                if (!await WaitForTrayFeatureToGetEnabled(TrayFeature.ImproveCalibration))
                {
                    this.LogError("Failed to launch Improve calibration as couldn't reach valid state within timeout");
                    return;
                }

                await _configurationFlowLauncher.LaunchConfigurationFlow(ConfigurationTool.ImproveCalibrationFlow);
            }

            HideTrayPanel();
        }

        /// <summary>
        /// Posts the rebuild to the UI thread and returns at once; callers hold _refreshLock only
        /// while posting, and the delegate takes the lock again itself when it runs.
        /// </summary>
        private void RefreshUserProfiles()
        {
            Execute.OnUIThreadAsync(async () =>
            {
                lock (_refreshLock)
                {
                    // A new item is built only when the name changed, so an unchanged name keeps
                    // the same CurrentProfile instance.
                    if (CurrentProfile == null || CurrentProfile.FullName != _currentProfileStateValue)
                    {
                        CurrentProfile = new CalibrationProfileListItem(_currentProfileStateValue);
                    }
                    if (_profilesStateValue != null)
                    {
                        var calibrationProfiles = new List<CalibrationProfileListItem>();
                        foreach (var profile in _profilesStateValue)
                        {
                            // Looks up the old item with the same name so its IsDeleted mark and
                            // CanTestEyeTracking survive the rebuild; new names get no mark.
                            var calibrationProfile = CalibrationProfiles.FirstOrDefault(x => x.FullName == profile);
                            // Guest profiles are inserted at index 0 and others appended, so
                            // guests come first. Example: engine list P1, G, P2 with G a guest
                            // yields G, P1, P2.
                            if (CalibrationProfileParser.IsGuest(profile))
                            {
                                calibrationProfiles.Insert(0, new CalibrationProfileListItem(profile) { DisplayName = LanguageResources.ProfileView_PrimaryHeading_Guest, IsGuest = true });
                            }
                            else
                            {
                                calibrationProfiles.Add(new CalibrationProfileListItem(
                                    profile,
                                    calibrationProfile?.CanTestEyeTracking) { IsDeleted = calibrationProfile?.IsDeleted ?? false });
                            }
                        }

                        // The collection is cleared and refilled in place so bound views keep the
                        // same instance.
                        CalibrationProfiles.Clear();
                        calibrationProfiles.ForEach(x => CalibrationProfiles.Add(x));
                    }

                    // Example: engine list P1, P2 with no guest gives UncalibratedGuest, P1, P2.
                    if (!CalibrationProfiles.Any(x => CalibrationProfileParser.IsGuest(x.FullName)))
                    {
                        CalibrationProfiles.Insert(0, new CalibrationProfileListItem(UncalibratedGuest) { DisplayName = LanguageResources.ProfileView_PrimaryHeading_Guest, IsGuest = true, CanCalibrate = CanCalibrate });
                    }

                    // Clear IsSelected and ClickAction for all profiles
                    foreach (var itemProfile in CalibrationProfiles)
                    {
                        itemProfile.IsSelected = false;
                        // Resets every row before selection is applied, so a ClickAction left from
                        // a previous selection does not survive.
                        if (itemProfile.FullName == UncalibratedGuest)
                        {
                            itemProfile.ClickAction = GuestCalibration;
                        }
                        else
                        {
                            itemProfile.ClickAction = null;
                        }
                    }

                    // Uses the item's Equals against CurrentProfile. If nothing matches, no row is
                    // selected and every row but the placeholder guest switches profile when
                    // clicked.
                    var selectedCalibrationProfile = CalibrationProfiles.FirstOrDefault(x => x.Equals(CurrentProfile));
                    if (selectedCalibrationProfile != null)
                    {
                        selectedCalibrationProfile.IsSelected = true;
                        selectedCalibrationProfile.CanCalibrate = CanCalibrate;
                        // Only the selected row gets current CanCalibrate and CanTestEyeTracking
                        // values; other rows keep what their constructor or the previous item
                        // gave.
                        selectedCalibrationProfile.CanTestEyeTracking = _canTestEyeTracking;
                        if (selectedCalibrationProfile.IsGuest)
                        {
                            selectedCalibrationProfile.ClickAction = GuestCalibration;
                        }
                        else
                        {
                            // Example: current profile P2 with TestEyeTracking enabled sets P2's
                            // ClickAction to TestEyeTracking; with it disabled,
                            // ImproveCalibration.
                            if (_canTestEyeTracking)
                            {
                                selectedCalibrationProfile.ClickAction = TestEyeTracking;
                            }
                            else
                            {
                                selectedCalibrationProfile.ClickAction = ImproveCalibration;
                            }
                        }
                    }

                    // Raised even when the collection instance is unchanged, which is what exposes
                    // the instances created in Run to the view.
                    NotifyOfPropertyChange(() => CurrentProfile);
                    NotifyOfPropertyChange(() => CalibrationProfiles);
                }
            });
        }

        /// <summary>
        /// Stores Value without checking IsValid, then schedules a rebuild.
        /// </summary>
        private void ProfileNameStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            lock (_refreshLock)
            {
                _currentProfileStateValue = engineStateValue.Value;
                RefreshUserProfiles();
            }
        }

        /// <summary>
        /// Stores Value without checking IsValid; a null list makes the rebuild keep the existing
        /// rows.
        /// </summary>
        private void ProfilesStateObserverOnChanged(object sender, EngineStateValue<List<string>> engineStateValue)
        {
            lock (_refreshLock)
            {
                _profilesStateValue = engineStateValue.Value;
                RefreshUserProfiles();
            }
        }

        /// <summary>
        /// The returned task completes after the first profile name Changed event of any value, or
        /// after the engine callback reports a code other than Ok, and only then is the temporary
        /// handler removed.
        /// </summary>
        private Task SetCurrentProfileAndWaitForStateChange(string profile)
        {
            var deferred = new TaskCompletionSource<bool>();
            // Subscribed before the set call so a change raised during the call is still caught.
            EventHandler<EngineStateValue<string>> stateChangeHandler = (sender, value) =>
            {
                deferred.TrySetResult(true);
            };

            _profileNameStateObserver.Changed += stateChangeHandler;

            // An Ok result does not complete the task; completion on success waits for the
            // observer event.
            _context.SetCurrentProfileAsync(profile,
                data =>
                {
                    var code = HandleAsyncData(data);
                    if (code != ResultCode.Ok)
                    {
                        this.LogWarning($"Failed to set current profile with result code {code}");
                        deferred.TrySetResult(false);
                    }
                });

            // The returned task is the continuation, so awaiting it also waits for the
            // unsubscribe.
            return deferred.Task.ContinueWith(t =>
            {
                _profileNameStateObserver.Changed -= stateChangeHandler;
            });
        }

        /// <summary>
        /// Logs only when a result code can be read and is not Ok; with an error message available,
        /// two log lines are written.
        /// </summary>
        private ResultCode HandleAsyncData(IAsyncData data)
        {
            var code = ResultCode.Unknown;
            if (data.TryGetResultCode(out code) && code != ResultCode.Ok)
            {
                string errorMessage;
                if (data.TryGetErrorMessage(out errorMessage))
                {
                    this.LogError("Result code " + code + " Error message: " + errorMessage);
                }

                this.LogError("Result code " + code);
            }

            return code;
        }

        #endregion private

        /// <summary>
        /// Null or invalid values keep the previous shortcut, an empty value clears it, and
        /// anything else is parsed and formatted through ShortcutData.
        /// </summary>
        private void UpdateGuestCalibrationShortcut(EngineStateValue<string> engineStateValue)
        {
            if (engineStateValue == null || !engineStateValue.IsValid)
                return;

            if (string.IsNullOrEmpty(engineStateValue.Value))
            {
                GuestCalibrationShortcut = string.Empty;
                return;
            }

            var shortcutData = new ShortcutData(engineStateValue.Value);
            GuestCalibrationShortcut = shortcutData.ToPresentationString();
        }

        /// <summary>
        /// Disposes the guest binding observer that this class holds as a concrete type.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _guestcalibrationBindingStateObserver.Dispose();
        }

        /// <summary>
        /// Owner may be null, in which case nothing is hidden.
        /// </summary>
        private void HideTrayPanel()
        {
            Owner?.Hide();
        }

        /// <summary>
        /// Marshals to the UI thread because GuestCalibrationShortcut raises a property change.
        /// </summary>
        private void GuestcalibrationBindingStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                UpdateGuestCalibrationShortcut(engineStateValue);
            });
        }

        /// <summary>
        /// Only notifies; WindowHeight reads the new value from the adjustor.
        /// </summary>
        private void TrayPanelHeightAdjustorOnTrayPanelHeightChanged(object sender, EventArgs eventArgs)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                NotifyOfPropertyChange(() => WindowHeight);
            });
        }

        /// <summary>
        /// Runs before every flow launch and on Hide; with no marks it returns a completed task and
        /// makes no engine calls.
        /// </summary>
        private Task DeleteProfilesMarkedForDeletionPermanently()
        {
            // Takes a snapshot on the calling thread, so later rebuilds of CalibrationProfiles do
            // not change which profiles are deleted.
            var deleteProfiles = CalibrationProfiles.Where(x => x.IsDeleted).ToArray();
            if (!deleteProfiles.Any())
            {
                return Task.FromResult(true);
            }

            // This must be run in a separate task in order to get this run async
            // Otherwise it's not possible to wait for the Changed event for profiles state in DeleteProfileAndWaitForStateChange
            return Task.Run(() =>
            {
                this.LogInfo("DeleteProfilesMarkedForDeletionPermanently");
                // Deletes one profile at a time; each Wait blocks the worker thread until that
                // profile's list change event or failure arrives.
                deleteProfiles.ForEach(x =>
                {
                    DeleteProfileAndWaitForStateChange(x.FullName).Wait();
                });
            });
        }

        /// <summary>
        /// Returns an already completed true task when the feature is enabled now; otherwise a
        /// worker polls the state.
        /// </summary>
        private Task<bool> WaitForTrayFeatureToGetEnabled(TrayFeature trayFeature)
        {
            if (_trayFeatureAvailabilityManager.GetTrayFeatureState(trayFeature) == TrayFeatureState.Enabled)
            {
                return Task.FromResult(true);
            }

            const int timeout = WaitForStateChangeTimeout;

            var cts = new System.Threading.CancellationTokenSource(timeout);
            var deferred = new TaskCompletionSource<bool>();

            // The loop checks the state before the timeout, so a feature enabled on the last poll
            // still yields true.
            Task.Run(() =>
            {
                while (_trayFeatureAvailabilityManager.GetTrayFeatureState(trayFeature) != TrayFeatureState.Enabled)
                {
                    if (cts.IsCancellationRequested)
                    {
                        this.LogWarning($"Failed to reach enabled state for tray feature {trayFeature}");
                        deferred.TrySetResult(false);
                        return;
                    }
                    // Example: a feature enabled at about 250 ms is seen on the fourth check,
                    // after three sleeps, and yields true.
                    System.Threading.Thread.Sleep(100);
                }

                deferred.TrySetResult(true);
            }).ContinueWith(t => { cts.Dispose(); });

            return deferred.Task;
        }

        /// <summary>
        /// Same pattern as SetCurrentProfileAndWaitForStateChange, but it listens to the profiles
        /// list observer, so any list change completes it.
        /// </summary>
        private Task DeleteProfileAndWaitForStateChange(string profile)
        {
            var deferred = new TaskCompletionSource<bool>();
            EventHandler<EngineStateValue<List<string>>> stateChangeHandler = (sender, value) =>
            {
                deferred.TrySetResult(true);
            };

            // Attached before the delete call so an event raised during the call is not missed.
            _profilesStateObserver.Changed += stateChangeHandler;

            this.LogInfo($"Delete profile {profile} permanently");
            _context.DeleteProfileAsync(profile,
                data =>
                {
                    var code = HandleAsyncData(data);
                    if (code != ResultCode.Ok)
                    {
                        this.LogWarning($"Failed to delete profile with result code {code}");
                        deferred.TrySetResult(false);
                    }
                });

            // The returned continuation completes only after the handler is removed, so the Wait
            // above also covers the unsubscribe.
            return deferred.Task.ContinueWith(t =>
            {
                _profilesStateObserver.Changed -= stateChangeHandler;
            });
        }
    }
}
