/*
 * Starts a firmware update whenever the tray state is NeedFirmwareUpgrade, but only once
 * out-of-box mode is inactive. If OOB mode is active when Run is called, it waits for the OOB
 * change event to report false, starts watching tray state, and then stops listening to OOB
 * changes. Watching tray state means subscribing to changes and also checking the current state
 * right away, so a state reached before the subscription is still acted on. Each update request
 * sets the start-firmware-update provider with true. Halt detaches both handlers.
 */
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Oob;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class FirmwareUpdateManager : IFirmwareUpdateManager, ITrayModule
    {
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly IStartFirmwareUpdateStateProvider _startFirmwareUpdateStateProvider;
        private readonly IOobManager _oobManager;

        public FirmwareUpdateManager(ITrayStateProvider trayStateProvider, IStartFirmwareUpdateStateProvider startFirmwareUpdateStateProvider, IOobManager oobManager)
        {
            _trayStateProvider = trayStateProvider;
            _startFirmwareUpdateStateProvider = startFirmwareUpdateStateProvider;
            _oobManager = oobManager;
        }

        public void Run()
        {
            // Outside OOB mode, watching starts immediately and no OOB handler is attached.
            if (!_oobManager.IsOobModeActive)
            {
                StartListenToTrayStateChange();
                return;
            }

            _oobManager.IsOobModeActiveChanged += OobManagerOnIsOobModeActiveChanged;
        }

        private void OobManagerOnIsOobModeActiveChanged(object sender, bool isOobModeActive)
        {
            if (!isOobModeActive)
            {
                StartListenToTrayStateChange();
                // Detached after the first false so that later OOB changes do not subscribe the
                // tray handler a second time.
                _oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
            }
        }

        private void StartListenToTrayStateChange()
        {
            _trayStateProvider.TrayStateChanged += TrayStateProviderOnTrayStateChanged;

            // The current state is checked after subscribing so that a NeedFirmwareUpgrade already
            // present at this point is not missed.
            if (_trayStateProvider.TrayState == TrayState.NeedFirmwareUpgrade)
            {
                UpdateFirmaware();
            }
        }

        public void Halt()
        {
            // Detaching handlers that were never attached does nothing, so Halt is valid in any
            // state.
            _trayStateProvider.TrayStateChanged -= TrayStateProviderOnTrayStateChanged;
            _oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
        }

        private void TrayStateProviderOnTrayStateChanged(object sender, TrayState trayState)
        {
            if (trayState == TrayState.NeedFirmwareUpgrade)
            {
                UpdateFirmaware();
            }
        }

        private void UpdateFirmaware()
        {
            // With the simulated provider, the argument is ignored and each call toggles the value
            // instead.
            _startFirmwareUpdateStateProvider.SetValue(true);
        }
    }
}
