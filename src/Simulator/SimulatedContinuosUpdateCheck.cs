/*
 * Test double for the continuous update check: Start and Stop do nothing, and updates are reported
 * only when a caller invokes SimulateUpdateFound.
 */
using System;
using Tobii.EyeX.Interaction.Tray.Updates;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedContinuosUpdateCheck : IContinuousUpdateCheck
    {
        public event EventHandler<UpdateStatus> UpdateFound;

        public void Stop()
        {
        }
        public void Start()
        {
        }

        public void SimulateUpdateFound(UpdateStatus updateStatus)
        {
            // Copies the delegate so an unsubscribe between the check and the call cannot null it.
            var handlers = UpdateFound;
            if (handlers != null)
            {
                handlers(this, updateStatus);
            }
        }
    }
}
