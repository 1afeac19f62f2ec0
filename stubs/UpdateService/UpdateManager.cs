// Stands in for Tobii.UpdateService.Interface's IUpdateManager and its implementation: the tray's handle
// on the updater service that runs on the machine (UpdaterService.cs). Init connects to the service and
// the manager is faulted when the service is not there; requests are answered on a pool thread.
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Events;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.UpdateService.Interface
{
    public interface IUpdateManager : IDisposable
    {
        event EventHandler<GenericEventArgs<UpdateErrorCode>> UpdateCompleted;
        event EventHandler<GenericEventArgs<UpdateStatus>> GetAvailableUpdatesCompleted;

        bool IsFaulted { get; }
        bool Init();
        Task BeginGetAvailableUpdatesAsync();
        void Update();
    }

    public class UpdateManager : IUpdateManager
    {
        public event EventHandler<GenericEventArgs<UpdateErrorCode>> UpdateCompleted;
        public event EventHandler<GenericEventArgs<UpdateStatus>> GetAvailableUpdatesCompleted;

        public bool IsFaulted { get; private set; }

        public bool Init()
        {
            IsFaulted = !UpdaterService.IsRunning;
            return !IsFaulted;
        }

        /// <summary>The returned task ends once GetAvailableUpdatesCompleted has been raised.</summary>
        public Task BeginGetAvailableUpdatesAsync()
        {
            return Task.Run(() => GetAvailableUpdatesCompleted?.Invoke(this, new GenericEventArgs<UpdateStatus>(UpdaterService.GetAvailableUpdates())));
        }

        public void Update()
        {
            Task.Run(() => UpdateCompleted?.Invoke(this, new GenericEventArgs<UpdateErrorCode>(UpdaterService.InstallUpdates())));
        }

        public void Dispose()
        {
        }
    }
}
