/*
 * Brings up the engine connection on a thread-pool task and reports whether it connected. It
 * listens to the shared context's connection events and returns true at once if the context is
 * already connected. Otherwise it signals a named wake-up event and waits up to 15 seconds for a
 * Connected change. A missing wake-up event, a timeout or any exception gives false, and the
 * listener is removed on every path.
 */
using System;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.Common.Logging;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public class InteractionEngineStarter : IApplicationStarter
    {
        private readonly IContext _context;
        /// <summary>
        /// 15000 ms, so Start can take about 15 seconds to return false when the wake signal never
        /// leads to a connection.
        /// </summary>
        private const int WaitForApplicationToStartMs = 15000;

        public InteractionEngineStarter(IContext context)
        {
            _context = context;
        }

        public TobiiApplication TobiiApplication => TobiiApplication.Engine;

        public Task<bool> Start(bool waitForExit)
        {
            return Task.Run(() =>
            {
                var autoResteEvent = new AutoResetEvent(false);
                EventHandler<ConnectionStateChangedEventArgs> onConnectionChanged = (sender, args) =>
                {
                    this.LogInfo("Engine connection state changed " + args.State);
                    if (args.State == ConnectionState.Connected)
                    {
                        this.LogInfo("Engine connected");
                        autoResteEvent.Set();
                    }
                };
                
                try
                {
                    // Subscribing before ConnectionState is read means a connect that lands
                    // between the check and the wait still sets the event and is not missed.
                    _context.ConnectionStateChanged += onConnectionChanged;

                    if (_context.ConnectionState == ConnectionState.Connected)
                    {
                        this.LogInfo("Already connected, returning");
                        return true;
                    }

                    // Short-circuit: no wait happens when the wake-up event cannot be opened, and
                    // WaitOne returns false when the timeout passes without a Set.
                    if (!WakeEyeXEngine() || !autoResteEvent.WaitOne(WaitForApplicationToStartMs))
                    {
                        this.LogWarning("Failed to start EyeX Engine, maybe Tobii Service is not running.");
                        return false;
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    this.LogError("Failed to start EyeX Engine", exception);
                    return false;
                }
                finally
                {
                    // Always detach, so repeated Start calls do not pile up handlers on the shared
                    // context, and only then dispose the event the handler sets.
                    _context.ConnectionStateChanged -= onConnectionChanged;
                    autoResteEvent.Dispose();
                }
            });
        }

        private static bool WakeEyeXEngine()
        {
            const string eyeXEngineIsReady = "Global\\WakeupEngine";
            // Returns false when no process has created this named event; Modify is the access
            // right that Set needs.
            if (EventWaitHandle.TryOpenExisting(eyeXEngineIsReady, EventWaitHandleRights.Modify, out var eyeXEngineIsReadyHandle))
            {
                using (eyeXEngineIsReadyHandle)
                {
                    eyeXEngineIsReadyHandle.Set();
                }
                return true;
            }

            return false;
        }
    }
}
