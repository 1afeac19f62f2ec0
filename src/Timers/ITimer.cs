/*
 * Disposable timer contract with a Tick event, a settable interval, and explicit start and stop.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Timers
{
    public interface ITimer : IDisposable
    {
        event EventHandler Tick;
        TimeSpan Interval { get; set; }
        bool IsEnabled { get; }
        void StartTimer();
        void StopTimer();
    }
}
