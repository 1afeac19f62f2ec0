/*
 * Picks the notification presenter for the running OS: toast notifications on Windows 10 or later,
 * balloon tips on the tray icon otherwise. The OS check is made once, at construction, and every
 * call builds a new presenter.
 */
using System.Windows.Forms;
using Tobii.EyeX.Common.Configuration;
using Tobii.EyeX.Interaction.Core.Statistics;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public class NotificationPresenterFactory : INotificationPresenterFactory
    {
        private readonly NotifyIcon _notifyIcon;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly bool _isWindows10OrHigher;

        public NotificationPresenterFactory(NotifyIcon notifyIcon, IStatisticsRecorder statisticsRecorder)
        {
            _notifyIcon = notifyIcon;
            _statisticsRecorder = statisticsRecorder;

            // Cached here, so later calls do not recheck the OS.
            _isWindows10OrHigher = EnvironmentHelper.IsWindows10OrHigher;
        }

        public INotificationPresenter CreateNotificationPresenter()
        {
            if (_isWindows10OrHigher)
            {
                // The toast presenter uses neither the NotifyIcon nor the statistics recorder.
                return new ToastNotificationPresenter();
            }
            return new BalloonNotificationPresenter(_notifyIcon, _statisticsRecorder);
        }
    }
}
