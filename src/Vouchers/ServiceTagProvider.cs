/*
 * Reads the machine's serial number and manufacturer through WMI and keeps each value after the
 * first successful call.
 */
using System;
using System.Management;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
	public class ServiceTagProvider : IServiceTagProvider
	{
		private string _servicetag;
		private string _manufacturer;
		private const string UnknownTag = "UNKNOWN";

		/// <summary>
		/// GetValueFromBios never returns null or empty, so the first result is cached for the
		/// instance's lifetime, even when it is "UNKNOWN".
		/// </summary>
		public string GetServiceTag()
		{
			if (string.IsNullOrEmpty(_servicetag))
			{
				_servicetag = GetValueFromBios("Win32_Bios", "Serialnumber");
			}
			return _servicetag;
		}

		/// <summary>
		/// Reads the property from the first WMI instance that has a non-empty trimmed value. No
		/// instances, no non-empty value, or any exception, such as a missing property, all yield
		/// UnknownTag.
		/// </summary>
		private string GetValueFromBios(string managementClassPath, string propertyName)
		{
			try
			{
				using var managementClass = new ManagementClass(managementClassPath);
				using var managementObjectCollection = managementClass.GetInstances();
				if (managementObjectCollection.Count == 0)
				{
					this.LogWarning("Cannot read bios!");
					return UnknownTag;
				}
				if (managementObjectCollection.Count > 1)
				{
					this.LogWarning("There are more than one bios in this computer! This may cause problem.");
				}
				foreach (var managementObject in managementObjectCollection)
				{
					var tag = (managementObject.Properties[propertyName].Value as string)?.Trim();
					if (!string.IsNullOrEmpty(tag))
					{
						return tag;
					}
				}
				return UnknownTag;
			}
			catch (Exception e)
			{
				this.LogError("Exception occured when reading ServiceTag.", e);
				return UnknownTag;
			}
		}


		public string GetManufacturer()
		{
			if (string.IsNullOrEmpty(_manufacturer))
			{
				// Reads Win32_ComputerSystem rather than the BIOS class, through the same helper
				// and fallback.
				_manufacturer = GetValueFromBios("Win32_ComputerSystem", "Manufacturer");
			}
			return _manufacturer;
		}
	}
}
