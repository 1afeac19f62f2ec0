/*
 * Observes the boolean engine state "eyeTracking.nonnativeaspectratioadaption.useblackbars", built
 * on ExtendedEngineStateObserver rather than the EngineStateObserver used by the other observers
 * here.
 */
namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    using Tobii.EyeX.Interaction.Core.EngineStates;
    using Tobii.EyeX.Interaction.Foundation.States;
    using Tobii.Interaction.Model;

    public class UseBlackBarsStateObserver : ExtendedEngineStateObserver<bool>, IUseBlackBarsStateObserver
    {
        public UseBlackBarsStateObserver(IContext context)
            : base(context, "eyeTracking.nonnativeaspectratioadaption.useblackbars")
        {
        }
    }
}
