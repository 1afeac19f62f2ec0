/*
 * Request body for fetching external notifications, sent with the bundle account and version,
 * culture, message type and user id. The DataMember names set the serialized keys.
 */
using System.Runtime.Serialization;
using Tobii.EyeX.Interaction.Tray.TobiiBackend;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
	[DataContract]
	public class ExternalNotificationRequest : RequestBase
	{
		[DataMember(Name = "bundleaccount")]
		public string BundleAccount { get; set; }
		[DataMember(Name = "bundleversion")]
		public string BundleVersion { get; set; }
		/// <summary>
		/// Culture is serialized under the name "language".
		/// </summary>
		[DataMember(Name = "language")]
		public string Culture { get; set; }
		[DataMember(Name = "messagetype")]
		public string MessageType { get; set; }
		[DataMember(Name = "userid")]
		public string UserId { get; set; }

		public ExternalNotificationRequest(string bundleAccount, string bundleVersion, string culture, string messageType, string userId)
		{
			UserId = userId;
			BundleAccount = bundleAccount;
			BundleVersion = bundleVersion;
			Culture = culture;
			MessageType = messageType;
		}
	}
}
