using System;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Logging-safe projections of tool-supplied strings.
    /// </summary>
    /// <remarks>
    /// These tools' inputs are model-chosen and arrive unvalidated, so they are reduced to a safe form
    /// before being logged.
    /// </remarks>
    internal static class LogSafe
    {
        /// <summary>
        /// The scheme, host and port of a URL — what names what a fetch targeted, without the path or
        /// query string credentials can ride in.
        /// </summary>
        /// <remarks>
        /// A URL that does not parse as absolute, or has no host, is logged as <c>&lt;invalid&gt;</c>.
        /// </remarks>
        public static string UrlOrigin(string? url) =>
            !Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) || string.IsNullOrEmpty(uri.Host)
                ? "<invalid>"
                : $"{uri.Scheme}://{uri.Authority}";
    }
}
