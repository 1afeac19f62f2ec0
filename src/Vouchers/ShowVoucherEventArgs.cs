/*
 * Carries a voucher's message text and its link string; both stay settable after construction.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
	public class ShowVoucherEventArgs
	{
		public string Message { get; set; }
		public string Uri { get; set; }

		public ShowVoucherEventArgs(string message, string uri)
		{
			Message = message;
			Uri = uri;
		}
	}
}
