/*
 * Requests vouchers for a device and hands the parsed reply to a callback. SendRequest turns the
 * serial number, service tag and manufacturer into a package string through
 * IVoucherPackageManager, fills it into the configured ServiceUri format, and POSTs the same
 * string as JSON with WebClient's asynchronous upload. On completion, OnReadCompleted deserializes
 * the body into a Voucher and invokes the callback, then the second handler disposes the client.
 * Any failure to read or parse the reply is logged and the callback is not called.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class VoucherClient : IVoucherClient
    {
        private readonly IUserSettings _userSettings;
        private readonly IVoucherPackageManager _voucherPackageManager;

        public VoucherClient(IVoucherPackageManager voucherPackageManager, IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _voucherPackageManager = voucherPackageManager;
        }

        public void SendRequest(string serialNumber, string serviceTag, string manufacturer, Action<Voucher> getResponse)
        {
            var voucherPackage = _voucherPackageManager.GeneratePackage(new VoucherPackage(serialNumber, serviceTag, manufacturer));
            // ServiceUri is used as a composite format string, so any {0} in it receives the
            // package as well.
            var serviceUri = String.Format(_userSettings.Vouchers.ServiceUri, voucherPackage);
            // Sets the process-wide protocol mask used by ServicePointManager connections before
            // the request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            var webClient = new WebClient();
            webClient.Headers["Content-Type"] = "application/json";
            webClient.UploadDataCompleted += (o, a) => OnReadCompleted(getResponse, a);
            // Handlers run in subscription order, so the response is read before the client is
            // disposed.
            webClient.UploadDataCompleted += (o, a) => webClient.Dispose();
            // Body shape: {"package":"<package>"}, sent as UTF-8 bytes.
            var stringData = "{\"package\":\"" + voucherPackage + "\"}";
            var utfData = System.Text.Encoding.UTF8.GetBytes(stringData);
            webClient.Encoding = Encoding.UTF8;
            webClient.UploadDataAsync(new Uri(serviceUri), "POST", utfData);
        }

        private void OnReadCompleted(Action<Voucher> getResponse, UploadDataCompletedEventArgs a)
        {
            try
            {

                var jsonSerializer = new DataContractJsonSerializer(typeof(Voucher));
                // a.Result throws if the upload failed or was cancelled, which ends in the catch
                // below.
                var jsonString = Encoding.UTF8.GetString(a.Result);
                this.LogInfo($"VoucherClient.OnReadCompleted: {jsonString}");
                var jsonMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
                var loadedResponseObject = jsonSerializer.ReadObject(jsonMemoryStream);
                // The callback can receive null if deserialization yields no Voucher.
                getResponse.Invoke(loadedResponseObject as Voucher);
            }
            catch (Exception e)
            {
                this.LogWarning($"Vouchers - Exception when trying to read vouchers from {_userSettings.Vouchers.ServiceUri} {e}");
            }
        }
    }

}
