/*
 * Four states an application can be reported in; Unknown is the zero default.
 */
namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public enum ApplicationState
    {
        Unknown,
        NotRunning,
        Restarting,
        Running
    }
}
