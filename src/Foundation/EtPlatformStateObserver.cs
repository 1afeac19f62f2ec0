/*
 * Observes the engine state "eyeTracking.info.platformType" as a string, with value access and
 * change events provided by EngineStateObserver.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    internal class EtPlatformStateObserver : EngineStateObserver<string>, IETPlatformStateObserver
    {
        public EtPlatformStateObserver(IContext context)
            : base(context, "eyeTracking.info.platformType")
        {
        }
    }
}
