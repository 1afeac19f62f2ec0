using System;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IVoucherClient
    {
        /// <summary>
        /// The response comes through the getResponse callback rather than a return value.
        /// </summary>
        void SendRequest(string serialNumber, string serviceTag, string manufacturer, Action<Voucher> getResponse);

    }
}
