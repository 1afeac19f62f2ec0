/*
 * Drives the update window through the check, approval, install and result pages by reacting to
 * update manager and view model events. RunCheckForUpdates shows the window and then blocks a
 * worker thread until the user closes it, so its task completes only at the end of the whole
 * session. The _updateRunning flag, guarded by _lock, marks an open window: ShowUpdateView sets
 * it, the window's Closed handler clears it, and the manager and accept callbacks do nothing while
 * it is false. View model navigation calls marshal to the UI dispatcher, so the handlers can run
 * on background threads.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.Events;
using Tobii.EyeX.Common.WindowsRegistry;
using Tobii.EyeX.Interaction.Tray.Updates.ViewModel;
using Tobii.EyeX.Interaction.Tray.Updates.View;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.UpdateService.Interface;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates.Flow
{
    public class SoftwareUpdateFlow : ISoftwareUpdateFlow
    {
        public event EventHandler UpdatesChecked;

        /// <summary>
        /// Guards _updateRunning; Monitor locks are reentrant, so ShowUpdateView can lock again
        /// while RunCheckForUpdates holds the lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly IUpdateManager _updateManager;
        private readonly IWindowForegrounder _windowForegrounder;
        private readonly UpdateViewModel _updateViewModel;
        private bool _updateRunning;
        /// <summary>
        /// Signalled by a timer 2 seconds after a check starts; the results handler waits on it so
        /// the checking page stays visible at least that long.
        /// </summary>
        private AutoResetEvent _waitForCheckForUpdatesEvent;

        public SoftwareUpdateFlow(IUpdateManager updateManager, IWindowForegrounder windowForegrounder)
        {
            _updateManager = updateManager;
            _windowForegrounder = windowForegrounder;
            _updateManager.Init();
            _updateManager.GetAvailableUpdatesCompleted += OnGetAvailableUpdatesCompleted;
            _updateManager.UpdateCompleted += OnUpdateCompleted;

            _updateViewModel = new UpdateViewModel();
            // UpdatesAccepted starts the install; UpdatesChecked is relayed outward as this flow's
            // own UpdatesChecked event.
            _updateViewModel.UpdatesAccepted += OnUpdatesAccepted;
            _updateViewModel.UpdatesChecked += OnUpdatesChecked;
        }

        private void OnUpdatesChecked(object sender, EventArgs eventArgs)
        {
            var handler = UpdatesChecked;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _updateManager.GetAvailableUpdatesCompleted -= OnGetAvailableUpdatesCompleted;
            _updateManager.UpdateCompleted -= OnUpdateCompleted;
        }

        public Task<bool> RunCheckForUpdates()
        {
            return Task.Run(() =>
            {
                lock (_lock)
                {
                    // A second call while the window is open returns false at once instead of
                    // opening another window.
                    if (_updateRunning)
                    {
                        this.LogInfo("Try to start check for updates when update already running");
                        return false;
                    }

                    // When the manager is faulted, the window opens straight on the completed page
                    // with the FAQ link, and the task returns true without waiting for the user.
                    if (_updateManager.IsFaulted)
                    {
                        this.LogWarning("CheckForUpdates - Autoupdate is disabled due to problems with creating update check agent");
                        var link = SupportLinkHelper.GetFaqLink();
                        var faqText =
                            string.Format(LanguageResources.SoftwareUpdate_MessageBody_ProblemFetchingUpdateFatal,
                                link);
                        _updateViewModel.NavigateToCompletedPage(LanguageResources.SoftwareUpdate_MessageHeading_WeAreSorry,
                            faqText, true);
                        ShowUpdateView();
                        return true;
                    }

                    // The page change is queued on the dispatcher ahead of the window creation, so
                    // the new view binds to a model already on the checking page.
                    _updateViewModel.NavigateToCheckForUpdatesPage();
                    ShowUpdateView();
                }

                // Each run replaces the previous event; the timer sets it after 2000 ms and then
                // disposes itself.
                _waitForCheckForUpdatesEvent?.Dispose();
                _waitForCheckForUpdatesEvent = new AutoResetEvent(false);
                var timer = new System.Timers.Timer(2000 /*ms*/);
                timer.Elapsed += (sender, args) =>
                {
                    _waitForCheckForUpdatesEvent.Set();
                    timer.Dispose();
                };
                timer.Start();

                try
                {
                    if (_updateManager.IsFaulted)
                    {
                        this.LogWarning("CheckForUpdates. Autoupdate is disabled due to problems with creating update check agent");
                    }
                    _updateManager.BeginGetAvailableUpdatesAsync();
                    this.LogInfo("RunCheckForUpdates - Started...");
                }
                catch (Exception exception)
                {
                    this.LogInfo("RunCheckForUpdates - Failed to connect to Tobii Updater Service: " + exception);
                    _updateViewModel.NavigateToCompletedPage(LanguageResources.SoftwareUpdate_MessageHeading_WeAreSorry, LanguageResources.SoftwareUpdate_MessageBody_ProblemFetchingUpdate);
                }

                this.LogInfo("Start waiting for check for update UI to be done and closed by user");
                // Polls every 100 ms until UpdateViewOnClosed clears the flag, so the task's
                // result arrives only after the user closes the window.
                while (_updateRunning)
                {
                    Thread.Sleep(100);
                }

                return true;
            });
        }

        /// <summary>
        /// Handler for the window's Closed event; clearing the flag ends the polling loop and turns
        /// later manager callbacks into no-ops.
        /// </summary>
        private void UpdateViewOnClosed(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                _updateRunning = false;
            }
        }

        private void OnUpdatesAccepted(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                if (!_updateRunning)
                {
                    return;
                }

                _updateViewModel.NavigateToUpdatingPage();
                // Installs on a worker thread; a synchronous throw from Update is reported as a
                // Failure result, while normal completion arrives through OnUpdateCompleted.
                Task.Run(() =>
                {
                    try
                    {
                        _updateManager.Update();
                    }
                    catch (Exception)
                    {
                        HandleUpdateCompleted(UpdateErrorCode.Failure);
                    }
                });
            }
        }

        private void OnGetAvailableUpdatesCompleted(object sender, GenericEventArgs<UpdateStatus> genericEventArgs)
        {
            lock (_lock)
            {
                if (!_updateRunning)
                {
                    return;
                }

                // Blocks, still holding the lock, until the 2-second timer fires; results arriving
                // after that point pass straight through.
                _waitForCheckForUpdatesEvent.WaitOne();

                var updateResult = genericEventArgs.Value;
                // Any non-Success code shows the fetch error page, a null or empty list shows the
                // no-updates page, and otherwise the approve page lists the updates.
                if (updateResult.ErrorCode != UpdateErrorCode.Success)
                {

                    this.LogWarning("Failed to connect to Tobii Updater Service: " + updateResult.Message);
                    _updateViewModel.NavigateToCompletedPage(LanguageResources.SoftwareUpdate_MessageHeading_WeAreSorry, LanguageResources.SoftwareUpdate_MessageBody_ProblemFetchingUpdate);
                    return;
                }

                if (updateResult.Updates == null || !updateResult.Updates.Any())
                {
                    _updateViewModel.NavigateToCompletedPage(LanguageResources.SoftwareUpdate_MessageHeading_NoUpdatesTitle, LanguageResources.SoftwareUpdate_MessageBody_NoNewUpdates);
                    return;
                }

                // Deferred projection: it is enumerated later, on the dispatcher, when the view
                // model fills its Updates collection.
                var updateModels = updateResult.Updates.Select(x => new UpdateItem()
                {
                    Name = x.Name,
                    NewVersion = x.Version,
                    Description = x.Description
                });
                _updateViewModel.NavigateToApproveUpdatesPage(updateModels);
            }
        }

        private void OnUpdateCompleted(object sender, GenericEventArgs<UpdateErrorCode> genericEventArgs)
        {
            lock (_lock)
            {
                if (!_updateRunning)
                {
                    return;
                }

                HandleUpdateCompleted(genericEventArgs.Value);
            }
        }

        private void HandleUpdateCompleted(UpdateErrorCode errorCode)
        {
            // Success asks the view model to close the dialog; any other code shows the completed
            // page with the FAQ link.
            Application.Current.Dispatcher
                .InvokeAsync(() =>
                {
                    if (errorCode == UpdateErrorCode.Success)
                    {
                        _updateViewModel.CloseDialog();
                    }
                    else
                    {
                        _updateViewModel.NavigateToCompletedPage(LanguageResources.SoftwareUpdate_MessageHeading_WeAreSorry, LanguageResources.SoftwareUpdate_MessageBody_UpdateFinishedBody2, true);
                    }
                });
        }

        private void ShowUpdateView()
        {
            lock (_lock)
            {
                // Set synchronously, before the window exists, so callbacks arriving while the
                // window is being created are not ignored.
                _updateRunning = true;
                Application.Current.Dispatcher
                    .InvokeAsync(() =>
                    {
                        var updateView = new UpdateView();
                        // A new window is created for each session, and its Closed event is what
                        // clears _updateRunning.
                        updateView.Closed += UpdateViewOnClosed;
                        ViewModelBinder.Bind(_updateViewModel, updateView, null);
                        updateView.Show();
                        _windowForegrounder.ForegroundWindow(updateView);
                    });
            }
        }

        #region SimulationMethods

        public bool IsRunning
        {
            // True between ShowUpdateView and the window closing.
            get { return _updateViewModel != null && _updateRunning; }
        }

        public UpdatePage CurrentPage { get { return _updateViewModel.UpdatePage; } }

        public void SimulateAccept()
        {
            // Goes through the same UpdatesAccepted path as the user's accept, so it has no effect
            // once the window is closed.
            _updateViewModel.Accept();
        }


        #endregion
    }
}
