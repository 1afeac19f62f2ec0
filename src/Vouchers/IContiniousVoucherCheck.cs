/*
 * Start and stop control for a repeating voucher check.
 */
namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IContiniousVoucherCheck
    {
        void Stop();
        void Start();
    }
}
