// Stand-in for the maker's user32 wrappers: User32Facade (IsIconic, PostMessage, ShowWindow,
// MapVirtualKey, FindWindow) and User32. On Windows each call goes to user32.dll; elsewhere there is
// no window system to ask, so the calls answer "nothing" (false, 0, IntPtr.Zero) instead of failing.
// Tobii.EyeX.Common.Interop.User32 (imported by TrayManager) is the same class under that name.
namespace Tobii.Common.Interop
{
    using System;
    using System.Runtime.InteropServices;

    public class User32Facade
    {
        public enum MapVirtualKeyMapTypes : uint
        {
            MAPVK_VSC_TO_VK_EX = 3
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public virtual bool IsIconic(IntPtr hWnd)
        {
            return IsWindows && NativeMethods.IsIconic(hWnd);
        }

        public virtual bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IsWindows && NativeMethods.PostMessage(hWnd, (uint)msg, wParam, lParam);
        }

        public virtual bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            return IsWindows && NativeMethods.ShowWindow(hWnd, nCmdShow);
        }

        public virtual uint MapVirtualKey(uint code, MapVirtualKeyMapTypes mapType)
        {
            return IsWindows ? NativeMethods.MapVirtualKey(code, (uint)mapType) : 0u;
        }

        public virtual IntPtr FindWindow(string className, string windowName)
        {
            return IsWindows ? NativeMethods.FindWindow(className, windowName) : IntPtr.Zero;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool IsIconic(IntPtr hWnd);

            [DllImport("user32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern uint MapVirtualKey(uint uCode, uint uMapType);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        }
    }

    public class User32 : User32Facade
    {
    }
}

namespace Tobii.EyeX.Common.Interop
{
    /// <summary>The same User32 under the name TrayManager imports.</summary>
    public class User32 : Tobii.Common.Interop.User32
    {
    }
}
