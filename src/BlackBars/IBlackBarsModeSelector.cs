/*
 * Single-method contract for showing a black bars mode selector.
 */
namespace Tobii.EyeX.Interaction.Tray.BlackBars
{
    public interface IBlackBarsModeSelector
    {
        void Show();
    }
}
