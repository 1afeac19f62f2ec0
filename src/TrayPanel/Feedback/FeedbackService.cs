/*
 * Posts user feedback to a new HockeyApp feedback thread, passing the grade's name as the third
 * argument, with Polly retrying on failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel.Feedback
{
    public class FeedbackService
    {
        public async Task Send(FeedbackGrade grade, string comments, CancellationToken ct)
        {
            // Any exception causes up to three more attempts with no delay, each on a fresh
            // thread; the last failure is rethrown.
            await Policy.Handle<System.Exception>().RetryAsync(3).ExecuteAsync(async () =>
            {
                await HockeyAppLogging.CreateFeedbackThread(HockeyApp.HockeyClient.Current).PostFeedbackMessageAsync(
                    comments,
                    null,
                    grade.ToString());
            });
        }
    }
}
