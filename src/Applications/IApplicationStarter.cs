using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    /// <summary>
    /// Starts one application of the suite.
    /// </summary>
    public interface IApplicationStarter
    {
        TobiiApplication TobiiApplication { get; }

        /// <summary>
        /// The result is true when the start succeeded; with waitForExit the task completes only
        /// when the application has exited.
        /// </summary>
        Task<bool> Start(bool waitForExit);
    }
}
