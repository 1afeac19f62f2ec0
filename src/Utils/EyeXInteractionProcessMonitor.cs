/*
 * Keeps a handle to the first process found by name and reports whether it is alive, checking
 * again on every IsRunning read. A shared lock orders those checks against the process's Exited
 * callback. That callback clears the handle and raises ProcessExited so listeners learn the
 * process has stopped.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class EyeXInteractionProcessMonitor : IEyeXInteractionProcessMonitor
    {
        private Process _eyeXInteractionProcess;
        private readonly object _lock = new object();
        public event EventHandler ProcessExited;

        public bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    // Every read refreshes, and a read with no handle held does a process lookup.
                    Refresh();
                    return _eyeXInteractionProcess != null;
                }
            }
        }

        private void Refresh()
        {
            this.LogInfo("Refreshing EyeX Interaction process");
            if (_eyeXInteractionProcess != null)
            {
                try
                {
                    _eyeXInteractionProcess.Refresh();
                    // A live handle is kept, and the method returns without a new lookup.
                    if (!_eyeXInteractionProcess.HasExited)
                    {
                        return;
                    }
                    // Detaching before Close stops the exit callback from acting on a handle that
                    // has been dropped.
                    _eyeXInteractionProcess.Exited -= EyeXInteractionProcessOnExited;
                    _eyeXInteractionProcess.Close();
                    _eyeXInteractionProcess = null;
                }
                catch (Win32Exception e)
                {
                    // If the old handle cannot be read, it is released before the lookup below
                    // replaces it.
                    this.LogInfo("Exception when accessing EyeX Interaction process: " + e);
                    _eyeXInteractionProcess.Exited -= EyeXInteractionProcessOnExited;
                    _eyeXInteractionProcess.Close();
                }
            }

            // Takes the first match if several exist; null means nothing with this name is
            // running.
            _eyeXInteractionProcess = Process.GetProcessesByName("Tobii.EyeX.Interaction").FirstOrDefault();
            if (_eyeXInteractionProcess != null)
            {
                try
                {
                    // If enabling events fails, the failure is only logged and the handle is kept,
                    // so IsRunning can still report true.
                    _eyeXInteractionProcess.EnableRaisingEvents = true;
                    _eyeXInteractionProcess.Exited += EyeXInteractionProcessOnExited;
                }
                catch (Exception e)
                {
                    this.LogInfo("Failed to access EyeX Interaction process " + e);
                }
            }
        }

        private void EyeXInteractionProcessOnExited(object sender, EventArgs eventArgs)
        {
            this.LogInfo("EyeX Interaction process exited");
            lock (_lock)
            {
                // A late exit of a process that Refresh has already replaced leaves the new one alone.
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
                catch (Win32Exception e)
                {
                    this.LogInfo("Exception when accessing EyeX Interaction process: " + e);
                }
                finally
                {
                    _eyeXInteractionProcess = null;
                }
            }
            // Raised after the lock is released, with null arguments, so handlers run without the
            // monitor's lock held. It fires even when the handle had already been cleared.
            ProcessExited?.Invoke(this, null);
        }
    }
}
