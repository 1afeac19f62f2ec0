// Stand-in for the voucher server (the maker's voucher web service), which can't be had here.
// A small working replacement: an HTTP listener on 127.0.0.1 that takes the tray's voucher request
// (POST to the settings' ServiceUri, the package in the query string and in the body), decodes the
// package with the protocol's own encoding read backwards (URL token -> AES-128-CBC with the shared
// key -> the request layout that the tray's ScrambleStringBuilder writes), checks the shared seed,
// looks the sender up in a campaigns data file and answers
// {"message","link","show","iconImg","campaignId"}, with show:false when no campaign matches.
// A package that can't be decoded, or that carries another seed, gets 400 and no body.
namespace Tobii.Stubs.Voucher
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The campaigns file: {"campaigns":[{"campaignId","message","link","iconImg","match":{…}}]}.
    /// "match" names any of "manufacturer", "serviceTag", "serial", "platform"; a campaign matches a
    /// request when every value it names equals the request's (an empty "match" matches every
    /// sender). The first matching campaign answers. The file is read on each request.
    /// </summary>
    public sealed class LocalVoucherServer : IDisposable
    {
        private const int Manufacturer = 0, Serial = 1, ServiceTag = 2, Platform = 3, SubPlatform = 4, Seed = 5;

        // Header algorithm 1..9: the order in which the six lengths are written.
        private static readonly int[][] HeaderOrders =
        {
            null,
            new[] { Manufacturer, ServiceTag, Serial, Platform, SubPlatform, Seed },
            new[] { Manufacturer, ServiceTag, Platform, SubPlatform, Seed, Serial },
            new[] { Serial, Manufacturer, ServiceTag, Seed, Platform, SubPlatform },
            new[] { Serial, Platform, SubPlatform, Manufacturer, ServiceTag, Seed },
            new[] { Seed, Manufacturer, ServiceTag, Serial, Platform, SubPlatform },
            new[] { Seed, Serial, Manufacturer, ServiceTag, Platform, SubPlatform },
            new[] { Platform, SubPlatform, Manufacturer, ServiceTag, Serial, Seed },
            new[] { Platform, SubPlatform, Serial, Seed, Manufacturer, ServiceTag },
            new[] { Manufacturer, ServiceTag, Seed, Serial, Platform, SubPlatform },
        };

        private static readonly string[] MatchKeys = { "manufacturer", "serial", "serviceTag", "platform" };

        private readonly string _sharedSeed;
        private readonly string _sharedKeyForEncryption;
        private readonly string _campaignsFile;
        private readonly HttpListener _listener = new HttpListener();
        private int _answered;

        /// <summary>
        /// Listens on http://127.0.0.1:port/ (port 0: a free one) until disposed.
        /// </summary>
        public LocalVoucherServer(string sharedSeed, string sharedKeyForEncryption, string campaignsFile, int port = 0)
        {
            _sharedSeed = sharedSeed;
            _sharedKeyForEncryption = sharedKeyForEncryption;
            _campaignsFile = Path.GetFullPath(campaignsFile);
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "LocalVoucherServer" }.Start();
            Trace.WriteLine($"LocalVoucherServer: listening on {ServiceUri}, campaigns from {_campaignsFile}");
        }

        /// <summary>
        /// For a manual run (README): the seed and key come from the tray's plain Voucher.bin JSON.
        /// </summary>
        public static LocalVoucherServer Start(string voucherDataFile, string campaignsFile, int port)
        {
            var data = JObject.Parse(File.ReadAllText(voucherDataFile));
            return new LocalVoucherServer((string)data["SharedSeed"], (string)data["SharedKeyForEncryption"], campaignsFile, port);
        }

        private int Port { get; }

        /// <summary>
        /// The value for the settings' voucher ServiceUri.
        /// </summary>
        public string ServiceUri => $"http://127.0.0.1:{Port}/voucher?package={{0}}";

        /// <summary>
        /// Requests answered so far, with a campaign or with show:false.
        /// </summary>
        public int Answered => _answered;

        public void Dispose() => _listener.Close();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                byte[] answer = null;
                try
                {
                    var fields = Unscramble(Decrypt(ReadPackage(context.Request)));
                    if (fields[Seed] != _sharedSeed)
                    {
                        throw new InvalidDataException("the shared seed does not match");
                    }
                    answer = Encoding.UTF8.GetBytes(Answer(fields).ToString());
                }
                catch (Exception e)
                {
                    Trace.WriteLine("LocalVoucherServer: bad request: " + e.Message);
                }
                try
                {
                    using (var response = context.Response)
                    {
                        response.StatusCode = answer != null ? 200 : 400;
                        if (answer != null)
                        {
                            response.ContentType = "application/json; charset=utf-8";
                            response.OutputStream.Write(answer, 0, answer.Length);
                            Interlocked.Increment(ref _answered);
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("LocalVoucherServer: could not answer: " + e.Message);
                }
            }
        }

        private static string ReadPackage(HttpListenerRequest request)
        {
            var package = request.QueryString["package"];
            if (string.IsNullOrEmpty(package))
            {
                // The tray's body is {"package":"…"}; the pattern also takes {"package"="…"}.
                var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                package = Regex.Match(body, "\"package\"\\s*[=:]\\s*\"([^\"]*)\"").Groups[1].Value;
            }
            return package;
        }

        /// <summary>
        /// URL token -> AES-128-CBC, PKCS7, key and IV both the first 16 UTF-8 bytes of the key.
        /// </summary>
        private string Decrypt(string package)
        {
            var key = new byte[16];
            var rawKey = Encoding.UTF8.GetBytes(_sharedKeyForEncryption);
            Array.Copy(rawKey, key, Math.Min(rawKey.Length, key.Length));
            var input = HttpServerUtility.UrlTokenDecode(package) ?? throw new InvalidDataException("not a URL token");
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor(key, key))
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
                }
            }
        }

        /// <summary>
        /// Header digit, six two-digit lengths, package digit at 13, then from 14 one character of
        /// each field in the order manufacturer, serial, service tag, platform, subplatform, seed,
        /// while the index is within that field: forward (1), from the last index (2), serial,
        /// platform and seed backwards (3), manufacturer, service tag and subplatform backwards (4).
        /// </summary>
        private static string[] Unscramble(string text)
        {
            var order = HeaderOrders[int.Parse(text.Substring(0, 1), CultureInfo.InvariantCulture)];
            var lengths = new int[6];
            for (var k = 0; k < 6; k++)
            {
                lengths[order[k]] = int.Parse(text.Substring(1 + 2 * k, 2), NumberStyles.None, CultureInfo.InvariantCulture);
            }
            var algorithm = text[13] - '0';
            if (algorithm < 1 || algorithm > 4)
            {
                throw new InvalidDataException("unknown package algorithm " + text[13]);
            }
            var backwards = algorithm == 3 ? new[] { Serial, Platform, Seed }
                : algorithm == 4 ? new[] { Manufacturer, ServiceTag, SubPlatform } : new int[0];
            var fields = lengths.Select(length => new char[length]).ToArray();
            var max = lengths.Max();
            var next = 14;
            for (var step = 0; step < max; step++)
            {
                var i = algorithm == 2 ? max - 1 - step : step;
                for (var f = 0; f < 6; f++)
                {
                    if (i < lengths[f])
                    {
                        fields[f][backwards.Contains(f) ? lengths[f] - 1 - i : i] = text[next++];
                    }
                }
            }
            if (next != text.Length)
            {
                throw new InvalidDataException("the package is longer than its header says");
            }
            return fields.Select(chars => new string(chars)).ToArray();
        }

        private JObject Answer(string[] fields)
        {
            var campaigns = (JArray)JObject.Parse(File.ReadAllText(_campaignsFile))["campaigns"];
            var campaign = campaigns?.Children<JObject>().FirstOrDefault(c => MatchKeys.Select((key, f) => (string)c["match"]?[key] ?? fields[f]).SequenceEqual(fields.Take(4)));
            Trace.WriteLine($"LocalVoucherServer: manufacturer '{fields[Manufacturer]}', serial '{fields[Serial]}', service tag '{fields[ServiceTag]}', platform '{fields[Platform]}', subplatform '{fields[SubPlatform]}' -> {(string)campaign?["campaignId"] ?? "no campaign"}");
            return new JObject
            {
                ["message"] = campaign?["message"],
                ["link"] = campaign?["link"],
                ["show"] = campaign != null,
                ["iconImg"] = campaign?["iconImg"],
                ["campaignId"] = campaign?["campaignId"],
            };
        }
    }
}
