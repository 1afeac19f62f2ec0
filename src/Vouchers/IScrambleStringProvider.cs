/*
 * Converts a voucher request to a scrambled string with a shared seed, and back.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IScrambleStringProvider
    {
        string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed);
        VoucherRequest UnScrambledString(string scrambledPackageString, string sharedSeed);
    }
}
