using System.ComponentModel;
using System.Text.Json.Serialization;

namespace IF.AI.Assistant.Core.Tools
{
    /// <summary>
    /// Parameters for the web fetch tool. Offset and limit are optional and let large content be paged through.
    /// </summary>
    public class WebFetchParameters
    {
        [JsonPropertyName("url")]
        [Description("The full URL to fetch, e.g. 'https://example.com/page'")]
        public string? Url { get; set; }

        /// <summary>
        /// Offset is 1-based, not 0-based: 1 means the first character, so after one default page
        /// of 14000 characters the next offset is 14001.
        /// </summary>
        [JsonPropertyName("offset")]
        [Description("1-based character offset to start from (default 1). Use with limit to page through large content; the response footer shows the next offset.")]
        public int? Offset { get; set; }

        /// <summary>
        /// Null means the caller omitted limit; this class does not check for zero or negative
        /// values.
        /// </summary>
        [JsonPropertyName("limit")]
        [Description("Max characters to return this page (default 14000). Page through large content with offset; the footer shows the next offset.")]
        public int? Limit { get; set; }
    }
}
