using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// Whether the engine has the eye position display (EDI) enabled.
    /// </summary>
    public interface IEdiEnabledStateObserver : IEngineStateObserver<bool>
    {
    }
}
