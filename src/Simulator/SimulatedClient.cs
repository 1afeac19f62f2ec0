using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.Voucher.Client;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedClient
    {
        public string ExternalNotificationMessage { get; set; }
        public string ExternalNotificationMessageType { get; set; }
        public string ExternalNotificationTitle { get; set; }
        public bool ShowVoucher { get; set; }
        public string VoucherCampaignId { get; set; }
        public string VoucherValidSerialNumber { get; set; }

        public SimulatedClient()
        {
            VoucherCampaignId = "5678";
            VoucherValidSerialNumber = "12345";
            ShowVoucher = true;
            
            ExternalNotificationMessage = "A dummy message";
            ExternalNotificationMessageType = "presetup";
            ExternalNotificationTitle = "A dummy title";
        }

        /// <summary>
        /// With ShowVoucher off, every field is null and the show flag is false, so the offer
        /// carries nothing to display.
        /// </summary>
        private VoucherMessage GetNewDefaultVoucher()
        {
            if (ShowVoucher)
                return new VoucherMessage("You have a new game!", "http://www.vendor.example/", ShowVoucher,
                    "http://www.vendor.example/Static/img/logo-w.svg", VoucherCampaignId);
            return new VoucherMessage(null, null, false, null, null);
        }

        /// <summary>
        /// Empty strings rather than nulls mark the case where the serial number does not qualify.
        /// </summary>
        private VoucherMessage GetVoucherNotAvailableForSN()
        {
            return new VoucherMessage(string.Empty, string.Empty, false, string.Empty, string.Empty);
        }

        private Task<TResponse> RequestVoucher<TResponse>(VoucherRequest voucherReq) where TResponse : class
        {
            // An empty campaign id or a serial number that differs from VoucherValidSerialNumber
            // yields the not-available voucher. The cast gives null when TResponse is not
            // VoucherMessage.
            return Task.Run(() => (VoucherCampaignId == string.Empty || VoucherValidSerialNumber != voucherReq.ETSerialNumber ? GetVoucherNotAvailableForSN() : GetNewDefaultVoucher()) as TResponse);
        }

        private Task<TResponse> RequestExternalNotification<TResponse>(ExternalNotificationRequest externalNotificationRequest)
            where TResponse : class
        {
            // The id is always the all-zero Guid and the expiry is five days from now, so every
            // response looks like the same current notification.
            return Task.Run(() => new ExternalNotification(new Guid(), ExternalNotificationTitle,
                ExternalNotificationMessage, ExternalNotificationMessageType,
                "", DateTime.Now + TimeSpan.FromDays(5), "http://www.google.com", "") as TResponse);
        }
    }
}
