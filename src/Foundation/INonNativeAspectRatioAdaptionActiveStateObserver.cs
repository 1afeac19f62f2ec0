using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    /// <summary>
    /// Whether the engine adapts tracking to a screen shown in a non-native aspect ratio.
    /// </summary>
    public interface INonNativeAspectRatioAdaptionActiveStateObserver : IEngineStateObserver<bool>
    {
    }
}
