/*
 * Adapts the WPF dispatcher timer to the ITimer interface and re-raises its ticks with this
 * wrapper as sender. The wrapped timer is bound to the constructing thread's dispatcher, so ticks
 * run on that thread. After Dispose the wrapped timer is dropped and every member becomes a no-op,
 * with Interval reading as zero and IsEnabled as false.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Timers
{
    public class DispatcherTimer : ITimer
    {
        
        private System.Windows.Threading.DispatcherTimer _wrappedTimer;

        public DispatcherTimer()
        {
            _wrappedTimer = new System.Windows.Threading.DispatcherTimer();
            _wrappedTimer.Tick += WrappedTimerOnTick;
        }

        private void WrappedTimerOnTick(object sender, EventArgs eventArgs)
            => Tick?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Disables the timer and detaches the handler before dropping it, so no further tick
        /// reaches subscribers; a second call returns early.
        /// </summary>
        public void Dispose()
        {
            if (_wrappedTimer == null) return;
            _wrappedTimer.IsEnabled = false;
            _wrappedTimer.Tick -= WrappedTimerOnTick;
            _wrappedTimer = null;
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get => _wrappedTimer?.Interval ?? TimeSpan.Zero;
            set
            {
                if (_wrappedTimer != null)
                    _wrappedTimer.Interval = value;
            }
        }

        public bool IsEnabled
        {
            get => _wrappedTimer?.IsEnabled ?? false;
            set
            {
                if (_wrappedTimer != null)
                    _wrappedTimer.IsEnabled = value;
            }
        }

        public void StartTimer()
            => _wrappedTimer?.Start();

        public void StopTimer()
            => _wrappedTimer?.Stop();
    }
}
