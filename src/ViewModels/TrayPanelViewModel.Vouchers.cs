using Tobii.EyeX.Interaction.Tray.Vouchers;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public partial class TrayPanelViewModel
    {
        private void OnActiveVoucherChanged(object sender, VoucherMessage voucherMessage)
        {
            // ShowVoucherIcon reads the manager's active voucher, so only the notification is
            // needed. The message board item follows its own manager's event.
            NotifyOfPropertyChange(() => ShowVoucherIcon);
        }
    }
}
