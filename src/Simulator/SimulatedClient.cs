/*
 * Answers voucher and external notification requests locally from settable properties, so no
 * server is contacted. RequestData sends a VoucherRequest down the voucher path and every other
 * request down the notification path. Each path builds its response on a thread-pool task and
 * casts it to TResponse with as. The voucher path reads ShowVoucher, VoucherCampaignId and
 * VoucherValidSerialNumber when the task runs, so changing them between requests changes later
 * answers.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedClient : IVoucherClient
    {
        public string ExternalNotificationMessage { get; set; }
        public string ExternalNotificationMessageType { get; set; }
        public string ExternalNotificationTitle { get; set; }
        public bool ShowVoucher { get; set; }
        public string VoucherCampaignId { get; set; }
        public string VoucherValidSerialNumber { get; set; }

        /// <summary>
        /// With these defaults, a voucher request carrying serial number 12345 receives a shown
        /// voucher for campaign 5678.
        /// </summary>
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
        /// Accepts the connection parameters but keeps none of them, so nothing here depends on
        /// Init having been called.
        /// </summary>
        public void Init(string uri, string seed, string key)
        {
        }

        public Task<TResponse> RequestData<TResponse>(RequestBase request) where TResponse : class
        {
            // A request that is not a VoucherRequest is converted with as, so one of any other
            // type arrives as null; the notification path never reads its argument.
            return request is VoucherRequest voucherRequest ? RequestVoucher<TResponse>(voucherRequest)
                : RequestExternalNotification<TResponse>(request as ExternalNotificationRequest);
        }

        /// <summary>
        /// With ShowVoucher false, the voucher carries nulls and a false flag. This differs from
        /// the empty-string voucher returned for an unmatched serial number.
        /// </summary>
        private Voucher GetNewDefaultVoucher()
        {
            if (ShowVoucher)
                return new Voucher("You have a new game!", "http://www.vendor.example/", ShowVoucher,
                    "http://www.vendor.example/Static/img/logo-w.svg", VoucherCampaignId);
            return new Voucher(null, null, false, null, null);
        }

        private Voucher GetVoucherNotAvailableForSN()
        {
            return new Voucher(string.Empty, string.Empty, false, string.Empty, string.Empty);
        }

        private Task<TResponse> RequestVoucher<TResponse>(VoucherRequest voucherReq) where TResponse : class
        {
            // An empty campaign id or a serial number that differs from VoucherValidSerialNumber
            // yields the not-available voucher. The cast gives null when TResponse is not
            // Voucher.
            return Task.Run(() => (VoucherCampaignId == string.Empty || VoucherValidSerialNumber != voucherReq.ETSerialNumber ? GetVoucherNotAvailableForSN() : GetNewDefaultVoucher()) as TResponse);
        }

        private Task<TResponse> RequestExternalNotification<TResponse>(ExternalNotificationRequest externalNotificationRequest)
            where TResponse : class
        {
            // The request is not read. Every call yields a notification built from the three
            // ExternalNotification properties, expiring five days after the moment the task runs.
            return Task.Run(() => new ExternalNotification(new Guid(), ExternalNotificationTitle,
                ExternalNotificationMessage, ExternalNotificationMessageType,
                "", DateTime.Now + TimeSpan.FromDays(5), "http://www.google.com", "") as TResponse);
        }
    }
}
