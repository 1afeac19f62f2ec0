/*
 * Adapts System.Timers.Timer to ITimer, forwarding each Elapsed event as Tick. No synchronizing
 * object is set, so ticks arrive on thread-pool threads, unlike the dispatcher-based timer.
 * Interval is stored in milliseconds and read back as a TimeSpan; after Dispose, reads give zero
 * and false and calls do nothing.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Common.Extensions;
using Timer = System.Timers.Timer;

namespace Tobii.EyeX.Interaction.Tray.Timers
{
    public class SystemTimer : ITimer
    {
        private Timer _timer;

        public SystemTimer()
        {
            _timer = new Timer();
            _timer.Elapsed += TimerOnElapsed;
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            Tick?.Raise(this, EventArgs.Empty);
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get => TimeSpan.FromMilliseconds(_timer?.Interval ?? 0);
            set
            {
                if (_timer == null)
                {
                    return;
                }
                // System.Timers.Timer rejects an interval of zero or less with an
                // ArgumentException, so assigning a zero TimeSpan throws here.
                _timer.Interval = value.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Read-only here, unlike the dispatcher variant; StartTimer and StopTimer change it.
        /// </summary>
        public bool IsEnabled => _timer?.Enabled ?? false;

        public void StartTimer()
        {
            _timer?.Start();
        }

        public void StopTimer()
        {
            _timer?.Stop();
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer.Elapsed -= TimerOnElapsed;
                _timer = null;
            }
        }
    }
}
