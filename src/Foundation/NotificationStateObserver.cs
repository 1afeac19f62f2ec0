/*
 * Observes the engine state "signal.interactionframework.notification.show" as a PropertyBag
 * through the engine state observer base.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public class NotificationStateObserver : EngineStateObserver<PropertyBag>, INotificationStateObserver
    {
        public NotificationStateObserver(IContext context) : base(context, "signal.interactionframework.notification.show")
        {
        }
    }
}
