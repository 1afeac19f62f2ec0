/*
 * Contract for the eye-positioning calculator: feed samples to ReceiveGazeData, read the eye size,
 * both optional eye points and the averaged distance, and clear the accumulated state with Reset.
 */
using System.Windows;
using EyePositionData = Tobii.Interaction.EyePositionData;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel.EyePositioning
{
    public interface IEyesPositioningParametersCalculator
    {
        int EyeSize { get; }
        Point? LeftEyePosition { get; }
        Point? RightEyePosition { get; }
        double Distance { get; }
        void ReceiveGazeData(EyePositionData eyePos);
        void Reset();
    }
}
