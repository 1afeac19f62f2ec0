/*
 * Hides the tray panel in response to global mouse and keyboard hooks and to session lock. Start
 * subscribes the handlers and registers the hooks, and Stop reverses both. Each handler moves its
 * work to the UI thread with Execute.OnUIThreadAsync before calling ClosableViewModel, which must
 * be set before any hook event arrives.
 */
using System.Windows;
using Caliburn.Micro;
using Microsoft.Win32;
using Tobii.Common.Input;
using Tobii.Common.Input.EventArguments;
using Tobii.Common.Input.Mouse;
using Tobii.Common.Input.Keyboard;
using Tobii.Common.Logging;
using Tobii.Common.Mathematics;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core.Input.Mouse;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelCloseManager
    {
        private readonly IMouse _mouseHookDevice;
        private readonly IKeyboard _keyBoardHook;
        private readonly INativeWindowUtils _nativeWindowUtils;

        public TrayPanelCloseManager(IMouseFactory mouseFactory, IKeyboard keyBoardHook, INativeWindowUtils nativeWindowUtils)
        {
            // One hooked mouse device per manager, tagged with the tray's event source type.
            _mouseHookDevice = mouseFactory.Create(EventSourceType.EyeXInteractionTray);
            _keyBoardHook = keyBoardHook;
            _nativeWindowUtils = nativeWindowUtils;
        }

        public IClosableViewModel ClosableViewModel { get; set; }

        public void Start()
        {
            _mouseHookDevice.MouseDown += MouseHookDeviceOnMouseDown;
            _mouseHookDevice.MouseUp += MouseHookDeviceOnMouseUp;
            _mouseHookDevice.Register();

            _keyBoardHook.KeyUp += KeyBoardHookOnKeyUp;
            _keyBoardHook.KeyDown += KeyBoardHookOnKeyDown;
            _keyBoardHook.Register();

            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public void Stop()
        {
            _mouseHookDevice.MouseDown -= MouseHookDeviceOnMouseDown;
            _mouseHookDevice.MouseUp -= MouseHookDeviceOnMouseUp;
            _mouseHookDevice.Unregister();

            _keyBoardHook.KeyUp -= KeyBoardHookOnKeyUp;
            _keyBoardHook.KeyDown -= KeyBoardHookOnKeyDown;
            _keyBoardHook.Unregister();

            SystemEvents.SessionSwitch -= OnSessionSwitch;
        }

        private void MouseHookDeviceOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The position is captured on the hook thread before marshalling, so the UI thread
            // tests the point where the press happened.
            var xy = mouseButtonEventArgs.Data.CurrentPositionPx;
            Execute.OnUIThreadAsync(async () =>
            {
                // A press outside the panel tree and outside the taskbar hides the window. Taskbar
                // presses are left to the mouse-up handler.
                if (!ClosableViewModel.IsHit(xy)
                    && !IsTaskBarHit(xy))
                {
                    ClosableViewModel.HideWindow();
                }
            });
        }

        private void MouseHookDeviceOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            var xy = mouseButtonEventArgs.Data.CurrentPositionPx;
            Execute.OnUIThreadAsync(async () =>
            {
                // Releasing the button over the taskbar hides the window.
                if (IsTaskBarHit(xy))
                {
                    ClosableViewModel.HideWindow();
                }
            });
        }

        private void KeyBoardHookOnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            // Releasing either Windows key hides the window. Releasing Tab hides it only while Alt
            // or a Windows key is held.
            if (keyEventArgs.Data.Key == VirtualKey.LeftWindows || keyEventArgs.Data.Key == VirtualKey.RightWindows)
            {
                Execute.OnUIThreadAsync(() => ClosableViewModel.HideWindow());
            }
            else if (keyEventArgs.Data.Key == VirtualKey.Tab)
            {
                if (keyEventArgs.Data.IsAltKeyDown || keyEventArgs.Data.IsLeftWinKeyDown || keyEventArgs.Data.IsRightWinKeyDown)
                {
                    Execute.OnUIThreadAsync(() => ClosableViewModel.HideWindow());
                }
            }
        }

        private void KeyBoardHookOnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // Escape key, should close a backstage if a backstage is visible.
            if (keyEventArgs.Data.Key == VirtualKey.Escape)
            {
                // Escape hides only the top-most view, not the whole window.
                Execute.OnUIThreadAsync(async () => ClosableViewModel.HideTopMostView());
            } // Other specific cases
            else if (keyEventArgs.Data.IsAltKeyDown && keyEventArgs.Data.Key == VirtualKey.Tab
                        || keyEventArgs.Data.IsAltKeyDown && keyEventArgs.Data.Key == VirtualKey.F4
                        || keyEventArgs.Data.IsLeftWinKeyDown || keyEventArgs.Data.IsRightWinKeyDown
                        || keyEventArgs.Data.IsCtrlKeyDown && keyEventArgs.Data.IsShiftKeyDown && keyEventArgs.Data.Key == VirtualKey.Escape
                        || keyEventArgs.Data.IsCtrlKeyDown && keyEventArgs.Data.IsAltKeyDown && keyEventArgs.Data.Key == VirtualKey.Delete)
            {
                Execute.OnUIThreadAsync(() => ClosableViewModel.HideWindow());
            }
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only a session lock hides the tray; every other reason is ignored.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    this.LogDebug("Closing tray due to session event.");
                    Execute.OnUIThreadAsync(() => ClosableViewModel.HideWindow());
                    break;
                default:
                    break;
            }
        }

        public bool IsTaskBarHit(Vector2 point)
        {
            var taskbarBounds = _nativeWindowUtils.GetTaskBarBounds();
            // The bounds are strict, so edges miss. For a taskbar at (0,1040) sized 1920x40,
            // y=1050 hits and y=1040 misses.
            return point.Y > taskbarBounds.Y && point.Y < taskbarBounds.Y + taskbarBounds.Height
                   && point.X > taskbarBounds.X && point.X < taskbarBounds.X + taskbarBounds.Width;
        }
    }
}
