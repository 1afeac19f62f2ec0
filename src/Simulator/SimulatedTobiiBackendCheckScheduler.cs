/*
 * Simulated backend check scheduler with no timer. Checks happen only when RaiseVoucherCheck or
 * RaiseNotificationsCheck is called, and the enable and disable methods have no effect on either.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedTobiiBackendCheckScheduler : ITobiiBackendCheckScheduler
    {
        public event EventHandler VoucherCheck;
        public event EventHandler NotificationsCheck;

        public void RaiseVoucherCheck()
        {
            VoucherCheck?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseNotificationsCheck()
        {
            NotificationsCheck?.Invoke(this, EventArgs.Empty);
        }

        public void EnableForVouchers()
        {
        }

        public void DisableForVouchers()
        {
        }

        public void EnableForNotifications()
        {
        }

        public void DisableForNotifications()
        {
        }
    }
}
