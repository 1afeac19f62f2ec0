using Tobii.EyeX.Interaction.Tray.TobiiBackend;

namespace Tobii.EyeX.Interaction.Tray.Vouchers
{
    public interface IVoucherClient : IClient
    {
        /// <summary>
        /// Sets the service URI format string for the requests that follow. The seed and key are
        /// the values the packager reads from IVoucherData.
        /// </summary>
        void Init(string uri, string seed, string key);

    }
}
