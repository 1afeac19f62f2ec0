/*
 * Tray module that reports the states of EyeX Interaction and EyeX Engine, raises an event when
 * either changes, and refreshes or starts them.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public interface IApplicationManager : ITrayModule
    {
        event EventHandler<ApplicationState> EyeXInteractionStateChanged;
        event EventHandler<ApplicationState> EyeXEngineStateChanged;

        ApplicationState EyeXInteractionState { get; }
        ApplicationState EyeXEngineState { get; }

        void Refresh();
        void StartEyeXEngine();
        void StartEyeXInteraction();
    }
}
