/*
 * Contract for a single abortable update query whose task yields the server's update status.
 */
using System.Threading.Tasks;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
    public interface IUpdateCheckClient
    {
        bool IsRunning { get; }
        void Abort();
        Task<UpdateStatus> CheckAsync();
    }
}
