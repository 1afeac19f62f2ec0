/*
 * Stands in for the firmware update signaller and runs no real update. Any change from the
 * ready-to-start provider raises Downloading and sets the simulated tray state to
 * FirmwareUpdateInProgress. After five seconds it raises whatever Result holds and sets the tray
 * state to NoCalibrationProfile. Result defaults to Corrupt and can be set to choose the outcome.
 * FirmwareUpdateInformation stays the empty instance created in the constructor.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedFirmwareUpdateStateSignaller : Foundation.IFirmwareUpdateStateSignaller
    {
        private readonly IStartFirmwareUpdateStateProvider _readyToStartFirmwareUpdateStateProvider;
        private readonly SimulatedTrayStateProvider _simulatedTrayStateProvider;

        public SimulatedFirmwareUpdateStateSignaller(IStartFirmwareUpdateStateProvider readyToStartFirmwareUpdateStateProvider, ITrayStateProvider trayStateProvider)
        {
            _readyToStartFirmwareUpdateStateProvider = readyToStartFirmwareUpdateStateProvider;
            _readyToStartFirmwareUpdateStateProvider.Changed += ReadyToStartFirmwareUpdateStateProviderOnChanged;
            Result = new FirmwareUpdateInformation { State = FirmwareUpdateInformation.UpdateState.Corrupt };
            // The handler writes TrayState through this field, so the tray provider passed in must
            // be a SimulatedTrayStateProvider.
            _simulatedTrayStateProvider = trayStateProvider as SimulatedTrayStateProvider;
            FirmwareUpdateInformation = new FirmwareUpdateInformation();
        }

        /// <summary>
        /// Unlike the engine signaller, this ignores both IsValid and the value, so every change
        /// starts a simulated run.
        /// </summary>
        private void ReadyToStartFirmwareUpdateStateProviderOnChanged(object sender, EngineStateValue<bool> engineStateValue)
        {
            Changed?.Invoke(this, new FirmwareUpdateInformation { State = FirmwareUpdateInformation.UpdateState.Downloading });
            _simulatedTrayStateProvider.TrayState = TrayState.FirmwareUpdateInProgress;
            Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(t =>
            {
                // Result is read when the delay ends, so a value set during the five seconds is
                // the one that gets reported.
                Changed?.Invoke(this, Result);
                _simulatedTrayStateProvider.TrayState = TrayState.NoCalibrationProfile;
            });
        }

        public event EventHandler<FirmwareUpdateInformation> Changed;

        public FirmwareUpdateInformation FirmwareUpdateInformation { get; }

        public FirmwareUpdateInformation Result { get; set; }
    }
}
