using System;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
    /// <summary>
    /// Performs updates check continuously.
    /// </summary>
    public interface IContinuousUpdateCheck
    {
        /// <summary>
        /// Notifies us that an update has been found.
        /// </summary>
        event EventHandler<UpdateStatus> UpdateFound;
        
        /// <summary>
        /// Stops checking for updates.
        /// </summary>
        void Stop();
        
        /// <summary>
        /// Starts checking for updates.
        /// </summary>
        void Start();
    }
}
