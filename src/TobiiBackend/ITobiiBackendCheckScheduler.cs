/*
 * Raises separate voucher and notification check events, and each is switched on and off by its
 * own Enable and Disable pair.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public interface ITobiiBackendCheckScheduler
    {
        event EventHandler VoucherCheck;

        event EventHandler NotificationsCheck;

        void EnableForVouchers();
        void DisableForVouchers();
        void EnableForNotifications();
        void DisableForNotifications();
    }
}
