/*
 * Signals across processes that stored toast activation arguments are ready to be read, using a
 * named event keyed by a fixed GUID. The signal carries no data: the waiting task just completes
 * with true, or with false if the handle cannot be created, and the reader must fetch the stored
 * arguments itself. Each wait resets the event and then disposes its handle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Tobii.EyeX.Interaction.Core.InterProcessUtils;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class PassToastArgumentsEventHandler
    {
        private static readonly Guid PassToastArgumentsGuid = new Guid("120B5195-A2EA-51A4-9CD8-BE32676766AA");

        public static Task<bool> StartWaitingForPassToastArgumentsEvent()
        {
            return Task.Run(() => 
            {
                if(!InterProcessWaitEvent.TryCreateEventWaitHandle(PassToastArgumentsGuid, out EventWaitHandle eventWaitHandle))
                {
                    return false;
                }
                try
                {
                    var result = eventWaitHandle.WaitOne();
                    eventWaitHandle.Reset();
                    return result;
                }
                finally
                {
                    eventWaitHandle.Dispose();
                }
            });
        }

        public static void NotifyToReadStoredToastActivation()
        {
            InterProcessWaitEvent.SignalEvent(PassToastArgumentsGuid);
        }
    }
}
