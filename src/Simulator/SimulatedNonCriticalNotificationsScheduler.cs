/*
 * Simulated gate for non-critical notifications. CanShowNotifications starts true, and it raises
 * CanShowNotificationsChanged with null arguments only on a real change.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedNonCriticalNotificationsScheduler : INonCriticalNotificationScheduler
    {
        public event EventHandler CanShowNotificationsChanged;

        private bool _shouldShowNonCriticalNotifications = true;

        public bool CanShowNotifications
        {
            get { return _shouldShowNonCriticalNotifications; }
            set
            {
                if (_shouldShowNonCriticalNotifications == value)
                    return;

                _shouldShowNonCriticalNotifications = value;

                CanShowNotificationsChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Does nothing, so the flag changes only through the property setter.
        /// </summary>
        public void Start()
        {
        }
    }
}
