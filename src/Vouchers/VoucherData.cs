/*
 * Reads two string values once at construction, from a JSON document embedded in the assembly as a
 * manifest resource.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
	internal class VoucherData : IVoucherData
	{
		public string SharedSeed { get; }
		public string SharedKeyForEncryption { get; }

		public VoucherData()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// This must match the embedded resource's full name. If no resource matches, the
			// stream is null and the StreamReader constructor throws.
			const string resName = "Tobii.EyeX.Interaction.Tray.Vouchers.Voucher.bin";

			using (var stream = assembly.GetManifestResourceStream(resName))
			{
				using (var reader = new StreamReader(stream))
				{
					var json = JObject.Parse(reader.ReadToEnd());
					SharedSeed = json["SharedSeed"].ToString();
					// A missing key yields null from the indexer, so ToString throws and
					// construction fails.
					SharedKeyForEncryption = json["SharedKeyForEncryption"].ToString();
				}
			}
		}
	}
}
