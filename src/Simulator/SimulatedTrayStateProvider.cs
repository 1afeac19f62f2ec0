/*
 * Simulated tray state holder. TrayState starts at Initializing and, only when it changes, raises
 * TrayStateChanged with the new state through the Raise extension.
 */
using System;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedTrayStateProvider : ITrayStateProvider
    {
        public event EventHandler<TrayState> TrayStateChanged;

        private TrayState _trayState = TrayState.Initializing;
        public TrayState TrayState
        {
            get { return _trayState; }
            set
            {
                if (_trayState == value)
                    return;

                _trayState = value;

                TrayStateChanged.Raise(this, _trayState);
            }
        }

        /// <summary>
        /// Run and Halt do nothing, so the state moves only through the setter.
        /// </summary>
        public void Run()
        {
        }

        public void Halt()
        {
        }
    }
}
