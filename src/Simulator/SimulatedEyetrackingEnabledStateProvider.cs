/*
 * Simulated eye tracking enabled state that starts at true. SetValue pushes a new value through
 * the inherited CurrentValue setter.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System.Threading.Tasks;
    using Core.EngineStates;
    using Tobii.Interaction;

    public class SimulatedEyetrackingEnabledStateProvider : SimulatedStateObserver<bool>, IEyeTrackingEnabledStateObserver
    {
        public SimulatedEyetrackingEnabledStateProvider()
            : base(true)
        {
        }

        public Task SetValue(bool value)
        {
            CurrentValue = new EngineStateValue<bool>(value);

            // The change and any notifications finish before this already completed task is
            // returned.
            return Task.FromResult(true);
        }
    }
}
