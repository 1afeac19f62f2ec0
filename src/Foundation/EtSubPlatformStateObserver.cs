/*
 * Observes the string engine state at "internal.eyeTracking.info.subplatformType"; unlike the
 * other paths here, this one carries the "internal." prefix.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    internal class EtSubPlatformStateObserver : EngineStateObserver<string>, IEtSubPlatformStateObserver
    {
        public EtSubPlatformStateObserver(IContext context)
            : base(context, "internal.eyeTracking.info.subplatformType")
        {
        }
    }
}
