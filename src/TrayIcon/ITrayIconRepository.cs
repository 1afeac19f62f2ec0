/*
 * Returns the icon for an image, with or without a badge, and clears cached icons.
 */
using System.Drawing;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public interface ITrayIconRepository
    {
        Icon GetIconFor(TrayIconImage trayIconImage, bool addBadge);
        void ClearCache();
    }
}
