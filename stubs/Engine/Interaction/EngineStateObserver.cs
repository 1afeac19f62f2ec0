// Stand-in for the eye-tracking engine client library (Tobii.Interaction): its engine state
// observer. It is the platform's observer (Foundation.States.EngineStateObserver) under the name
// the client library gives it, so both names reach one implementation.
namespace Tobii.Interaction
{
    using Tobii.Interaction.Model;

    public class EngineStateObserver<T> : Tobii.EyeX.Interaction.Foundation.States.EngineStateObserver<T>
    {
        public EngineStateObserver(IContext context, string statePath)
            : base(context, statePath)
        {
        }
    }
}
