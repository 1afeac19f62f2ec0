/*
 * Lets one caller ask another to open the tray panel through a named inter-process event keyed by
 * a fixed GUID. Each waiting task completes once, with false if the handle cannot be created, so
 * the caller must start it again to catch the next OpenTray signal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Tobii.EyeX.Interaction.Core.InterProcessUtils;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class OpenTrayEventHandler
    {
        private static readonly Guid OpenTrayPanelGuid = new Guid("DE0B5195-D2EA-41AC-9CD8-BE3067676611");

        public static Task<bool> StartWaitingForOpenTrayEvent()
        {
            return Task.Run(() =>
            {
                if(!InterProcessWaitEvent.TryCreateEventWaitHandle(OpenTrayPanelGuid, out EventWaitHandle eventWaitHandle))
                {
                    return false;
                }
                try
                {
                    var result = eventWaitHandle.WaitOne();
                    // Resetting after the wake-up returns the event to unsignaled, so the next
                    // wait blocks until a new OpenTray call.
                    eventWaitHandle.Reset();
                    return result;
                }
                finally
                {
                    eventWaitHandle.Dispose();
                }
            });
        }

        public static void OpenTray()
        {
            InterProcessWaitEvent.SignalEvent(OpenTrayPanelGuid);
        }
    }
}
