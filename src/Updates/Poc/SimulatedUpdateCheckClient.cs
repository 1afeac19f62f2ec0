using System;
using System.Threading.Tasks;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates.Poc
{
    public class SimulatedUpdateCheckClient : IUpdateCheckClient
    {
        public bool IsRunning { get; private set; }
        public void Abort()
        {
        }

        public async Task<UpdateStatus> CheckAsync()
        {
            // IsRunning is true only while the delay is pending.
            IsRunning = true;
            await Task.Delay(2000);
            IsRunning = false;

            // Returns the same hard-coded status on every call, and Abort does not shorten the
            // delay.
            return new UpdateStatus()
            {
                ErrorCode = UpdateErrorCode.Success,
                Message = "hello!",
                Updates = new Update[] 
                { 
                    new Update()
                    {
                        Name = "EyeX Killer",
                        Version = "1.1.0.10",
                        Description = "New design. Can start engine."
                    }
                }
            };
        }
    }
}
