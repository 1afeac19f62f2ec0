/*
 * Simulates the ready-to-start state, starting at false. SetValue ignores its argument and flips
 * the stored value, so successive calls alternate between true and false.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedReadyToStartFirmwareUpdateStateProvider : SimulatedStateObserver<bool>, IStartFirmwareUpdateStateProvider
    {
        public SimulatedReadyToStartFirmwareUpdateStateProvider() : base(false)
        {
        }

        public Task SetValue(bool value)
        {
            CurrentValue = new EngineStateValue<bool>(!CurrentValue.Value);
            return Task.FromResult(true);
        }
    }
}
