/*
 * Simulated integration type state that starts at "Peripheral" and otherwise behaves like
 * SimulatedStateObserver.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using Tobii.EyeX.Interaction.Foundation.States;

    public class SimulatedEyeTrackerIntegrationTypeStateObserver : SimulatedStateObserver<string>, IEyeTrackerIntegrationTypeStateObserver
    {
        public SimulatedEyeTrackerIntegrationTypeStateObserver()
            : base("Peripheral")
        {
        }
    }
}
