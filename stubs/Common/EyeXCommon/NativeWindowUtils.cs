// Stand-in for the maker's native window helper (Tobii.EyeX.Common.Utils.INativeWindowUtils):
// taskbar bounds and bringing a window to the front. The taskbar bounds are the strip of the primary
// screen that is not work area (read through WinForms' Screen, in pixels); Rectangle.Empty when the
// whole screen is work area (e.g. an auto-hidden taskbar). SetForegroundWindow calls user32 on Windows
// and does nothing elsewhere.
namespace Tobii.EyeX.Common.Utils
{
    using System;
    using System.Runtime.InteropServices;
    using Tobii.EyeX.Common.Mathematics;

    public interface INativeWindowUtils
    {
        Rectangle GetTaskBarBounds();
        bool SetForegroundWindow(IntPtr windowHandle);
    }

    public class NativeWindowUtils : INativeWindowUtils
    {
        public Rectangle GetTaskBarBounds()
        {
            return TaskBarGeometry.GetTaskBarBounds(out _);
        }

        public bool SetForegroundWindow(IntPtr windowHandle)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && NativeMethods.SetForegroundWindow(windowHandle);
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool SetForegroundWindow(IntPtr hWnd);
        }
    }

    /// <summary>Where the taskbar is on the primary screen, from its bounds and work area.</summary>
    internal static class TaskBarGeometry
    {
        public enum Edge { None, Left, Top, Right, Bottom }

        public static Rectangle GetTaskBarBounds(out Edge edge)
        {
            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            var b = screen.Bounds;
            var w = screen.WorkingArea;

            if (w.Top > b.Top)
            {
                edge = Edge.Top;
                return new Rectangle(b.X, b.Y, b.Width, w.Top - b.Top);
            }
            if (w.Left > b.Left)
            {
                edge = Edge.Left;
                return new Rectangle(b.X, b.Y, w.Left - b.Left, b.Height);
            }
            if (w.Right < b.Right)
            {
                edge = Edge.Right;
                return new Rectangle(w.Right, b.Y, b.Right - w.Right, b.Height);
            }
            if (w.Bottom < b.Bottom)
            {
                edge = Edge.Bottom;
                return new Rectangle(b.X, w.Bottom, b.Width, b.Bottom - w.Bottom);
            }
            edge = Edge.None;
            return Rectangle.Empty;
        }
    }
}
