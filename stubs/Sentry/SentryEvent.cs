// Stand-in for the Sentry SDK's Sentry.SentryEvent: a message with the level and logger that
// SentryManager sets on it.
namespace Sentry
{
    public class SentryEvent
    {
        internal readonly string message;
        public string level;
        public string logger;

        public SentryEvent(string message)
        {
            this.message = message;
        }
    }
}
