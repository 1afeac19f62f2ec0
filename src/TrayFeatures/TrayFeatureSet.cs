/*
 * Combinable bit flags: Presence | Gaze is 3, and None is 0.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
    [Flags]
    public enum TrayFeatureSet
    {
        None = 0,
        Presence = 1 << 0,
        Gaze = 1 << 1,
        Peripheral = 1 << 2,
        Beta = 1 << 3,
    }
}
