// Stands in for Tobii.UpdateService.Interface.UpdateServer: the client side of the updater service that
// runs on the machine (its data types, callback, client and client factory). The client asks the updater
// service stand-in (UpdaterService.cs) and hands its answer to the callback on a pool thread.
using System.Threading.Tasks;

namespace Tobii.UpdateService.Interface.UpdateServer
{
    public enum UpdateErrorCode
    {
        Success,
        Failure
    }

    public class Update
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
    }

    public class UpdateStatus
    {
        public UpdateErrorCode ErrorCode { get; set; }
        public string Message { get; set; }
        public Update[] Updates { get; set; }
    }

    public interface IUpdateServerCallback
    {
        void OnUpdateCompleted(UpdateStatus status);
        void OnGetAvailableUpdatesCompleted(UpdateStatus status);
    }

    public class UpdateServerClient
    {
        private volatile IUpdateServerCallback _callback;

        internal UpdateServerClient(IUpdateServerCallback callback)
        {
            _callback = callback;
        }

        /// <summary>Asks the service; the answer goes to the callback unless the client was closed first.</summary>
        public void BeginGetAvailableUpdates()
        {
            Task.Run(() =>
            {
                var status = UpdaterService.GetAvailableUpdates();
                _callback?.OnGetAvailableUpdatesCompleted(status);
            });
        }

        public void Close()
        {
            _callback = null;
        }
    }

    public static class UpdateServerClientFactory
    {
        public static UpdateServerClient CreateClient(IUpdateServerCallback callback)
        {
            return new UpdateServerClient(callback);
        }
    }
}
