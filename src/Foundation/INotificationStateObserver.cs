using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// Notifications the engine asks the tray to show, each as a property bag.
    /// </summary>
    public interface INotificationStateObserver : IEngineStateObserver<PropertyBag>
    {
    }
}
