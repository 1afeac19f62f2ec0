using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// The eye tracker sub-platform type, as the engine reports it.
    /// </summary>
    public interface IEtSubPlatformStateObserver : IEngineStateObserver<string>
    {
    }
}
