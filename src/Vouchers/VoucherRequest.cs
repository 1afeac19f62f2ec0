/*
 * Carries a device's identity to the packager: eye tracker serial number, service tag,
 * manufacturer and, optionally, platform and sub-platform.
 */
using Tobii.EyeX.Interaction.Tray.TobiiBackend;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class VoucherRequest : RequestBase
    {
        public string ETSerialNumber { get; set; }
        public string ServiceTag { get; set; }
        public string Manufacturer { get; set; }
        public string Platform { get; set; }
        public string SubPlatform { get; set; }

        public VoucherRequest() { }

        public VoucherRequest(string serialNumber, string serviceTag, string manufacturer) 
        {
            ETSerialNumber = serialNumber;
            ServiceTag = serviceTag;
            Manufacturer = manufacturer;
        }

        /// <summary>
        /// Chains to the three-argument constructor for the identity fields, then also sets the two
        /// platform fields.
        /// </summary>
        public VoucherRequest(string serialNumber, string serviceTag, string manufacturer, string platform, string subPlatform)
            : this(serialNumber, serviceTag, manufacturer)
        {
            Platform = platform;
            SubPlatform = subPlatform;
        }
    }
}
