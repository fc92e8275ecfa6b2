using Microsoft.Extensions.Logging;

namespace IF.AI.Assistant.Core.Language
{
    /// <summary>
    /// Event ids for language-preference resolution. Both ids share one range so
    /// operators can grep it for every resolution surface.
    /// </summary>
    public static class LanguageEventIds
    {
        /// <summary>
        /// A stored preferred-language value that does not resolve to any known culture.
        /// </summary>
        public static readonly EventId PreferredLanguageNotRecognized = new EventId(317601, nameof(PreferredLanguageNotRecognized));

        /// <summary>
        /// Startup diagnostic: a preferred-language value read at startup that does not
        /// resolve to any known culture.
        /// </summary>
        public static readonly EventId StartupPreferredLanguageNotRecognized = new EventId(317602, nameof(StartupPreferredLanguageNotRecognized));
    }
}
