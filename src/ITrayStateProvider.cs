/*
 * Tray module exposing the current TrayState and an event raised when it changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray
{
    public interface ITrayStateProvider : ITrayModule
    {
        event EventHandler<TrayState> TrayStateChanged;
        TrayState TrayState { get; }
    }
}
