/*
 * Carries the data of a user's response to a tray notification and compares two instances by value
 * over all five properties, with a hash code built from the same properties so that equal
 * instances hash alike.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
	
	public class NotificationResponseEventArgs : EventArgs, IEquatable<NotificationResponseEventArgs>
	{
		public NotificationResponseType ResponseType { get; set; }
		public NotificationIdentity NotificationIdentity { get; set; }
		public string NotificationTicket { get; set; }
		public string Arguments { get; set; }
		public Guid Id { get; set; }

		public bool Equals(NotificationResponseEventArgs other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return ResponseType == other.ResponseType 
				&& NotificationIdentity == other.NotificationIdentity 
				&& string.Equals(NotificationTicket, other.NotificationTicket) 
				&& string.Equals(Arguments, other.Arguments) 
				&& Id.Equals(other.Id);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Requiring the exact same runtime type means an instance of a derived type never
			// equals an instance of this type through this overload.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			
			return Equals((NotificationResponseEventArgs)obj);
		}

		public override int GetHashCode()
		{
			int hashCode = (int)ResponseType;
			// Each step multiplies the running value by 397 and XORs in the next property, so the
			// order of the properties changes the result. A null string adds 0, matching the way
			// string.Equals treats two nulls as equal.
			hashCode = (hashCode * 397) ^ (int)NotificationIdentity;
			hashCode = (hashCode * 397) ^ (NotificationTicket != null ? NotificationTicket.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ (Arguments != null ? Arguments.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ Id.GetHashCode();
			return hashCode;
		}
	}
}
