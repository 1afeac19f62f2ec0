// Stand-in for the maker's input library (Tobii.Common.Input): VirtualKey, the Windows virtual-key
// codes (values as defined by Windows), and VirtualKeyExtensions (IsMouseButton, ToUnicode).
namespace Tobii.Common.Input
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public enum VirtualKey
    {
        None = 0x00,
        LeftButton = 0x01,
        RightButton = 0x02,
        Cancel = 0x03,
        MiddleButton = 0x04,
        ExtraButton1 = 0x05,
        ExtraButton2 = 0x06,
        Back = 0x08,
        Tab = 0x09,
        Clear = 0x0C,
        Return = 0x0D,
        Shift = 0x10,
        Control = 0x11,
        Menu = 0x12,
        Pause = 0x13,
        CapsLock = 0x14,
        Kana = 0x15,
        Junja = 0x17,
        Final = 0x18,
        Kanji = 0x19,
        Escape = 0x1B,
        Convert = 0x1C,
        NonConvert = 0x1D,
        Accept = 0x1E,
        ModeChange = 0x1F,
        Space = 0x20,
        PageUp = 0x21,
        PageDown = 0x22,
        End = 0x23,
        Home = 0x24,
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Select = 0x29,
        Print = 0x2A,
        Execute = 0x2B,
        PrintScreen = 0x2C,
        Insert = 0x2D,
        Delete = 0x2E,
        Help = 0x2F,
        N0 = 0x30, N1, N2, N3, N4, N5, N6, N7, N8, N9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 0x5B,
        RightWindows = 0x5C,
        Application = 0x5D,
        Sleep = 0x5F,
        Numpad0 = 0x60, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        Multiply = 0x6A,
        Add = 0x6B,
        Separator = 0x6C,
        Subtract = 0x6D,
        Decimal = 0x6E,
        Divide = 0x6F,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 0x90,
        ScrollLock = 0x91,
        LeftShift = 0xA0,
        RightShift = 0xA1,
        LeftControl = 0xA2,
        RightControl = 0xA3,
        LeftMenu = 0xA4,
        RightMenu = 0xA5,
        BrowserBack = 0xA6,
        BrowserForward = 0xA7,
        BrowserRefresh = 0xA8,
        BrowserStop = 0xA9,
        BrowserSearch = 0xAA,
        BrowserFavorites = 0xAB,
        BrowserHome = 0xAC,
        VolumeMute = 0xAD,
        VolumeDown = 0xAE,
        VolumeUp = 0xAF,
        MediaNextTrack = 0xB0,
        MediaPreviousTrack = 0xB1,
        MediaStop = 0xB2,
        MediaPlayPause = 0xB3,
        LaunchMail = 0xB4,
        LaunchMediaSelect = 0xB5,
        LaunchApplication1 = 0xB6,
        LaunchApplication2 = 0xB7,
        OEM1 = 0xBA,
        OEMPlus = 0xBB,
        OEMComma = 0xBC,
        OEMMinus = 0xBD,
        OEMPeriod = 0xBE,
        OEM2 = 0xBF,
        OEM3 = 0xC0,
        OEM4 = 0xDB,
        OEM5 = 0xDC,
        OEM6 = 0xDD,
        OEM7 = 0xDE,
        OEM8 = 0xDF,
        OEM102 = 0xE2,
        ProcessKey = 0xE5,
        Packet = 0xE7,
        Attn = 0xF6,
        CrSel = 0xF7,
        ExSel = 0xF8,
        EraseEndOfFile = 0xF9,
        Play = 0xFA,
        Zoom = 0xFB,
        NoName = 0xFC,
        PA1 = 0xFD,
        OEMClear = 0xFE
    }

    public static class VirtualKeyExtensions
    {
        public static bool IsMouseButton(this VirtualKey key)
        {
            return key == VirtualKey.LeftButton || key == VirtualKey.RightButton || key == VirtualKey.MiddleButton
                   || key == VirtualKey.ExtraButton1 || key == VirtualKey.ExtraButton2;
        }

        /// <summary>
        /// The text the key types with no modifier held (on Windows through the active keyboard
        /// layout). For a key that types nothing, its name when <paramref name="fallbackToKeyName"/>
        /// is set, otherwise an empty string.
        /// </summary>
        public static string ToUnicode(this VirtualKey key, bool fallbackToKeyName)
        {
            string text = null;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var scanCode = NativeMethods.MapVirtualKey((uint)key, 0);
                var buffer = new StringBuilder(8);
                var count = NativeMethods.ToUnicode((uint)key, scanCode, new byte[256], buffer, buffer.Capacity, 0);
                if (count > 0)
                {
                    text = buffer.ToString(0, count);
                }
            }
            else if ((key >= VirtualKey.A && key <= VirtualKey.Z) || (key >= VirtualKey.N0 && key <= VirtualKey.N9))
            {
                // Letter and digit codes equal their characters in every layout's base level.
                text = ((char)key).ToString().ToLowerInvariant();
            }

            if (string.IsNullOrWhiteSpace(text) || char.IsControl(text[0]))
            {
                return fallbackToKeyName ? key.ToString() : string.Empty;
            }
            return text;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern uint MapVirtualKey(uint uCode, uint uMapType);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState,
                [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, int bufferSize, uint flags);
        }
    }
}
