/*
 * Holds install and launch details for one extension, read from the JSON keys named in the
 * attributes. The constructor supplies defaults that stay when a key is absent, such as an
 * execution type of FilePath and the localized start-button label.
 */
using Newtonsoft.Json;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
	public class TrayExtensionInstallInfo
	{
		[JsonProperty("name")]
		public string Name;

		[JsonProperty("installname")]
		public string InstallName;

		[JsonProperty("buttontext")]
		public string ButtonText;

		[JsonProperty("statisticskey")]
		public string StatisticsKey;

		[JsonProperty("executiontype")]
		public string ExecutionType;

		[JsonProperty("executablepath")]
		public string ExecutablePath;

		[JsonProperty("arguments")]
		public string Arguments;

		public TrayExtensionInstallInfo()
		{
			ExecutionType = "FilePath";
			Arguments = string.Empty;
			StatisticsKey = string.Empty;
			ButtonText = LanguageResources.General_Button_Start;
			InstallName = string.Empty;
		}
	}
}
