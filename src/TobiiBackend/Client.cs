/*
 * Sends a request to a backend and reads back a typed reply. The packager turns the request into a
 * string. That string fills the {0} slot of the URI format and is also POSTed as the JSON body
 * {"package":"…"}. The reply bytes are decoded with DataContractJsonSerializer. Every failure ends
 * in null: an empty package skips the network, a failed upload is replaced by empty bytes, and
 * empty or unreadable data makes deserialization fail. Init keeps only the URI.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.Vouchers;

namespace Tobii.EyeX.Interaction.Tray.TobiiBackend
{
    public class Client : IClient, IVoucherClient
    {
        private readonly IPackager _packager;
        private string _uri;

        public Client(IPackager packager)
        {
            _packager = packager;
        }

        /// <summary>
        /// The seed and key arguments are not stored.
        /// </summary>
        public void Init(string uri, string seed, string key) => _uri = uri;

        public async Task<TResponse> RequestData<TResponse>(RequestBase request) where TResponse : class
        {
            var requestPackage = _packager.GeneratePackageFrom(request);
            // A null or empty package returns null before any network call is made.
            if (string.IsNullOrEmpty(requestPackage))
            {
                return null;
            }
            // The request Uri, or else the one given to Init, is a format string whose {0} slot
            // takes the package.
            var completeRequestString = string.Format(request.Uri ?? _uri, requestPackage);
            // ServicePointManager is static, so this sets the allowed TLS versions for the whole
            // process on every request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;
            byte[] resultData;
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers = new WebHeaderCollection {{"Content-Type", "application/json"}};
                    // The package is placed between the quotes as-is, for example "abc" gives
                    // {"package":"abc"}.
                    var package = "{\"package\":\"" + requestPackage + "\"}";
                    var bytes = Encoding.UTF8.GetBytes(package);
                    wc.Encoding = Encoding.UTF8;

                    resultData = await wc.UploadDataTaskAsync(new Uri(completeRequestString), "POST",
                            bytes)
                        .ConfigureAwait(false);
                }
            }
            catch(Exception e)
            {
                this.LogWarning(string.Format("{0} - Exception when trying to request {1} - {2}", "RequestData", typeof(TResponse), e));
                // Empty bytes make the deserializer throw, so the caller receives null after a
                // second warning.
                resultData = new byte[0];
            }
            return DeserializeResponse<TResponse>(resultData);
        }

        private TResponse DeserializeResponse<TResponse>(byte[] data) where TResponse : class
        {
            try
            {
                var json = Encoding.UTF8.GetString(data);
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    
                    var serializer = new DataContractJsonSerializer(typeof(TResponse));
                    // The as-cast also yields null if the object read is not a TResponse.
                    return serializer.ReadObject(ms) as TResponse;
                }
            }
            catch (Exception exception)
            {
                this.LogWarning($"{nameof(DeserializeResponse)} - exception when trying to read {nameof(DeserializeResponse)} with {exception}");
                return null;
            }
        }
    }
}
