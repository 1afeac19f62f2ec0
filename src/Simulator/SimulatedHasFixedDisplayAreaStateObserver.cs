/*
 * Supplies a simulated boolean for IHasFixedDisplayAreaStateObserver by passing true to the
 * SimulatedStateObserver base as its value.
 */
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedHasFixedDisplayAreaStateObserver : SimulatedStateObserver<bool>, IHasFixedDisplayAreaStateObserver
    {
        public SimulatedHasFixedDisplayAreaStateObserver()
            : base(true)
        {
        }
    }
}
