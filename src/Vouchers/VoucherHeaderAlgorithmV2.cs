/*
 * Lists the field orders a voucher header can use. Each member name spells the order in which
 * ScrambleStringBuilder writes the six lengths; Secret is the shared seed, and
 * ManufacturerServiceTag and PlatformSubPlatform each cover two adjacent fields. The chosen
 * member's number is written as the header's first character, so the numbers are part of the
 * output.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    /// <summary>
    /// No member has the value zero, so default(VoucherHeaderAlgorithmV2) reaches GenerateHeader's
    /// default branch and throws NotImplementedException.
    /// </summary>
    public enum VoucherHeaderAlgorithmV2
    {
        /// <Summary>
        /// <para>Manufacturer, ServiceTag, ETSerialNumber, Platform, SubPlatform seed.</para>
        /// </Summary>
        ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform_Secret = 1,

        /// <Summary>
        /// <para>Manufacturer, ServiceTag, Platform, SubPlatform, seed , ETSerialNumber .</para>
        /// </Summary>
        ManufacturerServiceTag_PlatformSubPlatform_Secret_ETSerialNumber = 2,

        /// <Summary>
        /// <para>ETSerialNumber, Manufacturer, ServiceTag, seed, Platform, SubPlatform.</para>
        /// </Summary>
        ETSerialNumber_ManufacturerServiceTag_Secret_PlatformSubPlatform = 3,

        /// <Summary>
        /// <para>ETSerialNumber, Platform, SubPlatform, Manufacturer, ServcieTag, seed.</para>
        /// </Summary>
        ETSerialNumber_PlatformSubPlatform_ManufacturerServiceTag_Secret = 4,

        /// <Summary>
        /// <para>seed, Manufacturer, ServiceTag, ETSerialNumber, Platform, SubPlatform.</para>
        /// </Summary>
        Secret_ManufacturerServiceTag_ETSerialNumber_PlatformSubPlatform = 5,

        /// <Summary>
        /// <para>Secret, ETSerialNumber, Manufacturer, ServiceTag, Platform, SubPlatform.</para>
        /// </Summary>
        Secret_ETSerialNumber_ManufacturerServiceTag_PlatformSubPlatform = 6,

        /// <Summary>
        /// <para>Platform, SubPlatform, Manufacturer, ServiceTag, ETSerialNumber , Secret.</para>
        /// </Summary>
        PlatformSubPlatform_ManufacturerServiceTag_ETSerialNumber_Secret = 7,

        /// <Summary>
        /// <para>Platform, SubPlatform, ETSerialNumber, Secret, Manufacturer, ServiceTag.</para>
        /// </Summary>
        PlatformSubPlatform_ETSerialNumber_Secret_ManufacturerServiceTag = 8,

        /// <Summary>
        /// <para>Manufacturer, ServiceTag, Secret, ETSerialNumber, Platform, SubPlatform.</para>
        /// </Summary>
        ManufacturerServiceTag_Secret_ETSerialNumber_PlatformSubPlatform = 9,
    }
}
