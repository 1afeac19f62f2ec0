/*
 * Exposes the engine's boolean state under the key "status.edi.enabled"; the EngineStateObserver
 * base does the observing, using the given context.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Model;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public class EdiEnabledStateObserver : EngineStateObserver<bool>, IEdiEnabledStateObserver
    {
        public EdiEnabledStateObserver(IContext context)
            : base(context, "status.edi.enabled")
        {
        }
    }
}
