/*
 * Observes the boolean engine state "eyeTracking.nonnativeaspectratioadaption.active". Warnings
 * 618 and 612, which report use of members marked Obsolete, are disabled through the end of the
 * file.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

#pragma warning disable 618,612

    public class NonNativeAspectRatioAdaptionActiveStateObserver : EngineStateObserver<bool>, INonNativeAspectRatioAdaptionActiveStateObserver
    {
        public NonNativeAspectRatioAdaptionActiveStateObserver(IContext context)
            : base(context, "eyeTracking.nonnativeaspectratioadaption.active")
        {            
        }
    }
}
