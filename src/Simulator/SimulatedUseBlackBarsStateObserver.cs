/*
 * Simulated black bars state that starts false. SetValue applies a new value through the inherited
 * setter and returns an already completed task.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System.Threading.Tasks;
    using Foundation;
    using Tobii.Interaction;

    public class SimulatedUseBlackBarsStateObserver : SimulatedStateObserver<bool>, IUseBlackBarsStateObserver
    {
        public SimulatedUseBlackBarsStateObserver()
            : base(false)
        {
        }

        public Task SetValue(bool value)
        {
            CurrentValue = new EngineStateValue<bool>(value);
            return Task.FromResult(true);
        }
    }
}
