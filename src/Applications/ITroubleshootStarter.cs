namespace Tobii.EyeX.Interaction.Tray.Applications
{
    /// <summary>
    /// Starts the troubleshooting application.
    /// </summary>
    public interface ITroubleshootStarter : IApplicationStarter
    {
    }
}
