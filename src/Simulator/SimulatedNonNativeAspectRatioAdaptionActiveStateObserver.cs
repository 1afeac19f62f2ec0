/*
 * Simulated non-native aspect ratio adaption state that starts false and changes only through the
 * inherited CurrentValue setter.
 */
namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using Foundation;

    public class SimulatedNonNativeAspectRatioAdaptionActiveStateObserver : SimulatedStateObserver<bool>, INonNativeAspectRatioAdaptionActiveStateObserver
    {
        public SimulatedNonNativeAspectRatioAdaptionActiveStateObserver()
            : base(false)
        {
        }
    }
}
