// Stand-in for the interaction platform's feedback helper (Tobii.EyeX.Interaction.Core): hands out a
// feedback thread of the given feedback client.
namespace Tobii.EyeX.Interaction.Core
{
    public static class HockeyAppLogging
    {
        public static HockeyApp.IFeedbackThread CreateFeedbackThread(HockeyApp.IHockeyClient client)
        {
            return client.CreateFeedbackThread();
        }
    }
}
