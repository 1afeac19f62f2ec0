/*
 * Simulates the notification callback state, with an initial value of null. SetValue writes a
 * console line when the bag's "responseType" includes ActedOn, stores the bag as the current value
 * and returns a completed task.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedNotificationCallbackStateObserver : SimulatedStateObserver<PropertyBag>, INotificationCallbackStateObserver
    {
        public SimulatedNotificationCallbackStateObserver() : base(null)
        {
        }

        public Task SetValue(PropertyBag value)
        {
            // ActedOn is tested as a flag, so the line is also printed when ActedOn is combined
            // with other response bits.
            if (value.TryGetPropertyValue("responseType", out NotificationResponseType resType) && (resType & NotificationResponseType.ActedOn) == NotificationResponseType.ActedOn)
            {
                System.Console.WriteLine("Clicked notification callback called");
            }
            
            CurrentValue = new EngineStateValue<PropertyBag>(value);
            return Task.FromResult(true);
        }
    }
}
