/*
 * Turns a VoucherPackage into a single string package.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IVoucherPackageManager
    {
        string GeneratePackage(VoucherPackage voucherPackage);
    }
}
