using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// The eye tracker serial number, as the engine reports it.
    /// </summary>
    public interface IETSerialNumberStateObserver : IEngineStateObserver<string>
    {
    }
}
