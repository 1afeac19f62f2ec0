/*
 * Reports which of four corners the tray is in, as a TrayPosition value.
 */
namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface ITrayPositionManager
    {
        TrayPosition GeTrayPosition();
    }

    public enum TrayPosition
    {
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft
    }
}
