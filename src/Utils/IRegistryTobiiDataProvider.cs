/*
 * Reads the bundle version, the bundle account and stored voucher info.
 */
using Tobii.EyeX.Interaction.Tray.Vouchers;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IRegistryTobiiDataProvider
    {
        string GetBundleVersion();
        string GetBundleAccount();
        VoucherMessage GetStoredVoucherInfo();
    }
}
