/*
 * Turns a request object into an encrypted string. A VoucherRequest is first turned into a string
 * by the scramble string builder using the shared seed. An ExternalNotificationRequest is
 * serialized to JSON instead. Either result is passed to StringCipherProvider.Encrypt with the
 * shared encryption key. Any other request type yields an empty string.
 */
using System;
using System.IO;
using System.Text;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Tray.ExternalNotifications;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;
using Newtonsoft.Json;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public class Packager : IPackager
    {
        private readonly IScrambleStringBuilder _scrambleStringBuilder;
        private readonly IVoucherData _voucherData;

        public Packager(IScrambleStringBuilder scrambleStringBuilder, IVoucherData voucherData)
        {
            _scrambleStringBuilder = scrambleStringBuilder;
            _voucherData = voucherData;
        }

        public string GeneratePackageFrom(RequestBase objectToPackage)
        {
            var jsonString = string.Empty;

            var t = objectToPackage.GetType();
            
            // The exact runtime type is compared, so a subclass of either request type matches
            // neither branch.
            if (t == typeof(VoucherRequest))
            {
                var voucherRequest = objectToPackage as VoucherRequest;
                if (voucherRequest != null)
                {
                    jsonString = _scrambleStringBuilder.GetScrambledString(voucherRequest, _voucherData.SharedSeed);
                }
                
            }

            if (t == typeof (ExternalNotificationRequest))
            {
                var externalRequest = objectToPackage as ExternalNotificationRequest;
                if (externalRequest != null)
                {
                    jsonString = CreateJson(externalRequest);
                }
            }

            // An empty string here means the type was unhandled or serialization failed, and
            // nothing is encrypted.
            if (!string.IsNullOrEmpty(jsonString))
            {
                return StringCipherProvider.Encrypt(jsonString, _voucherData.SharedKeyForEncryption);
            }

            return string.Empty;
        }


        private string CreateJson(RequestBase request)
        {
            // Properties holding null are still written, as JSON null values.
            var serializer = new JsonSerializer { NullValueHandling = NullValueHandling.Include };

            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var sw = new StreamWriter(ms))
                    using (var jw = new JsonTextWriter(sw))
                    {
                        serializer.Serialize(jw, request);
                    }
                    // The bytes are read only after the writers are disposed, which flushes their
                    // buffered text into the stream.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception e)
            {
                // A serialization failure is logged and turned into an empty string, so the caller
                // returns empty too.
                this.LogWarning(string.Format("Exception when creating JSON string for {0} request with {1}", request.GetType(), e));
                return string.Empty;
            }
        }
    }
}
