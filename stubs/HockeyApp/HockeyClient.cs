// Stand-in for the HockeyApp SDK (Microsoft.HockeyApp): crash reporting, feedback and update checks
// against the HockeyApp service, which this build does not reach. Configure does nothing;
// feedback messages and crash reports are accepted and dropped, and no update is ever found.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public interface IFeedbackThread
    {
        Task PostFeedbackMessageAsync(string message, string email, string subject, string name, IEnumerable<object> attachments);
    }

    public class HockeyClient
    {
        private static readonly HockeyClient _current = new HockeyClient();

        public static HockeyClient Current
        {
            get { return _current; }
        }

        public void Configure(string appIdentifier)
        {
        }

        public void UpdateContactInfo(string userName, string email)
        {
        }

        public IFeedbackThread CreateFeedbackThread()
        {
            return new FeedbackThread();
        }

        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// No update service is reachable, so no update is found and the callbacks are not called.
        /// </summary>
        public Task CheckForUpdatesAsync(bool autoShowUi, Func<bool> shutdownActions, Action<object> updateAvailableAction)
        {
            return Task.CompletedTask;
        }

        private class FeedbackThread : IFeedbackThread
        {
            public Task PostFeedbackMessageAsync(string message, string email, string subject, string name, IEnumerable<object> attachments)
            {
                return Task.CompletedTask;
            }
        }
    }
}
