/*
 * Root object of the extensions JSON. The list starts empty, so a document without an extensions
 * key still yields an empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
	public class TrayExtensionsConfiguration
	{
		[JsonProperty("extensions")]
		public List<TrayExtension> TrayExtensions;
		
		public TrayExtensionsConfiguration()
		{
			TrayExtensions = new List<TrayExtension>();
		}
	}
}
