/*
 * Holds the three device identifiers that VoucherPackageManager scrambles and encrypts into a
 * request package; the empty constructor allows setting them property by property.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class VoucherPackage
    {
        public string ETSerialNumber { get; set; }
        public string ServiceTag { get; set; }
        public string Manufacturer { get; set; }

        public VoucherPackage()
        {}

        public VoucherPackage(string serialNumber, string serviceTag, string manufacturer)
        {
            ETSerialNumber = serialNumber;
            ServiceTag = serviceTag;
            Manufacturer = manufacturer;
        }
    }
}
