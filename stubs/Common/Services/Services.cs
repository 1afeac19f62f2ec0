// Stand-ins for two outside services:
// - Tobii.EyeX.Branding.Framework: IBrandingManager (branding code name and configuration). Plain:
//   BrandingManager reads the code name from the registry (HKLM\SOFTWARE\Tobii\Branding, value
//   CodeName; empty when not set) and has no configuration.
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
        public string BrandingCodeName =>
            new Tobii.EyeX.Interaction.Core.Utils.RegistryHelper(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Tobii\Branding").ReadKey("CodeName") ?? string.Empty;

        public IBrandingConfiguration BrandingConfiguration { get; }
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
