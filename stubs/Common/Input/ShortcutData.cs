// Stand-in for the maker's shortcut parser (Tobii.Common.Input.BackparsingEngine.ShortcutData): reads
// a keyboard shortcut from its text form, as the engine stores it in a state value.
// Text form understood here: tokens joined by '+'. Modifiers: Ctrl (or Control), Shift, Alt.
// The key is either a VirtualKey name (e.g. "F10", "G") or a scan code "SC:<hex>", with "SC:E0:<hex>"
// for an extended key. Example: "Ctrl+Shift+SC:22" or "Alt+F10".
namespace Tobii.Common.Input.BackparsingEngine
{
    using System;
    using System.Globalization;

    public struct ScanCode
    {
        private readonly uint _value;

        public ScanCode(uint value)
        {
            _value = value;
        }

        public uint ToUInt() => _value;

        public override string ToString() => _value.ToString("X2", CultureInfo.InvariantCulture);
    }

    public class ShortcutData
    {
        public ShortcutData(string shortcut)
        {
            ActivationKey = VirtualKey.None;
            if (string.IsNullOrWhiteSpace(shortcut))
            {
                return;
            }

            foreach (var rawToken in shortcut.Split('+'))
            {
                var token = rawToken.Trim();
                if (token.Length == 0)
                {
                    continue;
                }

                if (token.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) || token.Equals("Control", StringComparison.OrdinalIgnoreCase))
                {
                    IsCtrlKeyIncluded = true;
                }
                else if (token.Equals("Shift", StringComparison.OrdinalIgnoreCase))
                {
                    IsShiftKeyIncluded = true;
                }
                else if (token.Equals("Alt", StringComparison.OrdinalIgnoreCase))
                {
                    IsAltKeyIncluded = true;
                }
                else if (token.StartsWith("SC:", StringComparison.OrdinalIgnoreCase))
                {
                    var code = token.Substring(3);
                    if (code.StartsWith("E0:", StringComparison.OrdinalIgnoreCase))
                    {
                        IsExtendedKey = true;
                        code = code.Substring(3);
                    }
                    if (uint.TryParse(code, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                    {
                        ScanCode = new ScanCode(value);
                    }
                }
                else if (Enum.TryParse(token, true, out VirtualKey key))
                {
                    ActivationKey = key;
                }
            }
        }

        public bool IsCtrlKeyIncluded { get; }
        public bool IsShiftKeyIncluded { get; }
        public bool IsAltKeyIncluded { get; }
        public bool IsExtendedKey { get; }
        public ScanCode? ScanCode { get; }
        public VirtualKey ActivationKey { get; }
    }
}
