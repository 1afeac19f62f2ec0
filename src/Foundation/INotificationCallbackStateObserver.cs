using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// Answers to engine notifications; SetValue writes an answer back to the engine.
    /// </summary>
    public interface INotificationCallbackStateObserver : IEngineStateObserver<PropertyBag>
    {
        Task SetValue(PropertyBag value);
    }
}
