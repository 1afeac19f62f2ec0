/*
 * Defines an exception type and the voucher record read from the backend. Voucher is a data
 * contract with five JSON fields: message, link, show, iconImg and campaignId. Notified and
 * SeenInTray are not data members, so they are neither written nor read by the serializer. A
 * deserialized voucher gets no constructor call and keeps those flags at false. ToString lists
 * every public property by reflection and caches the property list on first use.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    /// <summary>
    /// The protected serialization constructor lets this [Serializable] exception be rebuilt from
    /// SerializationInfo.
    /// </summary>
    [Serializable]
    public class StringCipherException : Exception
    {
        public StringCipherException()
        {
        }

        public StringCipherException(string message)
            : base(message)
        {
        }

        public StringCipherException(string message, Exception inner)
            : base(message, inner)
        {
        }

      protected StringCipherException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [DataContract]
    public class Voucher
    {
        /// <summary>
        /// Lazily filled cache of the reflected properties; it is not a data member and is not
        /// serialized.
        /// </summary>
        private PropertyInfo[] _propertyInfos;

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "link")]
        public string Link { get; set; }

        [DataMember(Name = "show")]
        public bool Show { get; set; }

        [DataMember(Name = "iconImg")]
        public string IconImg { get; set; }

        [DataMember(Name = "campaignId")]
        public string CampaignId { get; set; }

        /// <summary>
        /// Not a data member, so its value exists only in memory.
        /// </summary>
        public bool Notified { get; set; }

        public bool SeenInTray { get; set; }

        public Voucher(string message, string link, bool show, string iconImg, string campaignId)
        {
            Message = message;
            Link = link;
            Show = show;
            IconImg = iconImg;
            CampaignId = campaignId;
            SeenInTray = false;
        }

        /// <summary>
        /// Same as the five-argument constructor, except that Notified is set from the argument.
        /// </summary>
        public Voucher(string message, string link, bool show, string iconImg, string campaignId, bool notified)
        {
            Message = message;
            Link = link;
            Show = show;
            IconImg = iconImg;
            CampaignId = campaignId;
            Notified = notified;
            SeenInTray = false;
        }

        public override string ToString()
        {
            if (_propertyInfos == null)
            {
                // GetProperties returns the public properties, including Notified and SeenInTray,
                // in an order the runtime does not guarantee.
                _propertyInfos = GetType().GetProperties();
            }

            var builder = new StringBuilder();
            foreach (var propertyInfo in _propertyInfos)
            {
                // Null values print as "(null)" and bools as True or False, giving lines such as
                // "Show: True".
                var value = propertyInfo.GetValue(this, null) ?? "(null)";
                builder.AppendLine(propertyInfo.Name + ": " + value);
            }

            return builder.ToString();
        }
    }
}
