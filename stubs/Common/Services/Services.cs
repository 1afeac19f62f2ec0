// Stand-ins for two outside services:
// - Tobii.EyeX.Branding.Framework: IBrandingManager (branding code name and configuration). Plain:
//   BrandingManager keeps what is set (code name empty, no configuration, until set).
// - HockeyApp (the feedback client): HockeyClient.Current and its feedback threads. Plain: a posted
//   message is logged and kept in HockeyClient.PostedFeedback; nothing is sent anywhere.
namespace Tobii.EyeX.Branding.Framework
{
    using System;

    public enum BrandableFeature
    {
        Beta
    }

    public interface IBrandingConfiguration
    {
        BrandableFeature[] GetAvailableFeatures();
    }

    public class BrandingConfiguration : IBrandingConfiguration
    {
        public BrandingConfiguration(params BrandableFeature[] availableFeatures)
        {
            AvailableFeatures = availableFeatures ?? new BrandableFeature[0];
        }

        public BrandableFeature[] AvailableFeatures { get; }

        public BrandableFeature[] GetAvailableFeatures() => AvailableFeatures;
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
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Tobii.Common.Logging;

    public interface IFeedbackMessage
    {
        string Message { get; }
        string Email { get; }
        string Subject { get; }
    }

    public interface IFeedbackThread
    {
        Task<IFeedbackMessage> PostFeedbackMessageAsync(string message, string email = null, string subject = null);
    }

    public interface IHockeyClient
    {
        IFeedbackThread CreateFeedbackThread();
    }

    public class HockeyClient : IHockeyClient
    {
        private readonly List<IFeedbackMessage> _posted = new List<IFeedbackMessage>();

        public static IHockeyClient Current { get; } = new HockeyClient();

        /// <summary>Every message posted through this client, oldest first.</summary>
        public IReadOnlyList<IFeedbackMessage> PostedFeedback
        {
            get
            {
                lock (_posted)
                {
                    return _posted.ToArray();
                }
            }
        }

        public IFeedbackThread CreateFeedbackThread() => new FeedbackThread(this);

        private void Keep(IFeedbackMessage message)
        {
            lock (_posted)
            {
                _posted.Add(message);
            }
            this.LogInfo("Feedback kept (not sent): subject '" + message.Subject + "', message '" + message.Message + "'");
        }

        private class FeedbackThread : IFeedbackThread
        {
            private readonly HockeyClient _client;

            public FeedbackThread(HockeyClient client)
            {
                _client = client;
            }

            public Task<IFeedbackMessage> PostFeedbackMessageAsync(string message, string email = null, string subject = null)
            {
                IFeedbackMessage posted = new FeedbackMessage(message, email, subject);
                _client.Keep(posted);
                return Task.FromResult(posted);
            }
        }

        private class FeedbackMessage : IFeedbackMessage
        {
            public FeedbackMessage(string message, string email, string subject)
            {
                Message = message;
                Email = email;
                Subject = subject;
            }

            public string Message { get; }
            public string Email { get; }
            public string Subject { get; }
        }
    }
}
