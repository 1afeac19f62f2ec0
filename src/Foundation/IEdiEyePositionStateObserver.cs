using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// The eye positions the engine publishes for the eye position display (EDI): a property bag
    /// with the normalized Left and Right eye positions.
    /// </summary>
    public interface IEdiEyePositionStateObserver : IEngineStateObserver<PropertyBag>
    {
    }
}
