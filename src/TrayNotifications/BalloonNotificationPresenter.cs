/*
 * Shows queued user notifications one at a time as Windows Forms balloon tips on a shared
 * NotifyIcon. AddNotification and RemoveNotification edit the queue and then try to show the next
 * entry. A click or a close raises NotificationResponded if that response type was accepted, and a
 * six-second timer ends the balloon silently; each path then moves on to the next entry. While the
 * presenter is disabled, only ForceDisplay entries are shown. _notificationLock guards the queue
 * and the current notification, and Disable and Enable take _enabledLock first, then
 * _notificationLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Windows.Forms;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Statistics;


namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{

    public class BalloonNotificationPresenter : INotificationPresenter
    {
        /// <summary>
        /// Display time passed to ShowBalloonTip.
        /// </summary>
        private const int NotificationTimeoutMs = 5000;

        private readonly object _notificationLock = new object();
        private readonly object _enabledLock = new object();
        private readonly NotifyIcon _notifyIcon;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private bool _enabled = true;
        /// <summary>
        /// Null when nothing is on screen. DisplayNextNotificationInQueue shows a new entry only
        /// while this is null.
        /// </summary>
        private UserNotification _currentNotification;
        /// <summary>
        /// Replaced with a new queue whenever an entry must be removed from the middle or put back
        /// at the front.
        /// </summary>
        private Queue<UserNotification> _notifications = new Queue<UserNotification>();

        public BalloonNotificationPresenter(NotifyIcon notifyIcon, IStatisticsRecorder statisticsRecorder)
        {
            _notifyIcon = notifyIcon;
            _statisticsRecorder = statisticsRecorder;
        }

        public event EventHandler<NotificationResponseEventArgs> NotificationResponded;

        public void HandleStartupActivation(string args)
        {
            // Nothing to do.
        }

        public void Disable()
        {

            lock (_enabledLock)
            {
                this.LogInfo("Disable notifications");
                _enabled = false;
                // Clears the balloon on screen as well, so a disabled presenter shows nothing
                // until Enable or a forced notification. The current one goes back to the head of
                // the queue, so it shows again after Enable.
                lock (_notificationLock)
                {
                    if (_currentNotification != null)
                    {
                        // Example: a current A with queue [B, C] becomes [A, B, C].
                        _notifications = new Queue<UserNotification>(new[] { _currentNotification }.Concat(_notifications));
                    }

                    RemoveCurrentNotification();
                }
            }
        }

        public void Enable()
        {
            lock (_enabledLock)
            {
                this.LogInfo("Enable notifications");
                _enabled = true;
                DisplayNextNotificationInQueue();
            }

        }

        public void AddNotification(UserNotification notification)
        {
            lock (_notificationLock)
            {
                this.LogInfo($"Enque notification id {notification.Id}");
                // Only queued entries are checked. A notification with the same Id as the one on
                // screen is still queued behind it.
                if (_notifications.Any(x => x.Id == notification.Id))
                {
                    this.LogInfo($"Ignore enque of notification id {notification.Id} as already in queue");
                }
                else
                {
                    _notifications.Enqueue(notification);
                }

                // The new entry appears at once only if nothing is on screen and it is allowed to
                // show.
                DisplayNextNotificationInQueue();
            }
        }

        public void RemoveNotification(NotificationIdentity notificationIdentity)
        {
            lock (_notificationLock)
            {
                this.LogInfo($"Remove notification id {notificationIdentity}");

                if (_currentNotification != null
                    && _currentNotification.Id == notificationIdentity)
                {
                    // Hides the balloon if this Id is on screen. Queued entries with the same Id
                    // are dropped just below.
                    RemoveCurrentNotification();
                }

                if (_notifications.Any(x => x.Id == notificationIdentity))
                {
                    _notifications = new Queue<UserNotification>(_notifications.Where(x => x.Id != notificationIdentity));
                }

                DisplayNextNotificationInQueue();
            }
        }

        private void DisplayNextNotificationInQueue()
        {
            lock (_notificationLock)
            {
                // One balloon at a time: the next entry shows only after the current one is
                // removed.
                if (_currentNotification != null)
                {
                    return;
                }

                if (!_notifications.Any())
                {
                    return;
                }

                if (_enabled)
                {
                    var notification = _notifications.Dequeue();
                    DisplayNotification(notification);
                    return;
                }

                // if presentation is diabled only display notifications marked as ForcedDisplay (for example update
                // notifications)
                var forcedNotification = _notifications.FirstOrDefault(t => t.ForceDisplay);
                if (forcedNotification == null)
                {
                    return;
                }
                // Removes only that entry, by reference, and keeps the order of the rest. Example:
                // queue [A, F, B] with only F forced shows F and leaves [A, B].
                _notifications = new Queue<UserNotification>(_notifications.Where(t => t != forcedNotification));
                DisplayNotification(forcedNotification);

            }
        }

        private void DisplayNotification(UserNotification notification)
        {
            lock (_notificationLock)
            {
                _currentNotification = notification;
                this.LogInfo($"Display notification id {notification.Id}");
                // Recorded each time a notification is shown, including when it is shown again
                // after Enable.
                _statisticsRecorder.Record("usages.systemtray.notification", notification.Id, notification.Ticket);
                if (notification.Id == NotificationIdentity.UpdateFound)
                {
                    _statisticsRecorder.Record("updates.softwareupdate.notification.displayed");
                }

                _notifyIcon.BalloonTipTitle = notification.Title;
                _notifyIcon.BalloonTipText = notification.Message;
                _notifyIcon.BalloonTipIcon = notification.Type == NotificationType.Info ? ToolTipIcon.Info : ToolTipIcon.None;

                // Handlers are subscribed only for accepted response types.
                // RemoveCurrentNotification unsubscribes both, so handlers don't pile up across
                // notifications.
                if (_currentNotification.AcceptedNotificationResponseType.HasFlag(NotificationResponseType.ActedOn))
                {
                    _notifyIcon.BalloonTipClicked += NotifyIconOnBalloonTipClicked;
                }

                if (_currentNotification.AcceptedNotificationResponseType.HasFlag(NotificationResponseType.Dissmissed))
                {
                    _notifyIcon.BalloonTipClosed += NotifyIconOnBalloonTipClosed;
                }

                _notifyIcon.ShowBalloonTip(NotificationTimeoutMs);
                // The check runs after 6000 ms, one second past the balloon's display time. It
                // carries the Id so that a different notification shown meanwhile is left alone.
                Task.Delay(6000).ContinueWith(t =>
                {
                    HandleNotificationTimeout(notification.Id);
                });
            }
        }

        private void NotifyIconOnBalloonTipClosed(object sender, EventArgs eventArgs)
        {
            this.LogInfo("Notification dismissed");
            ActOnNotification(NotificationResponseType.Dissmissed);
        }

        private void NotifyIconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            // Clicks made while the right mouse button is held are ignored.
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
            {
                return;
            }

            int y = Control.MousePosition.Y;
            int x = Control.MousePosition.X;

            // Clicks outside the primary screen working area are ignored.
            if (y > Screen.PrimaryScreen.WorkingArea.Bottom || y < Screen.PrimaryScreen.WorkingArea.Y ||
                x > Screen.PrimaryScreen.WorkingArea.Right || x < Screen.PrimaryScreen.WorkingArea.X)
                return;

            this.LogInfo("Notification clicked");
            ActOnNotification(NotificationResponseType.ActedOn);
        }

        private void ActOnNotification(NotificationResponseType responseType)
        {
            lock (_notificationLock)
            {
                if (_currentNotification == null)
                {
                    this.LogInfo($"Ignore action {responseType} on notification as no notification is active");
                    return;
                }

                _statisticsRecorder.Record("usages.systemtray.notification.handled", _currentNotification.Id, _currentNotification.Ticket, responseType.ToString());
                if (_currentNotification.Id == NotificationIdentity.UpdateFound)
                {
                    _statisticsRecorder.Record("updates.softwareupdate.notification.clicked");
                }

                // The event is raised while _notificationLock is held, so handlers run before the
                // balloon is removed and the next one is shown.
                OnNotificationResponded(_currentNotification.Id, responseType, _currentNotification.Ticket, _currentNotification.Arguments);

                RemoveCurrentNotification();
                DisplayNextNotificationInQueue();
            }
        }

        private void HandleNotificationTimeout(NotificationIdentity id)
        {
            lock (_notificationLock)
            {
                // Already ended by a click, a close, a removal or Disable.
                if (_currentNotification == null)
                {
                    return;
                }

                if (_currentNotification.Id != id)
                {
                    return;
                }

                this.LogInfo("Notification timed out");
                RemoveCurrentNotification();
                DisplayNextNotificationInQueue();
            }
        }

        private void RemoveCurrentNotification()
        {
            lock (_notificationLock)
            {
                _notifyIcon.BalloonTipClicked -= NotifyIconOnBalloonTipClicked;
                _notifyIcon.BalloonTipClosed -= NotifyIconOnBalloonTipClosed;

                // Handlers are removed even when there is no current notification; removing a
                // handler that isn't attached does nothing.
                if (_currentNotification == null)
                {
                    return;
                }

                // HACK: Work around a balloon tip bug (https://connect.microsoft.com/VisualStudio/feedback/details/259831/notifyicons-balloontipshown-event-is-not-triggered)
                _notifyIcon.Visible = false;
                _notifyIcon.Visible = true;
                // Clearing this lets DisplayNextNotificationInQueue show the next entry.
                _currentNotification = null;

            }

        }

        private void OnNotificationResponded(NotificationIdentity notificatioId, NotificationResponseType responseType, string ticket, string args)
        {
            // With no subscribers the response is simply dropped.
            NotificationResponded?.Invoke(this, new NotificationResponseEventArgs
            {
                NotificationIdentity = notificatioId,
                ResponseType = responseType,
                NotificationTicket = ticket,
                Arguments = args
            });
        }
    }
}
