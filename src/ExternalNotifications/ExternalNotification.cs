/*
 * Two plain data holders for notification text. ExternalNotification carries an identified,
 * expiring notification with message type, scenario, link and icon, and maps each property to a
 * lower-case key for DataContract serialization. PreSetupNotification holds only a title, a
 * message and an optional icon, and has no serialization attributes.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
    [DataContract]
    public class ExternalNotification
    {
        /// <summary>
        /// The DataMember names are the keys that are read and written, so renaming a property
        /// keeps the format the same, but changing a Name string changes it.
        /// </summary>
        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "messagetype")]
        public string MessageType { get; set; }

        [DataMember(Name = "scenario")]
        public string Scenario { get; set; }

        [DataMember(Name = "expirationdate")]
        public DateTime ExpirationDate { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "iconimguri")]
        public string IconImgUri { get; set; }

        public ExternalNotification(Guid id, string title, string message, string messageType, string scenario, DateTime expirationDate, string link, string iconImgUri)
        {
            Id = id;
            Title = title;
            Message = message;
            MessageType = messageType;
            Scenario = scenario;
            ExpirationDate = expirationDate;
            Link = link;
            IconImgUri = iconImgUri;
        }
    }

    public class PreSetupNotification
    {
        public string Title { get; set; }
        
        public string Message { get; set; }
        
        public string IconImgUri { get; set; }

        /// <summary>
        /// The icon may be left out, in which case it is null.
        /// </summary>
        public PreSetupNotification(string title, string message, string iconImgUri = null)
        {
            Title = title;
            Message = message;
            IconImgUri = iconImgUri;
        }
    }
}
