/*
 * Observes the engine state "firmwareUpdate.state", typed as
 * FirmwareUpdateInformation.UpdateState. All value reading and change notification are inherited
 * from EngineStateObserver.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.EyeX.Common.FirmwareUpdateContract;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public class FirmwareUpdateStateObserver : EngineStateObserver<FirmwareUpdateInformation.UpdateState> , IFirmwareUpdateStateObserver
    {
        public FirmwareUpdateStateObserver(IContext context)
            : base(context, "firmwareUpdate.state")
        {
        }
    }
}
