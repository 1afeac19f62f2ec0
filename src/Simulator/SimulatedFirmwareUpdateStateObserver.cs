/*
 * Simulated firmware update state that starts at NoUpdateAvailable. SetValue routes a new state
 * through the inherited CurrentValue setter so that subscribers receive it.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System.Threading.Tasks;
    using Common.FirmwareUpdateContract;
    using Foundation;
    using Tobii.Interaction;

    public class SimulatedFirmwareUpdateStateObserver : SimulatedStateObserver<FirmwareUpdateInformation.UpdateState>, IFirmwareUpdateStateObserver
    {
        public SimulatedFirmwareUpdateStateObserver()
            : base(FirmwareUpdateInformation.UpdateState.NoUpdateAvailable)
        {
        }

        public Task SetValue(FirmwareUpdateInformation.UpdateState value)
        {
            CurrentValue = new EngineStateValue<FirmwareUpdateInformation.UpdateState>(value);
            // The returned task is already complete, because the change and its notifications run
            // synchronously before it.
            return Task.FromResult(true);
        }
    }
}
