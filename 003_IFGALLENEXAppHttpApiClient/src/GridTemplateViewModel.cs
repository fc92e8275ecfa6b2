using Newtonsoft.Json;

namespace IF.GALLENEX.App.Http.Api.Client
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public class GridTemplateViewModel 
    {
        [JsonConstructor]
        public GridTemplateViewModel(string hubExchange, int? maxRequestsPerDay, long? maxTokensPerDay, int? maxTokensPerRequest, string metricStorageDatabaseName, int? metricStorageRetentionHours, string name, int? qualityTier, System.Guid? secondaryId, string shortTermStorageDatabaseName, int? shortTermStorageLogRetentionHours, int? shortTermStorageTraceRetentionHours, int? throttleCount, int? throttleItemTtlSeconds)
        {
            SecondaryId = secondaryId;
            Name = name;
            QualityTier = qualityTier;
            HubExchange = hubExchange;
            MetricStorageDatabaseName = metricStorageDatabaseName;
            ShortTermStorageDatabaseName = shortTermStorageDatabaseName;
            MetricStorageRetentionHours = metricStorageRetentionHours;
            ShortTermStorageTraceRetentionHours = shortTermStorageTraceRetentionHours;
            ShortTermStorageLogRetentionHours = shortTermStorageLogRetentionHours;
            ThrottleCount = throttleCount;
            ThrottleItemTtlSeconds = throttleItemTtlSeconds;
            MaxRequestsPerDay = maxRequestsPerDay;
            MaxTokensPerDay = maxTokensPerDay;
            MaxTokensPerRequest = maxTokensPerRequest;
        }
        

        [JsonProperty("secondaryId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Guid? SecondaryId { get; }
        
        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; }
        
        [JsonProperty("qualityTier", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? QualityTier { get; }
        
        [JsonProperty("hubExchange", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HubExchange { get; }
        
        [JsonProperty("metricStorageDatabaseName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string MetricStorageDatabaseName { get; }
        
        [JsonProperty("shortTermStorageDatabaseName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ShortTermStorageDatabaseName { get; }
        
        [JsonProperty("metricStorageRetentionHours", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? MetricStorageRetentionHours { get; }
        
        [JsonProperty("shortTermStorageTraceRetentionHours", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ShortTermStorageTraceRetentionHours { get; }
        
        [JsonProperty("shortTermStorageLogRetentionHours", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ShortTermStorageLogRetentionHours { get; }
        
        [JsonProperty("throttleCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ThrottleCount { get; }
        
        [JsonProperty("throttleItemTtlSeconds", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? ThrottleItemTtlSeconds { get; }
        
        [JsonProperty("maxRequestsPerDay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxRequestsPerDay { get; }
        
        [JsonProperty("maxTokensPerDay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public long? MaxTokensPerDay { get; }
        
        [JsonProperty("maxTokensPerRequest", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxTokensPerRequest { get; }
    }

}
