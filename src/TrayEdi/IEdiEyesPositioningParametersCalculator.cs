/*
 * Takes eye position samples and exposes an eye size, nullable left and right eye points, and a
 * distance derived from them.
 */
using System.Windows;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.TrayEdi
{
    public interface IEdiEyesPositioningParametersCalculator
    {
        int EyeSize { get; }

        Point? LeftEyePosition { get; }
        Point? RightEyePosition { get; }

        double Distance { get; }

        void ReceiveGazeData(EyePositionData eyePos);
    }
}
