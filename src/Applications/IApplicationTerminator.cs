/*
 * Internal contract for stopping one TobiiApplication as an awaitable task.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    interface IApplicationTerminator
    {
        Task Stop(TobiiApplication tobiiApplication);
    }
}
