/*
 * Exposes a shared seed and a shared encryption key as strings.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IVoucherData
    {
        string SharedSeed { get; }
        string SharedKeyForEncryption { get; }
    }
}
