/*
 * Tray module that tries to start the OOB flow and raises events when its active mode or
 * visibility changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Oob
{
    public interface IOobManager : ITrayModule
    {
        event EventHandler<bool> IsOobModeActiveChanged;
        bool IsOobModeActive { get; }
        bool TryStartOobFlow();
        event EventHandler<bool> OobVisibleChanged;
    }
}
