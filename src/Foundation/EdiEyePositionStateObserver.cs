namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    /// <summary>
    /// Observes the engine state "status.edi.eyepositions": a property bag with the normalized
    /// Left and Right eye positions for the eye position display (EDI).
    /// </summary>
    public class EdiEyePositionStateObserver : EngineStateObserver<PropertyBag>, IEdiEyePositionStateObserver
    {
        public EdiEyePositionStateObserver(IContext context)
            : base(context, "status.edi.eyepositions")
        {
        }
    }
}
