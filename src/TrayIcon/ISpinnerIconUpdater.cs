/*
 * Starts and stops updates of the spinner icon and tells whether an icon is the spinner.
 */
using System.Drawing;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public interface ISpinnerIconUpdater
    {
        void StartUpdating();
        void StopUpdating();
        bool IconIsSpinner(Icon icon);
    }
}
