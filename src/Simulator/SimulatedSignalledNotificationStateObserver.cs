/*
 * Lets a signalled notification be triggered by hand. SimulateNotificationSignal forwards the
 * given type to SignalledNotification subscribers and does nothing when there are none.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System;
    using Core.InterProcessUtils;
    using Foundation;

    public class SimulatedSignalledNotificationStateObserver : ISignalNotificationStateObserver
    {
        public event EventHandler<SignalledNotificationType> SignalledNotification;

        public void SimulateNotificationSignal(SignalledNotificationType type)
        {
            SignalledNotification?.Invoke(this, type);
        }
    }
}
