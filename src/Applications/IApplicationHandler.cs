/*
 * Contract for stopping one or all TobiiApplication instances and for trying to start one,
 * optionally waiting for it to exit.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public interface IApplicationHandler
    {
        Task Stop(TobiiApplication tobiiApplication);
        Task[] StopAllApplications();
        Task<bool> TryStart(TobiiApplication tobiiApplication, bool waitForExit = false);
    }
}
