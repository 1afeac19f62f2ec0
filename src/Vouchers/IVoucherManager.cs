/*
 * Tray module and notification provider for the active voucher, with a badge flag, a way to mark
 * the voucher as seen in the tray, and a change event.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IVoucherManager : INotificationProvider, ITrayModule
    {
        VoucherMessage ActiveVoucher { get; }
        bool ShowBadgeForVoucher { get; }
        void MarkActiveVoucherAsSeenInTray();
        event EventHandler<VoucherMessage> ActiveVoucherChanged;
    }
}
