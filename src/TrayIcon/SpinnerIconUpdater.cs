/*
 * Animates a tray icon by cycling twelve preloaded spinner frames on a timer. StartUpdating loads
 * the frames once, resets to the first frame and creates the timer on the WPF application
 * dispatcher. Each tick shows the current frame and advances the index, wrapping back to the
 * first. StopUpdating drops the timer and leaves the last shown frame on the icon. One lock guards
 * the started flag, the index and the tick, and disposal destroys the native handle of every
 * cached frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Tobii.Common.Lifetime;
using Tobii.EyeX.Interaction.Tray.Timers;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public class SpinnerIconUpdater : DisposableBase, ISpinnerIconUpdater
    {
        private const string BasePath = "/Media/Tray/";

        private ITimer _timer;
        private readonly ITimerFactory _timerFactory;
        private readonly ITrayIcon _trayIcon;
        private int _currentIndex;
        private bool _isStarted = false;
        /// <summary>
        /// Frames keyed by their number, 1 to 12. The cache is filled on the first start and kept
        /// until disposal.
        /// </summary>
        private readonly Dictionary<int, Icon> _cachedIcons = new Dictionary<int, Icon>();

        private readonly TimeSpan _updatingInterval = TimeSpan.FromMilliseconds(100);
        private readonly int _startIndex = 1;
        /// <summary>
        /// At 100 ms per frame, frames 1 through 12 make one full turn in 1.2 seconds.
        /// </summary>
        private readonly int _stopIndex = 12;

        private readonly object _lockObject = new object();

        public SpinnerIconUpdater(ITimerFactory timerFactory, ITrayIcon trayIcon)
        {
            _timerFactory = timerFactory;
            _trayIcon = trayIcon;
        }

        public void StartUpdating()
        {
            lock (_lockObject)
            {
                // A second start while running is ignored, so the frame index is not reset.
                if (_isStarted)
                {
                    return;
                }

                _isStarted = true;

                // Later starts reuse the frames, so the files are read only once per instance.
                if (!_cachedIcons.Any())
                {
                    LoadIcons();
                }
                _currentIndex = _startIndex;

                // Invoke runs synchronously, so the timer exists before the lock is released.
                Application.Current.Dispatcher.Invoke(CreateAndStartTimer);
            }
        }

        public void StopUpdating()
        {
            lock (_lockObject)
            {
                DisposeTimer();

                _isStarted = false;
            }
        }

        public bool IconIsSpinner(Icon icon)
        {
            return _cachedIcons.ContainsValue(icon);
        }

        protected override void DisposeManagedResources()
        {
            DisposeTimer();

            foreach (var icon in _cachedIcons)
            {
                TrayIconUtils.DestroyIcon(icon.Value.Handle);
                icon.Value.Dispose();
            }

            _cachedIcons.Clear();
        }

        private void LoadIcons()
        {
            for (int index = _startIndex; index <= _stopIndex; index++)
            {
                var path = $"{BasePath}Spinner{index}.ico";
                _cachedIcons[index] = TrayIconUtils.CreateIcon(path, false);
            }
        }

        private void CreateAndStartTimer()
        {
            // Dropping any earlier timer first means only one Tick handler ever advances the
            // frames.
            DisposeTimer();
            _timer = _timerFactory.CreateDispatcherTimer();

            _timer.Interval = _updatingInterval;
            _timer.Tick += TimerOnTick;
            _timer.StartTimer();
        }

        private void DisposeTimer()
        {
            if (_timer != null)
            {
                _timer.Tick -= TimerOnTick;
                _timer.StopTimer();
                _timer = null;
            }
        }

        private void TimerOnTick(object sender, EventArgs eventArgs)
        {
            lock (_lockObject)
            {
                _trayIcon.Icon = _cachedIcons[_currentIndex];

                // Example: after frame 12 is shown the index returns to 1, so the next tick shows
                // frame 1 again.
                if (_currentIndex < _stopIndex)
                {
                    _currentIndex++;
                }
                else
                {
                    _currentIndex = _startIndex;
                }
            }
        }
    }
}
