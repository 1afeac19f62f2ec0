/*
 * Contract for the interactive update check; the simulation members let test code read the window
 * state and press accept.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Tray.Updates.ViewModel;

namespace Tobii.EyeX.Interaction.Tray.Updates.Flow
{
    public interface ISoftwareUpdateFlow
    {
        Task<bool> RunCheckForUpdates();
        event EventHandler UpdatesChecked;

        #region SimulationMethods

        bool IsRunning { get; }
        UpdatePage CurrentPage { get; }
        void SimulateAccept();

        #endregion
    }
}
