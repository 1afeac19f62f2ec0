/*
 * Numbered algorithm choices for vouchers: nine header orderings of four named parts and four
 * package variants.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    /// <summary>
    /// Both enums start at 1, so an unset value of 0 matches no named member.
    /// </summary>
    public enum VoucherHeaderAlgorithm
    {
        ManufacturerETSerialNumberServiceTagSecret = 1,
        ManufacturerServiceTagSecretETSerialNumber = 2,
        ETSerialNumberManufacturerSecretServiceTag = 3,
        ETSerialNumberServiceTagManufacturerSecret = 4,
        SecretManufacturerETSerialNumberServiceTag = 5,
        SecretETSerialNumberManufacturerServiceTag = 6,
        ServiceTagManufacturerETSerialNumberSecret = 7,
        ServiceTagETSerialNumberSecretManufacturer = 8,
        ManufacturerSecretETSerialNumberServiceTag = 9
    }

    public enum VoucherPackageAlgorithm
    {
        StraightForward = 1,
        Reverse = 2,
        StraightReverse = 3,
        ReverseStraight = 4
    }
}
