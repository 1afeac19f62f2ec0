/*
 * Wraps one request to the update server as an awaitable call. CheckAsync creates a server client
 * with a callback handler, starts the request and awaits a TaskCompletionSource that the handler
 * completes. The result is the status when the request succeeded with at least one update, and
 * null otherwise. The client is closed and cleared afterwards, so IsRunning reports whether a
 * request is in flight.
 */
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.UpdateService.Interface;
using Tobii.UpdateService.Interface.UpdateServer;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
	public class UpdateCheckClient : IUpdateCheckClient
	{
		private UpdateServerClient _updateClient;

		public bool IsRunning
		{
			get { return _updateClient != null; }
		}

		public void Abort()
		{
			if (_updateClient != null)
			{
				_updateClient.Close();
				_updateClient = null;
			}
		}

		public async Task<UpdateStatus> CheckAsync()
		{
			var taskCompletionSource = new TaskCompletionSource<UpdateStatus>();
			var handler = new UpdateHandler(taskCompletionSource);
			this.LogInfo("Start - Starting software update check...");

			_updateClient = UpdateServerClientFactory.CreateClient(handler);
			_updateClient.BeginGetAvailableUpdates();
			var updateStatus = await taskCompletionSource.Task;

			_updateClient.Close();
			_updateClient = null;

			return updateStatus;
		}

		#region Nested type: UpdateHandler
		internal class UpdateHandler : IUpdateServerCallback
		{
			private readonly TaskCompletionSource<UpdateStatus> _completion;

			public UpdateHandler(TaskCompletionSource<UpdateStatus> completion)
			{
				_completion = completion;
			}

			public void OnUpdateCompleted(UpdateStatus status)
			{
			}

			public void OnGetAvailableUpdatesCompleted(UpdateStatus status)
			{
				// Failures and empty update lists both yield null, so callers only see statuses
				// that carry updates.
				if (status.ErrorCode != UpdateErrorCode.Success)
				{
					this.LogInfo("OnGetAvailableUpdatesCompleted - Get update failed: " + status.Message);
					_completion.SetResult(null);
					return;
				}

				if (!status.Updates.Any())
				{
					this.LogInfo("OnGetAvailableUpdatesCompleted - No updates available");
					_completion.SetResult(null);
					return;
				}

				_completion.SetResult(status);
			}
		}
		#endregion
	}
}
