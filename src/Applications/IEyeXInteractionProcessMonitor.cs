/*
 * Disposable contract to poll whether EyeX Interaction runs and to hear of its exit.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public interface IEyeXInteractionProcessMonitor : IDisposable
    {
        bool IsRunning { get; }
        event EventHandler ProcessExited;
    }
}
