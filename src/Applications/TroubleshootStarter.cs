using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    /// <summary>
    /// Starts the troubleshooting application through the shell, so that it can ask for the rights
    /// it needs when it starts.
    /// </summary>
    public class TroubleshootStarter : ITroubleshootStarter
    {
        public TobiiApplication TobiiApplication => TobiiApplication.Troubleshoot;

        public Task<bool> Start(bool waitForExit)
        {
            return TobiiApplicationUtils.TryStartTobiiApplication(TobiiApplication, string.Empty, waitForExit, true);
        }
    }
}
