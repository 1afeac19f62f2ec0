/*
 * Publishes EdiEyePosition updates and reports whether gaze is available.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
    public interface IEdiStreamProvider
    {
        event EventHandler<EdiEyePosition> EdiEyePositionUpdated;

        bool IsGazeAvaliable { get; }
    }
}
