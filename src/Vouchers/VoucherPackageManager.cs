/*
 * Converts a VoucherPackage to and from the string sent to the voucher service. Encoding scrambles
 * the package with the configured SharedSeed and then encrypts it with SharedKeyForEncryption.
 * Decoding runs the same steps in reverse order, decrypting first and unscrambling second, so both
 * ends must use the same seed and key settings.
 */
using Tobii.EyeX.Interaction.Settings.Configuration;
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class VoucherPackageManager : IVoucherPackageManager

    {
        private readonly IScrambleStringProvider _scrambleStringProvider;
        private readonly IUserSettings _userSettings;

        public VoucherPackageManager(IScrambleStringProvider scrambleStringProvider, IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _scrambleStringProvider = scrambleStringProvider;
        }

        public string GeneratePackage(VoucherPackage voucherPackage)
        {
            return StringCipherProvider.Encrypt(_scrambleStringProvider.GetScrambledString(voucherPackage,_userSettings.Vouchers.SharedSeed), _userSettings.Vouchers.SharedKeyForEncryption);
        }

        public VoucherPackage DecodeVoucherPackage(string voucherPackageString)
        {
            var decryptedString = StringCipherProvider.Decrypt(voucherPackageString, _userSettings.Vouchers.SharedKeyForEncryption);
            return _scrambleStringProvider.UnScrambledString(decryptedString, _userSettings.Vouchers.SharedSeed);            
        }
        

    }
}
