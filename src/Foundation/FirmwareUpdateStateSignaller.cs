/*
 * Turns the engine's firmware-update state into FirmwareUpdateInformation events for the tray.
 * Each change from the state observer is stored in the FirmwareUpdateInformation property, which
 * raises Changed, and it also sets a shared flag. A valid value from the ready-to-start provider
 * raises a Downloading event, clears that flag and starts a 9-second timer. When the timer ends,
 * an Error event is raised unless the observer has reported a change since the flag was cleared.
 * The Downloading and Error events bypass the property, so FirmwareUpdateInformation keeps the
 * last value the observer reported.
 */
using System;
using System.Threading.Tasks;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Foundation
{
    public class FirmwareUpdateStateSignaller : IFirmwareUpdateStateSignaller
    {
        /// <summary>
        /// Time the engine has, after Downloading is raised, to report any firmware state before
        /// Error is raised.
        /// </summary>
        private const int FirmwareUpdateTimeoutMs = 9000;
        private readonly IFirmwareUpdateStateObserver _stateObserver;
        private readonly IStartFirmwareUpdateStateProvider _readyToStartFirmwareUpdateStateProvider;
        /// <summary>
        /// Volatile because the observer callback writes it and a thread-pool continuation reads
        /// it.
        /// </summary>
        private volatile bool _stateChanged;
        private FirmwareUpdateInformation _firmwareUpdateInformation;

        public FirmwareUpdateStateSignaller(IFirmwareUpdateStateObserver stateObserver, IStartFirmwareUpdateStateProvider readyToStartFirmwareUpdateStateProvider)
        {
            _stateObserver = stateObserver;
            _readyToStartFirmwareUpdateStateProvider = readyToStartFirmwareUpdateStateProvider;

            // Observer changes go through the property setter, so the stored value and the Changed
            // event are updated together; an invalid value becomes the default state.
            _stateObserver.Changed += (sender, value) =>
            {
                FirmwareUpdateInformation = new FirmwareUpdateInformation { State = value.GetValueOrDefault() };
                _stateChanged = true;
            };

            // Writes the field directly, so no Changed event is raised while the object is being
            // constructed.
            _firmwareUpdateInformation = new FirmwareUpdateInformation { State = _stateObserver.GetValueOrDefault() };
            _readyToStartFirmwareUpdateStateProvider.Changed += ReadyToStartFirmwareUpdateStateProviderOnChanged;
        }

        public FirmwareUpdateInformation FirmwareUpdateInformation
        {
            get { return _firmwareUpdateInformation; }
            private set
            {
                _firmwareUpdateInformation = value;
                Changed?.Invoke(this, _firmwareUpdateInformation);
            }
        }

        public event EventHandler<FirmwareUpdateInformation> Changed;

        private void ReadyToStartFirmwareUpdateStateProviderOnChanged(object sender, EngineStateValue<bool> engineStateValue)
        {
            // Both true and false start the sequence; only invalid values are ignored.
            if (engineStateValue.IsValid)
            {
                this.LogInfo("Ready to start firmware update state change " + engineStateValue.Value);
                // Cleared before raising Downloading, so any engine state from then on stops the
                // Error event.
                _stateChanged = false;
                Changed?.Invoke(this, new FirmwareUpdateInformation() {State = FirmwareUpdateInformation.UpdateState.Downloading});

                // Each valid change starts its own timer, and every timer reads the same flag.
                Task.Delay(FirmwareUpdateTimeoutMs).ContinueWith(t =>
                {
                    if (!_stateChanged)
                    {
                        Changed?.Invoke(this, new FirmwareUpdateInformation() { State = FirmwareUpdateInformation.UpdateState.Error });
                    }
                });
            }
        }
    }
}
