/*
 * Holds one offer's display text, link, icon, campaign id and flags, built either from a Voucher
 * or from separate values. It can format all its public properties as "name: value" lines.
 */
using System.Reflection;
using System.Text;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
	/// <summary>
	/// Display model for one offer; Notified and SeenInTray are local flags not filled from
	/// the Voucher reply.
	/// </summary>
	public class VoucherMessage
	{
		/// <summary>
		/// Filled on the first ToString call and reused after that; as a private field it never
		/// appears in the output.
		/// </summary>
		private PropertyInfo[] _propertyInfos;
		public string Message { get; set; }
		public string Link { get; set; }
		public bool Show { get; set; }
		public string IconImg { get; set; }
		public string CampaignId { get; set; }
		public bool Notified { get; set; }
		public bool SeenInTray { get; set; }

		public VoucherMessage(Voucher voucher)
		{
			CampaignId = voucher.CampaignId;
			IconImg = voucher.IconImg;
			Link = voucher.Link;
			Message = voucher.Message;
			Show = voucher.Show;
		}

		/// <summary>
		/// Notified keeps its default of false here; the overload below sets it explicitly.
		/// </summary>
		public VoucherMessage(string message, string link, bool show, string iconImg, string campaignId)
		{
			Message = message;
			Link = link;
			Show = show;
			IconImg = iconImg;
			CampaignId = campaignId;
			SeenInTray = false;
		}

		public VoucherMessage(string message, string link, bool show, string iconImg, string campaignId, bool notified)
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
				// GetType is used so that a derived class's public properties are listed too.
				_propertyInfos = GetType().GetProperties();
			}

			var sb = new StringBuilder();
			foreach (var info in _propertyInfos)
			{
				// Null strings are printed as "(null)" rather than left blank.
				var value = info.GetValue(this, null) ?? "(null)";
				sb.AppendLine(info.Name + ": " + value);
			}
			return sb.ToString();
		}
	}
}
