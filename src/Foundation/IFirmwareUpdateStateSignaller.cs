/*
 * Contract exposing the current firmware update information and an event that carries each new
 * value.
 */
using System;
using Tobii.EyeX.Common.FirmwareUpdateContract;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public interface IFirmwareUpdateStateSignaller
    {
        FirmwareUpdateInformation FirmwareUpdateInformation { get; }
        event EventHandler<FirmwareUpdateInformation> Changed;
    }
}
