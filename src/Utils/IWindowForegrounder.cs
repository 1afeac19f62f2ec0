/*
 * Brings a given WPF Window to the foreground.
 */
using System.Windows;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IWindowForegrounder
    {
        void ForegroundWindow(Window window);
    }
}
