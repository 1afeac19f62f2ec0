/*
 * Brings a WPF window to the front through native calls: a minimized window is first sent a
 * restore request, then made the foreground window and shown.
 */
using System;
using System.Windows;
using System.Windows.Interop;

using Tobii.EyeX.Common.Utils;

using Tobii.Common.Interop;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class WindowForegrounder : IWindowForegrounder
    {
        /// <summary>
        /// These are the Win32 values of WM_SYSCOMMAND, SC_RESTORE and SW_SHOW.
        /// </summary>
        private const int WmSysCommand = 0x0112;
        private const int ScRestore = 0xF120;
        private const short SwShow = 5;

        private readonly User32Facade _user32;
        private readonly INativeWindowUtils _nativeWindow;

        public WindowForegrounder(User32Facade user32, INativeWindowUtils nativeWindow)
        {
            _user32 = user32;
            _nativeWindow = nativeWindow;
        }

        public void ForegroundWindow(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;

            if (_user32.IsIconic(hwnd))
            {
                // PostMessage queues the restore without waiting for it, so the foreground and
                // show calls below may run before the window has been restored.
                _user32.PostMessage(hwnd, WmSysCommand, new IntPtr(ScRestore), new IntPtr(0));
            }

            _nativeWindow.SetForegroundWindow(hwnd);
            _user32.ShowWindow(hwnd, SwShow);
        }
    }
}
