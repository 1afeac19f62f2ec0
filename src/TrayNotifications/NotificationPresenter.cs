/*
 * Shows queued UserNotifications one at a time as balloon tips on a tray NotifyIcon. The
 * notification on screen stays at the head of the queue as _currentNotification. It leaves the
 * queue only when it is clicked, closed or times out, and then the next one is shown. While
 * disabled, only ForceDisplay notifications are shown; Enable shows the waiting ones again. Queue
 * and current-notification state is guarded by _notificationLock. Because C# locks are reentrant,
 * the private helpers lock again freely. Click and close handlers are attached per notification,
 * according to the response types it accepts, and RemoveCurrentNotification detaches both.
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
    public class NotificationPresenter : INotificationPresenter
    {
        private readonly NotifyIcon _notifyIcon;
        private readonly IStatisticRecorder _statisticRecorder;
        /// <summary>
        /// Time the balloon is shown; the timeout handler runs 1000 ms later, at 6000 ms.
        /// </summary>
        private const int NotificationTimeoutMs = 5000;
        /// <summary>
        /// Null when no balloon is shown; when set, it is normally the same object as the head of
        /// _notifications.
        /// </summary>
        private UserNotification _currentNotification;
        /// <summary>
        /// Not readonly because RemoveNotification replaces it with a filtered copy.
        /// </summary>
        private Queue<UserNotification> _notifications = new Queue<UserNotification>();
        private readonly object _notificationLock = new object();

        /// <summary>
        /// Disable and Enable take this lock first and then _notificationLock, so the two locks are
        /// always taken in the same order.
        /// </summary>
        private readonly object _disableLock = new object();
        private bool _disabled;

        public NotificationPresenter(NotifyIcon notifyIcon, IStatisticRecorder statisticRecorder)
        {
            _notifyIcon = notifyIcon;
            _statisticRecorder = statisticRecorder;
        }

        public void Disable()
        {
            lock (_disableLock)
            {
                this.LogInfo("Disable notifications");
                _disabled = true;
                lock (_notificationLock)
                {
                    // Clearing Displayed lets the same notification, still at the head of the
                    // queue, be shown again by Enable; DisplayNotification skips anything already
                    // marked Displayed.
                    if (_currentNotification != null)
                    {
                        _currentNotification.Displayed = false;
                    }

                    RemoveCurrentNotification();
                }
            }
        }

        public void Enable()
        {
            lock (_disableLock)
            {
                this.LogInfo("Enable notifications");
                _disabled = false;
                // A notification can only be current here if it was shown while disabled, that is,
                // a ForceDisplay one.
                if (_currentNotification != null)
                {
                    DisplayNotification(_currentNotification);
                }
                else
                {
                    DisplayNextNotificationInQueue();
                }
            }
        }

        public void EnqueueNotification(UserNotification notification)
        {
            lock (_notificationLock)
            {
                this.LogInfo($"Enque notification id {notification.Id}");

                // Duplicates are found by Id among queued entries; since the shown notification
                // stays queued, an Id already on screen is rejected too.
                if (_notifications.Any(x => x.Id == notification.Id))
                {
                    this.LogInfo($"Ignore enque of notification id {notification.Id} as already in queue");
                    DisplayNextNotificationInQueue();
                    return;
                }

                _notifications.Enqueue(notification);
                DisplayNextNotificationInQueue();
            }
        }

        public void RemoveNotification(NotificationIdentity notificationIdentity)
        {
            lock (_notificationLock)
            {
                this.LogInfo($"Remove notification id {notificationIdentity}");

                // The current notification is cleared first so that DisplayNextNotificationInQueue
                // is not blocked by it.
                if (_currentNotification != null && _currentNotification.Id == notificationIdentity)
                {
                    RemoveCurrentNotification();
                }

                // All queued entries with this Id are dropped, including the head if it was the
                // current one.
                if (_notifications.Any(x => x.Id == notificationIdentity))
                {
                    _notifications =
                        new Queue<UserNotification>(_notifications.Where(x => x.Id != notificationIdentity));
                }

                DisplayNextNotificationInQueue();
            }
        }

        private void DisplayNextNotificationInQueue()
        {
            lock (_notificationLock)
            {
                // Only one balloon at a time; the next is shown after the current is removed.
                if (_currentNotification != null)
                {
                    return;
                }

                // A null entry at the head stops the queue until it is removed.
                if (_notifications.Any() == false || _notifications.Peek() == null)
                {
                    return;
                }

                // While disabled, a head entry without ForceDisplay blocks everything behind it,
                // even later ForceDisplay entries.
                if (_disabled && _notifications.Peek().ForceDisplay == false)
                {
                    return;
                }

                // Left at the head while shown; DequeCurrentNotification takes it off once it is
                // acted on or times out.
                DisplayNotification(_notifications.Peek());
            }
        }

        private void DisplayNotification(UserNotification notification)
        {
            lock (_notificationLock)
            {
                // Hides any previous balloon and detaches both handlers, so at most one pair is
                // attached at a time.
                RemoveCurrentNotification();

                _currentNotification = notification;

                // An already displayed notification becomes current again, but no statistics,
                // handlers, balloon or timeout are produced for it.
                if (_currentNotification.Displayed)
                {
                    return;
                }

                this.LogInfo($"Display notification id {notification.Id}");

                _statisticRecorder.Record("usages.systemtray.notification", notification.Id, notification.Ticket);

                if (notification.Id == NotificationIdentity.UpdateFound)
                {
                    _statisticRecorder.Record("updates.softwareupdate.notification.displayed");
                }

                _notifyIcon.BalloonTipTitle = notification.Title;
                _notifyIcon.BalloonTipText = notification.Message;
                // Handlers are attached only for accepted response types; a notification that
                // accepts neither ends only by timeout or removal.
                if ((_currentNotification.AcceptedNotificationResponseType & NotificationResponseType.ActedOn) ==
                    NotificationResponseType.ActedOn)
                {
                    _notifyIcon.BalloonTipClicked += NotifyIconOnBalloonTipClicked;
                }

                if ((_currentNotification.AcceptedNotificationResponseType &
                     NotificationResponseType.Dissmissed) == NotificationResponseType.Dissmissed)
                {
                    _notifyIcon.BalloonTipClosed += NotifyIconOnBalloonTipClosed;
                }

                // Only Info notifications get an icon; every other type shows none.
                _notifyIcon.BalloonTipIcon = (notification.Type == NotificationType.Info)
                    ? ToolTipIcon.Info
                    : ToolTipIcon.None;
                _notifyIcon.ShowBalloonTip(NotificationTimeoutMs);
                _currentNotification.Displayed = true;

                // The timer passes the Id, not the object, so HandleNotificationTimeout can tell
                // whether this notification is still the one on screen.
                Task.Delay(NotificationTimeoutMs + 1000).ContinueWith(t => HandleNotificationTimeout(notification.Id));
            }
        }

        private void NotifyIconOnBalloonTipClosed(object sender, EventArgs eventArgs)
        {
            this.LogInfo("Notification dismissed");
            ActOnNotification(NotificationResponseType.Dissmissed);
        }

        private void NotifyIconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            // The statistic is recorded before the right-click and position checks, so it counts
            // clicks that are later ignored.
            if (_currentNotification?.Id == NotificationIdentity.UpdateFound)
            {
                _statisticRecorder.Record("updates.softwareupdate.notification.clicked");
            }
            if ((Control.MouseButtons & MouseButtons.Right) == MouseButtons.Right)
            {
                // A right-click means that we have to display the context menu, and a right-click does not trigger BalloonTipClosed
                return;
            }
            // Windows treats the click on a notification's close button as a normal click, and BalloonTipClicked as a result is invoked.
            // Since we handle the dismissed action in BalloonTipClosed, we should make sure that we only interpret this method as an
            // actual action when the user has given it input on the actual balloon, and not outside.
            var mouseY = Control.MousePosition.Y;
            var mouseX = Control.MousePosition.X;
            // For example, with a working area bottom of 1040, a click reported at Y 1060 is over
            // the taskbar and is ignored.
            if (mouseY > Screen.PrimaryScreen.WorkingArea.Bottom ||
                mouseY < Screen.PrimaryScreen.WorkingArea.Y ||
                mouseX > Screen.PrimaryScreen.WorkingArea.Right ||
                mouseX < Screen.PrimaryScreen.WorkingArea.X)
            {
                return;
            }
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

                // Ticket and handler are read before the notification is dequeued and cleared,
                // because both steps drop the reference to it.
                var ticket = _currentNotification.Ticket;

                _statisticRecorder.Record("usages.systemtray.notification.handled", _currentNotification.Id, _currentNotification.Ticket, responseType.ToString());

                var handler = _currentNotification.Handler;

                DequeCurrentNotification();
                RemoveCurrentNotification();

                // The handler runs while _notificationLock is held and after the current
                // notification is cleared, so it can enqueue notifications on the same thread
                // without blocking.
                handler?.Invoke(responseType, ticket);

                DisplayNextNotificationInQueue();
            }
        }

        private void HandleNotificationTimeout(NotificationIdentity id)
        {
            lock (_notificationLock)
            {
                if (_currentNotification == null || _currentNotification.Id != id)
                {
                    // Tray message queue has changed since the timeout task started. Just ignore timeout
                    return;
                }

                this.LogInfo("Notification timed out");

                // Must come before RemoveCurrentNotification, which sets _currentNotification to
                // null and would stop the head from matching.
                DequeCurrentNotification();

                RemoveCurrentNotification();

                DisplayNextNotificationInQueue();
            }
        }

        private void RemoveCurrentNotification()
        {
            lock (_notificationLock)
            {
            // Removing a handler that was never attached does nothing, so both are detached
            // unconditionally.
            _notifyIcon.BalloonTipClicked -= NotifyIconOnBalloonTipClicked;
            _notifyIcon.BalloonTipClosed -= NotifyIconOnBalloonTipClosed;

            if (_currentNotification != null)
            {
                // Tip could be left visible even after object timeout.
                _notifyIcon.Visible = false;
                _notifyIcon.Visible = true;
                // Clearing this lets DisplayNextNotificationInQueue show the next notification.
                _currentNotification = null;
            }
            }
        }

        private void DequeCurrentNotification()
        {
            lock (_notificationLock)
            {
                // Compares by reference and only removes the head if it is the current
                // notification; otherwise the queue is left unchanged.
                if (_notifications.Any() && _notifications.Peek() == _currentNotification)
                {
                    _notifications.Dequeue();
                }
            }
        }
    }
}
