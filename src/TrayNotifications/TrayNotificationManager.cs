/*
 * Connects notification providers to one presenter and decides whether that presenter is enabled.
 * The providers' sent and removed events feed the presenter, and each presenter response goes to
 * the first provider that says it can handle that identity. Notifications are enabled only while
 * the tray state is valid and no block reason is set, and both checks run under the base class's
 * HandleStateChangedLock. Run also starts a background loop that waits for another process to
 * signal a toast activation and replays the stored arguments.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Tray.Utils;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public class TrayNotificationManager : TrayModuleBase, ITrayNotificationManager
    {
        /// <summary>
        /// A set, so a reason blocked twice is cleared by one CancelBlock.
        /// </summary>
        private readonly HashSet<NotificationBlockReason> _blockReasons = new HashSet<NotificationBlockReason>();
        private readonly IEnumerable<INotificationProvider> _notificationProviders;
        private readonly INotificationPresenter _notificationPresenter;
        private bool _trayStateValid;
        private System.Threading.CancellationTokenSource _openTrayEventCancellation;

        public TrayNotificationManager(
            INotificationPresenterFactory notificationPresenterFactory,
            ITrayStateProvider trayStateObserver,
            IEnumerable<INotificationProvider> notificationProviders) :
            base(trayStateObserver)
        {
            _notificationProviders = notificationProviders;
            // Created once; the factory decides whether it shows toasts or balloons.
            _notificationPresenter = notificationPresenterFactory.CreateNotificationPresenter();

            _notificationPresenter.NotificationResponded += NotificationResponded;

            foreach (var provider in _notificationProviders)
            {
                provider.NotificationSent += NotificationProviderNotificationSent;
                provider.NotificationRemoved += NotificationProvider_NotificationRemoved;
            }
        }

        private void NotificationProvider_NotificationRemoved(object sender, NotificationIdentity e)
        {
            _notificationPresenter.RemoveNotification(e);
        }

        private void NotificationProviderNotificationSent(object sender, UserNotification e)
        {
            _notificationPresenter.AddNotification(e);
        }

        public override void Halt()
        {
            base.Halt();
            // Cancels only the latest loop; the null check covers a Halt before any Run.
            _openTrayEventCancellation?.Cancel();

            _notificationPresenter.NotificationResponded -= NotificationResponded;

            foreach (var provider in _notificationProviders)
            {
                provider.NotificationSent -= NotificationProviderNotificationSent;
                provider.NotificationRemoved -= NotificationProvider_NotificationRemoved;
            }
        }

        private void NotificationResponded(object sender, NotificationResponseEventArgs e)
        {
            // Only the first matching provider handles the response; if none matches, it is
            // dropped.
            var handlingProvider = _notificationProviders.FirstOrDefault(it => it.CanHandleNotifications(e.NotificationIdentity));
            handlingProvider?.HandleNotification(e);
        }

        public override void Run()
        {
            base.Run();

            // Set true before the check, so HandleStateChanged acts only when the state is
            // invalid, and then disables the presenter. When the state is valid nothing is called,
            // and the presenter keeps its current enabled state.
            _trayStateValid = true;
            HandleStateChanged();

            StartTaskForOpenTrayEvent();
        }

        public void Block(NotificationBlockReason reason)
        {
            lock (HandleStateChangedLock)
            {
                // Any added reason disables the presenter, because UpdateNotificationsState
                // enables it only when the set is empty.
                _blockReasons.Add(reason);
                this.LogInfo($"{nameof(Block)} request. Reason: {reason}");
                UpdateNotificationsState();
            }
        }

        public void CancelBlock(NotificationBlockReason reason)
        {
            lock (HandleStateChangedLock)
            {
                this.LogInfo($"{nameof(CancelBlock)} request. Removing reason: {reason}");
                // Removing a reason that isn't set changes nothing, but the state is still
                // re-evaluated.
                _blockReasons.Remove(reason);
                UpdateNotificationsState();
            }
        }

        private void StartTaskForOpenTrayEvent()
        {
            // Runs on a pool thread until Halt cancels it; each Run starts a new one.
            var cancellation = _openTrayEventCancellation = new System.Threading.CancellationTokenSource();
            System.Threading.Tasks.Task.Run(() =>
            {
                while (true)
                {
                    // Cancellation makes Wait throw OperationCanceledException, which ends the
                    // loop and the task.
                    PassToastArgumentsEventHandler.StartWaitingForPassToastArgumentsEvent().Wait(cancellation.Token);

                    this.LogInfo("Another process signalled to activate tray panel using toast activation");

                    if (!string.IsNullOrEmpty(ToastNotificationsStorage.LastActivatedNotificationArgs))
                    {
                        // The property is read twice, and each read goes to the registry.
                        HandleStartupActivations(ToastNotificationsStorage.LastActivatedNotificationArgs);
                    }

                    // Cleared after each signal so the same arguments are not replayed on the next
                    // one.
                    ToastNotificationsStorage.SetLastActivatedNotificationArgs("");
                }
            }, cancellation.Token);
        }

        public void HandleStartupActivations(string arguments)
        {
            // The arguments pass through GetArgumentsFromProtocolUrl first; the balloon presenter
            // ignores them.
            _notificationPresenter.HandleStartupActivation(arguments.GetArgumentsFromProtocolUrl());
        }

        protected override void OnTrayStateChanged()
        {
            HandleStateChanged();
        }

        private void HandleStateChanged()
        {
            lock (HandleStateChangedLock)
            {
                // Configuring, Strobe and FirmwareUpdateInProgress make the state invalid; every
                // other state counts as valid.
                var trayStateValid = TrayState != TrayState.Configuring && TrayState != TrayState.Strobe &&
                                     TrayState != TrayState.FirmwareUpdateInProgress;

                if (_trayStateValid == trayStateValid)
                {
                    // We don't need to do anything - state remains the same
                    return;
                }

                _trayStateValid = trayStateValid;

                UpdateNotificationsState();
            }
        }

        private void UpdateNotificationsState()
        {
            lock (HandleStateChangedLock)
            {
                // Example: a valid state with one block reason disables the presenter; after
                // CancelBlock of that reason, it is enabled again.
                if (_trayStateValid && _blockReasons.Count == 0)
                {
                    this.LogDebug($"Trying to {nameof(_notificationPresenter.Enable)} {nameof(INotificationPresenter)}");
                    _notificationPresenter.Enable();
                    return;
                }

                this.LogDebug($"Trying to {nameof(_notificationPresenter.Disable)} {nameof(INotificationPresenter)}. Tray state valid: {_trayStateValid}. Block reasons: '{string.Join(", ", _blockReasons)}'");
                _notificationPresenter.Disable();
            }
        }
    }
}
