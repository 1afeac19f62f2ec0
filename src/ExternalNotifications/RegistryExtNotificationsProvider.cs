/*
 * Keeps the text of the last shown external notification in a current-user registry value so that
 * duplicates can be detected across runs.
 */
using System;
using Microsoft.Win32;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
	public class RegistryExtNotificationsProvider : IRegistryExtNotificationsProvider
	{
		private const string ExternalNotificationsRegKey = @"Software\Tobii\ExternalNotifications";
		private const string LastShownMessage = "LastShownMessage";

		public void StoreLastShownMessage(string message)
		{
			try
			{
				// Opens the key for writing or creates it. Only UnauthorizedAccessException is
				// caught; other registry errors reach the caller.
				using (var regKey = Registry.CurrentUser.OpenSubKey(ExternalNotificationsRegKey, RegistryKeyPermissionCheck.ReadWriteSubTree) ??
									Registry.CurrentUser.CreateSubKey(ExternalNotificationsRegKey))
				{
					regKey?.SetValue(LastShownMessage, message);
				}
			}
			catch (UnauthorizedAccessException e)
			{
				this.LogWarning($"StoreLastShownMessage - Exception while saving last shown external notification to registry" + e.Message);
			}
		}

		public string GetLastStoredMessage()
		{
			var displayedMessage = string.Empty;

			try
			{
				using (var regKey = Registry.CurrentUser.OpenSubKey(ExternalNotificationsRegKey))
				{
					 // If the key or value is missing, the result is null. The empty string is
					 // returned only when reading throws.
					 displayedMessage = regKey?.GetValue(LastShownMessage)?.ToString();
					this.LogInfo("Last Stored External Notification: " + displayedMessage);
				}
			}
			catch (Exception e)
			{
				this.LogWarning(string.Format("{0} - Cannot access registry to get bundle account with {1}", "GetLastStoredMessage", e));
			}

			return displayedMessage;
		}
	}
}
