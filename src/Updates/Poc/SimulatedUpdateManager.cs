/*
 * In-memory update manager for trying the update flow without a real service. Both operations
 * return immediately and raise their completion event from a continuation about 3 seconds later,
 * reporting the error codes held in the settable properties. Its update list starts null, so a
 * check reports no updates until SimulateNewUpdate fills it, and a completed install clears it
 * again.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Events;
using Tobii.UpdateService.Interface;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates.Poc
{
    public class SimulatedUpdateManager : IUpdateManager
    {
        private int _latestVersion;

        /// <summary>
        /// The defaults give a successful, non-faulted manager; tests change the public properties
        /// to drive the error paths.
        /// </summary>
        public SimulatedUpdateManager()
        {
            _latestVersion = 1;
            UpdateErrorCode = UpdateErrorCode.Success;
            GetUpdatesErrorCode = UpdateErrorCode.Success;
            IsFaulted = false;
        }

        public void Dispose()
        {
            
        }

        public event EventHandler<GenericEventArgs<UpdateErrorCode>> UpdateCompleted;
        public event EventHandler<GenericEventArgs<UpdateStatus>> GetAvailableUpdatesCompleted;
        
        public Update[] Updates { get; set; }
        public UpdateErrorCode GetUpdatesErrorCode { get; set; }
        public UpdateErrorCode UpdateErrorCode { get; set; }

        public void SimulateNewUpdate()
        {
            _latestVersion++;
            CreateUpdates();
        }

        private void CreateUpdates()
        {
            this.Updates = new []
            {
                new Update()
                {
                    Name = "EyeX",
                    Version = "0.8.7." + _latestVersion,
                    Description = "For full release notes check\nhttps://update.vendor.example/eyex-release-notes.txt"
                },
                new Update()
                {
                    Name = "EyeX Controller",
                    Version = "0.9.2." + _latestVersion,
                    Description = "Fixed bugs. Performance improvements"
                },
                new Update()
                {
                    Name = "EyeX Killer",
                    Version = "1.1.0." + _latestVersion,
                    Description = "New design. Can start engine."
                },
                new Update()
                {
                    Name = "EyeX Updater",
                    Version = "2.0.2." + _latestVersion,
                    Description = "Updates even your OS"
                }
            };
            
        }

        public void Update()
        {
            // Fire-and-forget: the delay task is not returned, so callers learn the outcome only
            // through UpdateCompleted.
            Task.Delay(3000).ContinueWith(t =>
            {
                var handlers = UpdateCompleted;
                if (handlers != null)
                {
                    handlers(this, new GenericEventArgs<UpdateErrorCode>(UpdateErrorCode));
                }

                // Cleared after the handlers run, so the next check finds no updates until
                // SimulateNewUpdate is called again.
                Updates = null;
            });
        }

        public bool Init()
        {
            return true;
        }

        public bool IsFaulted { get; set; }

        /// <summary>
        /// The status carries GetUpdatesErrorCode and the current Updates reference, both read when
        /// the delay ends rather than when the call was made.
        /// </summary>
        public Task BeginGetAvailableUpdatesAsync()
        {
            return Task.Delay(3000).ContinueWith(t =>
                {
                    var handlers = GetAvailableUpdatesCompleted;
                    if (handlers != null)
                    {
                        handlers(this, new GenericEventArgs<UpdateStatus>(new UpdateStatus()
                        {
                            ErrorCode = GetUpdatesErrorCode,
                            Updates = Updates
                        }));
                    }
                });
        }
    }
}
