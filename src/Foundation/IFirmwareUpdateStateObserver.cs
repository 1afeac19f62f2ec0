using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// The state of the eye tracker firmware update.
    /// </summary>
    public interface IFirmwareUpdateStateObserver : IEngineStateObserver<FirmwareUpdateInformation.UpdateState>
    {
    }
}
