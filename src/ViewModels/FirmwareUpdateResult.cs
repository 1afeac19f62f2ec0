/*
 * Outcome of a firmware update; Unknown is 0, so it is the default value.
 */
using Tobii.EyeX.Common.FirmwareUpdateContract;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public enum FirmwareUpdateResult
    {
        Unknown,
        Success,
        Error
    }
}
