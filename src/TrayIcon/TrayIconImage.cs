/*
 * Images the tray icon can show; Greeting is the zero default.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public enum TrayIconImage
    {
        Greeting,
        Attentive,
        TobiiApp,
        NoGaze,
    }
}
