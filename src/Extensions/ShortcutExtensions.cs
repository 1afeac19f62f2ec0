/*
 * Formats a keyboard shortcut for display as modifier prefixes followed by a key name. The key
 * comes from the scan code when one is set, mapped to a virtual key through the Win32
 * MapVirtualKey call. Otherwise it comes from the stored activation key. VirtualKeyToUnicode then
 * turns the key into text.
 */
using System.Globalization;
using Tobii.Common.Input;
using Tobii.Common.Input.BackparsingEngine;
using Tobii.Common.Interop;
using Tobii.EyeX.Common.Extensions;
using VirtualKeyExtensions = Tobii.Common.Input.VirtualKeyExtensions;

namespace Tobii.EyeX.Interaction.Tray.Extensions
{
    public static class ShortcutExtensions
    {
        public const string NoKey = "No key";

        /// <summary>
        /// Returns NoKey only when neither a scan code nor an activation key is set. Modifiers
        /// always appear in the order CTRL, SHIFT, ALT; Ctrl and Alt with a key yielding "a" give
        /// "CTRL+ALT+A".
        /// </summary>
        public static string ToPresentationString(this ShortcutData shortcutData)
        {
            if (!shortcutData.ScanCode.HasValue && shortcutData.ActivationKey == VirtualKey.None)
            {
                return NoKey;
            }

            var shortcutString = "";
            if (shortcutData.IsCtrlKeyIncluded)
            {
                shortcutString += "CTRL+";
            }
            if (shortcutData.IsShiftKeyIncluded)
            {
                shortcutString += "SHIFT+";
            }
            if (shortcutData.IsAltKeyIncluded)
            {
                shortcutString += "ALT+";
            }
            if (shortcutData.ScanCode.HasValue)
            {
                var scanCode = shortcutData.ScanCode.Value.ToUInt();
                // Extended keys get the 0xE0 prefix in the high byte, the form MAPVK_VSC_TO_VK_EX
                // takes for extended scan codes, so scan code s becomes 0xE000 | s.
                if (shortcutData.IsExtendedKey)
                {
                    scanCode |= 0xE000;
                }
                var virtualKey = (VirtualKey) ((User32Facade) new User32()).MapVirtualKey(scanCode, User32Facade.MapVirtualKeyMapTypes.MAPVK_VSC_TO_VK_EX);
                shortcutString += VirtualKeyToUnicode(virtualKey);
            }
            else
            {
                shortcutString += VirtualKeyToUnicode(shortcutData.ActivationKey);
            }
            return shortcutString;
        }

        private static string VirtualKeyToUnicode(VirtualKey key)
        {
            if (key == VirtualKey.Tab)
            {
                return "Tab";
            }
            if(key == VirtualKey.Back)
            {
                return "Backspace";
            }
            if (key == VirtualKey.Return)
            {
                return "Return";
            }
            if (key == VirtualKey.Space)
            {
                return "Space";
            }

            // Mouse buttons use their enum name; other keys use the text the key produces.
            var unicode = key.IsMouseButton()
                ? key.ToString()
                : key.ToUnicode(true).ToSpacedString();

            // Single characters are upper-cased with the invariant culture; longer names are kept
            // as they are.
            if (unicode.Length == 1)
            {
                unicode = unicode.ToUpper(CultureInfo.InvariantCulture);
            }

            return unicode;
        }
    }
}
