/*
 * Coordinates tray startup and shutdown. Run starts each injected service, wires handlers for the
 * icon, panel, context menu and menu builder, and launches background tasks; Halt removes those
 * handlers and halts the services. The delayed tasks share one cancellation token and an
 * AutoResetEvent: the icon task waits for the taskbar window, starts the icon on the UI thread and
 * sets the event, and the notification-area task waits on that event before running a helper
 * executable. Two other tasks wait for signals from other processes, one to open the panel and one
 * to shut down. Panel, context-menu and Oob visibility each toggle a matching notification block.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Tobii.EyeX.Common.Interop;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Tray.Applications;
using Tobii.EyeX.Interaction.Tray.BlackBars;
using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
using Tobii.EyeX.Interaction.Tray.Oob;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.Tray.TrayIcon;
using Tobii.EyeX.Interaction.Tray.TrayMenu;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.Tray.TrayPanel;
using Tobii.EyeX.Interaction.Tray.Updates;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using IApplicationManager = Tobii.EyeX.Interaction.Tray.Applications.IApplicationManager;
using ApplicationState = Tobii.EyeX.Interaction.Tray.Applications.ApplicationState;
using Tobii.Common.Logging;
using Tobii.Common.Processes;

namespace Tobii.EyeX.Interaction.Tray {
    public class TrayManager : ITrayModule {
        private readonly ITrayIcon _trayIcon;
        private readonly ITrayPanel _trayPanel;
        private readonly IApplicationManager _applicationManager;
        private readonly IApplicationHandler _applicationHandler;
        private readonly TrayIconManager _trayIconManager;
        private readonly TrayMenuBuilder _trayMenuBuilder;
        private readonly ITrayContextMenu _trayContextMenu;
        private readonly ITrayNotificationManager _notificationManager;
        private readonly IBlackBarsSelectionManager _blackBarsSelectionManager;
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly IVoucherManager _voucherManager;
        private readonly IOobManager _oobManager;
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly ITrackingDeviceTypeProvider _deviceInformation;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly ITrayPanelMessageBoardManager _trayPanelMessageBoardManager;
        private readonly IPreSetupNotificationsManager _preSetupNotificationsManager;
        private readonly INonCriticalNotificationScheduler _nonCriticalNotificationScheduler;
        private readonly ISignalNotificationsManager _signalNotificationsManager;
        private readonly IUpdateNotifier _updateNotifier;
        private readonly IWaitHandleUpdateCheck _waitHandleUpdateCheck;

        /// <summary>
        /// Becomes true after the first DisplayRootView raise; every later open calls Show on the
        /// panel instead of raising the event again.
        /// </summary>
        private bool _rootViewDisplayed;
        /// <summary>
        /// Set by the icon-setup continuation once the icon runs, and by Halt; the placement task
        /// blocks on it, and with auto-reset one Set releases one WaitOne.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Copy of _tokenSource.Token taken in the constructor; the delayed continuations and
        /// polling loops check it so that Halt can stop them.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Makes Halt idempotent; it becomes true only after every service has been halted.
        /// </summary>
        private bool _halted;

        /// <summary>
        /// Raised only by the first OpenTrayPanel call, with null event args.
        /// </summary>
        public event EventHandler DisplayRootView;

        public TrayManager(ITrayIcon trayIcon,
                           ITrayPanel trayPanel, 
                           IApplicationManager applicationManager,
                           IApplicationHandler applicationHandler,
                           TrayIconManager trayIconManager,                           
                           TrayMenuBuilder trayMenuBuilder,
                           ITrayContextMenu trayContextMenu,
                           ITrayNotificationManager notificationManager,
                           IBlackBarsSelectionManager blackBarsSelectionManager,
                           ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager,
                           IVoucherManager voucherManager,
                           IOobManager oobManager,
                           ITrayStateProvider trayStateProvider,
                           ITrackingDeviceTypeProvider deviceInformation,
                           IStatisticsRecorder statisticsRecorder,
                           ITrayPanelMessageBoardManager trayPanelMessageBoardManager, 
                           IPreSetupNotificationsManager preSetupNotificationsManager,
                           INonCriticalNotificationScheduler nonCriticalNotificationScheduler,
                           ISignalNotificationsManager signalNotificationsManager,
                           IUpdateNotifier updateNotifier,
                           IWaitHandleUpdateCheck waitHandleUpdateCheck) {
            _blackBarsSelectionManager = blackBarsSelectionManager;
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _voucherManager = voucherManager;
            _oobManager = oobManager;
            _trayStateProvider = trayStateProvider;
            _deviceInformation = deviceInformation;
            _statisticsRecorder = statisticsRecorder;
            _trayPanelMessageBoardManager = trayPanelMessageBoardManager;
            _preSetupNotificationsManager = preSetupNotificationsManager;
            _nonCriticalNotificationScheduler = nonCriticalNotificationScheduler;
            _trayIcon = trayIcon;
            _trayPanel = trayPanel;

            _applicationManager = applicationManager;
            _applicationHandler = applicationHandler;
            _trayIconManager = trayIconManager;
            _trayMenuBuilder = trayMenuBuilder;
            _trayContextMenu = trayContextMenu;
            _notificationManager = notificationManager;
            _cancellationToken = _tokenSource.Token;
            _signalNotificationsManager = signalNotificationsManager;
            _updateNotifier = updateNotifier;
            _waitHandleUpdateCheck = waitHandleUpdateCheck;

            // Subscribed in the constructor rather than in Run, so Oob visibility changes reach
            // the notification manager from construction on.
            _oobManager.OobVisibleChanged += oobManager_OobVisibleChanged;
        }

        public void Run() {
            this.LogInfo("Tray manager run");

            // Aggregate without a seed joins all arguments with ", "; the array is never empty
            // because element zero is the executable path.
            var args = Environment.GetCommandLineArgs().Aggregate((current, next) => { return current + ", " + next; });
            this.LogInfo("Run - Arguments: " + args);

            _applicationManager.Run();
            
            _trayFeatureAvailabilityManager.Run();
            _trayStateProvider.Run();
            _oobManager.Run();

            // Each component's handlers are attached before its Run call, and Halt detaches
            // exactly this set again.
            _trayContextMenu.ContextMenuOpening += TrayContextMenuOnContextMenuOpening;
            _trayContextMenu.ContextMenuClosed += TrayContextMenuOnContextMenuClosed;

            _trayPanel.OnClosed += TrayPanelOnOnClosed;
            _trayPanel.OnOpened += TrayPanelOnOnOpened;
            _trayPanel.Run();

            _trayMenuBuilder.Quit += TrayMenuBuilderOnQuit;
            _trayMenuBuilder.Open += TrayMenuBuilderOnOpen;
            _trayMenuBuilder.Run();
            
            _notificationManager.Run();

            _blackBarsSelectionManager.Run();
            _voucherManager.Run();
            _updateNotifier.Run();
            _waitHandleUpdateCheck.Start();
            
            _trayPanelMessageBoardManager.Run();

            _nonCriticalNotificationScheduler.Start();

            //Important - this should be done after the tray is running
            _preSetupNotificationsManager.TryActivate();
            _signalNotificationsManager.Run();
            
            // These three calls return at once. Icon setup waits one second plus the taskbar
            // check, and placement waits at least three seconds and then for the icon, so the
            // panel below may open before the icon exists.
            RunTrayIconAndManagerAfterTrayWindowIsCreated();
            MoveTrayIconToNotificationAreaWhenSystemIsFullyRunning();
            StartTaskForOpenTrayEvent();
            this.LogInfo("StartWaitingForOpenTrayEvent Ran");

            // The panel opens at startup unless some argument equals exactly "--Hidden"; unlike
            // the flags parsed in App, this comparison is case-sensitive.
            if (Environment.GetCommandLineArgs().All(s => s != "--Hidden")) {
                this.LogInfo("Tray panel open when program started");
                OpenTrayPanel();
            }
            
            // Started last, so the termination signal is listened for only after everything else
            // in Run has been started.
            StartTaskForEventThatTerminateEyeXTray();

            this.LogInfo("TrayManager Ran");
        }

        private void RunTrayIconAndManagerAfterTrayWindowIsCreated() {
            // The delay and the taskbar check run on a pool thread, and the check can block for up
            // to 60 seconds. If the token is cancelled before the delay ends, the continuation is
            // cancelled and never runs.
            Task.Delay(1000, _cancellationToken).ContinueWith(task => {
                // A failed check is only logged; the icon is still started unless Halt has
                // cancelled meanwhile.
                if (!VerifyTrayWindowExist()) {
                    this.LogInfo("TrayIcon: Unable to verify that tray window exist");
                }
                if (_cancellationToken.IsCancellationRequested) {
                    return;
                }
                // Icon startup runs on the UI thread. Double-click reuses the left-click handler,
                // so both clicks take the same path. The event is set last, so the placement task
                // is released only after _trayIconManager.Run has returned.
                Execute.OnUIThread(() => {
                    _trayIcon.Run();
                    _trayIcon.MouseLeftClick += TrayIconOnMouseLeftClick;
                    _trayIcon.MouseDoubleClick += TrayIconOnMouseLeftClick;

                    _trayIconManager.Run();
                    _autoResetEvent.Set();
                });
            }, _cancellationToken);
        }

        private void StartTaskForOpenTrayEvent() {
            // Loops for the life of the process: each completed wait opens the panel through the
            // UI dispatcher, then waits again.
            Task.Run(() => {
                while (true) {
                    OpenTrayEventHandler.StartWaitingForOpenTrayEvent().Wait();
                    this.LogInfo("Another process signalled to open tray panel");
                    // Records the panel open with the source "other", separate from the
                    // "left.click" source used by the icon handler.
                    _statisticsRecorder.Record("traypanel.opened", "other");
                    Execute.OnUIThread(OpenTrayPanel);
                }
            });
        }

        private void StartTaskForEventThatTerminateEyeXTray() {
            Task.Factory.StartNew(() => {
                // Both names derive from this process id, so a process that knows the id can
                // request termination and then learn that shutdown has begun.
                string eventName = ProcessTerminatorHelpers.GetProcessTerminateSynchronizationEventName(Process.GetCurrentProcess().Id);
                string shuttingDownEventName = ProcessTerminatorHelpers.GetProcessIsShuttingDownSynchronizationEventName(Process.GetCurrentProcess().Id); 

                // Named manual-reset events that start unsignalled; if another process has already
                // created events with these names, the existing ones are opened.
                using (EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
                using (EventWaitHandle eventWaitHandleShuttingDown = new EventWaitHandle(false, EventResetMode.ManualReset, shuttingDownEventName)) {
                    this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Listens for termination at {0}", eventName));
                    // Blocks this long-running thread until the terminate event is set; the
                    // acknowledgement is set before the shutting-down icon is shown.
                    eventWaitHandle.WaitOne();
                    this.LogInfo(string.Format(CultureInfo.InvariantCulture, "Signals back at {0}", shuttingDownEventName));
                    eventWaitHandleShuttingDown.Set();
                    
                    this.LogInfo("Application shutdown was triggered by global event");
                    Execute.OnUIThread(_trayIconManager.ShowShuttingDown);
                    // Shutdown is queued on the UI thread after a 100 ms delay that follows the
                    // shutting-down icon.
                    Task.Delay(100).ContinueWith(task => {
                        this.LogInfo("Application shutdown - Shutdown!");
                        Execute.OnUIThreadAsync(async () => System.Windows.Application.Current.Shutdown());
                    });
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void MoveTrayIconToNotificationAreaWhenSystemIsFullyRunning() {
            // After 3 s, blocks on _autoResetEvent until the icon is running or Halt sets it, then
            // returns if cancellation was requested.
            Task.Delay(3000, _cancellationToken).ContinueWith(a => {                
                try {
                    _autoResetEvent.WaitOne();
                    if (_cancellationToken.IsCancellationRequested) {
                        return;
                    }

                    // Helper executable from the application base directory, given
                    // "Tobii.EyeX.Tray.exe" as its argument; only exit code 0 counts as success.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tobii.EyeX.Tools.Tray.exe");

                    int retryCounter = 0;
                    // At most 30 attempts. Each attempt waits up to 1 s for the helper to exit,
                    // then sleeps 1 s, so giving up takes about a minute at most (30 × up to 2 s).
                    // Disposing the Process object releases only its handle; a helper that timed
                    // out keeps running.
                    do {
                        using var process = Process.Start(path, "Tobii.EyeX.Tray.exe");

                        if (process != null) {
                            if (process.WaitForExit(1000)) {
                                if (process.ExitCode == 0) {
                                    this.LogInfo("Tray item visibility: OK");
                                    return; //Success!
                                }
                                this.LogInfo("Tray item visibility: Failed");
                            } else {
                                this.LogInfo("Tray item visibility: Timeout");
                            }
                        }
                        else {
                            this.LogInfo("Tray item visibility: Unable to start process");
                        }

                        // Cancellation is checked only between attempts, so Halt can wait out the
                        // current attempt before this loop stops.
                        if (_cancellationToken.IsCancellationRequested) {
                            return;
                        }
                        Thread.Sleep(1000);
                        this.LogInfo("Tray item visibility: Retrying...");
                    } while (++retryCounter < 30);

                    this.LogInfo("Tray item visibility: Giving up");
                }  catch (Exception ex) {
                    this.LogWarning("Tray item visibility: Error " + ex);
                }
            }, _cancellationToken);
        }

        /// <summary>
        /// A second call returns at once. Every handler attached in Run or during icon setup is
        /// detached before its owning component is halted. The token is cancelled first so that
        /// background loops stop early.
        /// </summary>
        public void Halt() {
            if (_halted) {
                return;
            }

            this.LogInfo("TrayManager.Halting...");

            // Cancelled before the event is set, so the icon-placement task wakes up and sees the
            // cancellation instead of blocking forever.
            _tokenSource.Cancel(false);
            _autoResetEvent.Set();

            _trayIcon.MouseLeftClick -= TrayIconOnMouseLeftClick;
            _trayIcon.MouseDoubleClick -= TrayIconOnMouseLeftClick;
            _trayIcon.Halt();

            _trayPanel.OnClosed -= TrayPanelOnOnClosed;
            _trayPanel.OnOpened -= TrayPanelOnOnOpened;
            _trayPanel.Halt();

            _trayContextMenu.ContextMenuOpening -= TrayContextMenuOnContextMenuOpening;
            _trayContextMenu.ContextMenuClosed -= TrayContextMenuOnContextMenuClosed;
            _trayContextMenu.Halt();

            _trayIconManager.Halt();
            _notificationManager.Halt();

            _trayMenuBuilder.Quit -= TrayMenuBuilderOnQuit;
            _trayMenuBuilder.Open -= TrayMenuBuilderOnOpen;
            _trayMenuBuilder.Halt();

            _applicationManager.Halt();
            _blackBarsSelectionManager.Halt();
            _trayFeatureAvailabilityManager.Halt();
            _voucherManager.Halt();
            _updateNotifier.Halt();
            _waitHandleUpdateCheck.Stop();
            _oobManager.Halt();
            _trayStateProvider.Halt();
            _trayPanelMessageBoardManager.Halt();

            _halted = true;

            this.LogInfo("TrayManager.Halted");
        }

        /// <summary>
        /// Serves both single and double clicks; two usage statistics are recorded before the panel
        /// opens.
        /// </summary>
        private void TrayIconOnMouseLeftClick(object sender, EventArgs eventArgs) {
            this.LogInfo("Tray Icon mouse left click");
            _statisticsRecorder.Record("usages.trayicon.leftclick");
            _statisticsRecorder.Record("traypanel.opened", "left.click");
            OpenTrayPanel();
        }

        /// <summary>
        /// Refreshes application state and starts the engine only when Refresh reports NotRunning;
        /// StartEyeXInteraction is called on every open. If TryStartOobFlow returns true, the panel
        /// is not shown this time.
        /// </summary>
        private void OpenTrayPanel() {
            this.LogInfo("OpenTrayPanel");

            _applicationManager.Refresh();
            if (_applicationManager.EyeXEngineState == ApplicationState.NotRunning) {
                _applicationManager.StartEyeXEngine();
            } 
            _applicationManager.StartEyeXInteraction();

            if (_oobManager.TryStartOobFlow()) {
                this.LogInfo("OpenTrayPanel - Ended");
                return;
            }

            // The first open raises DisplayRootView synchronously on the caller's thread; later
            // opens queue Show asynchronously on the UI thread.
            if (_rootViewDisplayed) {
                Execute.OnUIThreadAsync(async () => {
                    this.LogInfo("OpenTrayPanel - Open tray panel");
                    _trayPanel.Show();
                });
            } else {
                this.LogInfo("OpenTrayPanel - Open tray panel first time");
                DisplayRootView?.Invoke(this, null);                
                _rootViewDisplayed = true;
            }
        }
        /// <summary>
        /// Releases the TrayOpen block taken when the panel opened.
        /// </summary>
        private void TrayPanelOnOnClosed(object sender, EventArgs eventArgs) {
            this.LogInfo("Tray panel closed");
            _notificationManager?.CancelBlock(NotificationBlockReason.TrayOpen);
        }

        /// <summary>
        /// Marks the active voucher as seen, then blocks notifications while the panel stays open.
        /// </summary>
        private void TrayPanelOnOnOpened(object sender, EventArgs eventArgs) {
            this.LogInfo("Tray panel opened");
            _voucherManager.MarkActiveVoucherAsSeenInTray();
            _notificationManager?.Block(NotificationBlockReason.TrayOpen);
        }
                
        /// <summary>
        /// Shows the shutting-down icon, then on a pool thread after 100 ms: halts on the UI
        /// thread, waits for every application to stop, and only then queues Shutdown. The
        /// busy-cursor marker is disposed once the continuation is scheduled, not when shutdown
        /// ends.
        /// </summary>
        private void TrayMenuBuilderOnQuit(object sender, EventArgs eventArgs) {
            using (new MouseCursorBusyMarker()) {
                _trayIconManager.ShowShuttingDown();
                Task.Delay(100).ContinueWith(t => {
                    Execute.OnUIThread(Halt);
                    Task.WaitAll(_applicationHandler.StopAllApplications());
                    Execute.OnUIThreadAsync(async () => System.Windows.Application.Current.Shutdown());
                });
            }
        }

        private void TrayMenuBuilderOnOpen(object sender, EventArgs eventArgs) {
            using (new MouseCursorBusyMarker()) {
                OpenTrayPanel();
            }
        }

        /// <summary>
        /// Releases the ContextMenuOpen block taken when the menu opened.
        /// </summary>
        private void TrayContextMenuOnContextMenuClosed(object sender, EventArgs eventArgs) {
            this.LogInfo("Tray Icon context menu closed");
            _notificationManager?.CancelBlock(NotificationBlockReason.ContextMenuOpen);
        }

        /// <summary>
        /// Blocks notifications while the context menu is open.
        /// </summary>
        private void TrayContextMenuOnContextMenuOpening(object sender, EventArgs eventArgs) {
            this.LogInfo("Tray Icon context menu opened");
            _notificationManager?.Block(NotificationBlockReason.ContextMenuOpen);
        }

        /// <summary>
        /// Polls once a second for the Shell_TrayWnd window until timeoutSec passes (default 60).
        /// If the first poll finds it, returns true at once; if only a later poll finds it, sleeps
        /// 5 s first. Example: found on the third poll gives about 2 s of polling plus 5 s. Returns
        /// false on timeout or cancellation.
        /// </summary>
        private bool VerifyTrayWindowExist(int timeoutSec = 60) {
            this.LogInfo("VerifyTrayWindowExist...");

            User32 user32 = new User32();
            var start = DateTime.Now;
            DateTime endTime = start.AddSeconds(timeoutSec);

            bool delayOnFirstSuccess = false;
            while (endTime > DateTime.Now) {
                IntPtr trayHandle = user32.FindWindow("Shell_TrayWnd", null);
                if (trayHandle != IntPtr.Zero) {
                    int timeout = 0;
                    if (delayOnFirstSuccess) {
                        timeout = 5000;
                    }
                    Thread.Sleep(timeout);
                    this.LogInfo("VerifyTrayWindowExist - Success!");
                    return true;
                }

                // Any miss means a later success waits 5 s before returning.
                delayOnFirstSuccess = true;

                if (_cancellationToken.IsCancellationRequested) {
                    return false;
                }

                Thread.Sleep(1000);
                this.LogInfo("VerifyTrayWindowExist - Retrying...");
            }

            this.LogInfo("VerifyTrayWindowExist - Failed!");
            return false;
        }

        /// <summary>
        /// True blocks notifications for the Oob window and false releases that block.
        /// </summary>
        private void oobManager_OobVisibleChanged(object sender, bool e) {
            if (e) {
                _notificationManager?.Block(NotificationBlockReason.OobWindowVisible);
            } else {
                _notificationManager?.CancelBlock(NotificationBlockReason.OobWindowVisible);
            }
        }
    }
}
