/*
 * Gives the simulator a notification state observer by reusing the generic simulated observer over
 * PropertyBag.
 */
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedNotificationStateObserver : SimulatedStateObserver<PropertyBag>, INotificationStateObserver
    {
        /// <summary>
        /// Passes null as the base constructor argument.
        /// </summary>
        public SimulatedNotificationStateObserver() : base(null) { }
    }
}
