namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class DailyUsageSummaryViewModel
    {
        [Newtonsoft.Json.JsonConstructor]
        public DailyUsageSummaryViewModel(int? cacheHits, System.DateTimeOffset? date, int? requestCount, long? totalTokens)
        {
            Date = date;
            RequestCount = requestCount;
            TotalTokens = totalTokens;
            CacheHits = cacheHits;
        }
    
        [Newtonsoft.Json.JsonProperty("date", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTimeOffset? Date { get; }
    
        [Newtonsoft.Json.JsonProperty("requestCount", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? RequestCount { get; }
    
        [Newtonsoft.Json.JsonProperty("totalTokens", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long? TotalTokens { get; }
    
        [Newtonsoft.Json.JsonProperty("cacheHits", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? CacheHits { get; }

    }

}
