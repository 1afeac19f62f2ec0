/*
 * Contract for turning a voucher request and a shared seed into one scrambled string.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IScrambleStringBuilder
    {
        /// <Summary>
        /// Return a scrambled string.
        /// </Summary>
        string GetScrambledString(VoucherRequest voucherRequest, string sharedSeed);
    }
}
