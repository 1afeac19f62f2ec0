using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// The eye tracker platform type, as the engine reports it.
    /// </summary>
    public interface IETPlatformStateObserver : IEngineStateObserver<string>
    {
    }
}
