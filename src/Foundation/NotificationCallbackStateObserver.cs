/*
 * Observes the engine state "signal.interactionframework.notification.callback" as a PropertyBag
 * through the extended engine state observer base.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public class NotificationCallbackStateObserver : ExtendedEngineStateObserver<PropertyBag>, INotificationCallbackStateObserver
    {
        public NotificationCallbackStateObserver(IContext context) : base(context, "signal.interactionframework.notification.callback")
        {
        }
    }
}
