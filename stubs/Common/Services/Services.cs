// Stand-ins for two outside services:
// - Tobii.EyeX.Branding.Framework: IBrandingManager (branding code name and configuration). Plain:
//   BrandingManager keeps what is set (code name empty, no configuration, until set).
// - HockeyApp (the feedback client): HockeyClient.Current and its feedback threads. Plain: a posted
//   message is logged; nothing is sent anywhere.
namespace Tobii.EyeX.Branding.Framework
{
    public enum BrandableFeature
    {
        Beta
    }

    public interface IBrandingConfiguration
    {
        BrandableFeature[] GetAvailableFeatures();
    }

    public interface IBrandingManager
    {
        string BrandingCodeName { get; }
        IBrandingConfiguration BrandingConfiguration { get; }
    }

    public class BrandingManager : IBrandingManager
    {
        public string BrandingCodeName { get; set; } = string.Empty;
        public IBrandingConfiguration BrandingConfiguration { get; set; }
    }
}

namespace HockeyApp
{
    using System.Threading.Tasks;
    using Tobii.Common.Logging;

    public interface IFeedbackThread
    {
        Task PostFeedbackMessageAsync(string message, string email, string subject);
    }

    public interface IHockeyClient
    {
        IFeedbackThread CreateFeedbackThread();
    }

    public class HockeyClient : IHockeyClient
    {
        public static IHockeyClient Current { get; } = new HockeyClient();

        public IFeedbackThread CreateFeedbackThread() => new FeedbackThread();

        private class FeedbackThread : IFeedbackThread
        {
            public Task PostFeedbackMessageAsync(string message, string email, string subject)
            {
                this.LogInfo("Feedback (not sent): subject '" + subject + "', message '" + message + "'");
                return Task.FromResult(true);
            }
        }
    }
}
