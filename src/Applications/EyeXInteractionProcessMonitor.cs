/*
 * Tracks whether a process named Tobii.EyeX.Interaction is running. Each IsRunning read takes a
 * lock and rechecks the held Process. A live one is kept; an exited or failing one is released,
 * and a lookup by name then picks one up again and subscribes to its Exited event. When Exited
 * fires on another thread, the handler takes the same lock, lets go of the process and raises
 * ProcessExited, and it ignores a stale exit. The single Process field is the shared state, and it
 * is read and written only inside the lock, apart from Dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Applications
{
    public sealed class EyeXInteractionProcessMonitor : IEyeXInteractionProcessMonitor
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Null while no process is held. The class owns it: it unsubscribes and closes it when the
        /// process exits or is replaced.
        /// </summary>
        private Process _eyeXInteractionProcess;

        /// <summary>
        /// Not a cached flag: each read logs and may swap the held process, and while none is held
        /// every read costs a lookup by name.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    Refresh();
                    return _eyeXInteractionProcess != null;
                }
            }
        }

        public event EventHandler ProcessExited;

        private void Refresh()
        {
            this.LogInfo("Refreshing EyeX Interaction process");
            if (_eyeXInteractionProcess != null)
            {
                try
                {
                    _eyeXInteractionProcess.Refresh();

                    // A live process is kept as it is, and the name lookup below is skipped.
                    if (!_eyeXInteractionProcess.HasExited)
                    {
                        return;
                    }

                    // Unsubscribing before Close keeps the handler off the released object, and
                    // clearing the field leaves the lookup below to fill it.
                    _eyeXInteractionProcess.Exited -= EyeXInteractionProcessOnExited;
                    _eyeXInteractionProcess.Close();
                    _eyeXInteractionProcess = null;
                }
                catch (Win32Exception win32Exception)
                {
                    // On access denial the old process is released, and the lookup below replaces
                    // it.
                    this.LogInfo("Exception when accessing EyeX Interaction process: " + win32Exception);
                    _eyeXInteractionProcess.Exited -= EyeXInteractionProcessOnExited;
                    _eyeXInteractionProcess.Close();
                }
                catch (InvalidOperationException invalidOperationException)
                {
                    this.LogInfo("There is no process associated with _eyeXInteractionProcess object" + invalidOperationException);
                    _eyeXInteractionProcess = null;
                }
            }

            // Takes the first match, or null when none runs; this also overwrites a process that
            // the catch blocks above left in the field.
            _eyeXInteractionProcess = Process.GetProcessesByName("Tobii.EyeX.Interaction").FirstOrDefault();
            if (_eyeXInteractionProcess != null)
            {
                try
                {
                    // Exited only fires with EnableRaisingEvents set. If this throws, the process
                    // stays held without exit notification, and only later IsRunning reads recheck
                    // it.
                    _eyeXInteractionProcess.EnableRaisingEvents = true;
                    _eyeXInteractionProcess.Exited += EyeXInteractionProcessOnExited;
                }
                catch (Exception exception)
                {
                    this.LogInfo("Failed to access EyeX Interaction process " + exception);
                }
            }
        }

        public void Dispose()
        {
            if (_eyeXInteractionProcess != null)
            {
                _eyeXInteractionProcess.Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Unless the field already holds a newer process, it is
        /// nulled in finally, so the next IsRunning call searches again.
        /// </summary>
        private void EyeXInteractionProcessOnExited(object sender, EventArgs eventArgs)
        {
            this.LogInfo("EyeX Interaction process exited");

            // Shares the lock with IsRunning, so the field cannot change while a Refresh is
            // running.
            lock (_lock)
            {
                // A late exit of a process that Refresh has already replaced leaves the new one
                // alone.
                if (_eyeXInteractionProcess != null && _eyeXInteractionProcess != sender)
                {
                    return;
                }

                try
                {
                    if (_eyeXInteractionProcess != null)
                    {
                        _eyeXInteractionProcess.Exited -= EyeXInteractionProcessOnExited;
                        _eyeXInteractionProcess.Close();
                    }
                }
                catch (Win32Exception win32Exception)
                {
                    this.LogInfo("Exception when accessing EyeX Interaction process: " + win32Exception);
                }
                finally
                {
                    _eyeXInteractionProcess = null;
                }
            }

            // Raised after the lock is released and with null as its EventArgs, so handlers must
            // not read the args.
            ProcessExited?.Invoke(this, null);
        }
    }
}
