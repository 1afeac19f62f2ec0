/*
 * Maps the link, button text and statistics key of a JSON download object onto string fields.
 */
using Newtonsoft.Json;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
	public class TrayExtensionDownloadInfo
	{
		[JsonProperty("link")]
		public string Link;

		[JsonProperty("buttontext")]
		public string ButtonText;

		[JsonProperty("statisticskey")]
		public string StatisticsKey;
	}
}
