using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// Whether aspect ratio adaption uses black bars; SetValue writes the choice to the engine.
    /// </summary>
    public interface IUseBlackBarsStateObserver : IEngineStateObserver<bool>
    {
        Task SetValue(bool value);
    }
}
