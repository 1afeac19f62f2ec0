/*
 * Holds one extension entry that Json.NET fills from the JSON keys named in the attributes. The
 * constructor's defaults stay wherever the JSON omits a key. IsInstalled has no attribute, so it
 * is matched by its field name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
	public class TrayExtension
	{
		[JsonProperty("name")]
		public string Name;

		[JsonProperty("isbeta")]
		public bool IsBeta;

		[JsonProperty("download")]
		public TrayExtensionDownloadInfo DownloadInfo;

		[JsonProperty("install")]
		public TrayExtensionInstallInfo InstallInfo;

		[JsonProperty("brandings")]
		public List<string> Brandings;

		public bool IsInstalled;

		public TrayExtension()
		{
			Name = string.Empty;
			IsBeta = false;
			Brandings = new List<string>();
			IsInstalled = false;
		}
	}
}
