namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Tobii.EyeX.Interaction.Tray.Updates.Flow;
    using Tobii.EyeX.Interaction.Tray.Updates.Poc;
    using Tobii.UpdateService.Interface.UpdateServer;

    /// <summary>
    /// The tray state handler and the update simulation: the members work on the simulated update
    /// manager, and a check runs the same update flow as a check requested by another process.
    /// </summary>
    public partial class SimulatedTrayStateViewModel
    {
        private readonly SimulatedUpdateManager _updateManager;
        private readonly ISoftwareUpdateFlow _softwareUpdateFlow;

        public ObservableCollection<UpdateErrorCode> GetUpdatesErrorCodes { get; } =
            new ObservableCollection<UpdateErrorCode>(Enum.GetValues(typeof(UpdateErrorCode)).Cast<UpdateErrorCode>());

        public ObservableCollection<UpdateErrorCode> UpdateErrorCodes { get; } =
            new ObservableCollection<UpdateErrorCode>(Enum.GetValues(typeof(UpdateErrorCode)).Cast<UpdateErrorCode>());

        public bool UpdateManagerFaulted
        {
            get { return _updateManager.IsFaulted; }
            set
            {
                _updateManager.IsFaulted = value;
                NotifyOfPropertyChange("UpdateManagerFaulted");
            }
        }

        /// <summary>
        /// The error code the next available-updates check reports.
        /// </summary>
        public UpdateErrorCode GetUpdatesErrorCode
        {
            get { return _updateManager.GetUpdatesErrorCode; }
            set
            {
                _updateManager.GetUpdatesErrorCode = value;
                NotifyOfPropertyChange("GetUpdatesErrorCode");
            }
        }

        /// <summary>
        /// The error code the next install reports.
        /// </summary>
        public UpdateErrorCode UpdateErrorCode
        {
            get { return _updateManager.UpdateErrorCode; }
            set
            {
                _updateManager.UpdateErrorCode = value;
                NotifyOfPropertyChange("UpdateErrorCode");
            }
        }

        /// <summary>
        /// Each call raises the versions of the simulated updates, so the next check finds them.
        /// </summary>
        public void SimulateNewUpdatesAvailable()
        {
            _updateManager.SimulateNewUpdate();
        }

        /// <summary>
        /// Not awaited: the flow's task ends only when the update dialog is closed.
        /// </summary>
        public void CheckForUpdate()
        {
            _softwareUpdateFlow.RunCheckForUpdates();
        }

        private void TrayStateChanged(object sender, TrayState trayState)
        {
            NotifyOfPropertyChange("TrayState");
        }
    }
}
