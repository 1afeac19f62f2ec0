/*
 * Observes the engine state "eyeTracking.info.serialnumber" as a string; reading and change
 * tracking come from EngineStateObserver.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    internal class ETSerialNumberStateObserver : EngineStateObserver<string>, IETSerialNumberStateObserver
    {
        public ETSerialNumberStateObserver(IContext context)
            : base(context, "eyeTracking.info.serialnumber")
        {
        }
    }
}
